using System;

namespace Speech
{
	/// <summary>
	/// Estimates the fundamental frequency of 16-bit samples by autocorrelation, one value per
	/// 10 ms frame.
	/// </summary>
	public class Analysis : IDisposable
	{
		const double MinF0 = 60.0;
		const double MaxF0 = 400.0;
		// The least normalized correlation of a voiced frame.
		const double VoicingThreshold = 0.6;
		// Frames quieter than this RMS (of full scale 32768) are unvoiced.
		const double SilenceLevel = 100.0;

		readonly short[] samples;
		readonly int sampleRate;

		public Analysis(short[] samples, int sampleRate)
		{
			this.samples = samples;
			this.sampleRate = sampleRate;
		}

		/// <summary>
		/// Gives the fundamental frequency in Hz of each 10 ms frame, 0 where it is unvoiced.
		/// </summary>
		public double[] F0()
		{
			var hop = sampleRate / 100;
			var minLag = (int)(sampleRate / MaxF0);
			var maxLag = (int)(sampleRate / MinF0);
			// The window holds the longest period.
			var window = maxLag;
			var result = new double[hop > 0 ? samples.Length / hop : 0];
			var r = new double[maxLag + 1];
			for (int i = 0; i < result.Length; i++) {
				var t = i * hop;
				if (t + window + maxLag >= samples.Length)
					break;
				var e0 = Energy(t, window);
				if (Math.Sqrt(e0 / window) < SilenceLevel)
					continue;
				var best = 0.0;
				var e1 = Energy(t + minLag, window);
				for (int lag = minLag; lag <= maxLag; lag++) {
					double sum = 0.0;
					for (int n = 0; n < window; n++)
						sum += (double)samples[t + n] * samples[t + n + lag];
					r[lag] = sum / Math.Sqrt(e0 * e1 + 1.0);
					best = Math.Max(best, r[lag]);
					// The energy of the window one lag further on.
					e1 += (double)samples[t + lag + window] * samples[t + lag + window] - (double)samples[t + lag] * samples[t + lag];
				}
				if (best < VoicingThreshold)
					continue;
				// The shortest lag at a peak near the best one, so that a multiple of the period
				// is not taken for it.
				for (int lag = minLag + 1; lag < maxLag; lag++)
					if (r[lag] >= 0.9 * best && r[lag] >= r[lag - 1] && r[lag] >= r[lag + 1]) {
						result[i] = (double)sampleRate / lag;
						break;
					}
			}
			return result;
		}

		double Energy(int start, int length)
		{
			double sum = 0.0;
			for (int n = start; n < start + length; n++)
				sum += (double)samples[n] * samples[n];
			return sum;
		}

		public void Dispose()
		{
		}
	}
}
