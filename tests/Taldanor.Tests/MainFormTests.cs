/*
 * Drives the whole MainForm through its private fields and handlers, which TestSupport reaches by
 * reflection, on the shared UI thread. Each test speaks short WAV files into a fresh temp
 * directory that Dispose removes. It then starts the form with Start, which waits for all eight
 * docked panes, and pumps the message loop until recognition, playback or the views catch up. The
 * constructor deletes the saved layout and resets the settings before each test. The last test
 * relies on what a closed form leaves behind for the next Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using static Taldanor.Tests.TestSupport;

namespace Taldanor.Tests
{
	/// <summary>
	/// The program as a user runs it: MainForm with its panes, the File pane's recordings and the
	/// settings kept between runs.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// The layout file, the model and the cache all sit beside the program's assembly, so every
		/// test and run shares them.
		/// </summary>
		static readonly string ExeDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location);
		/// <summary>
		/// A new GUID per instance keeps each test's recordings apart.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "mainform-" + Guid.NewGuid().ToString("N"));

		public MainFormTests()
		{
			Directory.CreateDirectory(dir);
			// Deletes any layout.config an earlier run saved, so the form does not start from it.
			File.Delete(Path.Combine(ExeDirectory, "layout.config"));
			// Reset returns every setting to its default before the one below is set.
			Properties.Settings.Default.Reset();
			// With a configuration file saved, the start does not ask for one.
			Properties.Settings.Default.configFile = Path.Combine(ExeDirectory, "model", "en-us.jconf");
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		static MainForm Start()
		{
			var form = new MainForm();
			form.Show();
			// Eight is the number of panes the form docks; pumping until all are present means the
			// form has finished adding them, within 10 s.
			Pump(() => Field<DockPanel>(form, "dockPanel").Contents.Count == 8, 10);
			return form;
		}

		static string[] Rows(ListView list)
		{
			return list.Items.Cast<ListViewItem>().Select(x => string.Join("|", x.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(y => y.Text))).ToArray();
		}

		/// <summary>Adds the recordings and waits until each is recognized.</summary>
		static FileControl AddRecognized(MainForm form, params string[] paths)
		{
			var files = Field<FileControl>(form, "fileControl");
			files.AddFiles(paths);
			// A path given twice yields one voice, hence Distinct; 60 s allows for recognizing
			// every file.
			Pump(() => files.GetVoices().Length == paths.Distinct().Count() && files.GetVoices().All(x => x.Words != null), 60);
			return files;
		}

		static void Open(FileControl files, int row)
		{
			var list = Field<ListView>(files, "listView");
			// Selects only the given row, then calls the handler the list's selection would, which
			// loads that voice into the other panes.
			list.SelectedItems.Clear();
			list.Items[row].Selected = true;
			Raise(files, "RaiseVoiceSelectedEvent", EventArgs.Empty);
		}

		static ListView Search(MainForm form, string keyword)
		{
			var search = Field<SearchControl>(form, "searchControl");
			// The tests read the result list right after setting the text, so the search is
			// expected to run on the text change itself.
			Field<TextBox>(search, "keywordTextBox").Text = keyword;
			return Field<ListView>(search, "searchResultListView");
		}

		static void Click(SeekControl control, MouseButtons button, double x)
		{
			// x is a fraction of the control's width: 0.5 presses at its middle.
			var e = new MouseEventArgs(button, 1, (int)(control.ClientSize.Width * x), 5, 0);
			// OnMouseDown is protected, so it is fetched from Control by reflection; Invoke still
			// dispatches virtually to the control's override.
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
		}

		[Fact]
		public void ClickingTheWaveformSeeksAndRightClickShowsTenSeconds()
		{
			OnUiThread(() => {
				var path = Speak(Path.Combine(dir, "count.wav"), "one two three four five six seven eight nine ten");
				using (var form = Start()) {
					Open(AddRecognized(form, path), 0);
					var player = Field<MediaPlayerControl>(form, "mediaPlayerControl");
					Pump(() => Field<MediaPlayer.State>(form, "playerState") == MediaPlayer.State.Started, 5);
					// Pausing holds the current time still, so the seeks below are compared
					// against a fixed position.
					player.Pause();
					Pump(() => Field<MediaPlayer.State>(form, "playerState") == MediaPlayer.State.Paused, 5);

					var waveform = Field<WaveformControl>(form, "waveformControl");
					// In the full-length view, a left click at the middle should seek to half the
					// total time, within 50 ms.
					var half = TimeSpan.FromTicks(player.TotalTime.Ticks / 2);
					Click(waveform, MouseButtons.Left, 0.5);
					Pump(() => Math.Abs((player.CurrentTime - half).TotalSeconds) < 0.05, 5);
					// The detail view spans 10 s around the current time.
					Click(waveform, MouseButtons.Right, 0);
					// In the 10 s detail view centred on the half point, 0.55 of the width lies
					// 0.05 × 10 s = 0.5 s past the centre, hence half + 0.5 s.
					Click(waveform, MouseButtons.Left, 0.55);
					Pump(() => Math.Abs((player.CurrentTime - half - TimeSpan.FromSeconds(0.5)).TotalSeconds) < 0.05, 5);
				}
			});
		}

		[Fact]
		public void StartDocksEveryPaneAndViewReopensThem()
		{
			OnUiThread(() => {
				using (var form = Start()) {
					Assert.Equal("Taldanor 1.0", form.Text);
					var panes = Field<DockPanel>(form, "dockPanel").Contents.Cast<DockContent>().ToDictionary(x => x.TabText);
					Assert.Equal(new[] { "File", "Search", "Sentence", "Sound Pressure", "Spectrum", "Video", "Voice", "Waveform" }, panes.Keys.OrderBy(x => x));
					// Sound Pressure alone starts hidden; its menu item below shows it.
					Assert.Equal(new[] { "Sound Pressure" }, panes.Values.Where(x => x.IsHidden).Select(x => x.TabText));

					Field<ToolStripMenuItem>(form, "soundPressureControlMenuItem").PerformClick();
					Assert.False(panes["Sound Pressure"].IsHidden);
					panes["Voice"].Activate();
					// Closing a pane hides it rather than disposing it, so the same DockContent
					// can be shown again from its menu item.
					panes["Voice"].Pane.CloseActiveContent();
					Assert.True(panes["Voice"].IsHidden);
					Field<ToolStripMenuItem>(form, "voiceControlMenuItem").PerformClick();
					Assert.False(panes["Voice"].IsHidden);
				}
			});
		}

		[Fact]
		public void AddedFilesAreRecognizedOpenedAndSearched()
		{
			OnUiThread(() => {
				var one = Speak(Path.Combine(dir, "one.wav"), "The weather is nice today. We are going to the park.");
				var two = Speak(Path.Combine(dir, "two.wav"), "We are going to the park. My brother likes to read books.");
				using (var form = Start()) {
					// one is passed twice; the list keeps a single entry for it, in first-added
					// order.
					var files = AddRecognized(form, one, two, one);
					Assert.Equal(new[] { one, two }, files.GetVoices().Select(x => x.Path));
					var rows = Rows(Field<ListView>(files, "listView"));
					// Rows are name|duration|progress: the file name without extension, an h:mm:ss
					// duration under ten seconds, and 100% once recognized.
					Assert.Matches(@"^one\|0:00:0\d\|100%$", rows[0]);
					Assert.Matches(@"^two\|0:00:0\d\|100%$", rows[1]);

					Open(files, 1);
					var voice = files.GetVoices()[1];
					var voiceList = Field<ListView>(Field<VoiceControl>(form, "voiceControl"), "listView");
					// The Voice pane has one row per recognized word once it has loaded this
					// voice.
					Pump(() => voiceList.Items.Count == voice.Words.Length, 10);
					Assert.Equal("two", Field<ToolStripStatusLabel>(form, "titleLabel").Text);
					Pump(() => Field<MediaPlayer.State>(form, "playerState") == MediaPlayer.State.Started, 5);
					var text = Field<SentenceControl>(form, "sentenceControl").Document.Body.InnerText;
					Assert.Contains(voice.Words[0].Text, text);

					// A word both recordings hold is found in both, grouped by recording.
					var keyword = files.GetVoices()[0].Words.Select(x => x.Text).Intersect(voice.Words.Select(x => x.Text)).First();
					var results = Search(form, keyword);
					// Results come as one ListViewGroup per recording, headed by its name, in list
					// order.
					Assert.Equal(new[] { "one", "two" }, results.Groups.Cast<ListViewGroup>().Select(x => x.Header));
				}
			});
		}

		[Fact]
		public void RemovedFileClearsViewsAndTheListComesBackAfterRestart()
		{
			OnUiThread(() => {
				var one = Speak(Path.Combine(dir, "one.wav"), "We are going to the park.");
				var two = Speak(Path.Combine(dir, "two.wav"), "We are going to the park today.");
				Voice kept;
				using (var form = Start()) {
					var files = AddRecognized(form, one, two);
					kept = files.GetVoices()[1];
					Open(files, 0);
					var voiceList = Field<ListView>(Field<VoiceControl>(form, "voiceControl"), "listView");
					Pump(() => voiceList.Items.Count > 0, 10);

					// With row 0 selected, Delete removes "one", the opened recording, so every
					// view showing it is emptied.
					Raise(files, "HandleKeyDown", new KeyEventArgs(Keys.Delete));
					Assert.Equal(new[] { two }, files.GetVoices().Select(x => x.Path));
					Assert.Equal(0, voiceList.Items.Count);
					Assert.Equal(string.Empty, Field<ToolStripStatusLabel>(form, "titleLabel").Text);
					// Only the remaining recording is found now.
					Assert.Equal(new[] { "two" }, Search(form, kept.Words[0].Text).Groups.Cast<ListViewGroup>().Select(x => x.Header));

					// The column width and order changed here must survive Close and reappear
					// after the next Start.
					var column = Field<ListView>(files, "listView").Columns[0];
					column.Width = 123;
					column.DisplayIndex = 2;
					form.Close();
				}
				using (var form = Start()) {
					var files = Field<FileControl>(form, "fileControl");
					// The words come back from the cache at once, without recognizing again.
					var voice = files.GetVoices().Single();
					Assert.Equal(kept.Hash, voice.Hash);
					// Text, offset, span and volume are joined per word, so each value must come
					// back from the cache with the same string form.
					Assert.Equal(kept.Words.Select(x => x.Text + x.Offset + x.Span + x.Volume), voice.Words.Select(x => x.Text + x.Offset + x.Span + x.Volume));
					// Kept as the Voice pane's "save as text file" writes them: its eight columns.
					Assert.All(File.ReadLines(Path.Combine(ExeDirectory, "cache", kept.Hash + ".tsv")), x => Assert.Equal(8, x.Split('\t').Length));
					var column = Field<ListView>(files, "listView").Columns[0];
					Assert.Equal(123, column.Width);
					Assert.Equal(2, column.DisplayIndex);
				}
			});
		}
	}
}
