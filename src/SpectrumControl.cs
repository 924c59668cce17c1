using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace Taldanor
{
	class SpectrumControl : SeekControl
	{
		private float[,] spectrum;

		public async Task Update(Voice voice, TimeSpan totalTime)
		{
			this.spectrum = null;
			if (voice != null)
			{
				this.spectrum = await voice.GetSpectrum();
			}
			this.SetTotalTime(totalTime);
		}

		protected override Bitmap CreateSummary(Size size)
		{
			if (this.spectrum == null)
			{
				return null;
			}
			// Dimension 0 is time and dimension 1 is frequency; values are expected in the range 0
			// to 1 and scaled to a gray level.
			int length = this.spectrum.GetLength(0);
			int length2 = this.spectrum.GetLength(1);
			double num = (double)length / (double)size.Width;
			double num2 = (double)length2 / (double)size.Height;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			for (int i = 0; i < size.Width; i++)
			{
				for (int j = 0; j < size.Height; j++)
				{
					int num3 = (int)(this.spectrum[(int)((double)i * num), (int)((double)j * num2)] * 255f);
					Color color = Color.FromArgb(num3, num3, num3);
					bitmap.SetPixel(i, j, color);
				}
			}
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return bitmap;
		}

		protected override Bitmap CreateDetail(Size size)
		{
			if (this.spectrum == null || this.totalTime.Ticks == 0L)
			{
				return null;
			}
			int length = this.spectrum.GetLength(0);
			int length2 = this.spectrum.GetLength(1);
			// Seconds per spectrum column come from totalTime divided by the column count, not
			// from a fixed frame rate.
			double num = this.totalTime.TotalSeconds / (double)length;
			double num2 = this.detailSec / num;
			double num3 = (double)this.currentTime.Ticks / (double)this.totalTime.Ticks;
			// The first column in the detail view places the current time at its center, and
			// columns outside the data remain blank.
			int num4 = (int)((double)length * num3 - num2 / 2.0);
			double num5 = num2 / (double)size.Width;
			double num6 = (double)length2 / (double)size.Height;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			for (int i = 0; i < size.Width; i++)
			{
				int num7 = num4 + (int)((double)i * num5);
				if (num7 >= 0 && length > num7)
				{
					for (int j = 0; j < size.Height; j++)
					{
						int num8 = (int)(this.spectrum[num7, (int)((double)j * num6)] * 255f);
						Color color = Color.FromArgb(num8, num8, num8);
						bitmap.SetPixel(i, j, color);
					}
				}
			}
			// Flipped vertically so low frequencies are at the bottom.
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return bitmap;
		}
	}
}
