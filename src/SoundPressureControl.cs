using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Taldanor
{
	class SoundPressureControl : SeekControl
	{
		private float[] soundPressure;

		private float gain;

		private const double SecPerSample = 0.01;

		/// <summary>
		/// Reduces the waveform to the RMS of each 10 ms frame and sets gain so the loudest frame
		/// draws at full height.
		/// </summary>
		public async Task Update(Voice voice, TimeSpan totalTime)
		{
			this.soundPressure = null;
			this.gain = 0f;
			if (voice != null)
			{
				float[] waveform = await voice.GetWaveform();
				float[] array = waveform;
				// The frame count comes from totalTime, not the sample count; samples per frame is
				// the floored ratio, so trailing samples are dropped.
				this.soundPressure = new float[(int)(totalTime.TotalSeconds / 0.01)];
				double num = (double)array.Length / (double)this.soundPressure.Length;
				float num2 = 0f;
				for (int i = 0; i < this.soundPressure.Length; i++)
				{
					int num3 = (int)((double)i * num);
					float num4 = 0f;
					int num5;
					for (num5 = 0; num5 < (int)num; num5++)
					{
						num4 += array[num3 + num5] * array[num3 + num5];
					}
					float num6 = (float)Math.Sqrt((double)(num4 / (float)num5));
					this.soundPressure[i] = num6;
					if (num2 < num6)
					{
						num2 = num6;
					}
				}
				// If every frame is silent, the maximum is 0 and the gain stays 0.
				this.gain = num2 > 0f ? 1f / num2 : 0f;
			}
			this.SetTotalTime(totalTime);
		}

		protected override Bitmap CreateSummary(Size size)
		{
			if (this.soundPressure == null)
			{
				return null;
			}
			float num = (float)this.soundPressure.Length / (float)size.Width;
			float num2 = (float)size.Height * this.gain;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(this.ForeColor))
			{
				for (int i = 0; i < size.Width; i++)
				{
					float num3 = this.soundPressure[(int)((double)i * (double)num)] * num2;
					graphics.DrawLine(pen, (float)i, 0f, (float)i, num3);
				}
			}
			// Lines are drawn downward from the top, so flipping vertically makes the bars rise
			// from the bottom.
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return bitmap;
		}

		protected override Bitmap CreateDetail(Size size)
		{
			if (this.soundPressure == null || this.totalTime.Ticks == 0L)
			{
				return null;
			}
			int num = this.soundPressure.Length;
			double num2 = this.detailSec / 0.01;
			double num3 = (double)this.currentTime.Ticks / (double)this.totalTime.Ticks;
			// First frame of the detail window, placed so the current time sits in the middle of
			// the window; indices outside the data draw nothing.
			int num4 = (int)((double)num * num3 - num2 / 2.0);
			float num5 = (float)num2 / (float)size.Width;
			float num6 = (float)size.Height * this.gain;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(this.ForeColor))
			{
				for (int i = 0; i < size.Width; i++)
				{
					float num7 = 0f;
					int num8 = num4 + (int)((double)i * (double)num5);
					if (0 <= num8 && num8 < num)
					{
						num7 = this.soundPressure[num8] * num6;
					}
					graphics.DrawLine(pen, (float)i, 0f, (float)i, num7);
				}
			}
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return bitmap;
		}
	}
}
