/*
 * Draws the loudness of a voice as bar graphs for a seek control. Update reduces the waveform to
 * one root-mean-square value per 10 ms frame and computes a gain that scales the loudest frame to
 * full height, then hands the total time to the base class. CreateSummary stretches the whole
 * recording across the width, while CreateDetail shows a window detailSec wide, centred on the
 * current time.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Taldanor
{
	class SoundPressureControl : SeekControl
	{
		/// <summary>
		/// One RMS value per 10 ms of totalTime; null until Update receives a voice.
		/// </summary>
		private float[] soundPressure;

		private float gain;

		private const double SecPerSample = 0.01;

		public async Task Update(Voice voice, TimeSpan totalTime)
		{
			this.soundPressure = null;
			this.gain = 0f;
			if (voice != null)
			{
				float[] waveform = await voice.GetWaveform();
				this.soundPressure = new float[(int)(totalTime.TotalSeconds / SecPerSample)];
				// Waveform samples per frame: 160000 samples over 10 s (1000 frames) gives 160.
				// The inner loop drops the fraction, so each frame averages over the truncated
				// count.
				double samplesPerFrame = (double)waveform.Length / this.soundPressure.Length;
				float maxPressure = 0f;
				for (int i = 0; i < this.soundPressure.Length; i++)
				{
					int start = (int)(i * samplesPerFrame);
					float sumOfSquares = 0f;
					int j;
					for (j = 0; j < (int)samplesPerFrame; j++)
					{
						sumOfSquares += waveform[start + j] * waveform[start + j];
					}
					float pressure = (float)Math.Sqrt(sumOfSquares / j);
					this.soundPressure[i] = pressure;
					if (maxPressure < pressure)
					{
						maxPressure = pressure;
					}
				}
				// If every frame is silent, the maximum is 0 and the gain stays 0.
				this.gain = maxPressure > 0f ? 1f / maxPressure : 0f;
			}
			this.SetTotalTime(totalTime);
		}

		protected override Bitmap CreateSummary(Size size)
		{
			if (this.soundPressure == null)
			{
				return null;
			}
			float rate = (float)this.soundPressure.Length / size.Width;
			float amplitude = size.Height * this.gain;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(this.ForeColor))
			{
				for (int i = 0; i < size.Width; i++)
				{
					float y = this.soundPressure[(int)((double)i * rate)] * amplitude;
					graphics.DrawLine(pen, (float)i, 0f, (float)i, y);
				}
			}
			// Bars are drawn downward from the top edge and then flipped vertically, so they rise
			// from the bottom edge.
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return bitmap;
		}

		protected override Bitmap CreateDetail(Size size)
		{
			if (this.soundPressure == null || this.totalTime.Ticks == 0L)
			{
				return null;
			}
			int count = this.soundPressure.Length;
			double detailWidth = this.detailSec / SecPerSample;
			double currentPosition = (double)this.currentTime.Ticks / this.totalTime.Ticks;
			// Frame index at the left edge, chosen so the current time sits at mid-width. With
			// detailSec 10 the window spans 1000 frames, and positions before the start or past
			// the end draw zero-height bars.
			int left = (int)(count * currentPosition - detailWidth / 2.0);
			float rate = (float)detailWidth / size.Width;
			float amplitude = size.Height * this.gain;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(this.ForeColor))
			{
				for (int i = 0; i < size.Width; i++)
				{
					float y = 0f;
					int index = left + (int)((double)i * rate);
					if (0 <= index && index < count)
					{
						y = this.soundPressure[index] * amplitude;
					}
					graphics.DrawLine(pen, (float)i, 0f, (float)i, y);
				}
			}
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return bitmap;
		}
	}
}
