using System;

namespace RensaLio
{
    /// <summary>
    /// Weakens the engine by a percentage (100 = full strength): smaller extension budget, skipped book lookups.
    /// </summary>
    public class SkillLimit
    {
        public static int SkillPercentage = 100;
        private static readonly Random rand = new Random();

        public static int ReduceExtentions(int ext)
        {
            return ext * SkillPercentage / 100;
        }

        /// <summary>Whether to skip the book this time: more often the lower the percentage.</summary>
        public static bool ReduceOpeningBookLookups()
        {
            return rand.Next(200) < 100 - SkillPercentage;
        }
    }
}
