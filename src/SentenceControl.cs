/*
 * Turns a timed word list into a chaptered, clickable HTML transcript inside a browser control and
 * keeps it in step with playback. Sentence splits the words into chapters and paragraphs by
 * clustering the pauses between them, then derives each chapter's start time and a noun summary.
 * SentenceControl renders that as a contents list plus one anchor per word, styled by volume,
 * confidence and pitch. Clicks, keyword marking and playback highlighting all rely on the i-th
 * word anchor in the content block matching the i-th entry of the words array. InitDocument must
 * have loaded the blank page before UpdateDocument or ClearDocument touch the body.
 */
using mshtml;
using Speech;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Taldanor
{
	class Sentence
	{
		/// <summary>
		/// Stored as chapters, then paragraphs, then words, in the same order as the input array,
		/// so flattening it gives back the original sequence.
		/// </summary>
		private Word[][][] chapters;

		public int ChapterLength
		{
			get
			{
				return this.chapters.Length;
			}
		}

		/// <summary>
		/// Each chapter's summary is its up to five most frequent nouns joined by commas; a chapter
		/// with no nouns gets an empty string.
		/// </summary>
		public string[] Summaries
		{
			get
			{
				string[] result = new string[this.chapters.Length];
				for (int i = 0; i < this.chapters.Length; i++)
				{
					List<Word> chapterWords = new List<Word>();
					Word[][] paragraphs = this.chapters[i];
					for (int j = 0; j < paragraphs.Length; j++)
					{
						chapterWords.AddRange(paragraphs[j]);
					}
					string[] keyNouns = Sentence.GetKeyNouns(chapterWords.ToArray());
					result[i] = string.Join(",", keyNouns, 0, Math.Min(5, keyNouns.Length));
				}
				return result;
			}
		}

		/// <summary>
		/// A chapter's start time is the offset of its first word; the constructor gives every
		/// chapter at least one paragraph with one word, so the [0][0] access has an element.
		/// </summary>
		public TimeSpan[] Offsets
		{
			get
			{
				TimeSpan[] result = new TimeSpan[this.chapters.Length];
				for (int i = 0; i < this.chapters.Length; i++)
				{
					result[i] = TimeSpan.FromSeconds(this.chapters[i][0][0].Offset);
				}
				return result;
			}
		}

		public Sentence(Word[] words)
		{
			if (words.Length == 0)
			{
				this.chapters = new Word[0][][];
				return;
			}
			// Boundaries come back sorted ascending, so the largest cluster's smallest gap marks
			// chapters and the middle one marks paragraphs; since chapterGap is at least
			// paragraphGap, any gap that opens a chapter also opens a paragraph, so a new chapter
			// never stays empty.
			double[] paragraphBoundary = Sentence.GetParagraphBoundary(words);
			double chapterGap = paragraphBoundary[2];
			double paragraphGap = paragraphBoundary[1];
			Collection<Collection<Collection<Word>>> chapterList = new Collection<Collection<Collection<Word>>>();
			Collection<Collection<Word>> chapter = null;
			Collection<Word> paragraph = null;
			// Starting from MinValue makes the first gap huge, so the first word always opens both
			// a chapter and a paragraph before paragraph.Add runs.
			double lastEnd = double.MinValue;
			foreach (Word word in words)
			{
				double gap = word.Offset - lastEnd;
				if (chapterGap <= gap)
				{
					chapter = new Collection<Collection<Word>>();
					chapterList.Add(chapter);
				}

				if (paragraphGap <= gap)
				{
					paragraph = new Collection<Word>();
					chapter.Add(paragraph);
				}
				paragraph.Add(word);
				lastEnd = word.Offset;
				// Postpositions and symbols do not extend the end time by their span, so the next
				// gap is measured from their start.
				if (word.Category != Category.Postposition && word.Category != Category.Symbol)
				{
					lastEnd += word.Span;
				}
			}
			this.chapters = (from a in chapterList
							 select (from b in a
									 select b.ToArray()).ToArray()).ToArray();
		}

		public Word[][] GetParagraphs(int index)
		{
			return this.chapters[index];
		}

		/// <summary>
		/// Measures the pause before each word as the constructor does, but from time zero, and
		/// clusters these pauses into three groups. It returns each group's smallest gap, sorted.
		/// Example: a noun at 10.0 s with span 0.5 followed by a word at 11.2 s gives a gap of 0.7.
		/// When classification returns null, the fixed boundaries 0, 0.5 and 1.0 are used, so
		/// paragraphs split at half-second gaps and chapters at one-second gaps.
		/// </summary>
		private static double[] GetParagraphBoundary(Word[] words)
		{
			double[] gaps = new double[words.Length];
			double lastEnd = 0.0;
			for (int i = 0; i < gaps.Length; i++)
			{
				gaps[i] = words[i].Offset - lastEnd;
				lastEnd = words[i].Offset;
				if (words[i].Category != Category.Postposition && words[i].Category != Category.Symbol)
				{
					lastEnd += words[i].Span;
				}
			}
			double[] boundaries = new double[3];
			KMeans kMeans = new KMeans(gaps);
			if (kMeans.Classify(3) == null)
				return new double[] { 0.0, 0.5, 1.0 };
			for (int j = 0; j < 3; j++)
			{
				double[][] clusteredData = kMeans.GetClusteredData(j);
				double smallestGap = double.MaxValue;
				for (int k = 0; k < clusteredData.Length; k++)
				{
					// Each clustered point is one-dimensional; its first element is the gap.
					double gap = clusteredData[k][0];
					if (gap < smallestGap)
					{
						smallestGap = gap;
					}
				}
				boundaries[j] = smallestGap;
			}
			Array.Sort<double>(boundaries);
			return boundaries;
		}

		/// <summary>
		/// Returns the positions in words whose text contains keyword as an ordinal substring; a
		/// null word array or an empty keyword gives an empty result.
		/// </summary>
		public static int[] Find(Word[] words, string keyword)
		{
			Collection<int> indices = new Collection<int>();
			if (words != null && keyword != string.Empty)
			{
				for (int i = 0; i < words.Length; i++)
				{
					if (words[i].Text.Contains(keyword))
					{
						indices.Add(i);
					}
				}
			}
			return indices.ToArray();
		}

		/// <summary>
		/// Groups nouns with identical text, sorts the groups by size descending and returns one
		/// text per group, so the most frequent noun comes first. List.Sort is not stable, so nouns
		/// with equal counts may come out in any order.
		/// </summary>
		public static string[] GetKeyNouns(Word[] words)
		{
			if (words == null)
				return null;
			List<List<string>> nounGroups = new List<List<string>>();
			for (int i = 0; i < words.Length; i++)
			{
				Word word = words[i];
				if (word.Category == Speech.Category.Noun)
				{
					string noun = word.Text;
					List<string> nounGroup = nounGroups.Find((List<string> x) => x[0] == noun);
					if (nounGroup != null)
					{
						nounGroup.Add(noun);
					}
					else
					{
						nounGroups.Add(new List<string>
						{
							noun
						});
					}
				}
			}
			nounGroups.Sort((List<string> x, List<string> y) => y.Count - x.Count);
			return (from a in nounGroups
					select a[0]).ToArray<string>();
		}
	}
	/// <summary>
	/// Browser control showing the transcript; it registers itself as an application-wide message
	/// filter on construction and unregisters on disposal.
	/// </summary>
	class SentenceControl : WebBrowser, IMessageFilter
	{
		private Word[] words;

		/// <summary>
		/// Index into words of the anchor currently carrying the act class, or null when none does.
		/// </summary>
		private int? highlightedWord;

		/// <summary>
		/// Turned off by a user scroll and back on by a new document or a contents click; while it
		/// is off, playback highlighting does not move the view.
		/// </summary>
		private bool autoScrollingEnabled = true;

		/// <summary>
		/// Set just before the code changes ScrollTop, so the resulting onscroll event is ignored
		/// once instead of being taken as a user scroll.
		/// </summary>
		private bool scrolledProgrammatically;

		public event EventHandler<TimeEventArgs> Seek;

		public event EventHandler<KeywordEventArgs> WordSelected;

		public SentenceControl()
		{
			base.AllowNavigation = false;
			base.IsWebBrowserContextMenuEnabled = false;
			base.WebBrowserShortcutsEnabled = true;
			base.ScriptErrorsSuppressed = true;
			// Setting AllowWebBrowserDrop can raise a COM error; it is ignored so construction
			// still completes.
			try
			{
				base.AllowWebBrowserDrop = false;
			}
			catch (COMException)
			{
			}
			Application.AddMessageFilter(this);
		}

		protected override void Dispose(bool disposing)
		{
			Application.RemoveMessageFilter(this);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Loads about:blank. On the first completed load only, it unhooks itself and, if
		/// document.css exists in the working directory, injects that file as a stylesheet.
		/// </summary>
		public void InitDocument()
		{
			WebBrowserDocumentCompletedEventHandler handler = null;
			handler = async delegate (object a, WebBrowserDocumentCompletedEventArgs b)
			{
				base.DocumentCompleted -= handler;
				if (File.Exists("document.css"))
				{
					IHTMLDocument2 document = (IHTMLDocument2)base.Document.DomDocument;
					IHTMLStyleSheet stylesheet = document.createStyleSheet("", -1);
					using (StreamReader streamReader = new StreamReader("document.css"))
					{
						string text = await streamReader.ReadToEndAsync();
						stylesheet.cssText = text;
					}
				}
			};
			base.DocumentCompleted += handler;
			base.Navigate("about:blank");
		}

		/// <summary>
		/// Watches key-down messages (256) for the whole application. The modifier state is
		/// combined with the key code in the low 16 bits of WParam, and Ctrl+L, Ctrl+N and Ctrl+O
		/// are swallowed by returning true, so the browser never sees them; all other messages pass
		/// on.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == 256)
			{
				switch (Control.ModifierKeys | (Keys)(m.WParam.ToInt32() & 65535))
				{
					case Keys.Control | Keys.L:
					case Keys.Control | Keys.N:
					case Keys.Control | Keys.O:
						return true;
				}
			}
			return false;
		}

		public void ClearDocument()
		{
			this.words = null;
			base.Document.Body.InnerHtml = null;
		}

		/// <summary>
		/// A null word array shows a throbber with a wait message; otherwise the transcript is
		/// rebuilt and the highlight and auto-scroll state are reset. Event handlers are attached
		/// after the HTML is set because they look up the new elements.
		/// </summary>
		public void UpdateDocument(Word[] words)
		{
			this.words = words;
			this.autoScrollingEnabled = true;
			this.highlightedWord = null;
			HtmlElement body = base.Document.Body;
			if (this.words == null)
			{
				Bitmap throbber = Properties.Resources.throbber;
				ImageConverter imageConverter = new ImageConverter();
				string base64 = Convert.ToBase64String((byte[])imageConverter.ConvertTo(throbber, typeof(byte[])));
				body.InnerHtml = string.Format("<p><img src=\"data:image/gif;base64,{0}\" />Under processing. Please wait.</p>", base64);
				return;
			}
			Sentence sentence = new Sentence(this.words);
			TimeSpan[] offsets = sentence.Offsets;
			string[] summaries = sentence.Summaries;
			body.InnerHtml = SentenceControl.CreateTableOfContents(offsets, summaries) + SentenceControl.CreateContent(sentence, summaries);
			this.AttachEvent();
		}

		/// <summary>
		/// Each entry links to the chapter heading id c{i} and shows the chapter's start as h:mm:ss
		/// without hour padding, e.g. 3725 s becomes 1:02:05.
		/// </summary>
		private static string CreateTableOfContents(TimeSpan[] offsets, string[] summaries)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("<div id=\"toc\"><div class=\"hed\">Contents</div>");
			stringBuilder.Append("<ol>");
			for (int i = 0; i < summaries.Length; i++)
			{
				string time = offsets[i].ToString("%h\\:mm\\:ss");
				stringBuilder.AppendFormat("<li><a href=\"#c{0}\"><span class=\"tim\">{1}</span> {2}</a></li>", i, time, summaries[i]);
			}
			stringBuilder.Append("</ol>");
			stringBuilder.Append("</div>");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Emits headings and paragraphs in chapter order with one anchor per word, in the same
		/// order as the words given to Sentence; the anchor text comes from the Word's ToString.
		/// </summary>
		private static string CreateContent(Sentence sentence, string[] summaries)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("<div id=\"con\">");
			for (int i = 0; i < sentence.ChapterLength; i++)
			{
				stringBuilder.AppendFormat("<h2 id=\"c{0}\">{1}. {2}</h2>", i, i + 1, summaries[i]);
				Word[][] paragraphs = sentence.GetParagraphs(i);
				for (int j = 0; j < paragraphs.Length; j++)
				{
					Word[] paragraph = paragraphs[j];
					stringBuilder.Append("<p>");
					for (int k = 0; k < paragraph.Length; k++)
					{
						Word word = paragraph[k];
						string fontStyle = SentenceControl.GetFontStyle(word);
						stringBuilder.AppendFormat("<a{0}>{1}</a>", fontStyle, word);
					}
					stringBuilder.Append("</p>");
				}
			}
			stringBuilder.Append("</div>");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Builds the attributes for a word anchor. Volume below 0.06 gives s2, below 0.07 s1, 0.08
		/// up to 0.09 b1, and 0.09 and above b2; volume from 0.07 up to 0.08 gets no size class. A
		/// confidence below -27.5 adds u. A non-zero F0Mean sets an inline colour on a 100–300
		/// scale, and a zero F0Mean leaves the colour alone.
		/// </summary>
		private static string GetFontStyle(Word word)
		{
			string classes = string.Empty;
			double[] volumes = new double[]
			{
				0.06,
				0.07,
				0.08,
				0.09
			};
			string[] sizeClasses = new string[]
			{
				"s2",
				"s1",
				"b1",
				"b2"
			};
			if (word.Volume < volumes[0])
			{
				classes = sizeClasses[0];
			}
			else
			{
				if (word.Volume < volumes[1])
				{
					classes = sizeClasses[1];
				}
				else if (volumes[3] <= word.Volume)
				{
					classes = sizeClasses[3];
				}
				else if (volumes[2] <= word.Volume)
				{
					classes = sizeClasses[2];
				}
			}
			if (word.Confidence < -27.5)
			{
				classes += " u";
			}
			string attributes = string.Empty;
			if (classes != string.Empty)
			{
				attributes = string.Format(" class=\"{0}\"", classes);
			}
			if (word.F0Mean != 0.0)
			{
				Color hotToColdColor = SentenceControl.GetHotToColdColor(word.F0Mean, 100.0, 300.0);
				// ToArgb of an opaque colour has alpha FF, so its hex string has eight digits and
				// dropping the first two leaves RRGGBB; pure blue gives ff0000ff, then 0000ff.
				string rgb = Convert.ToString(hotToColdColor.ToArgb(), 16).Remove(0, 2);
				attributes += string.Format(" style=\"color:#{0}\"", rgb);
			}
			return attributes;
		}

		/// <summary>
		/// Hooks clicks on word and contents anchors plus the content block's scroll event. It must
		/// run after the body is replaced, since the handlers capture the current anchor
		/// collection.
		/// </summary>
		private void AttachEvent()
		{
			HtmlElement content = base.Document.GetElementById("con");
			HtmlElementCollection wordAnchors = content.GetElementsByTagName("A");
			foreach (HtmlElement wordAnchor in wordAnchors)
			{
				wordAnchor.Click += delegate (object sender, HtmlElementEventArgs e)
				{
					// The clicked anchor's position among the content anchors is its index into
					// words.
					for (int i = 0; i < wordAnchors.Count; i++)
					{
						if (object.Equals(wordAnchors[i], sender))
						{
							Word word = this.words[i];
							TimeSpan time = TimeSpan.FromSeconds(word.Offset);
							if (this.Seek != null)
							{
								this.Seek(this, new TimeEventArgs(time));
							}
							if (this.WordSelected != null)
							{
								this.WordSelected(this, new KeywordEventArgs(word.Text));
							}
							break;
						}
					}
				};
			}
			HtmlElement toc = base.Document.GetElementById("toc");
			HtmlElementCollection tocAnchors = toc.GetElementsByTagName("A");
			foreach (HtmlElement tocAnchor in tocAnchors)
			{
				tocAnchor.Click += delegate (object sender, HtmlElementEventArgs e)
				{
					// The href read back may be resolved against the page address, so only the
					// part after # is kept as the heading id.
					string href = ((HtmlElement)sender).GetAttribute("href");
					string headingId = href.Remove(0, href.IndexOf('#') + 1);
					HtmlElement heading = base.Document.GetElementById(headingId);
					this.scrolledProgrammatically = true;
					// Scrolls the content block so the heading is at its top, then re-enables
					// auto-scroll.
					heading.Parent.ScrollTop = heading.OffsetRectangle.Y;
					this.autoScrollingEnabled = true;
					// The heading's next sibling is the chapter's first paragraph, and its first
					// child is that paragraph's first word anchor, whose time becomes the seek
					// target.
					HtmlElement firstWord = heading.NextSibling.FirstChild;
					for (int i = 0; i < wordAnchors.Count; i++)
					{
						if (object.Equals(wordAnchors[i], firstWord))
						{
							TimeSpan time = TimeSpan.FromSeconds(this.words[i].Offset);
							if (this.Seek != null)
							{
								this.Seek(this, new TimeEventArgs(time));
							}
							break;
						}
					}
				};
			}
			content.AttachEventHandler("onscroll", delegate (object a, EventArgs b)
			{
				if (this.scrolledProgrammatically)
				{
					this.scrolledProgrammatically = false;
					return;
				}
				this.autoScrollingEnabled = false;
			});
		}

		/// <summary>
		/// Strips the mat class from every word anchor, then adds it to the anchors whose word
		/// contains keyword, indexing anchors by word position.
		/// </summary>
		public void HighlightKeyword(string keyword)
		{
			if (this.words == null)
			{
				return;
			}
			int[] matches = Sentence.Find(this.words, keyword);
			HtmlElementCollection wordAnchors = base.Document.GetElementById("con").GetElementsByTagName("A");
			foreach (HtmlElement wordAnchor in wordAnchors)
			{
				string className = wordAnchor.GetAttribute("className");
				if (className.Contains(" mat"))
				{
					wordAnchor.SetAttribute("className", className.Replace(" mat", ""));
				}
			}
			if (matches.Length == 0)
			{
				return;
			}
			for (int j = 0; j < matches.Length; j++)
			{
				int index = matches[j];
				HtmlElement match = wordAnchors[index];
				string matchClassName = match.GetAttribute("className");
				match.SetAttribute("className", matchClassName + " mat");
			}
		}

		/// <summary>
		/// Walks back from the last word to the last one starting at or before position, and
		/// returns it only if position falls within its span; otherwise the result is null.
		/// Example: with words at 1.0 s (span 0.5) and 2.0 s (span 0.3) and position 1.7, the 2.0
		/// word starts later and the 1.0 word ends at 1.5, so the result is null.
		/// </summary>
		private int? GetWordIndex(double position)
		{
			int index = -1;
			if (this.words != null)
			{
				index = this.words.Length - 1;
				while (0 <= index)
				{
					Word word = this.words[index];
					if (word.Offset <= position)
					{
						if (position <= word.Offset + word.Span)
						{
							return index;
						}
						index = -1;
						break;
					}
					else
					{
						index--;
					}
				}
			}
			if (index != -1)
			{
				return index;
			}
			return null;
		}

		public void HighlightWord(TimeSpan position)
		{
			if (this.IsDisposed)
			{
				return;
			}
			// Calls from other threads are rerun on the UI thread; if the control is disposed
			// before the call lands, the exception is ignored.
			if (this.InvokeRequired)
			{
				try
				{
					this.Invoke(new MethodInvoker(delegate
					{
						this.HighlightWord(position);
					}));
				}
				catch (ObjectDisposedException)
				{
				}
				return;
			}
			int? wordIndex = this.GetWordIndex(position.TotalSeconds);
			// Nothing changes when the index is the same as before, including when both are null.
			if (wordIndex.GetValueOrDefault() == this.highlightedWord.GetValueOrDefault() && wordIndex.HasValue == this.highlightedWord.HasValue)
			{
				return;
			}
			HtmlElement content = base.Document.GetElementById("con");
			if (content == null)
			{
				return;
			}
			HtmlElementCollection wordAnchors = content.GetElementsByTagName("A");
			if (wordIndex.HasValue)
			{
				HtmlElement wordAnchor = wordAnchors[wordIndex.Value];
				string className = wordAnchor.GetAttribute("className");
				wordAnchor.SetAttribute("className", className + " act");
				if (this.autoScrollingEnabled)
				{
					HtmlElement offsetParent = wordAnchor.OffsetParent;
					this.scrolledProgrammatically = true;
					// Puts the word's paragraph a quarter of the viewport height below the top; a
					// paragraph at 1000 px in a 400 px view gives ScrollTop 900.
					offsetParent.ScrollTop = wordAnchor.Parent.OffsetRectangle.Top - (int)(offsetParent.OffsetRectangle.Height * 0.25);
				}
			}
			// The previous anchor loses act only after the new one gains it; both indices refer to
			// the same anchor collection.
			if (this.highlightedWord.HasValue)
			{
				HtmlElement previousAnchor = wordAnchors[this.highlightedWord.Value];
				string previousClassName = previousAnchor.GetAttribute("className");
				previousAnchor.SetAttribute("className", previousClassName.Replace(" act", ""));
			}
			this.highlightedWord = wordIndex;
		}

		/// <summary>
		/// Clamps v to the range vmin to vmax and maps it through four equal bands, from blue
		/// through cyan, green and yellow to red. With 100 and 300 as the bounds, 100 is blue, 150
		/// cyan, 200 green, 250 yellow and 300 red.
		/// </summary>
		public static Color GetHotToColdColor(double v, double vmin, double vmax)
		{
			if (v < vmin)
			{
				v = vmin;
			}
			if (v > vmax)
			{
				v = vmax;
			}
			double range = vmax - vmin;
			double red = 0.0;
			double green = 0.0;
			double blue = 0.0;
			if (v < vmin + 0.25 * range)
			{
				green = 4.0 * (v - vmin) / range;
				blue = 1.0;
			}
			else
			{
				if (v < vmin + 0.5 * range)
				{
					green = 1.0;
					blue = 1.0 + 4.0 * (vmin + 0.25 * range - v) / range;
				}
				else
				{
					if (v < vmin + 0.75 * range)
					{
						red = 4.0 * (v - vmin - 0.5 * range) / range;
						green = 1.0;
					}
					else
					{
						red = 1.0;
						green = 1.0 + 4.0 * (vmin + 0.75 * range - v) / range;
					}
				}
			}
			return Color.FromArgb((int)(red * 255.0), (int)(green * 255.0), (int)(blue * 255.0));
		}
	}
}
