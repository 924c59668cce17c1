/*
 * Dockable panel that lists the Word entries of one voice, one row per word with its timing and
 * measurements. The user can sort by column, select all with Ctrl+A, jump to a word and export.
 * UpdateList and ClearList set the path and word array that the other handlers rely on, and each
 * row's Tag holds its Word. Activating a row raises Seek with that word's offset in seconds. The
 * tool bar button writes all words to a TSV file, and the context menu cuts each selected word's
 * span from the source file into its own 16 kHz 16-bit mono WAV file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Speech;
using WeifenLuo.WinFormsUI.Docking;

namespace Taldanor {
	class VoiceControl : DockContent
	{
		/// <summary>
		/// HRESULT that SaveAsAudio treats as a file name the writer rejects, which triggers a
		/// fallback name.
		/// </summary>
		const int ErrorInvalidName = unchecked((int)0x8007007B);

		string path;
		Word[] words;

		System.ComponentModel.IContainer components;
		FileListView listView;
		System.Windows.Forms.ToolStrip toolBar;
		System.Windows.Forms.ToolStripButton saveTextButton;
		System.Windows.Forms.ContextMenuStrip contextMenu;
		System.Windows.Forms.ToolStripMenuItem saveAudioMenuItem;

		public event EventHandler<TimeEventArgs> Seek;

		public VoiceControl()
		{
			InitializeComponent();
			listView.BeginUpdate();
			var coll = listView.Columns;
			// Each column Tag tells ListViewItemComparer whether to compare that column as double,
			// int or string.
			coll.Add("Offset", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.Double;
			coll.Add("Span", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.Double;
			coll.Add("Word").Tag = ListViewItemComparer.DataType.String;
			coll.Add("Category").Tag = ListViewItemComparer.DataType.String;
			coll.Add("Confidence", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.Double;
			coll.Add("Volume", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.Double;
			coll.Add("F0Mean", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.Int;
			coll.Add("F0Skew", 60, HorizontalAlignment.Right).Tag = ListViewItemComparer.DataType.Double;
			// No sorter at first, so rows stay in word order until a column header is clicked.
			listView.ListViewItemSorter = null;
			listView.EndUpdate();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			toolBar.Font = this.Font;
			contextMenu.Font = this.Font;
		}

		/// <summary>
		/// With words loaded the match is by array reference, so a voice whose Words array was
		/// replaced counts as different; without words the file path decides.
		/// </summary>
		public bool HasEqual(Voice voice)
		{
			if (words != null)
				return words == voice.Words;
			return path == voice.Path;
		}

		public void ClearList()
		{
			path = null;
			words = null;
			listView.BeginUpdate();
			listView.Items.Clear();
			listView.EndUpdate();
			saveTextButton.Enabled = false;
		}

		public void UpdateList(string path, Word[] words)
		{
			this.path = path;
			this.words = words;
			listView.BeginUpdate();
			listView.Items.Clear();
			if (this.words != null) {
				// Rows are built into an array and added with one AddRange inside
				// BeginUpdate/EndUpdate.
				var items = new ListViewItem[this.words.Length];
				for (int i = 0; i < this.words.Length; ++i) {
					var word = this.words[i];
					var subItems = new string[] {
						word.Offset.ToString("0.00"),
						word.Span.ToString("0.00"),
						word.ToString(),
						word.Category.ToString(),
						word.Confidence.ToString("0.0"),
						word.Volume.ToString("0.000"),
						word.F0Mean.ToString(),
						word.F0Skew.ToString("0.00"),
					};
					items[i] = new ListViewItem(subItems);
					items[i].Tag = word;
				}
				listView.Items.AddRange(items);
			}
			listView.EndUpdate();
			// The text export is offered only while a word array is present.
			saveTextButton.Enabled = this.words != null;
		}

		void HandleKeyDown(object sender, KeyEventArgs e)
		{
			if (e == null)
				return;
			var key = e.KeyData;
			if (key == (Keys.A | Keys.Control)) {
				foreach (ListViewItem item in listView.Items)
					item.Selected = true;
				e.Handled = true;
			}
		}

		void RaiseSeekEvent(object sender, EventArgs e)
		{
			// Tag holds the Word set in UpdateList; its offset in seconds becomes the TimeSpan
			// passed to Seek listeners.
			var word = (Word)listView.SelectedItems[0].Tag;
			var offset = word.Offset;
			if (Seek != null)
				Seek(this, new TimeEventArgs(TimeSpan.FromSeconds(offset)));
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

		async void SaveAsText(object sender, EventArgs e)
		{
			using (var dialog = new SaveFileDialog()) {
				dialog.Filter = "TSV files (*.tsv)|*.tsv";
				dialog.FileName = Path.GetFileNameWithoutExtension(path);
				if (dialog.ShowDialog() == DialogResult.OK)
					await FileListView.SaveWords(words, dialog.FileName);
			}
		}

		void SaveAsAudio(object sender, EventArgs e)
		{
			var items = listView.SelectedItems;
			string dir = null;
			using (var dialog = new FolderBrowserDialog()) {
				dialog.Description = "save directory";
				if (dialog.ShowDialog() == DialogResult.OK)
					dir = dialog.SelectedPath;
			}
			if (dir != null) {
				var format = new WaveFormat(1, 16000, 16);
				using (var reader = new MediaReader(path, format)) {
					foreach (ListViewItem item in items) {
						var word = (Word)item.Tag;
						byte[] buffer;
						// One reader serves every selected word, reading only that word's offset
						// and span.
						reader.ReadSamples(out buffer, word.Offset, word.Span);
						MediaWriter writer = null;
						try {
							// Names look like "0012.50 hello.wav" for offset 12.5 and a word whose
							// text is hello.
							writer = new MediaWriter(string.Format("{0}\\{1:0000.00} {2}.wav", dir, word.Offset, word), format);
						} catch (MediaFoundation.Misc.MFException x) {
							// When the word text makes the name invalid, the clip is saved under
							// "InvalidChar" with the same offset prefix; other errors propagate.
							if (x.HResult == ErrorInvalidName) {
								writer = new MediaWriter(string.Format("{0}\\{1:0000.00} {2}.wav", dir, word.Offset, "InvalidChar"), format);
							} else {
								if (writer != null)
									writer.Dispose();
								throw;
							}
						}
						writer.WriteSamples(buffer);
						writer.Dispose();
					}
				}
			}
		}

		void CancelContextMenuOpening(object sender, CancelEventArgs e)
		{
			// Keeps the menu closed without a selection, so its save item is not reachable with no
			// rows selected.
			if (listView.SelectedItems.Count == 0)
				e.Cancel = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the child controls and wires the handlers: header clicks sort, one-click
		/// activation seeks, key presses go to HandleKeyDown, the menu's Opening is vetoed without
		/// a selection, and the two save commands call SaveAsAudio and SaveAsText.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.listView = new FileListView();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.saveAudioMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolBar = new System.Windows.Forms.ToolStrip();
			this.saveTextButton = new System.Windows.Forms.ToolStripButton();
			this.contextMenu.SuspendLayout();
			this.toolBar.SuspendLayout();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.listView.AllowColumnReorder = true;
			this.listView.ContextMenuStrip = this.contextMenu;
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(284, 236);
			this.listView.TabIndex = 0;
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.SortLists);
			this.listView.ItemActivate += new System.EventHandler(this.RaiseSeekEvent);
			this.listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleKeyDown);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.saveAudioMenuItem});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(164, 26);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.CancelContextMenuOpening);
			// 
			// saveAudioMenuItem
			// 
			this.saveAudioMenuItem.Name = "saveAudioMenuItem";
			this.saveAudioMenuItem.Size = new System.Drawing.Size(163, 22);
			this.saveAudioMenuItem.Text = "save as audio file";
			this.saveAudioMenuItem.Click += new System.EventHandler(this.SaveAsAudio);
			// 
			// toolBar
			// 
			this.toolBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.saveTextButton});
			this.toolBar.Location = new System.Drawing.Point(0, 236);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new System.Drawing.Size(284, 25);
			this.toolBar.TabIndex = 1;
			this.toolBar.Text = "toolBar";
			// 
			// saveTextButton
			// 
			this.saveTextButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.saveTextButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveTextButton.Name = "saveTextButton";
			this.saveTextButton.Size = new System.Drawing.Size(90, 22);
			this.saveTextButton.Text = "save as text file";
			this.saveTextButton.ToolTipText = "save as text file";
			this.saveTextButton.Click += new System.EventHandler(this.SaveAsText);
			// 
			// VoiceControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 261);
			this.Controls.Add(this.listView);
			this.Controls.Add(this.toolBar);
			this.Name = "VoiceControl";
			this.contextMenu.ResumeLayout(false);
			this.toolBar.ResumeLayout(false);
			this.toolBar.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	/// <summary>
	/// Carries a Voice and a position for listeners; the one-argument constructor sets the offset
	/// to 0.
	/// </summary>
	class VoiceEventArgs : EventArgs
	{
		Voice voice;
		double offset;

		public Voice Voice {
			get { return voice; }
		}

		public double Offset {
			get { return offset; }
		}

		public VoiceEventArgs(Voice voice)
		{
			this.voice = voice;
			this.offset = 0;
		}

		public VoiceEventArgs(Voice voice, double offset)
		{
			this.voice = voice;
			this.offset = offset;
		}
	}
}
