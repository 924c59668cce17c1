using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Media;
using WeifenLuo.WinFormsUI.Docking;

namespace Taldanor
{
    /// <summary>
    /// A user control for seeking a current position.
    /// </summary>
    internal abstract class SeekControl : DockContent
    {
        /// <summary>
        /// The background to be drawn.
        /// </summary>
        private Bitmap background;

        /// <summary>
        /// The flag that indicates whether to show the detail or not.
        /// </summary>
        private bool isDetail;

        /// <summary>
        /// The total time of the music.
        /// </summary>
        protected TimeSpan totalTime;

        /// <summary>
        /// The current time of the music.
        /// </summary>
        protected TimeSpan currentTime;

        /// <summary>
        /// The second to be shown in the detail mode.
        /// </summary>
        protected double detailSec = 10;

        /// <summary>
        /// The baloon tip to show the current time.
        /// </summary>
        private ToolTip timeInfo;

        /// <summary>
        /// The mouse cursor position.
        /// </summary>
        private Point? cursorPosition = null;

        /// <summary>
        /// The container of the components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Occurs when the user seeks a position by a mouse click.
        /// </summary>
        public event EventHandler<TimeEventArgs> Seek;

        /// <summary>
        /// Initializes a new instance of the <see cref="SeekControl"/> class.
        /// </summary>
        public SeekControl()
        {
            this.InitializeComponent();
            this.BackColor = SystemColors.Window;
            this.DoubleBuffered = true;
            this.timeInfo = new ToolTip();
            this.timeInfo.ShowAlways = true;
        }

        /// <summary>
        /// Creates the image of the whole content.
        /// </summary>
        /// <param name="size">The size of the image.</param>
        /// <returns>The image of the whole content.</returns>
        protected abstract Bitmap CreateSummary(Size size);

        /// <summary>
        /// Creates the image of the content around the current position.
        /// </summary>
        /// <param name="size">The size of the image.</param>
        /// <returns>The image of the content around the current position.</returns>
        protected abstract Bitmap CreateDetail(Size size);

        /// <summary>
        /// Sets the total time of the music.
        /// </summary>
        /// <param name="totalTime">The total time of the music.</param>
        protected void SetTotalTime(TimeSpan totalTime)
        {
            // Clearing the cached summary makes the next paint rebuild it for the new content.
            if (this.background != null)
            {
                this.background.Dispose();
            }

            this.background = null;
            this.totalTime = totalTime;
            this.currentTime = TimeSpan.Zero;
            this.Invalidate();
        }

