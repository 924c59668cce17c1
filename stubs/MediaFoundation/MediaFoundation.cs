// A stand-in for Windows Media Foundation and its .NET wrapper (namespaces MediaFoundation and
// MediaFoundation.EVR), because neither can be had here. It has only the members Taldanor calls
// and works on WAV files, which it hands to NAudio.Core: the source resolver opens a WAV as a
// media source with one audio stream, its duration and the title of its RIFF LIST/INFO chunk;
// media types, samples, buffers and topologies are plain managed objects. The media session is
// in MediaSession.cs, the source reader and sink writer in ReadWrite.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MediaFoundation.Misc;
using MediaFoundation.ReadWrite;

namespace MediaFoundation
{
	public enum MFStartup { Full = 0 }

	[Flags]
	public enum MFResolution { MediaSource = 0x1, ContentDoesNotHaveToMatchExtensionOrMimeType = 0x20 }

	public enum MFObjectType { MediaSource = 0, Invalid = 3 }

	public enum MFSessionSetTopologyFlags { None = 0 }

	public enum MFTopologyType { OutputNode = 0, SourcestreamNode = 1 }

	public enum MFTopoStatus { Ready = 100 }

	public enum MFASync { FastIOProcessingCallback = 1 }

	public enum MFAsyncCallbackQueue { Standard = 1 }

	public enum MediaEventType
	{
		MEUnknown = 0,
		MESessionTopologyStatus = 111,
		MESessionStarted = 103,
		MESessionPaused = 104,
		MESessionStopped = 105,
		MESessionClosed = 106,
		MESessionEnded = 107,
		MESessionRateChanged = 108,
		MESessionScrubSampleComplete = 109,
		MESessionCapabilitiesChanged = 110,
		MESessionNotifyPresentationTime = 112,
		MENewPresentation = 113,
		MEEndOfPresentation = 215,
	}

	/// <summary>
	/// Attribute keys, services and media types are told apart by their names here: each GUID is
	/// derived from its name.
	/// </summary>
	static class Key
	{
		/// <summary>
		/// Real Media Foundation attribute keys, services and media types are fixed GUIDs from its
		/// headers; here each is the MD5 hash of its name, so none equals the real value.
		/// </summary>
		internal static Guid Of(string name)
		{
			using (var md5 = MD5.Create())
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
		}
	}

	public static class MFAttributesClsid
	{
		public static readonly Guid MF_PD_DURATION = Key.Of("MF_PD_DURATION");
		public static readonly Guid MF_MT_MAJOR_TYPE = Key.Of("MF_MT_MAJOR_TYPE");
		public static readonly Guid MF_MT_SUBTYPE = Key.Of("MF_MT_SUBTYPE");
		public static readonly Guid MF_MT_AUDIO_NUM_CHANNELS = Key.Of("MF_MT_AUDIO_NUM_CHANNELS");
		public static readonly Guid MF_MT_AUDIO_SAMPLES_PER_SECOND = Key.Of("MF_MT_AUDIO_SAMPLES_PER_SECOND");
		public static readonly Guid MF_MT_AUDIO_BLOCK_ALIGNMENT = Key.Of("MF_MT_AUDIO_BLOCK_ALIGNMENT");
		public static readonly Guid MF_MT_AUDIO_AVG_BYTES_PER_SECOND = Key.Of("MF_MT_AUDIO_AVG_BYTES_PER_SECOND");
		public static readonly Guid MF_MT_AUDIO_BITS_PER_SAMPLE = Key.Of("MF_MT_AUDIO_BITS_PER_SAMPLE");
		public static readonly Guid MF_MT_ALL_SAMPLES_INDEPENDENT = Key.Of("MF_MT_ALL_SAMPLES_INDEPENDENT");
		public static readonly Guid MF_EVENT_TOPOLOGY_STATUS = Key.Of("MF_EVENT_TOPOLOGY_STATUS");
		public static readonly Guid MF_TOPONODE_SOURCE = Key.Of("MF_TOPONODE_SOURCE");
		public static readonly Guid MF_TOPONODE_PRESENTATION_DESCRIPTOR = Key.Of("MF_TOPONODE_PRESENTATION_DESCRIPTOR");
		public static readonly Guid MF_TOPONODE_STREAM_DESCRIPTOR = Key.Of("MF_TOPONODE_STREAM_DESCRIPTOR");
		public static readonly Guid MF_TOPONODE_STREAMID = Key.Of("MF_TOPONODE_STREAMID");
		public static readonly Guid MF_TOPONODE_NOSHUTDOWN_ON_REMOVE = Key.Of("MF_TOPONODE_NOSHUTDOWN_ON_REMOVE");
	}

