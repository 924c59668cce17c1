/*
 * Represents one audio file. A factory either reads its samples once, to derive an MD5 hash of the
 * decoded sample bytes, its duration, title and last-write time, or rebuilds the object from
 * stored values. The waveform is decoded on first request at 2000 Hz, 8-bit mono. It is saved in a
 * cache folder beside the executable, named by the hash, and then kept in memory. The spectrum is
 * computed from that waveform, and words are attached from outside.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Threading.Tasks;
using Speech;

namespace Taldanor {
	[System.Diagnostics.DebuggerDisplay("{path}")]
	class Voice
	{
		/// <summary>
		/// Both the write and the read of the cache file take this lock, so one GetWaveform call
		/// does not read what another is still writing.
		/// </summary>
		readonly object waveformLock = new object();
		readonly string path;
		readonly DateTime modified;
		readonly string hash;
		readonly string title;
		readonly TimeSpan duration;
		/// <summary>
		/// Replaced from outside; VoiceControl.HasEqual compares this array by reference.
		/// </summary>
		Word[] words;
		float[] waveform;
		float[,] spectrum;

		public string Path {
			get { return path; }
		}

		public DateTime Modified {
			get { return modified; }
		}

		public string Hash {
			get { return hash; }
		}

		public string Title {
			get { return title; }
		}

		public TimeSpan Duration {
			get { return duration; }
		}

		public Word[] Words {
			get { return words; }
			set { words = value; }
		}

		public async Task<float[]> GetWaveform()
		{
			if (waveform != null)
				return await Task.FromResult(waveform);
			return await Task.Run(() => {
				var dir = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
				// One channel at 2000 Hz with 8-bit samples, so each byte is one sample and one
				// second gives 2000 floats.
				var format = new WaveFormat(1, 2000, 8);
				var cachePath = string.Format(@"{0}\cache\{1}.wav", dir, Hash);
				if (!File.Exists(cachePath)) {
					// double check locking
					lock (waveformLock) {
						if (!File.Exists(cachePath)) {
							byte[] data;
							using (var reader = new MediaReader(path, format)) {
								reader.ReadSamples(out data);
							}
							var samples = new float[data.Length];
							for (int i = 0; i < data.Length; ++i) {
								// 8-bit PCM is unsigned around 128: byte 0 gives -1.0, 128 gives 0
								// and 255 gives 0.9921875.
								samples[i] = (data[i] - 128.0f) / 128.0f;
							}
							Directory.CreateDirectory(System.IO.Path.GetDirectoryName(cachePath));
							using (var writer = new MediaWriter(cachePath, format)) {
								// The cache keeps the raw bytes; later calls convert them again on
								// the read path below.
								writer.WriteSamples(data);
							}

							return waveform = samples;
						}
					}
				}
				byte[] buffer;
				// Taken after the check too, so a cache file still being written is read once it is
				// whole.
				lock (waveformLock) {
					using (var reader = new MediaReader(cachePath)) {
						reader.ReadSamples(out buffer);
					}
				}
				var cache = Array.ConvertAll(buffer, (byte x) => (x - 128.0f) / 128.0f);
				return waveform = cache;
			});
		}

		public async Task<float[,]> GetSpectrum()
		{
			if (spectrum != null)
				return await Task.FromResult(spectrum);
			return await Task.Run(async () => {
				var waveform = await GetWaveform();
				if (waveform == null)
					return null;
				// Frames of 256 samples advance by 64, giving about four frames per 256-sample
				// block, hence blockCount * 4 rows.
				var blockCount = waveform.Length / 256;
				var binCount = 128;
				var levels = new float[blockCount * 4, binCount];
				var frame = new NAudio.Dsp.Complex[256];
				for (int i = 0, j = 0, k = 0; i < waveform.Length; ++i, ++j) {
					// At i = 256 the full frame is transformed, then i drops to 64, so the next
					// frame holds samples 64 to 319.
					if (256 <= j) {
						var log2m = (int)Math.Log(256, 2);
						NAudio.Dsp.FastFourierTransform.FFT(true, log2m, frame);
						for (int bin = 0; bin < binCount; bin++) {
							var amplitude = Math.Sqrt(frame[bin].X * frame[bin].X + frame[bin].Y * frame[bin].Y);
							var db = 20.0 * Math.Log10(amplitude);
							// Maps decibels onto 0 to 1: -60 dB or lower gives 0, -30 dB gives
							// 0.5, 0 dB gives 1.
							var scaled = db < -60 ? 1 : db / -60;
							levels[k, bin] = 1.0f - (float)scaled;
						}
						j = 0;
						k++;
						i -= 192; // 75% overlap
					}
					frame[j].X = (float)(waveform[i] * NAudio.Dsp.FastFourierTransform.HammingWindow(j, 256));
					frame[j].Y = 0;
				}
				return spectrum = levels;
			});
		}

		public static async Task<Voice> Create(string path)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("file not found.", path);
			return await Task.Run(() => {
				MediaReader reader;
				try {
					reader = new MediaReader(path);
				} catch (MediaFoundation.Misc.MFException x) {
					throw new FormatException("invalid file format", x);
				}
				byte[] hashValue;
				TimeSpan duration;
				using (reader)
				using (var md5 = MD5.Create()) {
					byte[] data;
					reader.ReadSamples(out data);
					// The hash covers decoded sample bytes rather than file bytes and is written
					// as uppercase hex without dashes.
					hashValue = md5.ComputeHash(data);
					duration = reader.GetDuration();
				}
				var hash = BitConverter.ToString(hashValue).Replace("-", string.Empty);
				var modified = System.IO.File.GetLastWriteTime(path);
				var title = MediaReader.GetTitle(path);
				if (title == null)
					title = string.Empty;
				return new Voice(path, hash, duration, modified, title);
			});
		}

		public static async Task<Voice> Create(string path, string hash, TimeSpan duration, DateTime modified, string title)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("file not found.", path);
			var latestModified = System.IO.File.GetLastWriteTime(path);
			// An unchanged write time reuses the stored values without opening the file; otherwise
			// only title and time are refreshed, and the given hash and duration are kept.
			if (modified == latestModified)
				return await Task.FromResult(new Voice(path, hash, duration, modified, title));
			return await Task.Run(() => {
				var value = MediaReader.GetTitle(path);
				if (value == null)
					value = string.Empty;
				return new Voice(path, hash, duration, latestModified, value);
			});
		}

		Voice(string path, string hash, TimeSpan duration, DateTime modified, string title)
		{
			this.path = path;
			this.hash = hash;
			this.duration = duration;
			this.modified = modified;
			this.title = title;
		}
	}
}
