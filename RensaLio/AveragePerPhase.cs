/*
 * Keeps running means of integer values, one MeanAverage for each phase from 0 to 256 plus one
 * over all data, and prints them as tab-separated lines.
 */
using System.Text;
using System;

namespace RensaLio
{
    public class AveragePerPhase
	{
		MeanAverage[] averages = new MeanAverage[257];
		readonly MeanAverage all = new MeanAverage();
		public AveragePerPhase()
		{
			for (int i = 0; i < averages.Length; i++)
				averages[i] = new MeanAverage();
		}

		/// <summary>
		/// Phases outside 0..256 are clamped into the end buckets, so phase 300 counts as 256 and
		/// -5 counts as 0, and every value also goes into the overall mean.
		/// </summary>
		public void AddData(int phase, int val)
		{
            if (phase > 256)
                phase = 256;
            if (phase < 0)
                phase = 0;
			averages[phase].AddData(val);
			all.AddData(val);
		}

		public void Clear()
		{
			foreach (var avg in averages)
				avg.Clear();
			all.Clear();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
            sb.Append(String.Format("All\t{0}{1}", all, Environment.NewLine));
			for (int i = 0; i <= 256; i++)
				if (averages[i].N > 0)
                    sb.Append(String.Format("{0}\t{1}{2}", i, averages[i], Environment.NewLine));
			return sb.ToString();
		}
	}

}
