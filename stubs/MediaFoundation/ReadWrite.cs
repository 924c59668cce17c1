// A stand-in for the Windows Media Foundation source reader and sink writer (namespace
// MediaFoundation.ReadWrite), because Media Foundation can't be had here. The source reader
// decodes the audio of a WAV file with NAudio.Core and converts it to the PCM type set with
// SetCurrentMediaType (channel count, sample rate, 8-bit unsigned or 16-bit signed); the sink
// writer writes a WAV file of the type it is given with NAudio.Core's WaveFileWriter.
using System;
using System.IO;
using MediaFoundation.Misc;
using NAudio.Wave;

namespace MediaFoundation.ReadWrite
{
	public enum MF_SOURCE_READER
	{
		FirstAudioStream = unchecked((int)0xFFFFFFFD),
		MediaSource = unchecked((int)0xFFFFFFFF),
	}

	[Flags]
	public enum MF_SOURCE_READER_FLAG
	{
		None = 0,
		EndOfStream = 0x2,
	}

	public enum MF_SOURCE_READER_CONTROL_FLAG
	{
		None = 0,
	}

	public interface IMFSourceReader
	{
		HResult SetStreamSelection(int streamIndex, bool selected);
		HResult SetCurrentMediaType(int streamIndex, object reserved, IMFMediaType mediaType);
		HResult GetCurrentMediaType(int streamIndex, out IMFMediaType mediaType);
		HResult GetPresentationAttribute(int streamIndex, Guid key, PropVariant value);
		HResult SetCurrentPosition(Guid timeFormat, PropVariant position);
		HResult ReadSample(int streamIndex, MF_SOURCE_READER_CONTROL_FLAG controlFlags, out int actualStreamIndex, out MF_SOURCE_READER_FLAG streamFlags, out long timestamp, out IMFSample sample);
	}

	public interface IMFSinkWriter
	{
		HResult AddStream(IMFMediaType targetMediaType, out int streamIndex);
		HResult SetInputMediaType(int streamIndex, IMFMediaType inputMediaType, IMFAttributes encodingParameters);
		HResult BeginWriting();
		HResult WriteSample(int streamIndex, IMFSample sample);
		HResult Finalize_();
	}

	sealed class SourceReader : IMFSourceReader, IDisposable
	{
		readonly WaveFileReader file;
		NAudio.Wave.WaveFormat output;
		ISampleProvider converter;
		bool selected = true;
		long start;    // the time of the last seek, in 100 ns units
		long frames;   // the frames read since then

		internal SourceReader(WaveFileReader file)
		{
			this.file = file;
			// Before a type is set the reader gives the file's own samples, as 16-bit PCM when
			// they are neither 8- nor 16-bit PCM.
			var f = file.WaveFormat;
			var pcm = f.Encoding == WaveFormatEncoding.Pcm && (f.BitsPerSample == 8 || f.BitsPerSample == 16);
			output = new NAudio.Wave.WaveFormat(f.SampleRate, pcm ? f.BitsPerSample : 16, f.Channels);
			Seek(0);
		}

		static bool IsAudioStream(int streamIndex)
		{
			return streamIndex == (int)MF_SOURCE_READER.FirstAudioStream || streamIndex == 0;
		}

		long Position {
			get { return start + frames * 10000000L / output.SampleRate; }
		}

		/// <summary>
		/// Positions the file at the given time and, unless the file's samples are passed on as
		/// they are, builds the chain that converts them: to float, to the channel count, to the
		/// sample rate.
		/// </summary>
		HResult Seek(long time)
		{
			var f = file.WaveFormat;
			var frame = Math.Min(time * f.SampleRate / 10000000L, file.Length / f.BlockAlign);
			file.Position = frame * f.BlockAlign;
			start = time;
			frames = 0;
			converter = null;
			if (f.Encoding == WaveFormatEncoding.Pcm && f.BitsPerSample == output.BitsPerSample
				&& f.Channels == output.Channels && f.SampleRate == output.SampleRate)
				return HResult.S_OK;
			var p = file.ToSampleProvider();
			if (p.WaveFormat.Channels == 2 && output.Channels == 1)
				p = p.ToMono(0.5f, 0.5f);
			else if (p.WaveFormat.Channels == 1 && output.Channels == 2)
				p = p.ToStereo(1, 1);
			else if (p.WaveFormat.Channels != output.Channels)
				return HResult.MF_E_INVALIDMEDIATYPE;
			if (p.WaveFormat.SampleRate != output.SampleRate)
				p = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(p, output.SampleRate);
			converter = p;
			return HResult.S_OK;
		}

		public HResult SetStreamSelection(int streamIndex, bool selected)
		{
			if (!IsAudioStream(streamIndex))
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			this.selected = selected;
			return HResult.S_OK;
		}

		public HResult SetCurrentMediaType(int streamIndex, object reserved, IMFMediaType mediaType)
		{
			if (!IsAudioStream(streamIndex))
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			NAudio.Wave.WaveFormat format;
			var hr = MediaType.ToPcm(mediaType, out format);
			if (hr < 0)
				return hr;
			var previous = output;
			var position = Position;
			output = format;
			hr = Seek(position);
			if (hr < 0) {
				output = previous;
				Seek(position);
			}
			return hr;
		}

		public HResult GetCurrentMediaType(int streamIndex, out IMFMediaType mediaType)
		{
			mediaType = null;
			if (!IsAudioStream(streamIndex))
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			mediaType = MediaType.FromPcm(output);
			return HResult.S_OK;
		}

