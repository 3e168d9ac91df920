/*
 * Tracks a running count, mean and sample variance in a single pass, updating the mean and a sum
 * of squared deviations incrementally with each sample.
 */
namespace RensaLio
{
	public class MeanAverage
	{
		private int n;
		private double mean;
		private double s;
		
		public MeanAverage ()
		{
		}
		
		public void Clear()
		{
			n = 0;
			mean = 0;
			s = 0;
		}
		
		public void AddData(int x)
		{
			AddData((double)x);
		}
		
		public void AddData(double x)
		{
			double old_mean;
			
			n++;
			old_mean = mean;
			
			mean += (x - old_mean) / n;
			// Pairs the deviation from the old mean with the deviation from the updated one.
			s += (x - old_mean) * (x - mean);
		}
		
		public int N {
			get {
				return n;
			}
		}

		public double Mean {
			get {
				return mean;
			}
		}

		public double Variance {
			get {
				if (n > 1)
					return s / (n - 1);
				return 0;
			}
		}
		
		public override string ToString()
		{
			return string.Format("{0}\t{1}\t{2}", N, (int) Mean, (int) Variance);
		}
	}
}
