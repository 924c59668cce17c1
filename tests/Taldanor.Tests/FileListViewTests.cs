/*
 * Checks that FileListView sorts its rows by the data type tagged on each column header, ascending
 * on the first SortColumn call for a column and descending on a repeat call for the same column.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Taldanor.Tests
{
	public class FileListViewTests
	{
		[Fact]
		public void ColumnsSortByTheirTypeAndReverseOnTheSecondClick()
		{
			TestSupport.OnUiThread(() => {
				using (var form = new Form())
				using (var list = new FileListView()) {
					form.Controls.Add(list);
					form.Show();
					// Read as text, "9:00:00" would follow "10:00:00"; the TimeSpan tag puts it
					// between "0:59:59" and "10:00:00".
					list.Columns.Add("Duration").Tag = ListViewItemComparer.DataType.TimeSpan;
					list.Columns.Add("Progress").Tag = ListViewItemComparer.DataType.Percent;
					list.Items.Add(new ListViewItem(new[] { "10:00:00", "20%" }));
					list.Items.Add(new ListViewItem(new[] { "9:00:00", "100%" }));
					list.Items.Add(new ListViewItem(new[] { "0:59:59", "" }));

					list.SortColumn(0);
					Assert.Equal(new[] { "0:59:59", "9:00:00", "10:00:00" }, Column(list, 0));
					// Empty cells come first.
					list.SortColumn(1);
					Assert.Equal(new[] { "", "20%", "100%" }, Column(list, 1));
					list.SortColumn(1);
					Assert.Equal(new[] { "100%", "20%", "" }, Column(list, 1));
				}
			});
		}

		static string[] Column(ListView list, int column)
		{
			// Reads one column's texts in the list's current row order.
			return list.Items.Cast<ListViewItem>().Select(x => x.SubItems[column].Text).ToArray();
		}
	}
}
