using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Speech
{
	/// <summary>
	/// Recognizes speech in 16 kHz mono 16-bit samples. Julius, the engine this library wrapped,
	/// can't be had here; the work is handed on to pocketsphinx (libpocketsphinx.so.3), configured
	/// from a Julius-style configuration file.
	/// </summary>
	public class Recognition : IDisposable
	{
		const string PocketSphinx = "libpocketsphinx.so.3";
		const string SphinxBase = "libsphinxbase.so.3";
		// One decoder frame is 10 ms.
		const double FrameSeconds = 0.01;
		// Samples fed to the decoder between two progress reports: one second.
		const int PartLength = 16000;

		IntPtr config;
		IntPtr decoder;
		// The arguments stay allocated while the configuration refers to them.
		IntPtr[] argv = new IntPtr[0];
		double logBase;

		public event EventHandler<ProgressEventArgs> Pass1Progress;

		public event EventHandler<WordEventArgs> Pass2Result;

		/// <summary>
		/// Loads the acoustic model (-h), dictionary (-v) and language model (-d) that a Julius-style
		/// configuration file names; relative paths are taken from the file's own folder.
		/// </summary>
		public void Init(string jconfFile)
		{
			var dir = Path.GetDirectoryName(Path.GetFullPath(jconfFile));
			var options = new Dictionary<string, string>();
			foreach (var line in File.ReadAllLines(jconfFile)) {
				var hash = line.IndexOf('#');
				var tokens = (hash < 0 ? line : line.Substring(0, hash)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i + 1 < tokens.Length; i++)
					if (tokens[i] == "-h" || tokens[i] == "-v" || tokens[i] == "-d")
						options[tokens[i]] = Path.Combine(dir, tokens[++i]);
			}
			var args = new List<string>();
			foreach (var option in new[] { new[] { "-h", "-hmm", "acoustic model" }, new[] { "-v", "-dict", "dictionary" }, new[] { "-d", "-lm", "language model" } }) {
				string path;
				if (!options.TryGetValue(option[0], out path))
					throw new InvalidDataException(string.Format("The configuration file {0} names no {1} ({2}).", jconfFile, option[2], option[0]));
				if (!File.Exists(path) && !Directory.Exists(path))
					throw new FileNotFoundException(string.Format("The {0} {1} named in {2} is not found.", option[2], path, jconfFile), path);
				args.Add(option[1]);
				args.Add(path);
			}

			// The decoder's log goes to a scratch file, so that its errors can say which model
			// file is unusable, and is then silenced.
			var log = Path.GetTempFileName();
			string[] errors;
			try {
				err_set_logfile(log);
				argv = args.Select(x => Marshal.StringToHGlobalAnsi(x)).ToArray();
				config = cmd_ln_parse_r(IntPtr.Zero, ps_args(), argv.Length, argv, 1);
				if (config != IntPtr.Zero)
					decoder = ps_init(config);
				err_set_logfile("/dev/null");
				errors = File.ReadAllLines(log).Where(x => x.StartsWith("ERROR") || x.StartsWith("FATAL")).ToArray();
			} catch (DllNotFoundException x) {
				throw new NotSupportedException(string.Format("Speech recognition needs pocketsphinx ({0}, {1}), which is not installed: {2}", PocketSphinx, SphinxBase, x.Message), x);
			} catch (EntryPointNotFoundException x) {
				throw new NotSupportedException(string.Format("The installed pocketsphinx is not supported: {0}", x.Message), x);
			} finally {
				File.Delete(log);
			}
			if (decoder == IntPtr.Zero)
				throw new InvalidDataException(string.Format("The models named in {0} can't be loaded.\n{1}", jconfFile, string.Join("\n", errors)));
			logBase = logmath_get_base(ps_get_logmath(decoder));
		}

		/// <summary>
		/// Recognizes the samples, raising Pass1Progress after each part fed to the decoder and
		/// Pass2Result once at the end unless a handler of Pass1Progress set Canceled.
		/// </summary>
		public void Recognize(short[] samples)
		{
			var handle = GCHandle.Alloc(samples, GCHandleType.Pinned);
			try {
				Check(ps_start_utt(decoder), "ps_start_utt");
				for (int done = 0; done < samples.Length;) {
					var length = Math.Min(PartLength, samples.Length - done);
					Check(ps_process_raw(decoder, handle.AddrOfPinnedObject() + done * sizeof(short), (UIntPtr)length, 0, 0), "ps_process_raw");
					done += length;
					var e = new ProgressEventArgs((double)done / samples.Length);
					if (Pass1Progress != null)
						Pass1Progress(this, e);
					if (e.Canceled) {
						ps_end_utt(decoder);
						return;
					}
				}
				Check(ps_end_utt(decoder), "ps_end_utt");
			} finally {
				handle.Free();
			}

			var words = new List<Word>();
			// pocketsphinx counts frames from the decoder's first utterance on; the first segment,
			// the sentence start, begins at this utterance's first frame.
			int? first = null;
			for (var seg = ps_seg_iter(decoder); seg != IntPtr.Zero; seg = ps_seg_next(seg)) {
				int start, end, ascr, lscr, lback;
				ps_seg_frames(seg, out start, out end);
				if (first == null)
					first = start;
				start -= first.Value;
				end -= first.Value;
				ps_seg_prob(seg, out ascr, out lscr, out lback);
				var frames = end - start + 1;
				var category = Category.Other;
				var text = GetText(ReadUtf8(ps_seg_word(seg)), ref category);
				words.Add(new Word(text, start * FrameSeconds, frames * FrameSeconds, category, ascr * Math.Log(logBase) / frames));
			}
			if (Pass2Result != null)
				Pass2Result(this, new WordEventArgs(words.ToArray()));
		}

		/// <summary>
		/// Gives the text of a dictionary word: empty for sentence markers, silences and fillers,
		/// else the word without its pronunciation-variant mark, and without a "+part-of-speech"
		/// suffix (Julius dictionary style) that sets the category.
		/// </summary>
		static string GetText(string word, ref Category category)
		{
			if (word.StartsWith("<") || word.StartsWith("[") || word.StartsWith("++"))
				return string.Empty;
			var variant = word.LastIndexOf('(');
			if (variant > 0 && word.EndsWith(")"))
				word = word.Substring(0, variant);
			var plus = word.LastIndexOf('+');
			if (plus > 0) {
				switch (word.Substring(plus + 1)) {
				case "名詞":
					category = Category.Noun;
					break;
				case "助詞":
					category = Category.Postposition;
					break;
				case "記号":
				case "補助記号":
					category = Category.Symbol;
					break;
				default:
					return word;
				}
				word = word.Substring(0, plus);
			}
			return word;
		}

		static string ReadUtf8(IntPtr text)
		{
			var length = 0;
			while (Marshal.ReadByte(text, length) != 0)
				length++;
			var bytes = new byte[length];
			Marshal.Copy(text, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes);
		}

		static void Check(int result, string function)
		{
			if (result < 0)
				throw new InvalidOperationException(string.Format("pocketsphinx {0} failed ({1}).", function, result));
		}

		~Recognition()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (decoder != IntPtr.Zero) {
				ps_free(decoder);
				decoder = IntPtr.Zero;
			}
			if (config != IntPtr.Zero) {
				cmd_ln_free_r(config);
				config = IntPtr.Zero;
			}
			foreach (var arg in argv)
				Marshal.FreeHGlobal(arg);
			argv = new IntPtr[0];
		}

		[DllImport(PocketSphinx)]
		static extern IntPtr ps_args();

		[DllImport(PocketSphinx)]
		static extern IntPtr ps_init(IntPtr config);

		[DllImport(PocketSphinx)]
		static extern int ps_free(IntPtr ps);

		[DllImport(PocketSphinx)]
		static extern IntPtr ps_get_logmath(IntPtr ps);

		[DllImport(PocketSphinx)]
		static extern int ps_start_utt(IntPtr ps);

		[DllImport(PocketSphinx)]
		static extern int ps_process_raw(IntPtr ps, IntPtr data, UIntPtr n_samples, int no_search, int full_utt);

		[DllImport(PocketSphinx)]
		static extern int ps_end_utt(IntPtr ps);

		[DllImport(PocketSphinx)]
		static extern IntPtr ps_seg_iter(IntPtr ps);

		[DllImport(PocketSphinx)]
		static extern IntPtr ps_seg_next(IntPtr seg);

		[DllImport(PocketSphinx)]
		static extern IntPtr ps_seg_word(IntPtr seg);

		[DllImport(PocketSphinx)]
		static extern void ps_seg_frames(IntPtr seg, out int out_sf, out int out_ef);

		[DllImport(PocketSphinx)]
		static extern int ps_seg_prob(IntPtr seg, out int out_ascr, out int out_lscr, out int out_lback);

		[DllImport(SphinxBase)]
		static extern IntPtr cmd_ln_parse_r(IntPtr inout_cmdln, IntPtr defn, int argc, IntPtr[] argv, int strict);

		[DllImport(SphinxBase)]
		static extern int cmd_ln_free_r(IntPtr cmdln);

		[DllImport(SphinxBase)]
		static extern int err_set_logfile(string path);

		[DllImport(SphinxBase)]
		static extern double logmath_get_base(IntPtr lmath);
	}
}
