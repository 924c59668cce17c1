/*
 * Main window of an audio transcript viewer: it builds the dockable panels, restores their layout,
 * and routes events between them. Opening a voice from the file list or a search hit loads it into
 * the media player. The waveform, sound pressure and spectrum views then rebuild, and the word
 * list and sentence views refill. Every seek, from any panel or from the background playback poll,
 * goes through SetCurrentTime, which moves all the other views to the same time. Window size, list
 * columns and the dock layout are restored on show and saved on close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Taldanor
{
	/// <summary>
	/// All panels are held in fields so that event handlers, the layout loader and the View menu
	/// can reach the same instances.
	/// </summary>
	class MainForm : Form
	{
		FileControl fileControl;
		VoiceControl voiceControl;
		SentenceControl sentenceControl;
		/// <summary>
		/// SentenceControl is not docked directly; this plain DockContent wraps it so it can be
		/// shown as the document tab.
		/// </summary>
		DockContent sentenceControlContainer;
		SearchControl searchControl;
		MediaPlayerControl mediaPlayerControl;
		WaveformControl waveformControl;
		SoundPressureControl soundPressureControl;
		SpectrumControl spectrumControl;
		/// <summary>
		/// Path of the saved dock layout; it is set once in the constructor and read in OnShown and
		/// OnFormClosing.
		/// </summary>
		readonly string layoutFile;
		/// <summary>
		/// Last state reported by the player. The UI event handler writes it and the thread-pool
		/// loop in ReportPlayback reads it.
		/// </summary>
		MediaPlayer.State playerState;
		IContainer components;

		/// <summary>
		/// Creates the panel instances only; none of them is placed in the dock panel until
		/// OnShown. It must run after InitializeComponent, because dockPanel is created there.
		/// </summary>
		void InitializeDockContent()
		{
			fileControl = new FileControl();
			voiceControl = new VoiceControl();
			sentenceControl = new SentenceControl();
			sentenceControlContainer = new DockContent();
			searchControl = new SearchControl();
			mediaPlayerControl = new MediaPlayerControl();
			waveformControl = new WaveformControl();
			soundPressureControl = new SoundPressureControl();
			spectrumControl = new SpectrumControl();
			dockPanel.SuspendLayout();
			// 
			// fileControl
			// 
			fileControl.TabText = "File";
			// HideOnClose keeps a closed tab's instance alive, so ShowDockContent and
			// GetDockContent can show the same object again.
			fileControl.HideOnClose = true;
			// 
			// voiceControl
			// 
			voiceControl.TabText = "Voice";
			voiceControl.HideOnClose = true;
			// 
			// sentenceControl
			// 
			sentenceControl.Dock = DockStyle.Fill;
			// 
			// sentenceControlContainer
			// 
			sentenceControlContainer.TabText = "Sentence";
			sentenceControlContainer.HideOnClose = true;
			// The sentence view fills its wrapper, which uses DockStyle.Fill set above.
			sentenceControlContainer.Controls.Add(sentenceControl);
			// 
			// searchControl
			// 
			searchControl.TabText = "Search";
			searchControl.HideOnClose = true;
			// 
			// mediaPlayerControl
			// 
			mediaPlayerControl.TabText = "Video";
			mediaPlayerControl.HideOnClose = true;
			// 
			// waveformControl
			// 
			waveformControl.TabText = "Waveform";
			waveformControl.HideOnClose = true;
			// 
			// soundPressureControl
			// 
			soundPressureControl.TabText = "Sound Pressure";
			soundPressureControl.HideOnClose = true;
			// 
			// spectrumControl
			// 
			spectrumControl.TabText = "Spectrum";
			spectrumControl.HideOnClose = true;

			dockPanel.ResumeLayout(false);
		}

		/// <summary>
		/// Runs at the end of OnShown, after the layout and columns are restored. Every panel's
		/// Seek event funnels into SetCurrentTime, and toolbar buttons go through ClickMenuItem to
		/// the matching menu item.
		/// </summary>
		void InitializeEvent()
		{
			exitMenuItem.Click += (sender, e) => this.Close();
			configFileMenuItem.Click += ChangeConfigurationFile;
			addButton.Click += ClickMenuItem;
			playPauseButton.Click += ClickMenuItem;
			fileControlMenuItem.Click += ShowDockContent;
			voiceControlMenuItem.Click += ShowDockContent;
			sentenceControlMenuItem.Click += ShowDockContent;
			searchControlMenuItem.Click += ShowDockContent;
			mediaPlayerControlMenuItem.Click += ShowDockContent;
			waveformControlMenuItem.Click += ShowDockContent;
			soundPressureControlMenuItem.Click += ShowDockContent;
			spectrumControlMenuItem.Click += ShowDockContent;
			addMenuItem.Click += fileControl.AddFiles;
			// The file list and the search results open voices through the same handler.
			fileControl.VoiceSelected += ChangeVoice;
			searchControl.VoiceSelected += ChangeVoice;
			fileControl.VoiceUpdated += UpdateVoice;
			fileControl.VoiceRemoved += RemoveVoice;
			searchControl.Search += SearchKeyword;
			// A word picked in the sentence view becomes the search keyword.
			sentenceControl.WordSelected += searchControl.SetKeyword;
			mediaPlayerControl.StateChanged += ApplyPlayerStateToControl;
			playMenuItem.Click += (sender, e) => mediaPlayerControl.Play();
			pauseMenuItem.Click += (sender, e) => mediaPlayerControl.Pause();
			voiceControl.Seek += SetCurrentTime;
			sentenceControl.Seek += SetCurrentTime;
			waveformControl.Seek += SetCurrentTime;
			soundPressureControl.Seek += SetCurrentTime;
			spectrumControl.Seek += SetCurrentTime;
		}

		/// <summary>
		/// Applies the saved font and size, then derives the layout file path and the window title.
		/// </summary>
		public MainForm()
		{
			// The InitializeComponent() call is required for Windows Forms designer support.
			InitializeComponent();
			InitializeDockContent();

			this.SuspendLayout();

			// font
			try
			{
				// If the named family is not installed, FontFamily throws ArgumentException; it is
				// swallowed below, so the form keeps its default font.
				using (FontFamily family = new FontFamily(Properties.Settings.Default.fontFamily))
				{
					// By name: Mono's Font keeps the family, which is disposed right after.
					this.Font = new Font(family.Name, this.Font.Size);
				}
			}
			catch (ArgumentException)
			{

			}
			// The strips get the form's font explicitly; the same font is later given to the dock
			// tab skins in OnShown.
			menu.Font = this.Font;
			statusBar.Font = this.Font;
			standardToolBar.Font = this.Font;

			// size
			Size = Properties.Settings.Default.formSize;

			this.ResumeLayout(false);

			var assembly = typeof(Program).Assembly;
			var assemblyName = assembly.GetName();
			var assemblyDirectory = System.IO.Path.GetDirectoryName(assembly.Location);
			// The layout file sits beside the executable, with the path joined by a backslash.
			layoutFile = assemblyDirectory + @"\layout.config";

			var version = assemblyName.Version;
			this.Text = string.Format("{0} {1}.{2}", assemblyName.Name, version.Major, version.Minor);
		}

		/// <summary>
		/// The theme and float window factory are set before any content is shown or loaded, so
		/// restored panels use them.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			ThemeBase theme = new VS2005Theme();
			theme.ApplyTo(menu);
			theme.ApplyTo(statusBar);
			theme.ApplyTo(standardToolBar);
			dockPanel.Theme = theme;
			dockPanel.Theme.Skin.DockPaneStripSkin.TextFont = this.Font;
			dockPanel.Theme.Skin.AutoHideStripSkin.TextFont = this.Font;

			// float window
			dockPanel.Theme.Extender.FloatWindowFactory = new CustomFloatWindowFactory();

			if (File.Exists(layoutFile))
			{
				// GetDockContent maps each saved persist string back to the existing panel
				// instance.
				DeserializeDockContent deserializeContent = new DeserializeDockContent(GetDockContent);
				dockPanel.LoadFromXml(layoutFile, deserializeContent);
			}
			else
			{
				dockPanel.SuspendLayout();

				// Default layout: the media player takes 20% on the right of the waveform pane,
				// and spectrum splits off the bottom half of that pane. Sound pressure then splits
				// off below it and is hidden at once, so it can be reopened from the View menu
				// without being placed again.
				voiceControl.Show(dockPanel, DockState.DockTop);
				fileControl.Show(dockPanel, DockState.DockLeft);
				searchControl.Show(dockPanel, DockState.DockRight);
				sentenceControlContainer.Show(dockPanel, DockState.Document);
				waveformControl.Show(dockPanel, DockState.DockBottom);
				mediaPlayerControl.Show(waveformControl.Pane, DockAlignment.Right, 0.2);
				spectrumControl.Show(waveformControl.Pane, DockAlignment.Bottom, 0.5);
				soundPressureControl.Show(waveformControl.Pane, DockAlignment.Bottom, 0.5);
				soundPressureControl.Hide();

				dockPanel.ResumeLayout(false);
				dockPanel.PerformLayout();
			}

			// Runs after the layout step, whichever branch placed the sentence container.
			sentenceControl.InitDocument();

			fileControl.SetColumn(Properties.Settings.Default.fileListWidths, Properties.Settings.Default.fileListIndices);
			voiceControl.SetColumn(Properties.Settings.Default.voiceListWidths, Properties.Settings.Default.voiceListIndices);

			// On first run the user is asked for a configuration file. A chosen path is stored in
			// settings and written out by Save in OnFormClosing.
			if (Properties.Settings.Default.configFile == String.Empty)
			{
				SetupConfigurationFile();
			}

			InitializeEvent();

			// start reporting playback time
			ReportPlayback();
		}

		/// <summary>
		/// Saves window geometry, list columns and dock layout so the constructor and OnShown can
		/// restore them.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);

			// When maximized or minimized, RestoreBounds holds the normal size and location. In
			// the normal state the location is already kept in settings by the data binding set up
			// in InitializeComponent.
			if (this.WindowState != FormWindowState.Normal)
			{
				Properties.Settings.Default.formSize = this.RestoreBounds.Size;
				Properties.Settings.Default.formLocation = this.RestoreBounds.Location;
			}
			else
			{
				Properties.Settings.Default.formSize = this.Size;
			}

			string widths, indices;

			fileControl.GetColumn(out widths, out indices);
			Properties.Settings.Default.fileListWidths = widths;
			Properties.Settings.Default.fileListIndices = indices;

			voiceControl.GetColumn(out widths, out indices);
			Properties.Settings.Default.voiceListWidths = widths;
			Properties.Settings.Default.voiceListIndices = indices;

			Properties.Settings.Default.Save();

			dockPanel.SaveAsXml(this.layoutFile, Encoding.UTF8);
		}


		/// <summary>
		/// KeyPreview is set in InitializeComponent, so the form sees the media play/pause key
		/// before the focused panel does. The key acts like a click on the toolbar button.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (e == null)
				return;

			var key = e.KeyData;
			if (key == Keys.MediaPlayPause)
			{
				playPauseButton.PerformClick();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Reselecting the voice that is already loaded only seeks. Otherwise the voice is opened
		/// at its offset and each view is refreshed. An Offset of 12.5 becomes a 12.5-second
		/// TimeSpan.
		/// </summary>
		async void ChangeVoice(object sender, VoiceEventArgs e)
		{
			var voice = e.Voice;
			var offset = TimeSpan.FromSeconds(e.Offset);

			if (voiceControl.HasEqual(voice))
			{
				// A null sender differs from every target, so this seek reaches the player and all
				// the views.
				SetCurrentTime(null, new TimeEventArgs(offset));
				return;
			}

			mediaPlayerControl.OpenURL(voice.Path);
			mediaPlayerControl.CurrentTime = offset;

			string title = voice.Title;
			// An empty title falls back to the file name; a path ending in "talk.wav" shows
			// "talk".
			if (title == string.Empty)
			{
				title = Path.GetFileNameWithoutExtension(voice.Path);
			}
			titleLabel.Text = title;
			// The total time is read after OpenURL, and the same duration is passed to each
			// analysis view below. Those views are awaited one after another, and the word lists
			// fill last.
			var duration = mediaPlayerControl.TotalTime;
			timeLabel.SetTotalTime(duration);

			// waveform
			await waveformControl.Update(voice, duration);

			// sound pressure
			await soundPressureControl.Update(voice, duration);

			// spectrum
			await spectrumControl.Update(voice, duration);

			// voice, sentence
			voiceControl.UpdateList(voice.Path, voice.Words);
			sentenceControl.UpdateDocument(voice.Words);
		}

		/// <summary>
		/// Refreshes the word list and sentence view only if the changed voice is the one currently
		/// loaded.
		/// </summary>
		void UpdateVoice(object sender, VoiceEventArgs e)
		{
			var voice = e.Voice;
			if (voiceControl.HasEqual(voice))
			{
				// voice, sentence
				var words = voice.Words;
				voiceControl.UpdateList(voice.Path, words);
				sentenceControl.UpdateDocument(words);
			}
		}

		/// <summary>
		/// When the loaded voice is removed from the file list, the player is closed and every view
		/// is cleared, with zero duration and no voice.
		/// </summary>
		async void RemoveVoice(object sender, VoiceEventArgs e)
		{
			if (voiceControl.HasEqual(e.Voice))
			{
				mediaPlayerControl.ClosePlayer();
				titleLabel.Text = string.Empty;
				timeLabel.SetTotalTime(TimeSpan.Zero);
				await waveformControl.Update(null, TimeSpan.Zero);
				await soundPressureControl.Update(null, TimeSpan.Zero);
				await spectrumControl.Update(null, TimeSpan.Zero);
				voiceControl.ClearList();
				sentenceControl.ClearDocument();
			}
		}

		/// <summary>
		/// Sends a time to every view except the one that raised it, so no view gets its own seek
		/// back. It is called from UI events and from the ReportPlayback loop with sender this. In
		/// the loop case the player is the source and is not set again.
		/// </summary>
		void SetCurrentTime(object sender, TimeEventArgs e)
		{
			var time = e.Time;

			if (sender != this)
			{
				mediaPlayerControl.CurrentTime = time;
			}

			if (sender != sentenceControl)
			{
				sentenceControl.HighlightWord(time);
			}

			if (sender != waveformControl)
			{
				waveformControl.SetCurrentTime(time);
			}

			if (sender != soundPressureControl)
			{
				soundPressureControl.SetCurrentTime(time);
			}

			if (sender != spectrumControl)
			{
				spectrumControl.SetCurrentTime(time);
			}

			if (sender != timeLabel)
			{
				timeLabel.SetCurrentTime(time);
			}
		}

		/// <summary>
		/// Searches all voices in the file list and highlights the same keyword in the sentence
		/// view.
		/// </summary>
		void SearchKeyword(object sender, KeywordEventArgs e)
		{
			var keyword = e.Keyword;
			var voices = fileControl.GetVoices();
			searchControl.SearchKeyword(voices, keyword);
			sentenceControl.HighlightKeyword(keyword);
		}

		/// <summary>
		/// Keeps the toolbar toggle in step with the player. Checked decides in ClickMenuItem
		/// whether the next click pauses or plays.
		/// </summary>
		void ApplyPlayerStateToControl(object sender, MediaEventArgs e)
		{
			playerState = e.PlayerState;

			switch (e.PlayerState)
			{
				case MediaPlayer.State.Started:
					playPauseButton.Text = "&PAUSE";
					playPauseButton.Checked = true;
					break;
				case MediaPlayer.State.Paused:
				case MediaPlayer.State.Ended:
					playPauseButton.Text = "&PLAY";
					playPauseButton.Checked = false;
					break;
				// Other states leave the button unchanged.
				default:
					// do nothing
					break;
			}
		}

		/// <summary>
		/// Polls the player on a thread-pool thread about 20 times a second until the player
		/// control is disposed. While playing it pushes the current time. The started flag makes
		/// the end of playback push TotalTime once, and not while the state stays Ended.
		/// </summary>
		void ReportPlayback()
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				bool started = false;

				while (!mediaPlayerControl.IsDisposed)
				{
					if (playerState ==  MediaPlayer.State.Started)
					{
						started = true;
						var time = mediaPlayerControl.CurrentTime;
						SetCurrentTime(this, new TimeEventArgs(time));
					}
					else if (started && playerState == MediaPlayer.State.Ended)
					{
						started = false;
						var time = mediaPlayerControl.TotalTime;
						SetCurrentTime(this, new TimeEventArgs(time));
					}

					Thread.Sleep(50);
				}
			});
		}

		/// <summary>
		/// Persist strings are the panels' full type names. The sentence wrapper is a plain
		/// DockContent, so it is saved under the library type name. Any other string yields null.
		/// </summary>
		IDockContent GetDockContent(string persistString)
		{
			switch (persistString)
			{
				case "WeifenLuo.WinFormsUI.Docking.DockContent":
					return sentenceControlContainer;
				case "Taldanor.FileControl":
					return fileControl;
				case "Taldanor.VoiceControl":
					return voiceControl;
				case "Taldanor.SearchControl":
					return searchControl;
				case "Taldanor.MediaPlayerControl":
					return mediaPlayerControl;
				case "Taldanor.WaveformControl":
					return waveformControl;
				case "Taldanor.SoundPressureControl":
					return soundPressureControl;
				case "Taldanor.SpectrumControl":
					return spectrumControl;
				default:
					return null;
			}
		}

		/// <summary>
		/// Shows the panel picked in the View menu. A panel in an auto-hide state is slid out and
		/// activated as well, since Show alone does not do that.
		/// </summary>
		void ShowDockContent(object sender, EventArgs e)
		{
			DockContent content;

			if (sender == fileControlMenuItem)
			{
				content = fileControl;
			}
			else if (sender == voiceControlMenuItem)
			{
				content = voiceControl;
			}
			else if (sender == sentenceControlMenuItem)
			{
				content = sentenceControlContainer;
			}
			else if (sender == searchControlMenuItem)
			{
				content = searchControl;
			}
			else if (sender == mediaPlayerControlMenuItem)
			{
				content = mediaPlayerControl;
			}
			else if (sender == waveformControlMenuItem)
			{
				content = waveformControl;
			}
			else if (sender == soundPressureControlMenuItem)
			{
				content = soundPressureControl;
			}
			else if (sender == spectrumControlMenuItem)
			{
				content = spectrumControl;
			}
			else
			{
				return;
			}

			content.Show();
			if (content.DockState == DockState.DockTopAutoHide
				|| content.DockState == DockState.DockLeftAutoHide
				|| content.DockState == DockState.DockRightAutoHide
				|| content.DockState == DockState.DockBottomAutoHide)
			{
				content.DockPanel.ActiveAutoHideContent = content;
				content.Activate();
			}
		}

		/// <summary>
		/// A restart is offered only when a different file was chosen.
		/// </summary>
		void ChangeConfigurationFile(object sender, EventArgs e)
		{
			if (SetupConfigurationFile())
				if (DialogResult.Yes == MessageBox.Show("Changes are applied after restart. Click yes to restart now.", string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
				{
					Application.Restart();
				}
		}

		/// <summary>
		/// Returns true only when the user confirms a file different from the stored path. With no
		/// stored path the dialog starts in the "model" folder beside the executable if it exists,
		/// or else in the executable's folder. That start path ends in a backslash, so GetFileName
		/// yields an empty file name.
		/// </summary>
		static bool SetupConfigurationFile()
		{
			string initialPath = Properties.Settings.Default.configFile;
			if (initialPath == string.Empty)
			{
				var assemblyDirectory = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
				if (Directory.Exists(assemblyDirectory + @"\model\"))
				{
					initialPath = assemblyDirectory + @"\model\";
				}
				else
				{
					initialPath = assemblyDirectory + @"\";
				}
			}

			using (var dialog = new OpenFileDialog())
			{
				dialog.Title = "Open configuration file";
				dialog.InitialDirectory = Path.GetDirectoryName(initialPath);
				dialog.FileName = Path.GetFileName(initialPath);
				dialog.Filter = "Julius configuration file (*.jconf)|*.jconf";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					if (initialPath != dialog.FileName)
					{
						Properties.Settings.Default.configFile = dialog.FileName;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Toolbar buttons reuse the menu items' handlers, so each action is wired in one place.
		/// </summary>
		void ClickMenuItem(object sender, EventArgs e)
		{
			if (sender == addButton)
			{
				addMenuItem.PerformClick();
			}
			else if (sender == playPauseButton)
			{
				if (playPauseButton.Checked)
				{
					pauseMenuItem.PerformClick();
				}
				else
				{
					playMenuItem.PerformClick();
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		void InitializeComponent()
		{
			this.dockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.timeLabel = new Taldanor.TimeLabel();
			this.titleLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.standardToolBar = new System.Windows.Forms.ToolStrip();
			this.addButton = new System.Windows.Forms.ToolStripButton();
			this.standardSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.playPauseButton = new System.Windows.Forms.ToolStripButton();
			this.menu = new System.Windows.Forms.MenuStrip();
			this.fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.addMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.playbackMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.playMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pauseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.voiceControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.sentenceControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.searchControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.waveformControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.soundPressureControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.spectrumControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mediaPlayerControlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.configFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.windowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.floatMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.dockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.autoHideMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.hideMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.windowSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.resetWindowLayoutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusBar.SuspendLayout();
			this.standardToolBar.SuspendLayout();
			this.menu.SuspendLayout();
			this.SuspendLayout();
			// 
			// dockPanel
			// 
			this.dockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dockPanel.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingWindow;
			this.dockPanel.Location = new System.Drawing.Point(0, 49);
			this.dockPanel.Name = "dockPanel";
			this.dockPanel.Size = new System.Drawing.Size(584, 290);
			this.dockPanel.TabIndex = 2;
			// 
			// statusBar
			// 
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.timeLabel,
            this.titleLabel});
			this.statusBar.Location = new System.Drawing.Point(0, 339);
			this.statusBar.Name = "statusBar";
			this.statusBar.ShowItemToolTips = true;
			this.statusBar.Size = new System.Drawing.Size(584, 22);
			this.statusBar.TabIndex = 3;
			// 
			// timeLabel
			// 
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Size = new System.Drawing.Size(90, 17);
			this.timeLabel.Text = "0:00:00 / 0:00:00";
			// 
			// titleLabel
			// 
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(0, 17);
			// 
			// standardToolBar
			// 
			this.standardToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addButton,
            this.standardSeparator1,
            this.playPauseButton});
			this.standardToolBar.Location = new System.Drawing.Point(0, 24);
			this.standardToolBar.Name = "standardToolBar";
			this.standardToolBar.Size = new System.Drawing.Size(584, 25);
			this.standardToolBar.TabIndex = 1;
			this.standardToolBar.Text = "standardToolBar";
			// 
			// addButton
			// 
			this.addButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.addButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(33, 22);
			this.addButton.Text = "A&dd";
			// 
			// standardSeparator1
			// 
			this.standardSeparator1.Name = "standardSeparator1";
			this.standardSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// playPauseButton
			// 
			this.playPauseButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.playPauseButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.playPauseButton.Name = "playPauseButton";
			this.playPauseButton.Size = new System.Drawing.Size(38, 22);
			this.playPauseButton.Text = "&PLAY";
			// 
			// menu
			// 
			this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.playbackMenuItem,
            this.viewMenuItem,
            this.settingsMenuItem,
            this.windowMenuItem});
			this.menu.Location = new System.Drawing.Point(0, 0);
			this.menu.Name = "menu";
			this.menu.Size = new System.Drawing.Size(584, 24);
			this.menu.TabIndex = 0;
			this.menu.Text = "menu";
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addMenuItem,
            this.fileSeparator1,
            this.exitMenuItem});
			this.fileMenuItem.Name = "fileMenuItem";
			this.fileMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileMenuItem.Text = "&File";
			// 
			// addMenuItem
			// 
			this.addMenuItem.Name = "addMenuItem";
			this.addMenuItem.ShortcutKeys = System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Alt;
			this.addMenuItem.Size = new System.Drawing.Size(143, 22);
			this.addMenuItem.Text = "A&dd...";
			// 
			// fileSeparator1
			// 
			this.fileSeparator1.Name = "fileSeparator1";
			this.fileSeparator1.Size = new System.Drawing.Size(140, 6);
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Name = "exitMenuItem";
			this.exitMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Alt;
			this.exitMenuItem.Size = new System.Drawing.Size(143, 22);
			this.exitMenuItem.Text = "E&xit";
			// 
			// playbackMenuItem
			// 
			this.playbackMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.playMenuItem,
            this.pauseMenuItem});
			this.playbackMenuItem.Name = "playbackMenuItem";
			this.playbackMenuItem.Size = new System.Drawing.Size(66, 20);
			this.playbackMenuItem.Text = "&Playback";
			// 
			// playMenuItem
			// 
			this.playMenuItem.Name = "playMenuItem";
			this.playMenuItem.Size = new System.Drawing.Size(105, 22);
			this.playMenuItem.Text = "P&lay";
			// 
			// pauseMenuItem
			// 
			this.pauseMenuItem.Name = "pauseMenuItem";
			this.pauseMenuItem.Size = new System.Drawing.Size(105, 22);
			this.pauseMenuItem.Text = "&Pause";
			// 
			// viewMenuItem
			// 
			this.viewMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileControlMenuItem,
            this.voiceControlMenuItem,
            this.sentenceControlMenuItem,
            this.searchControlMenuItem,
            this.viewSeparator1,
            this.waveformControlMenuItem,
            this.soundPressureControlMenuItem,
            this.spectrumControlMenuItem,
            this.mediaPlayerControlMenuItem});
			this.viewMenuItem.Name = "viewMenuItem";
			this.viewMenuItem.Size = new System.Drawing.Size(44, 20);
			this.viewMenuItem.Text = "&View";
			// 
			// fileControlMenuItem
			// 
			this.fileControlMenuItem.Name = "fileControlMenuItem";
			this.fileControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.fileControlMenuItem.Text = "&File";
			// 
			// voiceControlMenuItem
			// 
			this.voiceControlMenuItem.Name = "voiceControlMenuItem";
			this.voiceControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.voiceControlMenuItem.Text = "&Voice";
			// 
			// sentenceControlMenuItem
			// 
			this.sentenceControlMenuItem.Name = "sentenceControlMenuItem";
			this.sentenceControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.sentenceControlMenuItem.Text = "Sentenc&e";
			// 
			// searchControlMenuItem
			// 
			this.searchControlMenuItem.Name = "searchControlMenuItem";
			this.searchControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.searchControlMenuItem.Text = "Searc&h";
			// 
			// viewSeparator1
			// 
			this.viewSeparator1.Name = "viewSeparator1";
			this.viewSeparator1.Size = new System.Drawing.Size(152, 6);
			// 
			// waveformControlMenuItem
			// 
			this.waveformControlMenuItem.Name = "waveformControlMenuItem";
			this.waveformControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.waveformControlMenuItem.Text = "&Waveform";
			// 
			// soundPressureControlMenuItem
			// 
			this.soundPressureControlMenuItem.Name = "soundPressureControlMenuItem";
			this.soundPressureControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.soundPressureControlMenuItem.Text = "Sound &Pressure";
			// 
			// spectrumControlMenuItem
			// 
			this.spectrumControlMenuItem.Name = "spectrumControlMenuItem";
			this.spectrumControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.spectrumControlMenuItem.Text = "Spectru&m";
			// 
			// mediaPlayerControlMenuItem
			// 
			this.mediaPlayerControlMenuItem.Name = "mediaPlayerControlMenuItem";
			this.mediaPlayerControlMenuItem.Size = new System.Drawing.Size(155, 22);
			this.mediaPlayerControlMenuItem.Text = "Vide&o";
			// 
			// settingsMenuItem
			// 
			this.settingsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configFileMenuItem});
			this.settingsMenuItem.Name = "settingsMenuItem";
			this.settingsMenuItem.Size = new System.Drawing.Size(61, 20);
			this.settingsMenuItem.Text = "Se&ttings";
			// 
			// configFileMenuItem
			// 
			this.configFileMenuItem.Name = "configFileMenuItem";
			this.configFileMenuItem.Size = new System.Drawing.Size(175, 22);
			this.configFileMenuItem.Text = "&Configuration file...";
			// 
			// windowMenuItem
			// 
			this.windowMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.floatMenuItem,
            this.dockMenuItem,
            this.autoHideMenuItem,
            this.hideMenuItem,
            this.windowSeparator1,
            this.resetWindowLayoutMenuItem});
			this.windowMenuItem.Name = "windowMenuItem";
			this.windowMenuItem.Size = new System.Drawing.Size(63, 20);
			this.windowMenuItem.Text = "&Window";
			this.windowMenuItem.Visible = false;
			// 
			// floatMenuItem
			// 
			this.floatMenuItem.Name = "floatMenuItem";
			this.floatMenuItem.Size = new System.Drawing.Size(188, 22);
			this.floatMenuItem.Text = "&Float";
			// 
			// dockMenuItem
			// 
			this.dockMenuItem.Name = "dockMenuItem";
			this.dockMenuItem.Size = new System.Drawing.Size(188, 22);
			this.dockMenuItem.Text = "Doc&k";
			// 
			// autoHideMenuItem
			// 
			this.autoHideMenuItem.Name = "autoHideMenuItem";
			this.autoHideMenuItem.Size = new System.Drawing.Size(188, 22);
			this.autoHideMenuItem.Text = "&Auto Hide";
			// 
			// hideMenuItem
			// 
			this.hideMenuItem.Name = "hideMenuItem";
			this.hideMenuItem.Size = new System.Drawing.Size(188, 22);
			this.hideMenuItem.Text = "&Hide";
			// 
			// windowSeparator1
			// 
			this.windowSeparator1.Name = "windowSeparator1";
			this.windowSeparator1.Size = new System.Drawing.Size(185, 6);
			// 
			// resetWindowLayoutMenuItem
			// 
			this.resetWindowLayoutMenuItem.Name = "resetWindowLayoutMenuItem";
			this.resetWindowLayoutMenuItem.Size = new System.Drawing.Size(188, 22);
			this.resetWindowLayoutMenuItem.Text = "&Reset Window Layout";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(584, 361);
			this.Controls.Add(this.dockPanel);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.standardToolBar);
			this.Controls.Add(this.menu);
			this.DataBindings.Add(new System.Windows.Forms.Binding("Location", global::Taldanor.Properties.Settings.Default, "formLocation", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.KeyPreview = true;
			this.Location = global::Taldanor.Properties.Settings.Default.formLocation;
			this.MainMenuStrip = this.menu;
			this.MinimumSize = new System.Drawing.Size(300, 100);
			this.Name = "MainForm";
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.standardToolBar.ResumeLayout(false);
			this.standardToolBar.PerformLayout();
			this.menu.ResumeLayout(false);
			this.menu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private DockPanel dockPanel;
		private StatusStrip statusBar;
		private TimeLabel timeLabel;
		private ToolStripStatusLabel titleLabel;
		private ToolStrip standardToolBar;
		private ToolStripButton addButton;
		private ToolStripSeparator standardSeparator1;
		private ToolStripButton playPauseButton;
		private MenuStrip menu;
		private ToolStripMenuItem fileMenuItem;
		private ToolStripMenuItem addMenuItem;
		private ToolStripSeparator fileSeparator1;
		private ToolStripMenuItem exitMenuItem;
		private ToolStripMenuItem playbackMenuItem;
		private ToolStripMenuItem playMenuItem;
		private ToolStripMenuItem pauseMenuItem;
		private ToolStripMenuItem viewMenuItem;
		private ToolStripMenuItem fileControlMenuItem;
		private ToolStripMenuItem voiceControlMenuItem;
		private ToolStripMenuItem sentenceControlMenuItem;
		private ToolStripMenuItem searchControlMenuItem;
		private ToolStripSeparator viewSeparator1;
		private ToolStripMenuItem waveformControlMenuItem;
		private ToolStripMenuItem soundPressureControlMenuItem;
		private ToolStripMenuItem spectrumControlMenuItem;
		private ToolStripMenuItem mediaPlayerControlMenuItem;
		private ToolStripMenuItem settingsMenuItem;
		private ToolStripMenuItem configFileMenuItem;
		private ToolStripMenuItem windowMenuItem;
		private ToolStripMenuItem floatMenuItem;
		private ToolStripMenuItem dockMenuItem;
		private ToolStripMenuItem autoHideMenuItem;
		private ToolStripMenuItem hideMenuItem;
		private ToolStripSeparator windowSeparator1;
		private ToolStripMenuItem resetWindowLayoutMenuItem;
		#endregion

	}
}