	public static class MFMediaType
	{
		public static readonly Guid Audio = Key.Of("MFMediaType_Audio");
		public static readonly Guid Video = Key.Of("MFMediaType_Video");
		public static readonly Guid PCM = Key.Of("MFAudioFormat_PCM");
	}

	public static class MFServices
	{
		public static readonly Guid MF_METADATA_PROVIDER_SERVICE = Key.Of("MF_METADATA_PROVIDER_SERVICE");
		public static readonly Guid MF_RATE_CONTROL_SERVICE = Key.Of("MF_RATE_CONTROL_SERVICE");
		public static readonly Guid MR_VIDEO_RENDER_SERVICE = Key.Of("MR_VIDEO_RENDER_SERVICE");
	}

	public interface IMFAttributes
	{
		HResult GetUINT32(Guid key, out int value);
		HResult SetUINT32(Guid key, int value);
		HResult GetUINT64(Guid key, out long value);
		HResult SetGUID(Guid key, Guid value);
		HResult SetUnknown(Guid key, object value);
	}

	public interface IMFMediaType : IMFAttributes { }

	public interface IMFMediaEvent : IMFAttributes
	{
		HResult GetType(out MediaEventType type);
		HResult GetStatus(out HResult status);
		HResult GetValue(PropVariant value);
	}

	public interface IMFMediaBuffer
	{
		HResult Lock(out IntPtr buffer, out int maxLength, out int currentLength);
		HResult Unlock();
		HResult SetCurrentLength(int length);
	}

	public interface IMFSample
	{
		HResult AddBuffer(IMFMediaBuffer buffer);
		HResult ConvertToContiguousBuffer(out IMFMediaBuffer buffer);
		HResult SetSampleTime(long time);
	}

	public interface IMFSourceResolver
	{
		HResult CreateObjectFromURL(string url, MFResolution flags, object props, out MFObjectType type, out object source);
	}

	public interface IMFMediaSource
	{
		HResult CreatePresentationDescriptor(out IMFPresentationDescriptor descriptor);
		HResult Shutdown();
	}

	public interface IMFPresentationDescriptor : IMFAttributes
	{
		HResult GetStreamDescriptorCount(out int count);
		HResult GetStreamDescriptorByIndex(int index, out bool selected, out IMFStreamDescriptor descriptor);
	}

	public interface IMFStreamDescriptor
	{
		HResult GetMediaTypeHandler(out IMFMediaTypeHandler handler);
	}

	public interface IMFMediaTypeHandler
	{
		HResult GetMajorType(out Guid majorType);
	}

	[Guid("9b1138ac-746a-43d1-83cd-753f1470891a")]
	public interface IMFMetadataProvider
	{
		HResult GetMFMetadata(IMFPresentationDescriptor descriptor, int streamIdentifier, int flags, out IMFMetadata metadata);
	}

	public interface IMFMetadata
	{
		HResult GetProperty(string name, PropVariant value);
	}

	public interface IMFActivate { }

	public interface IMFTopology
	{
		HResult AddNode(IMFTopologyNode node);
	}

	public interface IMFTopologyNode : IMFAttributes
	{
		HResult SetObject(object o);
		HResult ConnectOutput(int outputIndex, IMFTopologyNode downstreamNode, int inputIndex);
	}

