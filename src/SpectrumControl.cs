/*
 * Renders a voice's spectrum as a grayscale image for a seek control; the first index is the time
 * column and the second the frequency bin. Update fetches the spectrum and sets the total time.
 * CreateSummary scales the whole spectrum to the image size, and CreateDetail shows a window of
 * columns detailSec wide, centred on the current playback time.
 */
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
			int columnCount = this.spectrum.GetLength(0);
			int binCount = this.spectrum.GetLength(1);
			double xRate = (double)columnCount / size.Width;
			double yRate = (double)binCount / size.Height;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			for (int i = 0; i < size.Width; i++)
			{
				for (int j = 0; j < size.Height; j++)
				{
					// A value of 1 maps to white and 0 to black; rows take the nearest bin, and
					// the later vertical flip puts bin 0 at the bottom.
					int gray = (int)(this.spectrum[(int)(i * xRate), (int)(j * yRate)] * 255f);
					Color color = Color.FromArgb(gray, gray, gray);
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
			int columnCount = this.spectrum.GetLength(0);
			int binCount = this.spectrum.GetLength(1);
			// Columns are taken as evenly spread over totalTime, so detailSec is converted to a
			// column count: 600 columns over 60 s is 0.1 s each, making a 10 s window 100 columns
			// wide.
			double secPerColumn = this.totalTime.TotalSeconds / columnCount;
			double detailWidth = this.detailSec / secPerColumn;
			double currentPosition = (double)this.currentTime.Ticks / this.totalTime.Ticks;
			int left = (int)(columnCount * currentPosition - detailWidth / 2.0);
			double xRate = detailWidth / size.Width;
			double yRate = (double)binCount / size.Height;
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			for (int i = 0; i < size.Width; i++)
			{
				int index = left + (int)(i * xRate);
				// Columns outside the spectrum are left unpainted.
				if (index >= 0 && columnCount > index)
				{
					for (int j = 0; j < size.Height; j++)
					{
						int gray = (int)(this.spectrum[index, (int)(j * yRate)] * 255f);
						Color color = Color.FromArgb(gray, gray, gray);
						bitmap.SetPixel(i, j, color);
					}
				}
			}
			bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			return bitmap;
		}
	}
}
