/*
 * Runs Recognizer over a recording that espeak-ng speaks from three sentences and checks the
 * words, their timing, the Updating progress and cancellation. The temp WAV is deleted in finally
 * whatever the outcome. A second test checks that a missing configuration file is reported by its
 * path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Taldanor.Tests
{
	public class RecognizerTests
	{
		// The configuration that ships next to the exe, naming the pocketsphinx-en-us model.
		static readonly string JconfFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model", "en-us.jconf");

		[Fact]
		public async Task RecognizesSpokenSentencesAndStopsWhenCancelled()
		{
			var path = TestSupport.Speak(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav"), "The weather is nice today. We are going to the park. My brother likes to read books.");
			try {
				var voice = await Voice.Create(path);
				using (var recognizer = new Recognizer(JconfFile)) {
					var progress = new List<double>();
					recognizer.Updating += (sender, e) => progress.Add(e.Progress);
					var words = recognizer.Recognize(voice, CancellationToken.None);

					// At least five words; on failure the message shows the recognized text.
					Assert.True(words.Length >= 5, string.Join(" ", words.Select(x => x.Text)));
					Assert.All(words, x => {
						// Dictionary words, without variant marks, markers or fillers.
						Assert.Matches(@"^[\w'.-]+$", x.Text);
						Assert.True(x.Span > 0);
						Assert.True(x.Volume > 0);
					});
					// Only one word needs a mean F0 between 60 and 400, not every word.
					Assert.Contains(words, x => x.F0Mean > 60 && x.F0Mean < 400);
					for (int i = 1; i < words.Length; i++)
						Assert.True(words[i].Offset > words[i - 1].Offset);
					// Offsets and spans are in seconds, compared with Duration.TotalSeconds, with
					// 50 ms of slack.
					Assert.True(words.Last().Offset + words.Last().Span <= voice.Duration.TotalSeconds + 0.05);
					Assert.Equal(0.0, progress.First());
					Assert.Equal(1.0, progress.Last());
					Assert.True(progress.Count > 3);
					// Progress rises from 0.0 to 1.0 without stepping back, over at least four
					// reports.
					for (int i = 1; i < progress.Count; i++)
						Assert.True(progress[i] >= progress[i - 1]);

					// A second run of the same recognizer places the words in this recording again.
					Assert.All(recognizer.Recognize(voice, CancellationToken.None), x => Assert.True(x.Offset + x.Span <= voice.Duration.TotalSeconds + 0.05));

					// Cancelled part way through, the run gives null and never reports 1.
					progress.Clear();
					using (var cancellation = new CancellationTokenSource()) {
						// This handler is added beside the first, which still records progress, so
						// the list shows every value reported before and after the cancel.
						recognizer.Updating += (sender, e) => {
							if (e.Progress > 0)
								cancellation.Cancel();
						};
						Assert.Null(recognizer.Recognize(voice, cancellation.Token));
					}
					Assert.DoesNotContain(1.0, progress);
				}
			} finally {
				File.Delete(path);
			}
		}

		[Fact]
		public void MissingConfigurationFileIsNamed()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jconf");
			var x = Assert.Throws<FileNotFoundException>(() => new Recognizer(path));
			// The message must hold the full path that was asked for.
			Assert.Contains(path, x.Message);
		}
	}
}
