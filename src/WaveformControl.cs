/*
 * Draws a voice's waveform as a line for a seek control. It draws a summary of the whole recording
 * and a detail window centred on the current time, both at eight points per pixel of width.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;

namespace Taldanor {
	class WaveformControl : SeekControl
	{
		float[] waveform;
		const int Resolution = 8;

		public async Task Update(Voice voice, TimeSpan totalTime)
		{
			waveform = null;
			if (voice != null)
				waveform = await voice.GetWaveform();
			SetTotalTime(totalTime);
		}

		protected override Bitmap CreateSummary(Size size)
		{
			if (waveform == null)
				return null;
			var waveformSamples = new PointF[size.Width * Resolution];
			// Source samples per drawn point: 2000 samples over width 100 gives 2.5, so point 7
			// takes sample 17 and sits at x 0.875.
			var rate = (float)waveform.Length / size.Width / Resolution;
			var amplitude = size.Height;
			for (int i = 0; i < waveformSamples.Length; ++i) {
				var y = waveform[(int)(i * rate)] * amplitude;
				waveformSamples[i] = new PointF((float)i / Resolution, -y);
			}
			return CreateBitmap(size, waveformSamples);

		}

		protected override Bitmap CreateDetail(Size size)
		{
			if (waveform == null || totalTime.Ticks == 0)
				return null;
			var waveformSamplesCount = waveform.Length;
			var secPerSample = totalTime.TotalSeconds / waveformSamplesCount;
			var detailWidth = detailSec / secPerSample;
			var currentPosition = (double)currentTime.Ticks / totalTime.Ticks;
			// For 20000 samples over 10 s, detailSec 2 and currentTime 5 s, detailWidth is 4000
			// and left is 10000 - 2000 = 8000; indices outside the recording draw as zero.
			var left = (int)(waveformSamplesCount * currentPosition - detailWidth / 2);

			var waveformSamples = new PointF[size.Width * Resolution];
			var rate = (float)detailWidth / size.Width / Resolution;
			float amplitude = size.Height;
			for (int i = 0; i < waveformSamples.Length; ++i) {
				float y = 0;
				var t = left + (int)(i * rate);
				if (0 <= t && t < waveformSamplesCount)
					y = waveform[t] * amplitude;
				waveformSamples[i] = new PointF((float)i / Resolution, -y);
			}
			return CreateBitmap(size, waveformSamples);
		}

		Bitmap CreateBitmap(Size size, PointF[] points)
		{
			var bmp = new Bitmap(size.Width, size.Height);
			using (var g = Graphics.FromImage(bmp)) {
				// Moves the origin to mid-height; points are negated so positive samples rise.
				g.TranslateTransform(0, (float)size.Height / 2);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				using (var pen = new Pen(ForeColor))
					g.DrawLines(pen, points);
			}
			return bmp;
		}
	}
}