        /// <summary>
        /// Sets the current time of the music.
        /// </summary>
        /// <param name="currentTime">The current time of the music.</param>
        public void SetCurrentTime(TimeSpan currentTime)
        {
            // Called from player position updates, which can arrive after the control has been
            // closed.
            if (this.IsDisposed)
            {
                return;
            }

            this.currentTime = currentTime;
            this.Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (e == null)
            {
                return;
            }

            Size size = this.ClientSize;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            Graphics g = e.Graphics;
            if (!this.isDetail)
            {
                // 全体を表示.
                if (this.background == null)
                {
                    // バックグラウンドを描く.
                    this.background = this.CreateSummary(size);
                }

                if (this.background != null)
                {
                    // 描いたバックグラウンドを渡す.
                    g.DrawImage(this.background, new Rectangle(Point.Empty, size));
                }

                // Guards against dividing by zero before any content is loaded.
                if (this.totalTime.Ticks != 0)
                {
                    // 現在の位置を描く.
                    double rate = (double)this.currentTime.Ticks / this.totalTime.Ticks;
                    Size playedSize = new Size((int)(size.Width * rate), size.Height);
                    using (Brush gray = new SolidBrush(Color.FromArgb(128, SystemColors.Highlight)))
                    {
                        g.FillRectangle(gray, new Rectangle(Point.Empty, playedSize));
                    }
                }
            }
            else
            {
                // 詳細を表示.
                using (Bitmap detail = this.CreateDetail(size))
                {
                    if (detail != null)
                    {
                        g.DrawImage(detail, new Rectangle(Point.Empty, size));
                    }
                }

                // 現在位置を示す線を引く.
                using (Pen red = new Pen(Color.FromKnownColor(KnownColor.Red), 2.0f))
                {
                    // In detail mode the current time is always at the centre, matching
                    // ConvertToTime's point - 0.5.
                    int x = size.Width / 2;
                    g.DrawLine(red, x, 0, x, size.Height);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.Resize"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // 縮尺変更にあわせてバックグラウンドを再描画.
            if (this.background != null)
            {
                this.background.Dispose();
            }

            this.background = null;

            this.Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data. </param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            switch (e.Button)
            {
                case MouseButtons.Left:
                    TimeSpan time = this.ConvertToTime(e.X);
                    // Clicks that map outside the content, which is possible in detail mode near
                    // the start or end, are ignored.
                    if (TimeSpan.Zero <= time && time <= this.totalTime)
                    {
                        this.currentTime = time;

                        // Seekを実行.
                        if (this.Seek != null)
                        {
                            this.Seek(this, new TimeEventArgs(this.currentTime));
                        }

                        this.Invalidate();
                    }
                    break;

                case MouseButtons.Right:
                    // 全体／詳細モードを切り替え.
                    this.isDetail = !this.isDetail;
                    this.Invalidate();
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseMove"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e == null)
            {
                return;
            }

            // Mouse moves to the same position are ignored so the tooltip is not reset while the
            // pointer is still.
            if (this.cursorPosition != e.Location && 0 <= e.X)
            {
                this.cursorPosition = e.Location;
                TimeSpan time = this.ConvertToTime(e.X);

                // ドラッグしている場合
                if (e.Button == MouseButtons.Left)
                {
                    if (TimeSpan.Zero <= time && time <= this.totalTime)
                    {
                        this.currentTime = time;

                        // Seekを実行.
                        if (this.Seek != null)
                        {
                            this.Seek(this, new TimeEventArgs(this.currentTime));
                        }

                        this.Invalidate();
                    }
                }

                // TimeSpan custom formats have no sign, so a leading escaped minus is added for
                // negative times in detail mode.
                string format = string.Format(@"{0}%h\:mm\:ss", time >= TimeSpan.Zero ? @"" : @"\-");
                this.timeInfo.SetToolTip(this, time.ToString(format));
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.cursorPosition = null;
        }

        /// <summary>
        /// Converts a x-coordinate to a <see cref="TimeSpan"/> value.
        /// </summary>
        /// <param name="x">The x-coordinate.</param>
        /// <returns>A <see cref="TimeSpan"/> value.</returns>
        private TimeSpan ConvertToTime(int x)
        {
            // The position on the control.
            double point = (double)x / this.ClientSize.Width;

            TimeSpan result;
            if (!this.isDetail)
            {
                // In full mode x maps linearly to the whole duration; x = 100 of 400 at 120 s
                // gives 30 s.
                result = TimeSpan.FromTicks((long)(this.totalTime.Ticks * point));
            }
            else
            {
                // In detail mode the control spans detailSec seconds centred on the current time;
                // with 10 s, the left edge is 5 s before it and the right edge 5 s after.
                long ticks = (long)(this.detailSec * (point - 0.5) * TimeSpan.TicksPerSecond); // Ticks offset
                result = TimeSpan.FromTicks(this.currentTime.Ticks + ticks);
            }

            return result;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="System.Windows.Forms.Form"/> and optionally 
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; 
        /// otherwise, <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                if (this.background != null)
                {
                    this.background.Dispose();
                }

                this.timeInfo.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components of the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new Size(284, 261);
            this.Name = "SeekControl";
            this.ResumeLayout(false);
        }
    }
}
