using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Taldanor
{
    /// <summary>
    /// A user control that displays the controls for functionality provided by the <see cref="MediaPlayer"/> class.
    /// </summary>
    internal class MediaPlayerControl : DockContent
    {
        /// <summary>
        /// The underlying media player.
        /// </summary>
        private MediaPlayer mediaPlayer;

        /// <summary>
        /// <c>true</c> to indicate that the player is about to play, otherwise <c>false</c>.
        /// </summary>
        private bool isOpenPending;

        /// <summary>
        /// The container of the components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The label shown when the media content has no video.
        /// </summary>
        private Label label;

        /// <summary>
        /// Occurs when the state of the underlying media player is changed.
        /// </summary>
        public event EventHandler<MediaEventArgs> StateChanged;

        /// <summary>
        /// Gets the duration of the current media content in <see cref="TimeSpan"/> object.
        /// </summary>
        /// <returns>The duration of the current media content.</returns>
        public TimeSpan TotalTime
        {
            // Throws NullReferenceException if read while the window handle is destroyed, because
            // the player lives only as long as the handle; CurrentTime guards against this but
            // TotalTime does not.
            get { return this.mediaPlayer.Duration; }
        }

        /// <summary>
        /// Gets or sets the current playback position.
        /// </summary>
        public TimeSpan CurrentTime
        {
            [DebuggerStepThrough]
            get
            {
                // Without a handle there is no player, so the position reads as zero instead of
                // throwing.
                if (this.mediaPlayer == null)
                {
                    return TimeSpan.Zero;
                }
                else
                {
                    return this.mediaPlayer.Position;
                }
            }

            [DebuggerStepThrough]
            set
            {
                // A seek issued without a handle is dropped silently rather than queued.
                if (this.mediaPlayer == null)
                {
                    return;
                }

                this.mediaPlayer.Position = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaPlayerControl"/> class.
        /// </summary>
        public MediaPlayerControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raises the <see cref="Control.HandleCreated"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // The player renders into this control's window, so it can only be created once a
            // native handle exists, not in the constructor.
            this.mediaPlayer = MediaPlayer.CreateInstance(this.Handle);
            // HandleEvent must be attached before any media is opened, or the first player events
            // are lost.
            this.mediaPlayer.PlayerEvent += this.HandleEvent;
            this.mediaPlayer.StateChanged += this.ApplyPlayerStateToControl;
        }

        /// <summary>
        /// Raises the <see cref="Control.HandleDestroyed"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // The player goes with the window it renders into; a new handle makes a new player.
            base.OnHandleDestroyed(e);

            if (this.mediaPlayer != null)
            {
                this.mediaPlayer.Dispose();
                this.mediaPlayer = null;
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (this.mediaPlayer != null)
            {
                // The video surface is drawn by the player, not by WinForms, so it has to be asked
                // to repaint whenever the control paints.
                this.mediaPlayer.Repaint();
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.Resize"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (this.mediaPlayer != null)
            {
                // Keeps the video rectangle matched to the client area; without it the video stays
                // at its old size after the pane is docked or resized.
                this.mediaPlayer.ResizeVideo(this.ClientSize);
            }
        }

        /// <summary>
        /// Handles an event from the media player.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="MediaEventArgs"/> that contains the event data.</param>
        private void HandleEvent(object sender, MediaEventArgs e)
        {
            // Without a handle Invoke would throw, and the player has already been released.
            if (this.IsDisposed || !this.IsHandleCreated) // The control may exist after disposing.
            {
                return;
            }

            // The event is sent from the worker thread.
            if (this.InvokeRequired)
            {
                // Invoke blocks the worker thread until the UI thread has handled the event, so
                // player events are processed in order and on the UI thread.
                this.Invoke((MethodInvoker)delegate { this.HandleEvent(sender, e); });
                return;
            }

            this.mediaPlayer.HandleEvent(e.MediaEvent);
        }

        /// <summary>
        /// Apply the state of the underlying media player to the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="MediaEventArgs"/> that contains the event data.</param>
        private void ApplyPlayerStateToControl(object sender, MediaEventArgs e)
        {
            switch (e.PlayerState)
            {
                // Whether the content has video is only known once opening finishes, so the
                // pending open is remembered until the first Started or Paused state.
                case MediaPlayer.State.OpenPending:
                    this.isOpenPending = true;
                    break;

                case MediaPlayer.State.Started:
                case MediaPlayer.State.Paused:
                    if (this.isOpenPending)
                    {
                        this.isOpenPending = false;
                        // The "NO VIDEO" label fills the control and covers the video area, so it
                        // is hidden only when the content actually has a video stream.
                        this.label.Visible = !this.mediaPlayer.HasVideo();
                    }
                    break;

                default:
                    break;
            }

            // StateChanged is re-raised after the label update, so subscribers see the control
            // already in its new state.
            if (this.StateChanged != null)
            {
                this.StateChanged(sender, e);
            }
        }

        /// <summary>
        /// Opens the media player with the specified media content.
        /// </summary>
        /// <param name="url">The path to the media content.</param>
        public void OpenURL(string url)
        {
            // A pane that is not shown may have no handle, and so no player, until one is made.
            if (!this.IsHandleCreated)
            {
                this.CreateHandle();
            }

            this.mediaPlayer.OpenURL(url);
        }

        /// <summary>
        /// Closes the media player.
        /// </summary>
        public void ClosePlayer()
        {
            // Without a handle there is no player, and nothing is open.
            if (this.mediaPlayer == null)
            {
                return;
            }

            this.mediaPlayer.Close();
        }

        /// <summary>
        /// Begins playback.
        /// </summary>
        public void Play()
        {
            // Without a handle there is no player, and nothing is open.
            if (this.mediaPlayer == null)
            {
                return;
            }

            this.mediaPlayer.Play();
        }

        /// <summary>
        /// Suspends playback.
        /// </summary>
        public void Pause()
        {
            // Without a handle there is no player, and nothing is open.
            if (this.mediaPlayer == null)
            {
                return;
            }

            this.mediaPlayer.Pause();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Form"/> and optionally 
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; 
        /// otherwise, <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            // Also covers the case where the handle was never destroyed before disposal.
            if (this.mediaPlayer != null)
            {
                this.mediaPlayer.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components of the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.label = new Label();
            this.SuspendLayout();

            this.label.BackColor = SystemColors.Window;
            this.label.Dock = DockStyle.Fill;
            this.label.Location = new Point(0, 0);
            this.label.Name = "label";
            this.label.Size = new Size(284, 261);
            this.label.TabIndex = 0;
            this.label.Text = "NO VIDEO";
            this.label.TextAlign = ContentAlignment.MiddleCenter;

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 261);
            this.Controls.Add(this.label);
            this.Name = "MediaPlayerControl";
            this.ResumeLayout(false);
        }
    }
}
