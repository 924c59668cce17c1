// A stand-in for the interop helpers of the Media Foundation .NET wrapper (HResult, COMBase,
// MFError, MFException, PropVariant), because that wrapper and Windows Media Foundation itself
// can't be had here. Only the members Taldanor calls; the objects behind them are plain managed
// classes (MediaFoundation.cs, MediaSession.cs, ReadWrite.cs) that work on WAV files.
using System;
using System.IO;

namespace MediaFoundation.Misc
{
	public enum HResult
	{
		S_OK = 0,
		E_NOINTERFACE = unchecked((int)0x80004002),
		E_POINTER = unchecked((int)0x80004003),
		E_FAIL = unchecked((int)0x80004005),
		E_OUTOFMEMORY = unchecked((int)0x8007000E),
		E_INVALIDARG = unchecked((int)0x80070057),
		ERROR_INVALID_NAME = unchecked((int)0x8007007B),
		MF_E_PLATFORM_NOT_INITIALIZED = unchecked((int)0xC00D36B0),
		MF_E_INVALIDREQUEST = unchecked((int)0xC00D36B2),
		MF_E_INVALIDSTREAMNUMBER = unchecked((int)0xC00D36B3),
		MF_E_INVALIDMEDIATYPE = unchecked((int)0xC00D36B4),
		MF_E_UNSUPPORTED_SERVICE = unchecked((int)0xC00D36BA),
		MF_E_INVALIDTYPE = unchecked((int)0xC00D36BD),
		MF_E_UNSUPPORTED_BYTESTREAM_TYPE = unchecked((int)0xC00D36C4),
		MF_E_UNSUPPORTED_TIME_FORMAT = unchecked((int)0xC00D36C5),
		MF_E_BAD_STARTUP_VERSION = unchecked((int)0xC00D36E3),
		MF_E_ATTRIBUTENOTFOUND = unchecked((int)0xC00D36E6),
		MF_E_MULTIPLE_BEGIN = unchecked((int)0xC00D36FE),
		MF_E_SHUTDOWN = unchecked((int)0xC00D3E85),
		MF_E_PROPERTY_NOT_FOUND = unchecked((int)0xC00D3E8D),
		MF_E_NO_CLOCK = unchecked((int)0xC00D3F40),
		MF_E_THINNING_UNSUPPORTED = unchecked((int)0xC00D3F41),
		MF_E_REVERSE_UNSUPPORTED = unchecked((int)0xC00D3F42),
		MF_E_TOPO_UNSUPPORTED = unchecked((int)0xC00D5206),
		MF_E_TOPO_CODEC_NOT_FOUND = unchecked((int)0xC00D5212),
	}

	public abstract class COMBase
	{
		public static bool Succeeded(HResult hr)
		{
			return hr >= 0;
		}

		public static bool Failed(HResult hr)
		{
			return hr < 0;
		}

		/// <summary>
		/// The stand-in's objects are managed; those that hold a file or native memory are
		/// IDisposable and are closed here, the others are left to the garbage collector.
		/// </summary>
		public static void SafeRelease(object o)
		{
			var disposable = o as IDisposable;
			if (disposable != null)
				disposable.Dispose();
		}

		/// <summary>
		/// The code a failed file operation gives: a name the file system refuses is
		/// ERROR_INVALID_NAME, as Windows reports it; other I/O errors keep their own code.
		/// </summary>
		internal static HResult FromException(Exception x)
		{
			if (x is ArgumentException || x is NotSupportedException || x is PathTooLongException)
				return HResult.ERROR_INVALID_NAME;
			if (x is FormatException || x is EndOfStreamException || x is InvalidDataException)
				return HResult.MF_E_UNSUPPORTED_BYTESTREAM_TYPE;
			if ((x is IOException || x is UnauthorizedAccessException) && x.HResult < 0)
				return (HResult)x.HResult;
			return HResult.E_FAIL;
		}
	}

	public static class MFError
	{
		public static void ThrowExceptionForHR(HResult hr)
		{
			if (hr < 0)
				throw new MFException(hr);
		}
	}

	public class MFException : Exception
	{
		public MFException(HResult hr)
			: base(string.Format("Media Foundation error 0x{0:X8} ({1})", (int)hr, hr))
		{
			base.HResult = (int)hr;
		}
	}

	public class ConstPropVariant
	{
		public enum VariantType
		{
			None,
			Unknown,
			String,
			StringArray,
			Int64,
			UInt64,
			Float,
		}

		internal VariantType type;
		internal object value;

		public VariantType GetVariantType()
		{
			return type;
		}

		public object GetIUnknown()
		{
			return Get<object>(VariantType.Unknown);
		}

		public string GetString()
		{
			return Get<string>(VariantType.String);
		}

		public string[] GetStringArray()
		{
			return Get<string[]>(VariantType.StringArray);
		}

		public ulong GetULong()
		{
			return Get<ulong>(VariantType.UInt64);
		}

		public float GetFloat()
		{
			return Get<float>(VariantType.Float);
		}

		T Get<T>(VariantType t)
		{
			if (type != t)
				throw new ArgumentException(string.Format("the variant holds {0}, not {1}", type, t));
			return (T)value;
		}

		internal void Set(VariantType t, object v)
		{
			type = t;
			value = v;
		}
	}

	public class PropVariant : ConstPropVariant, IDisposable
	{
		public PropVariant()
		{
		}

		public PropVariant(long value)
		{
			Set(VariantType.Int64, value);
		}

		public void Dispose()
		{
			Set(VariantType.None, null);
		}
	}

	public class MFRect
	{
		public int left, top, right, bottom;

		public MFRect(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}

	/// <summary>An out parameter for a float, as the rate support interface hands it back.</summary>
	public class MfFloat
	{
		public float Value { get; set; }
	}
}
