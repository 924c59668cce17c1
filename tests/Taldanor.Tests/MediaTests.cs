/*
 * Checks the media layer against files that espeak-ng speaks into a per-test temp directory. It
 * covers Voice's duration, hash, title, cached waveform and spectrum, the MediaReader and
 * MediaWriter round trips, and MediaPlayerControl's state sequence. Expected values come from the
 * WAV itself, through sox for the raw samples and the header's byte rate for seconds, rather than
 * from fixed numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static Taldanor.Tests.TestSupport;

namespace Taldanor.Tests
{
	public class MediaTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "mediatests-" + Guid.NewGuid().ToString("N"));

		public MediaTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>Speaks the text into a WAV; a title goes into a RIFF LIST/INFO chunk after the data.</summary>
		string Speak(string text, string title = null)
		{
			var path = TestSupport.Speak(Path.Combine(dir, "voice.wav"), text);
			if (title != null) {
				// The title plus NULs, cut to an even length as RIFF chunks need: "Greeting" (8
				// letters) takes 10 bytes, and a 9-letter title also takes 10.
				var name = Encoding.ASCII.GetBytes(title + "\0\0").Take((title.Length + 2) & ~1).ToArray();
				using (var w = new BinaryWriter(File.Open(path, FileMode.Open))) {
					w.Seek(0, SeekOrigin.End);
					w.Write(Encoding.ASCII.GetBytes("LIST"));
					// The LIST size counts "INFO", "INAM", the INAM size field and the name: 4 + 4
					// + 4 + name length.
					w.Write(12 + name.Length);
					w.Write(Encoding.ASCII.GetBytes("INFOINAM"));
					w.Write(name.Length);
					w.Write(name);
					// Rewrites the RIFF size at offset 4 to cover the whole file minus its "RIFF"
					// tag and size field, so the appended chunk lies inside the RIFF.
					w.Seek(4, SeekOrigin.Begin);
					w.Write((int)w.BaseStream.Length - 8);
				}
			}
			return path;
		}

		/// <summary>
		/// For example, 32000 bytes at a byte rate of 32000 give 1 s.
		/// </summary>
		static double Seconds(string path, int bytes)
		{
			// The header's byte rate, as espeak-ng writes it.
			return (double)bytes / BitConverter.ToInt32(File.ReadAllBytes(path), 28);
		}

		[Fact]
		public async Task VoiceGivesDurationHashTitleWaveformAndSpectrum()
		{
			var path = Speak("hello world, this is a test", "Greeting");
			var raw = Path.Combine(dir, "voice.raw");
			// sox drops the header and writes the samples as raw bytes; their length and MD5 are
			// the references for Duration and Hash.
			Run("sox", string.Format("\"{0}\" -t raw \"{1}\"", path, raw));
			var samples = File.ReadAllBytes(raw);

			var voice = await Voice.Create(path);
			var seconds = Seconds(path, samples.Length);
			Assert.Equal(seconds, voice.Duration.TotalSeconds, 3);
			using (var md5 = MD5.Create())
				Assert.Equal(BitConverter.ToString(md5.ComputeHash(samples)).Replace("-", ""), voice.Hash);
			Assert.Equal("Greeting", voice.Title);

			var cache = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "cache", voice.Hash + ".wav");
			File.Delete(cache);
			var waveform = await voice.GetWaveform();
			// The waveform holds 2000 values per second of audio, within two values either way.
			Assert.InRange(waveform.Length, seconds * 2000 - 2, seconds * 2000 + 2);
			Assert.All(waveform, x => Assert.InRange(x, -1f, 1f));
			Assert.Contains(waveform, x => Math.Abs(x) > 0.1f);
			Assert.True(File.Exists(cache));
			// Another voice of the same recording reads its waveform from the cache.
			Assert.Equal(waveform, await (await Voice.Create(path)).GetWaveform());

			// A cache file that is still being written is read once it is whole.
			var other = await Voice.Create(path);
			var whole = File.ReadAllBytes(cache);
			Task<float[]> read;
			// GetWaveform starts while this test holds the voice's waveformLock and the cache file
			// is only half written; the file is whole again before the lock is released.
			lock (Field<object>(other, "waveformLock")) {
				File.WriteAllBytes(cache, whole.Take(whole.Length / 2).ToArray());
				read = other.GetWaveform();
				Thread.Sleep(500);
				File.WriteAllBytes(cache, whole);
			}
			Assert.Equal(waveform, await read);
			File.Delete(cache);

			var spectrum = await voice.GetSpectrum();
			// Four spectrum rows per whole 256 waveform values, each with 128 bins: for example,
			// 20000 values give 20000 / 256 = 78, times 4 = 312 rows.
			Assert.Equal(waveform.Length / 256 * 4, spectrum.GetLength(0));
			Assert.Equal(128, spectrum.GetLength(1));
			// Speech has bins above -45 dB.
			Assert.Contains(spectrum.Cast<float>(), x => x > 0.25f);
		}

		[Fact]
		public async Task TextFileNamedWavIsNoVoice()
		{
			var path = Path.Combine(dir, "text.wav");
			File.WriteAllText(path, "not a recording");
			await Assert.ThrowsAsync<FormatException>(() => Voice.Create(path));
		}

		[Fact]
		public void ReaderReadsSpanThatWriterWritesBack()
		{
			var path = Speak("one two three four five six");
			// Mono, 16 kHz, 16-bit: 32000 bytes per second.
			var format = new WaveFormat(1, 16000, 16);
			byte[] all, span;
			using (var reader = new MediaReader(path, format)) {
				Assert.Equal(format, reader.GetWaveFormat());
				reader.ReadSamples(out all);
				// Starting at 0.5 s for 0.25 s: 0.25 × 32000 = 8000 bytes.
				reader.ReadSamples(out span, 0.5, 0.25);
			}
			Assert.Equal(8000, span.Length);
			// Past the resampler's first few samples, the span is that part of the whole.
			Assert.Equal(all.Skip(16000 + 200).Take(7800), span.Skip(200));

			var clip = Path.Combine(dir, "clip.wav");
			using (var writer = new MediaWriter(clip, format))
				writer.WriteSamples(span);
			byte[] back;
			using (var reader = new MediaReader(clip, format)) {
				// 8000 bytes at 32000 bytes per second read back as exactly 0.25 s.
				Assert.Equal(TimeSpan.FromSeconds(0.25), reader.GetDuration());
				reader.ReadSamples(out back);
			}
			Assert.Equal(span, back);

			// An odd byte at the end of 8-bit samples read as 16-bit ones is dropped.
			var odd = Path.Combine(dir, "odd.wav");
			using (var writer = new MediaWriter(odd, new WaveFormat(1, 8000, 8)))
				writer.WriteSamples(new byte[] { 1, 2, 3, 4, 5 });
			short[] shorts;
			using (var reader = new MediaReader(odd))
				reader.ReadSamples(out shorts);
			Assert.Equal(new short[] { 0x0201, 0x0403 }, shorts);

			// VoiceControl falls back to another name on this code.
			var x = Assert.Throws<MediaFoundation.Misc.MFException>(() => new MediaWriter(Path.Combine(dir, new string('a', 300) + ".wav"), format));
			// unchecked turns the unsigned HRESULT constant into the negative int that HResult
			// holds.
			Assert.Equal(unchecked((int)0x8007007B), x.HResult);
		}


		[Fact]
		public void PlayerControlStartsPausesResumesAndEnds()
		{
			OnUiThread(() => {
				var path = Speak("hello world, this is a test of the player");
				var states = new List<MediaPlayer.State>();
				using (var control = new MediaPlayerControl()) {
					control.StateChanged += (sender, e) => states.Add(e.PlayerState);
					control.Show();
					control.OpenURL(path);
					// Seeking to 0.5 s before playback starts is why Seeking appears between
					// OpenPending and Started in the states below.
					control.CurrentTime = TimeSpan.FromSeconds(0.5);
					Pump(() => states.Last() == MediaPlayer.State.Started, 5);
					// An audio-only file shows the NO VIDEO label.
					Assert.True(control.Controls.OfType<Label>().Single(x => x.Text == "NO VIDEO").Visible);
					// The file size minus its 44-byte header gives the sample bytes, so the
					// duration is checked to 0.01 s against the header's rate.
					Assert.Equal(Seconds(path, (int)new FileInfo(path).Length - 44), control.TotalTime.TotalSeconds, 2);
					var time = control.CurrentTime;
					Assert.InRange(time.TotalSeconds, 0.5, 1.5);
					// Playback advances: within 1 s the time moves more than 0.3 s past the
					// reading above.
					Pump(() => control.CurrentTime > time + TimeSpan.FromSeconds(0.3), 1);

					control.Pause();
					Pump(() => states.Last() == MediaPlayer.State.Paused, 2);
					time = control.CurrentTime;
					Thread.Sleep(300);
					// While paused, the reported time stays exactly the same after 300 ms.
					Assert.Equal(time, control.CurrentTime);

					control.Play();
					Pump(() => states.Last() == MediaPlayer.State.Started, 2);
					Assert.True(control.CurrentTime >= time);
					// Waits for the end with 2 s of slack beyond the total time.
					Pump(() => states.Last() == MediaPlayer.State.Ended, control.TotalTime.TotalSeconds + 2);
					Assert.Equal(new[] {
						MediaPlayer.State.Ready, MediaPlayer.State.OpenPending, MediaPlayer.State.Seeking, MediaPlayer.State.Started,
						MediaPlayer.State.Paused, MediaPlayer.State.Started, MediaPlayer.State.Ended }, states.ToArray());
				}
			});
		}
	}
}
