/*
 * Plain value bundling a recognized flag with a Bound and an integer score.
 */
namespace RensaLio
{
    public struct RecogniserResult
    {
        public bool recognized;
        public Bound bound;
        public int score;
    }
}