	public interface IMFAsyncResult { }

	public interface IMFAsyncCallback
	{
		HResult GetParameters(out MFASync flags, out MFAsyncCallbackQueue queue);
		HResult Invoke(IMFAsyncResult asyncResult);
	}

	public interface IMFClock { }

	public interface IMFPresentationClock : IMFClock
	{
		HResult GetTime(out long time);
	}

	[Guid("d9162bcf-7b96-4af2-a26c-dcb27526a5aa")]
	public interface IMFRateSupport
	{
		HResult IsRateSupported(bool thin, float rate, MfFloat nearestSupportedRate);
	}

	[Guid("b49e057a-97d9-4f55-8ac5-7bd71dd892e1")]
	public interface IMFRateControl
	{
		HResult SetRate(bool thin, float rate);
	}

	public interface IMFMediaSession
	{
		HResult SetTopology(MFSessionSetTopologyFlags flags, IMFTopology topology);
		HResult Start(Guid timeFormat, PropVariant startPosition);
		HResult Pause();
		HResult Close();
		HResult Shutdown();
		HResult GetClock(out IMFClock clock);
		HResult BeginGetEvent(IMFAsyncCallback callback, object state);
		HResult EndGetEvent(IMFAsyncResult result, out IMFMediaEvent mediaEvent);
	}

	/// <summary>What MFGetService asks: the objects that offer services implement it.</summary>
	interface IGetService
	{
		HResult GetService(Guid service, Guid iid, out object o);
	}

	public static class MFExtern
	{
		const int Version = 0x00020070;
		static int started;

		public static HResult MFStartup(int version, MFStartup flags)
		{
			if (version != Version)
				return HResult.MF_E_BAD_STARTUP_VERSION;
			Interlocked.Increment(ref started);
			return HResult.S_OK;
		}

		public static HResult MFShutdown()
		{
			for (int n; 0 < (n = Volatile.Read(ref started)); )
				if (Interlocked.CompareExchange(ref started, n - 1, n) == n)
					break;
			return HResult.S_OK;
		}

		static HResult CheckStarted()
		{
			return Volatile.Read(ref started) > 0 ? HResult.S_OK : HResult.MF_E_PLATFORM_NOT_INITIALIZED;
		}

		public static HResult MFCreateSourceResolver(out IMFSourceResolver resolver)
		{
			resolver = null;
			var hr = CheckStarted();
			if (hr == HResult.S_OK)
				resolver = new SourceResolver();
			return hr;
		}

		public static HResult MFCreateSourceReaderFromURL(string url, IMFAttributes attributes, out IMFSourceReader reader)
		{
			reader = null;
			NAudio.Wave.WaveFileReader file = null;
			var hr = CheckStarted();
			if (hr == HResult.S_OK)
				hr = WaveSource.Open(url, out file);
			if (hr == HResult.S_OK)
				reader = new SourceReader(file);
			return hr;
		}

		/// <summary>
		/// Creates the file at once, so a name the file system refuses fails here; the container
		/// is WAV, the only one the stand-in writes.
		/// </summary>
		public static HResult MFCreateSinkWriterFromURL(string url, object byteStream, IMFAttributes attributes, out IMFSinkWriter writer)
		{
			writer = null;
			var hr = CheckStarted();
			if (hr < 0)
				return hr;
			// Unlike the real sink writer, which picks among several containers by the file
			// extension, only a .wav name is taken here.
			if (url == null || !string.Equals(Path.GetExtension(url), ".wav", StringComparison.OrdinalIgnoreCase))
				return HResult.MF_E_UNSUPPORTED_BYTESTREAM_TYPE;
			try {
				writer = new SinkWriter(new FileStream(url, FileMode.Create, FileAccess.Write));
			} catch (Exception x) {
				return COMBase.FromException(x);
			}
			return HResult.S_OK;
		}

		public static HResult MFCreateMediaType(out IMFMediaType mediaType)
		{
			mediaType = new MediaType();
			return HResult.S_OK;
		}

