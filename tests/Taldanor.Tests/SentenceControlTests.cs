using Speech;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Taldanor.Tests
{
	/// <summary>
	/// The sentence view as MainForm uses it. Needs MONO_BROWSER_ENGINE=webkit in the environment,
	/// so that Mono's WebBrowser loads the mono-webkit stand-in next to the test assembly.
	/// </summary>
	public class SentenceControlTests
	{
		// The 3 s gap before "mate" opens the second chapter.
		static readonly Word[] words =
		{
			new Word("format", 1.0, 0.3, Category.Noun, -10),
			new Word("the", 1.35, 0.3, Category.Other, -10),
			new Word("matter", 1.7, 0.3, Category.Noun, -10),
			new Word("act", 2.5, 0.3, Category.Other, -10),
			new Word("mate", 5.8, 0.3, Category.Noun, -10),
			new Word("over", 6.15, 0.3, Category.Other, -10),
		};

		static void Run(Action<SentenceControl> test)
		{
			TestSupport.OnUiThread(() => Show(test));
		}

		static void Show(Action<SentenceControl> test)
		{
			using (Form form = new Form())
			{
				SentenceControl sentence = new SentenceControl();
				sentence.Dock = DockStyle.Fill;
				form.Controls.Add(sentence);
				form.Show();
				// InitDocument loads the page asynchronously; messages are pumped until
				// DocumentCompleted fires or 10 s pass, because the tests read and click elements
				// of that page.
				bool completed = false;
				sentence.DocumentCompleted += delegate { completed = true; };
				sentence.InitDocument();
				DateTime limit = DateTime.Now.AddSeconds(10);
				while (!completed && DateTime.Now < limit)
				{
					Application.DoEvents();
				}
				Assert.True(completed, "DocumentCompleted did not fire: is MONO_BROWSER_ENGINE=webkit set?");
				test(sentence);
			}
		}

		static HtmlElement[] Anchors(SentenceControl sentence, string id)
		{
			// Anchors under the element with the given id: "con" holds one per word and "toc" one
			// per chapter, in order.
			return sentence.Document.GetElementById(id).GetElementsByTagName("A").Cast<HtmlElement>().ToArray();
		}

		static string[] Marked(SentenceControl sentence, string mark)
		{
			// Class names are matched by substring, so a mark is found among any other classes on
			// the anchor.
			return Anchors(sentence, "con").Where(a => a.GetAttribute("className").Contains(mark)).Select(a => a.InnerText).ToArray();
		}

		[Fact]
		public void ShowsWordsAndMarksKeywordAndPlayingWord()
		{
			Run(sentence =>
			{
				Label shown = sentence.Controls.OfType<Label>().Single();
				sentence.UpdateDocument(null);
				// With null words the view shows a wait message instead of text.
				Assert.Contains("Under processing. Please wait.", shown.Text);

				sentence.UpdateDocument(words);
				Assert.Contains("Contents", shown.Text);
				// The contents line gives the chapter's start as h:mm:ss (1.0 s → 0:00:01)
				// followed by its nouns; "the" and "act" are Category.Other and left out.
				Assert.Contains("0:00:01 format,matter", shown.Text);
				Assert.Contains("2. mate", shown.Text);
				Assert.Contains("formatthematter", shown.Text);
				Assert.Contains("mateover", shown.Text);

				sentence.HighlightKeyword("mat");
				// Keyword marking is by substring: "mat" is in format, matter and mate.
				Assert.Equal(new[] { "format", "matter", "mate" }, Marked(sentence, " mat"));
				sentence.HighlightKeyword("ove");
				// A new keyword replaces the marks of the previous one.
				Assert.Equal(new[] { "over" }, Marked(sentence, " mat"));

				// A modal dialog disables the form, which refreshes the browser; the page stays.
				sentence.Parent.Enabled = false;
				sentence.Parent.Enabled = true;
				// 1.8 s falls in matter's span, 1.7 to 2.0 s.
				sentence.HighlightWord(TimeSpan.FromSeconds(1.8));
				Assert.Equal(new[] { "matter" }, Marked(sentence, " act"));
				// 6.2 s is inside over, 6.15 to 6.45 s.
				sentence.HighlightWord(TimeSpan.FromSeconds(6.2));
				Assert.Equal(new[] { "over" }, Marked(sentence, " act"));
				// 4.0 s lies in the gap between act (ending at 2.8 s) and mate (starting at 5.8
				// s), so no word is marked.
				sentence.HighlightWord(TimeSpan.FromSeconds(4.0));
				Assert.Empty(Marked(sentence, " act"));

				// Words without pauses between them make one chapter.
				sentence.UpdateDocument(new[] { new Word("one", 0.0, 0.5, Category.Noun, -10), new Word("two", 0.5, 0.5, Category.Noun, -10), new Word("three", 1.0, 0.5, Category.Noun, -10) });
				Assert.Contains("onetwothree", shown.Text);
				Assert.DoesNotContain("2. ", shown.Text);
			});
		}

		[Fact]
		public void ClusteringWeighsEveryColumnAlike()
		{
			// The second column splits the points; the first, of small spread, does not.
			KMeans kMeans = new KMeans(new[] { new[] { 0.0, 0 }, new[] { 0.1, 0 }, new[] { 0.2, 0 }, new[] { 0.0, 100 }, new[] { 0.1, 100 }, new[] { 0.2, 100 } });
			// Points 0–2 must share one cluster and 3–5 the other, whichever numbers Classify
			// gives the two clusters.
			int[] clusters = kMeans.Classify(2);
			Assert.Equal(new[] { clusters[0], clusters[0], clusters[0], clusters[3], clusters[3], clusters[3] }, clusters);
			Assert.NotEqual(clusters[0], clusters[3]);
		}

		[Fact]
		public void ClicksSeekAndSelectAndClearEmpties()
		{
			Run(sentence =>
			{
				List<TimeSpan> seeks = new List<TimeSpan>();
				List<string> selected = new List<string>();
				sentence.Seek += (s, e) => seeks.Add(e.Time);
				sentence.WordSelected += (s, e) => selected.Add(e.Keyword);
				sentence.UpdateDocument(words);

				// Anchor 3 is act, at 2.5 s: a word click seeks to its offset and selects its
				// text.
				Anchors(sentence, "con")[3].RaiseEvent("onclick");
				Assert.Equal(new[] { TimeSpan.FromSeconds(2.5) }, seeks);
				Assert.Equal(new[] { "act" }, selected);

				// Contents anchor 1 is the second chapter, opening at mate's 5.8 s; a chapter
				// click only seeks and adds no selection.
				Anchors(sentence, "toc")[1].RaiseEvent("onclick");
				Assert.Equal(TimeSpan.FromSeconds(5.8), seeks.Last());
				Assert.Single(selected);

				// ClearDocument empties both the page body and the label.
				sentence.ClearDocument();
				Assert.Equal("", sentence.Document.Body.InnerText);
				Assert.Equal("", sentence.Controls.OfType<Label>().Single().Text);
			});
		}
	}
}