		public HResult GetPresentationAttribute(int streamIndex, Guid key, PropVariant value)
		{
			if (streamIndex != (int)MF_SOURCE_READER.MediaSource)
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			if (key != MFAttributesClsid.MF_PD_DURATION)
				return HResult.MF_E_ATTRIBUTENOTFOUND;
			value.Set(ConstPropVariant.VariantType.UInt64, (ulong)WaveSource.GetDuration(file));
			return HResult.S_OK;
		}

		public HResult SetCurrentPosition(Guid timeFormat, PropVariant position)
		{
			if (timeFormat != Guid.Empty)
				return HResult.MF_E_UNSUPPORTED_TIME_FORMAT;
			if (position.GetVariantType() != ConstPropVariant.VariantType.Int64 || (long)position.value < 0)
				return HResult.E_INVALIDARG;
			return Seek((long)position.value);
		}

		/// <summary>
		/// Gives about a tenth of a second of samples at a time, then a read with no sample and
		/// the end-of-stream flag.
		/// </summary>
		public HResult ReadSample(int streamIndex, MF_SOURCE_READER_CONTROL_FLAG controlFlags, out int actualStreamIndex, out MF_SOURCE_READER_FLAG streamFlags, out long timestamp, out IMFSample sample)
		{
			actualStreamIndex = 0;
			streamFlags = MF_SOURCE_READER_FLAG.None;
			timestamp = Position;
			sample = null;
			if (!IsAudioStream(streamIndex))
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			if (!selected)
				return HResult.MF_E_INVALIDREQUEST;
			var count = Math.Max(1, output.SampleRate / 10);
			var bytes = new byte[count * output.BlockAlign];
			int n;
			try {
				if (converter == null) {
					n = file.Read(bytes, 0, bytes.Length);
				} else {
					var buffer = new float[count * output.Channels];
					var m = converter.Read(buffer, 0, buffer.Length);
					for (int i = 0; i < m; ++i) {
						if (output.BitsPerSample == 8) {
							bytes[i] = (byte)Math.Max(0, Math.Min(255, Math.Round((buffer[i] + 1) * 128)));
						} else {
							var v = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(buffer[i] * 32768)));
							bytes[2 * i] = (byte)v;
							bytes[2 * i + 1] = (byte)(v >> 8);
						}
					}
					n = m * output.BitsPerSample / 8;
				}
			} catch (IOException x) {
				return COMBase.FromException(x);
			}
			n -= n % output.BlockAlign;
			if (n == 0) {
				streamFlags = MF_SOURCE_READER_FLAG.EndOfStream;
				return HResult.S_OK;
			}
			var s = new Sample();
			s.AddBuffer(new MemoryBuffer(bytes, n));
			s.SetSampleTime(timestamp);
			sample = s;
			frames += n / output.BlockAlign;
			return HResult.S_OK;
		}

		public void Dispose()
		{
			file.Dispose();
		}
	}

	sealed class SinkWriter : IMFSinkWriter, IDisposable
	{
		Stream stream;
		WaveFileWriter writer;
		NAudio.Wave.WaveFormat format;
		bool hasInput;

		internal SinkWriter(Stream stream)
		{
			this.stream = stream;
		}

		/// <summary>A WAV holds one stream.</summary>
		public HResult AddStream(IMFMediaType targetMediaType, out int streamIndex)
		{
			streamIndex = 0;
			if (format != null)
				return HResult.MF_E_INVALIDREQUEST;
			return MediaType.ToPcm(targetMediaType, out format);
		}

		/// <summary>The stand-in has no encoder: the input is written as it is, so it must be the stream's type.</summary>
		public HResult SetInputMediaType(int streamIndex, IMFMediaType inputMediaType, IMFAttributes encodingParameters)
		{
			if (format == null || streamIndex != 0)
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			NAudio.Wave.WaveFormat input;
			var hr = MediaType.ToPcm(inputMediaType, out input);
			if (hr < 0)
				return hr;
			if (!input.Equals(format))
				return HResult.MF_E_INVALIDMEDIATYPE;
			hasInput = true;
			return HResult.S_OK;
		}

		public HResult BeginWriting()
		{
			if (!hasInput || writer != null || stream == null)
				return HResult.MF_E_INVALIDREQUEST;
			writer = new WaveFileWriter(stream, format);
			return HResult.S_OK;
		}

		public HResult WriteSample(int streamIndex, IMFSample sample)
		{
			if (streamIndex != 0)
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			var s = sample as Sample;
			if (writer == null || s == null)
				return s == null ? HResult.E_INVALIDARG : HResult.MF_E_INVALIDREQUEST;
			try {
				var bytes = s.ToArray();
				writer.Write(bytes, 0, bytes.Length);
			} catch (IOException x) {
				return COMBase.FromException(x);
			}
			return HResult.S_OK;
		}

		/// <summary>Completes the header and closes the file.</summary>
		public HResult Finalize_()
		{
			if (writer == null)
				return HResult.MF_E_INVALIDREQUEST;
			try {
				writer.Dispose();
			} catch (IOException x) {
				return COMBase.FromException(x);
			} finally {
				writer = null;
				stream = null;
			}
			return HResult.S_OK;
		}

		public void Dispose()
		{
			if (writer != null)
				writer.Dispose();
			else if (stream != null)
				stream.Dispose();
			writer = null;
			stream = null;
		}
	}
}