		public static HResult MFCreateMemoryBuffer(int maxLength, out IMFMediaBuffer buffer)
		{
			buffer = null;
			if (maxLength < 0)
				return HResult.E_INVALIDARG;
			buffer = new MemoryBuffer(maxLength);
			return HResult.S_OK;
		}

		public static HResult MFCreateSample(out IMFSample sample)
		{
			sample = new Sample();
			return HResult.S_OK;
		}

		public static HResult MFGetService(object o, Guid service, Guid iid, out object result)
		{
			result = null;
			var provider = o as IGetService;
			if (provider == null)
				return HResult.E_NOINTERFACE;
			return provider.GetService(service, iid, out result);
		}

		public static HResult MFCreateMediaSession(IMFAttributes configuration, out IMFMediaSession session)
		{
			session = null;
			var hr = CheckStarted();
			if (hr == HResult.S_OK)
				session = new MediaSession();
			return hr;
		}

		public static HResult MFCreateTopology(out IMFTopology topology)
		{
			topology = new Topology();
			return HResult.S_OK;
		}

		public static HResult MFCreateTopologyNode(MFTopologyType type, out IMFTopologyNode node)
		{
			node = new TopologyNode(type);
			return HResult.S_OK;
		}

		/// <summary>The audio renderer is a stand-in too: playback is silent.</summary>
		public static HResult MFCreateAudioRendererActivate(out IMFActivate activate)
		{
			activate = new Renderer(MFMediaType.Audio);
			return HResult.S_OK;
		}

		/// <summary>The video renderer offers no display service, so nothing is drawn.</summary>
		public static HResult MFCreateVideoRendererActivate(IntPtr hwndVideo, out IMFActivate activate)
		{
			activate = new Renderer(MFMediaType.Video);
			return HResult.S_OK;
		}
	}

	class Attributes : IMFAttributes
	{
		readonly Dictionary<Guid, object> items = new Dictionary<Guid, object>();

		public HResult GetUINT32(Guid key, out int value) { return Get(key, out value); }
		public HResult SetUINT32(Guid key, int value) { return Set(key, value); }
		public HResult GetUINT64(Guid key, out long value) { return Get(key, out value); }
		public HResult SetUINT64(Guid key, long value) { return Set(key, value); }
		public HResult GetGUID(Guid key, out Guid value) { return Get(key, out value); }
		public HResult SetGUID(Guid key, Guid value) { return Set(key, value); }
		public HResult GetUnknown<T>(Guid key, out T value) where T : class { return Get(key, out value); }
		public HResult SetUnknown(Guid key, object value) { return Set(key, value); }

		HResult Get<T>(Guid key, out T value)
		{
			object o;
			value = default(T);
			lock (items) {
				if (!items.TryGetValue(key, out o))
					return HResult.MF_E_ATTRIBUTENOTFOUND;
			}
			if (!(o is T))
				return HResult.MF_E_INVALIDTYPE;
			value = (T)o;
			return HResult.S_OK;
		}

		HResult Set(Guid key, object value)
		{
			lock (items)
				items[key] = value;
			return HResult.S_OK;
		}
	}

