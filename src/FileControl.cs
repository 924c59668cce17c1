/*
 * Keeps the user's recordings as Voice rows in a FileListView, stores them in the fileList setting
 * and recognizes every row that has no words yet. AddFiles and RestoreList both add rows and then
 * call SaveList and RecognizeVoices. RecognizeVoices runs a single loop, guarded by the
 * recognizing flag, that makes the Recognizer on first need, caches each result in a file named by
 * the voice's hash and raises VoiceUpdated. RemoveSelectedFiles cancels the running recognition
 * through the shared CancellationTokenSource when it removes the voice in progress. ReportProgress
 * posts progress to the list with BeginInvoke, because it may be raised off the UI thread.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Taldanor {
	/// <summary>
	/// The File pane: the recordings the user added, recognized one at a time in the background
	/// and kept between runs.
	/// </summary>
	class FileControl : DockContent
	{
		System.ComponentModel.IContainer components;
		FileListView listView;
		System.Windows.Forms.ContextMenuStrip contextMenu;
		System.Windows.Forms.ToolStripMenuItem removeMenuItem;

		/// <summary>
		/// Made on first need and then kept for every later voice; Updating is subscribed once,
		/// when it is made.
		/// </summary>
		Recognizer recognizer;
		/// <summary>
		/// True while the RecognizeVoices loop runs, so a second call returns at once and the
		/// running loop picks up rows added meanwhile.
		/// </summary>
		bool recognizing;
		/// <summary>
		/// Set by any exception in the loop; from then on RecognizeVoices does nothing for the life
		/// of this pane.
		/// </summary>
		bool recognizerFailed;
		/// <summary>
		/// The voice in progress and the source that cancels it; RemoveSelectedFiles compares each
		/// removed row against this voice.
		/// </summary>
		Voice recognizingVoice;
		CancellationTokenSource cancellation;

		public event EventHandler<VoiceEventArgs> VoiceSelected;
		public event EventHandler<VoiceEventArgs> VoiceUpdated;
		public event EventHandler<VoiceEventArgs> VoiceRemoved;

		/// <summary>
		/// Each column's Tag is the comparer data type that FileListView.SortColumn reads. The
		/// columns follow the subitem order AddVoice builds: title, duration, progress.
		/// </summary>
		public FileControl()
		{
			InitializeComponent();
			var columns = listView.Columns;
			columns.Add("Title", 160).Tag = ListViewItemComparer.DataType.String;
			columns.Add("Duration", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.TimeSpan;
			columns.Add("Progress", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.Percent;
			// RestoreList is async void and returns at its first await, so the constructor can end
			// before every saved row is back.
			RestoreList();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The context menu is not a child of the pane, so it would not take the pane's font by
			// itself.
			contextMenu.Font = this.Font;
		}

		public Voice[] GetVoices()
		{
			return listView.GetVoices();
		}

		public void AddFiles(object sender, EventArgs e)
		{
			using (var dialog = new OpenFileDialog()) {
				dialog.Title = "Add files";
				dialog.Multiselect = true;
				if (dialog.ShowDialog() == DialogResult.OK)
					AddFiles(dialog.FileNames);
			}
		}

		/// <summary>
		/// A path already listed is skipped, and this includes repeats within the same call, since
		/// each voice is added before the next check. A file that Voice.Create rejects with
		/// FormatException or FileNotFoundException is reported and skipped; other exceptions are
		/// not caught here. The list is saved, and recognition started, even when nothing was
		/// added.
		/// </summary>
		public async void AddFiles(string[] paths)
		{
			foreach (var path in paths) {
				if (listView.GetVoices().Any(x => x.Path == path))
					continue;
				Voice voice;
				try {
					voice = await Voice.Create(path);
				} catch (Exception x) when (x is FormatException || x is FileNotFoundException) {
					MessageBox.Show(string.Format("{0}\n{1}", path, x.Message), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
					continue;
				}
				listView.AddVoice(voice);
			}
			SaveList();
			RecognizeVoices();
		}

		/// <summary>
		/// Brings back the list kept in the settings; recognized words come from the cache, and a
		/// file gone since is dropped.
		/// </summary>
		async void RestoreList()
		{
			// fileList has no default value, so it is null until a list has been saved once.
			var list = Properties.Settings.Default.fileList;
			if (list == null)
				return;
			foreach (var line in list.Cast<string>().ToArray()) {
				var fields = line.Split('\t');
				Voice voice;
				try {
					// Only a missing file drops a line; a line with fewer than five fields or
					// ticks that don't parse is not caught here.
					voice = await Voice.Create(fields[0], fields[1], TimeSpan.FromTicks(long.Parse(fields[2])), new DateTime(long.Parse(fields[3])), fields[4]);
				} catch (FileNotFoundException) {
					continue;
				}
				var wordsPath = GetWordsPath(voice);
				// Words cached by an earlier run are loaded, so the row shows 100% and
				// RecognizeVoices passes it by.
				if (File.Exists(wordsPath))
					voice.Words = FileListView.LoadWords(wordsPath);
				listView.AddVoice(voice);
			}
			// Saving again leaves out the lines whose files were not found.
			SaveList();
			RecognizeVoices();
		}

		/// <summary>
		/// Only replaces the in-memory setting; the list lasts between runs once the settings are
		/// saved.
		/// </summary>
		void SaveList()
		{
			var list = new StringCollection();
			foreach (var voice in listView.GetVoices())
				list.Add(string.Join("\t", voice.Path, voice.Hash, voice.Duration.Ticks, voice.Modified.Ticks, voice.Title));
			Properties.Settings.Default.fileList = list;
		}

		/// <summary>
		/// The file is named by the content hash, so the same recording under another path reuses
		/// its words; for example, a hash abc gives cache\abc.tsv in the program's folder.
		/// </summary>
		static string GetWordsPath(Voice voice)
		{
			var dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			// Kept by the content hash, beside the waveform cache.
			return string.Format(@"{0}\cache\{1}.tsv", dir, voice.Hash);
		}

		/// <summary>
		/// Recognizes the listed voices without words, one at a time, until none is left.
		/// </summary>
		async void RecognizeVoices()
		{
			if (recognizing || recognizerFailed)
				return;
			recognizing = true;
			try {
				Voice voice;
				// The next voice is looked up afresh on each round, so rows added or removed
				// during an await are seen. The loop ends when every row has words.
				while ((voice = listView.GetVoices().FirstOrDefault(x => x.Words == null)) != null) {
					if (recognizer == null) {
						var configFile = Properties.Settings.Default.configFile;
						// The recognizer is built on a pool thread, so the UI thread keeps running
						// while it loads.
						recognizer = await Task.Run(() => new Recognizer(configFile));
						recognizer.Updating += ReportProgress;
					}
					recognizingVoice = voice;
					// A new source is made for each voice, so a cancel stops only the voice that
					// was current.
					cancellation = new CancellationTokenSource();
					var token = cancellation.Token;
					var words = await Task.Run(() => recognizer.Recognize(voice, token));
					recognizingVoice = null;
					// Null means the voice was removed while it was recognized.
					if (words == null)
						continue;
					var wordsPath = GetWordsPath(voice);
					Directory.CreateDirectory(Path.GetDirectoryName(wordsPath));
					await FileListView.SaveWords(words, wordsPath);
					// Words are set only after the cache file is written. If the write throws, the
					// catch below turns recognition off.
					voice.Words = words;
					// Raised on the UI thread, since the awaits resume there.
					if (VoiceUpdated != null)
						VoiceUpdated(this, new VoiceEventArgs(voice));
				}
			} catch (Exception x) {
				// Reported once; the rows stay unrecognized.
				recognizerFailed = true;
				MessageBox.Show(string.Format("Recognition is not available.\n{0}", x.Message), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
			} finally {
				// Clearing the flag lets a later AddFiles start the loop again, unless recognition
				// has failed.
				recognizing = false;
			}
		}

		/// <summary>
		/// The sender is the voice being recognized, and e.Progress runs from 0 to 1. A row removed
		/// by then is ignored by SetProgress.
		/// </summary>
		void ReportProgress(object sender, Speech.ProgressEventArgs e)
		{
			// A pane never shown has no window to show the progress in.
			if (IsDisposed || !IsHandleCreated)
				return;
			BeginInvoke(new MethodInvoker(() => listView.SetProgress((Voice)sender, e.Progress)));
		}

		void RemoveSelectedFiles()
		{
			// The selection is copied, because removing items changes SelectedItems while it is
			// looped over.
			foreach (var item in listView.SelectedItems.Cast<ListViewItem>().ToArray()) {
				var voice = (Voice)item.Tag;
				listView.Items.Remove(item);
				if (voice == recognizingVoice)
					cancellation.Cancel();
				if (VoiceRemoved != null)
					VoiceRemoved(this, new VoiceEventArgs(voice));
			}
			SaveList();
		}

		void HandleKeyDown(object sender, KeyEventArgs e)
		{
			if (e == null)
				return;
			if (e.KeyData == Keys.Delete) {
				RemoveSelectedFiles();
				e.Handled = true;
			}
		}

		void RaiseVoiceSelectedEvent(object sender, EventArgs e)
		{
			// Only the first selected row is reported when several are selected.
			var voice = (Voice)listView.SelectedItems[0].Tag;
			if (VoiceSelected != null)
				VoiceSelected(this, new VoiceEventArgs(voice));
		}

		void SortLists(object sender, ColumnClickEventArgs e)
		{
			listView.SortColumn(e.Column);
		}

		public void SetColumn(string width, string index)
		{
			listView.SetColumn(width, index);
		}

		public void GetColumn(out string width, out string index)
		{
			listView.GetColumn(out width, out index);
		}

		/// <summary>
		/// Hides the menu when no row is selected.
		/// </summary>
		void CancelContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (listView.SelectedItems.Count == 0)
				e.Cancel = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				// Stops a recognition in progress, so the pool task ends early.
				if (cancellation != null)
					cancellation.Cancel();
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The list fills the pane. Its ColumnClick, ItemActivate and KeyDown go to SortLists,
		/// RaiseVoiceSelectedEvent and HandleKeyDown, and the menu's single item removes the
		/// selected rows.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.listView = new FileListView();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.removeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.AllowColumnReorder = true;
			this.listView.ContextMenuStrip = this.contextMenu;
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(284, 261);
			this.listView.TabIndex = 0;
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.SortLists);
			this.listView.ItemActivate += new System.EventHandler(this.RaiseVoiceSelectedEvent);
			this.listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.removeMenuItem});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(164, 26);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.CancelContextMenuOpening);
			// 
			// removeMenuItem
			// 
			this.removeMenuItem.Name = "removeMenuItem";
			this.removeMenuItem.Size = new System.Drawing.Size(163, 22);
			this.removeMenuItem.Text = "remove";
			this.removeMenuItem.Click += (sender, e) => RemoveSelectedFiles();
			// 
			// FileControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 261);
			this.Controls.Add(this.listView);
			this.Name = "FileControl";
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
