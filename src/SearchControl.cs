using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Taldanor
{
    /// <summary>
    /// A user control for entering a search keyword and viewing search results.
    /// </summary>
    internal class SearchControl : DockContent
    {
        /// <summary>
        /// The container of the components.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The label of the keyword text box.
        /// </summary>
        private Label label;

        /// <summary>
        /// The text box to enter the search keyword.
        /// </summary>
        private TextBox keywordTextBox;

        /// <summary>
        /// The list view to show the search results.
        /// </summary>
        private ListView searchResultListView;

        /// <summary>
        /// The column of the found sentence.
        /// </summary>
        private ColumnHeader columnHeader1;

        /// <summary>
        /// The column of the found time.
        /// </summary>
        private ColumnHeader columnHeader2;

        /// <summary>
        /// Occurs when the search keyword is updated.
        /// </summary>
        public event EventHandler<KeywordEventArgs> Search;

        /// <summary>
        /// Occurs when the voice to which the movie is referred.
        /// </summary>
        public event EventHandler<VoiceEventArgs> VoiceSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchControl"/> class.
        /// </summary>
        public SearchControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the search keyword from a timeline control.
        /// </summary>
        public void SetKeyword(object sender, KeywordEventArgs e)
        {
            this.keywordTextBox.Text = e.Keyword;
        }

        /// <summary>
        /// Searches the keyword in the recognition results.
        /// </summary>
        /// <param name="voices">The voices to be searched.</param>
        /// <param name="keyword">The keyword to be searched.</param>
        public void SearchKeyword(Voice[] voices, string keyword)
        {
            this.searchResultListView.BeginUpdate();

            // Groups and items are rebuilt from scratch on every keyword change; BeginUpdate
            // suppresses repainting until EndUpdate.
            this.searchResultListView.Groups.Clear();
            this.searchResultListView.Items.Clear();
            foreach (Voice voice in voices)
            {
                int[] indices = Sentence.Find(voice.Words, keyword);
                // Recordings with no hits get no group, so every group shown has at least one
                // item.
                if (indices.Length != 0)
                {
                    ListViewGroup group = new ListViewGroup(Path.GetFileNameWithoutExtension(voice.Path));
                    group.Tag = voice;
                    this.searchResultListView.Groups.Add(group);

                    ListViewItem[] items = new ListViewItem[indices.Length];
                    for (int i = 0; i < indices.Length; i++)
                    {
                        int index = indices[i];

                        // The matched word plus up to four following words are joined with no
                        // separator; the array bounds check stops at the last word.
                        StringBuilder sentence = new StringBuilder(voice.Words[index].Text);
                        TimeSpan time = TimeSpan.FromSeconds(voice.Words[index].Offset);
                        for (int j = index + 1; j < index + 5; j++)
                        {
                            if (voice.Words.Length <= j)
                            {
                                break;
                            }

                            sentence.Append(voice.Words[j].Text);
                        }

                        ListViewItem item = new ListViewItem(new string[]{
                            sentence.ToString(),
                            time.ToString(@"%h\:mm\:ss")
                        });
                        // The Tag holds the word index and the group holds the Voice;
                        // RaiseVoiceSelectedEvent relies on both.
                        item.Tag = index;
                        item.Group = group;

                        items[i] = item;
                    }
                    this.searchResultListView.Items.AddRange(items);
                }
            }

            this.searchResultListView.EndUpdate();
        }

        /// <summary>
        /// Occurs when the user input the keyword.
        /// </summary>
        private void RaiseSearchEvent(object sender, EventArgs e)
        {
            string keyword = this.keywordTextBox.Text;
            if (this.Search != null)
            {
                // Raised on every TextChanged, including text set through SetKeyword and empty
                // text.
                this.Search(this, new KeywordEventArgs(keyword));
            }
        }

        /// <summary>
        /// Occurs when the selected voice is changed.
        /// </summary>
        private void RaiseVoiceSelectedEvent(object sender, EventArgs e)
        {
            if (this.VoiceSelected != null)
            {
                ListView.SelectedListViewItemCollection items = this.searchResultListView.SelectedItems;

                // Assumes exactly one selected item; MultiSelect is false and ItemActivate only
                // fires with a selection.
                int index = (int)items[0].Tag;
                Voice voice = (Voice)items[0].Group.Tag;

                double offset = voice.Words[index].Offset;
                this.VoiceSelected(this, new VoiceEventArgs(voice, offset));
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="System.Windows.Forms.Form"/> and optionally 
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

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the components of the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.label = new Label();
            this.keywordTextBox = new TextBox();
            this.searchResultListView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.SuspendLayout();

            this.label.AutoSize = true;
            this.label.Location = new Point(3, 6);
            this.label.Name = "label";
            this.label.Size = new Size(40, 12);
            this.label.TabIndex = 0;
            this.label.Text = "&Search";

            this.keywordTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.keywordTextBox.Location = new Point(49, 3);
            this.keywordTextBox.Name = "keywordTextBox";
            this.keywordTextBox.Size = new Size(232, 19);
            this.keywordTextBox.TabIndex = 1;
            this.keywordTextBox.TextChanged += this.RaiseSearchEvent;

            this.searchResultListView.Activation = ItemActivation.OneClick;
            this.searchResultListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.searchResultListView.BorderStyle = BorderStyle.FixedSingle;
            this.searchResultListView.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2 });
            this.searchResultListView.FullRowSelect = true;
            this.searchResultListView.Location = new Point(3, 25);
            this.searchResultListView.MultiSelect = false;
            this.searchResultListView.Name = "searchResultListView";
            this.searchResultListView.Size = new Size(278, 233);
            this.searchResultListView.TabIndex = 2;
            this.searchResultListView.UseCompatibleStateImageBehavior = false;
            this.searchResultListView.View = View.Tile;
            this.searchResultListView.ItemActivate += this.RaiseVoiceSelectedEvent;

            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 261);
            this.Controls.Add(this.label);
            this.Controls.Add(this.keywordTextBox);
            this.Controls.Add(this.searchResultListView);
            this.Name = "SearchControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
