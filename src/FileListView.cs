/*
 * AddVoice builds each row from three subitems: the title, the duration as h:mm:ss and the
 * progress as a percent. Rows are found again by their Voice tag, which is how SetProgress updates
 * the third cell. Sorting installs one comparer on the first click and points it at a new column
 * on later clicks. Column widths and display order make a round trip through two comma-separated
 * strings: GetColumn writes what SetColumn reads. SaveWords and LoadWords must keep the same field
 * order and invariant-culture formats.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Speech;

namespace Taldanor {
	/// <summary>
	/// A list whose columns sort by their ListViewItemComparer type and keep their widths and
	/// order. In the File pane each row's Tag is its Voice. Also reads and writes word lists as
	/// tab-separated text with the Voice pane's columns.
	/// </summary>
	class FileListView : ListView
	{
		public void SortColumn(int column)
		{
			var type = (ListViewItemComparer.DataType)Columns[column].Tag;
			// Setting ListViewItemSorter sorts the list at once. Later clicks change the
			// comparer's column and sort explicitly.
			if (ListViewItemSorter == null) {
				ListViewItemSorter = new ListViewItemComparer(column, SortOrder.Ascending, type);
				return;
			}
			((ListViewItemComparer)ListViewItemSorter).SetColumn(column, type);
			Sort();
		}

		public void SetColumn(string width, string index)
		{
			// An empty string is the settings' default and means nothing has been saved, so the
			// layout is left as built.
			if (width == string.Empty)
				return;
			if (index == string.Empty)
				return;
			string[] widths = width.Split(new char[] { ',' });
			string[] indices = index.Split(new char[] { ',' });
			var count = Columns.Count;
			SuspendLayout();
			// Each list needs at least as many integer entries as there are columns, or the
			// indexing or int.Parse throws. For example, "160,60,60" and "0,2,1" show Progress
			// before Duration.
			for (int i = 0; i < count; ++i) {
				Columns[i].Width = int.Parse(widths[i]);
				Columns[i].DisplayIndex = int.Parse(indices[i]);
			}
			ResumeLayout(false);
		}

		public void GetColumn(out string width, out string index)
		{
			var count = Columns.Count;
			var widths = new string[count];
			var indices = new string[count];
			for (int i = 0; i < count; ++i) {
				widths[i] = Columns[i].Width.ToString();
				indices[i] = Columns[i].DisplayIndex.ToString();
			}
			width = String.Join(",", widths);
			index = String.Join(",", indices);
		}

		public Voice[] GetVoices()
		{
			return Items.Cast<ListViewItem>().Select(item => (Voice)item.Tag).ToArray();
		}

		public ListViewItem FindItem(Voice voice)
		{
			// The tag is compared by reference. Gives null when the voice is not listed.
			return Items.Cast<ListViewItem>().FirstOrDefault(item => item.Tag == voice);
		}

		public void AddVoice(Voice voice)
		{
			var title = voice.Title;
			// An empty title falls back to the file name, so a path ending in talk.wav shows as
			// talk.
			if (title == string.Empty)
				title = Path.GetFileNameWithoutExtension(voice.Path);
			var item = new ListViewItem(new string[] {
				title,
				voice.Duration.ToString(@"h\:mm\:ss"),
				string.Empty,
			});
			item.Tag = voice;
			Items.Add(item);
			SetProgress(voice, voice.Words != null ? 1.0 : 0.0);
		}

		public void SetProgress(Voice voice, double progress)
		{
			var item = FindItem(voice);
			if (item != null)
				item.SubItems[2].Text = (progress * 100).ToString("0") + "%";
		}

		/// <summary>
		/// Writes one word a line: offset, span, word, category, confidence, volume, F0 mean and
		/// F0 skew, separated by tabs.
		/// </summary>
		public static async Task SaveWords(Word[] words, string path)
		{
			var text = new StringBuilder();
			foreach (var word in words) {
				text.AppendLine(string.Join("\t", new string[] {
					word.Offset.ToString("R", CultureInfo.InvariantCulture),
					word.Span.ToString("R", CultureInfo.InvariantCulture),
					word.Text,
					word.Category.ToString(),
					word.Confidence.ToString("R", CultureInfo.InvariantCulture),
					word.Volume.ToString("R", CultureInfo.InvariantCulture),
					word.F0Mean.ToString(CultureInfo.InvariantCulture),
					word.F0Skew.ToString("R", CultureInfo.InvariantCulture),
				}));
			}
			// Replaces any existing file. Encoding.UTF8 writes a byte order mark, which
			// ReadAllLines with UTF-8 skips.
			using (var writer = new StreamWriter(path, false, Encoding.UTF8)) {
				await writer.WriteAsync(text.ToString());
			}
		}

		/// <summary>
		/// Reads back a word list written by SaveWords.
		/// </summary>
		public static Word[] LoadWords(string path)
		{
			return File.ReadAllLines(path, Encoding.UTF8).Select(line => {
				var fields = line.Split('\t');
				// Each line needs eight fields. The category is parsed by the enum name that
				// SaveWords wrote.
				var word = new Word(fields[2], double.Parse(fields[0], CultureInfo.InvariantCulture), double.Parse(fields[1], CultureInfo.InvariantCulture),
					(Category)Enum.Parse(typeof(Category), fields[3]), double.Parse(fields[4], CultureInfo.InvariantCulture));
				word.Volume = double.Parse(fields[5], CultureInfo.InvariantCulture);
				word.F0Mean = int.Parse(fields[6], CultureInfo.InvariantCulture);
				word.F0Skew = double.Parse(fields[7], CultureInfo.InvariantCulture);
				return word;
			}).ToArray();
		}
	}
}