	class MediaType : Attributes, IMFMediaType
	{
		internal static MediaType FromPcm(NAudio.Wave.WaveFormat format)
		{
			var t = new MediaType();
			t.SetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Audio);
			t.SetGUID(MFAttributesClsid.MF_MT_SUBTYPE, MFMediaType.PCM);
			t.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_NUM_CHANNELS, format.Channels);
			t.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_SAMPLES_PER_SECOND, format.SampleRate);
			t.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_BLOCK_ALIGNMENT, format.BlockAlign);
			t.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_AVG_BYTES_PER_SECOND, format.AverageBytesPerSecond);
			t.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_BITS_PER_SAMPLE, format.BitsPerSample);
			t.SetUINT32(MFAttributesClsid.MF_MT_ALL_SAMPLES_INDEPENDENT, 1);
			return t;
		}

		/// <summary>
		/// Reads an uncompressed audio type of 1 or 2 channels, 8-bit unsigned or 16-bit signed,
		/// whose block alignment and byte rate agree with it.
		/// </summary>
		internal static HResult ToPcm(IMFMediaType type, out NAudio.Wave.WaveFormat format)
		{
			format = null;
			var t = type as MediaType;
			if (t == null)
				return HResult.E_INVALIDARG;
			Guid major, sub;
			int channels, rate, bits, align, bytes;
			if (t.GetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, out major) < 0 || major != MFMediaType.Audio
				|| t.GetGUID(MFAttributesClsid.MF_MT_SUBTYPE, out sub) < 0 || sub != MFMediaType.PCM
				|| t.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_NUM_CHANNELS, out channels) < 0 || channels < 1 || 2 < channels
				|| t.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_SAMPLES_PER_SECOND, out rate) < 0 || rate <= 0
				|| t.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_BITS_PER_SAMPLE, out bits) < 0 || (bits != 8 && bits != 16)
				|| t.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_BLOCK_ALIGNMENT, out align) < 0 || align != channels * bits / 8
				|| t.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_AVG_BYTES_PER_SECOND, out bytes) < 0 || bytes != align * rate)
				return HResult.MF_E_INVALIDMEDIATYPE;
			format = new NAudio.Wave.WaveFormat(rate, bits, channels);
			return HResult.S_OK;
		}
	}

	sealed class MemoryBuffer : IMFMediaBuffer, IDisposable
	{
		readonly int maxLength;
		IntPtr data;
		int length;

		internal MemoryBuffer(int maxLength)
		{
			this.maxLength = maxLength;
			data = Marshal.AllocHGlobal(Math.Max(1, maxLength));
		}

		internal MemoryBuffer(byte[] bytes, int count)
			: this(count)
		{
			Marshal.Copy(bytes, 0, data, count);
			length = count;
		}

		~MemoryBuffer()
		{
			Dispose();
		}

		public HResult Lock(out IntPtr buffer, out int maxLength, out int currentLength)
		{
			buffer = data;
			maxLength = this.maxLength;
			currentLength = length;
			return data == IntPtr.Zero ? HResult.MF_E_SHUTDOWN : HResult.S_OK;
		}

		/// <summary>
		/// Lock and Unlock keep no lock count here, so a buffer can be locked again without being
		/// unlocked.
		/// </summary>
		public HResult Unlock()
		{
			return HResult.S_OK;
		}

		public HResult SetCurrentLength(int length)
		{
			if (length < 0 || maxLength < length)
				return HResult.E_INVALIDARG;
			this.length = length;
			return HResult.S_OK;
		}

		internal byte[] ToArray()
		{
			var bytes = new byte[length];
			Marshal.Copy(data, bytes, 0, length);
			return bytes;
		}

		public void Dispose()
		{
			if (data != IntPtr.Zero) {
				Marshal.FreeHGlobal(data);
				data = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}
	}

	sealed class Sample : IMFSample
	{
		internal readonly List<MemoryBuffer> Buffers = new List<MemoryBuffer>();
		internal long Time;

		public HResult AddBuffer(IMFMediaBuffer buffer)
		{
			var b = buffer as MemoryBuffer;
			if (b == null)
				return HResult.E_INVALIDARG;
			Buffers.Add(b);
			return HResult.S_OK;
		}

		public HResult ConvertToContiguousBuffer(out IMFMediaBuffer buffer)
		{
			buffer = null;
			if (Buffers.Count == 0)
				return HResult.E_FAIL;
			if (Buffers.Count == 1) {
				buffer = Buffers[0];
			} else {
				var bytes = ToArray();
				buffer = new MemoryBuffer(bytes, bytes.Length);
			}
			return HResult.S_OK;
		}

		public HResult SetSampleTime(long time)
		{
			Time = time;
			return HResult.S_OK;
		}

		internal byte[] ToArray()
		{
			var stream = new MemoryStream();
			foreach (var b in Buffers) {
				var bytes = b.ToArray();
				stream.Write(bytes, 0, bytes.Length);
			}
			return stream.ToArray();
		}
	}

	sealed class Topology : IMFTopology
	{
		internal readonly List<TopologyNode> Nodes = new List<TopologyNode>();

		public HResult AddNode(IMFTopologyNode node)
		{
			var n = node as TopologyNode;
			if (n == null || Nodes.Contains(n))
				return HResult.E_INVALIDARG;
			Nodes.Add(n);
			return HResult.S_OK;
		}
	}

	sealed class TopologyNode : Attributes, IMFTopologyNode
	{
		internal readonly MFTopologyType Type;
		internal object Object;
		internal TopologyNode Output;

		internal TopologyNode(MFTopologyType type)
		{
			Type = type;
		}

		public HResult SetObject(object o)
		{
			Object = o;
			return HResult.S_OK;
		}

		/// <summary>Each node of a playback branch has one input and one output.</summary>
		public HResult ConnectOutput(int outputIndex, IMFTopologyNode downstreamNode, int inputIndex)
		{
			var n = downstreamNode as TopologyNode;
			// Only output 0 and input 0 connect here, while real topology nodes such as tee nodes
			// can have more than one output.
			if (outputIndex != 0 || inputIndex != 0 || n == null)
				return HResult.E_INVALIDARG;
			Output = n;
			return HResult.S_OK;
		}
	}

	sealed class Renderer : IMFActivate
	{
		internal readonly Guid MajorType;

		internal Renderer(Guid majorType)
		{
			MajorType = majorType;
		}
	}

	sealed class SourceResolver : IMFSourceResolver
	{
		/// <summary>Any file NAudio reads as a WAV resolves, whatever its extension.</summary>
		public HResult CreateObjectFromURL(string url, MFResolution flags, object props, out MFObjectType type, out object source)
		{
			type = MFObjectType.Invalid;
			source = null;
			if ((flags & MFResolution.MediaSource) == 0)
				return HResult.E_INVALIDARG;
			NAudio.Wave.WaveFileReader reader;
			var hr = WaveSource.Open(url, out reader);
			if (hr < 0)
				return hr;
			// The file is closed at once, and the source keeps only the duration and title. This
			// is unlike a real media source, which reads its stream during playback.
			using (reader)
				source = new WaveSource(WaveSource.GetDuration(reader), WaveSource.GetTitle(reader));
			type = MFObjectType.MediaSource;
			return HResult.S_OK;
		}
	}

	sealed class WaveSource : IMFMediaSource, IGetService, IMFMetadataProvider, IMFMetadata
	{
		readonly long duration;
		readonly string title;
		bool shutdown;

		internal WaveSource(long duration, string title)
		{
			this.duration = duration;
			this.title = title;
		}

		/// <summary>Opens a WAV file of PCM or float samples, which NAudio can turn into samples.</summary>
		internal static HResult Open(string path, out NAudio.Wave.WaveFileReader reader)
		{
			reader = null;
			try {
				reader = new NAudio.Wave.WaveFileReader(path);
			} catch (Exception x) {
				return COMBase.FromException(x);
			}
			switch (reader.WaveFormat.Encoding) {
				case NAudio.Wave.WaveFormatEncoding.Pcm:
				case NAudio.Wave.WaveFormatEncoding.IeeeFloat:
				case NAudio.Wave.WaveFormatEncoding.Extensible:
					return HResult.S_OK;
			}
			reader.Dispose();
			reader = null;
			return HResult.MF_E_TOPO_CODEC_NOT_FOUND;
		}

		/// <summary>The duration in 100 ns units.</summary>
		internal static long GetDuration(NAudio.Wave.WaveFileReader reader)
		{
			return reader.Length * 10000000L / reader.WaveFormat.AverageBytesPerSecond;
		}

		/// <summary>The INAM entry of the LIST/INFO chunk, or null.</summary>
		internal static string GetTitle(NAudio.Wave.WaveFileReader reader)
		{
			foreach (var chunk in reader.ExtraChunks) {
				if (chunk.IdentifierAsString != "LIST")
					continue;
				var data = reader.GetChunkData(chunk);
				if (data.Length < 4 || Encoding.ASCII.GetString(data, 0, 4) != "INFO")
					continue;
				for (int i = 4; i + 8 <= data.Length; ) {
					var id = Encoding.ASCII.GetString(data, i, 4);
					var size = Math.Min(BitConverter.ToInt32(data, i + 4), data.Length - i - 8);
					if (id == "INAM")
						return Encoding.UTF8.GetString(data, i + 8, size).TrimEnd('\0');
					i += 8 + size + (size & 1);
				}
			}
			return null;
		}

		public HResult CreatePresentationDescriptor(out IMFPresentationDescriptor descriptor)
		{
			descriptor = null;
			if (shutdown)
				return HResult.MF_E_SHUTDOWN;
			var pd = new PresentationDescriptor();
			pd.SetUINT64(MFAttributesClsid.MF_PD_DURATION, duration);
			descriptor = pd;
			return HResult.S_OK;
		}

		public HResult Shutdown()
		{
			shutdown = true;
			return HResult.S_OK;
		}

		public HResult GetService(Guid service, Guid iid, out object o)
		{
			o = null;
			if (service != MFServices.MF_METADATA_PROVIDER_SERVICE)
				return HResult.MF_E_UNSUPPORTED_SERVICE;
			if (iid != typeof(IMFMetadataProvider).GUID)
				return HResult.E_NOINTERFACE;
			o = this;
			return shutdown ? HResult.MF_E_SHUTDOWN : HResult.S_OK;
		}

		/// <summary>Stream 0 asks for the metadata of the whole presentation.</summary>
		public HResult GetMFMetadata(IMFPresentationDescriptor descriptor, int streamIdentifier, int flags, out IMFMetadata metadata)
		{
			metadata = null;
			if (descriptor == null)
				return HResult.E_POINTER;
			if (streamIdentifier != 0)
				return HResult.MF_E_INVALIDSTREAMNUMBER;
			metadata = this;
			return HResult.S_OK;
		}

		public HResult GetProperty(string name, PropVariant value)
		{
			if (name != "Title" || title == null)
				return HResult.MF_E_PROPERTY_NOT_FOUND;
			value.Set(ConstPropVariant.VariantType.String, title);
			return HResult.S_OK;
		}
	}

	/// <summary>
	/// A single object here serves as presentation descriptor, stream descriptor and type handler,
	/// where Media Foundation gives each its own object.
	/// </summary>
	sealed class PresentationDescriptor : Attributes, IMFPresentationDescriptor, IMFStreamDescriptor, IMFMediaTypeHandler
	{
		/// <summary>A WAV has one stream, the audio, and it is selected.</summary>
		public HResult GetStreamDescriptorCount(out int count)
		{
			count = 1;
			return HResult.S_OK;
		}

		public HResult GetStreamDescriptorByIndex(int index, out bool selected, out IMFStreamDescriptor descriptor)
		{
			selected = index == 0;
			descriptor = selected ? this : null;
			return selected ? HResult.S_OK : HResult.E_INVALIDARG;
		}

		public HResult GetMediaTypeHandler(out IMFMediaTypeHandler handler)
		{
			handler = this;
			return HResult.S_OK;
		}

		public HResult GetMajorType(out Guid majorType)
		{
			majorType = MFMediaType.Audio;
			return HResult.S_OK;
		}
	}
}

namespace MediaFoundation.EVR
{
	public class MFVideoNormalizedRect
	{
	}

	/// <summary>No object offers it here: there is no video display service.</summary>
	public interface IMFVideoDisplayControl
	{
		HResult RepaintVideo();
		HResult SetVideoPosition(MFVideoNormalizedRect source, MFRect destination);
	}
}
