/*
 * Status bar label showing elapsed and total time as h:mm:ss, plus the event arguments that carry
 * a playback time.
 */
using System;
using System.Windows.Forms;
namespace Taldanor
{
	class TimeLabel : ToolStripStatusLabel
	{
		private TimeSpan totalTime;

		public TimeLabel()
		{
			this.totalTime = TimeSpan.Zero;
			this.SetText(TimeSpan.Zero);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public void SetCurrentTime(TimeSpan currentTime)
		{
			if (this.IsDisposed || this.Parent.IsDisposed)
			{
				return;
			}
			// ToolStripItem has no Invoke, so calls from another thread are marshalled through the
			// owning strip and rerun there.
			if (this.Parent.InvokeRequired)
			{
				this.Parent.Invoke(new MethodInvoker(delegate
				{
					this.SetCurrentTime(currentTime);
				}));
				return;
			}
			this.SetText(currentTime);
		}

		/// <summary>
		/// Storing a new total also resets the displayed current time to zero.
		/// </summary>
		public void SetTotalTime(TimeSpan totalTime)
		{
			this.totalTime = totalTime;
			this.SetText(TimeSpan.Zero);
		}

		private void SetText(TimeSpan currentTime)
		{
			base.Text = string.Format("{0} / {1}", currentTime.ToString("%h\\:mm\\:ss"), this.totalTime.ToString("%h\\:mm\\:ss"));
		}
	}

	class TimeEventArgs : EventArgs
	{
		private TimeSpan time;

		public TimeSpan Time
		{
			get
			{
				return this.time;
			}
		}

		public TimeEventArgs(TimeSpan time)
		{
			this.time = time;
		}
	}
}
