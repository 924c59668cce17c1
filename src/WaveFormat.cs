/*
 * Describes an uncompressed PCM audio format by channel count, sample rate and bit depth, and
 * compares formats by those three values. It also converts to and from Media Foundation media
 * types. The derived BlockAlign and BytesPerSecond go into the media type that CreateMediaType
 * builds.
 */
using System;
using MediaFoundation;
using MediaFoundation.Misc;

namespace Taldanor {
	[System.Diagnostics.DebuggerDisplay("{channels}ch {sampleRate}Hz {bitsPerSample}bit")]
	class WaveFormat : COMBase
	{
		readonly int channels;
		readonly int sampleRate;
		readonly int bitsPerSample;

		public int Channels {
			get { return channels; }
		}

		public int SampleRate {
			get { return sampleRate; }
		}

		public int BitsPerSample {
			get { return bitsPerSample; }
		}

		/// <summary>
		/// Bytes per frame: mono 16-bit gives 1 * 2 = 2, and BytesPerSecond at 16000 Hz is then
		/// 32000.
		/// </summary>
		public int BlockAlign {
			get { return channels * (bitsPerSample / 8); }
		}

		public int BytesPerSecond {
			get { return BlockAlign * sampleRate; }
		}

		WaveFormat()
		{
		}

		public WaveFormat(int channels, int sampleRate, int bitsPerSample)
		{
			this.channels = channels;
			this.sampleRate = sampleRate;
			this.bitsPerSample = bitsPerSample;
		}

		public WaveFormat(IMFMediaType mediaType)
		{
			int value;
			if (Succeeded(mediaType.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_NUM_CHANNELS, out value)))
				this.channels = value;
			if (Succeeded(mediaType.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_SAMPLES_PER_SECOND, out value)))
				this.sampleRate = value;
			// A missing bit depth is accepted only when no channel count was read; otherwise the
			// type is refused with NotSupportedException.
			if (Succeeded(mediaType.GetUINT32(MFAttributesClsid.MF_MT_AUDIO_BITS_PER_SAMPLE, out value)))
				this.bitsPerSample = value;
			else if (this.channels != 0)
				throw new NotSupportedException();
		}

		public static bool operator ==(WaveFormat left, WaveFormat right)
		{
			return left.channels == right.channels && left.sampleRate == right.sampleRate && left.bitsPerSample == right.bitsPerSample;
		}

		public static bool operator !=(WaveFormat left, WaveFormat right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType())
				return false;
			return this == (WaveFormat)obj;
		}

		public override int GetHashCode()
		{
			return channels ^ sampleRate ^ bitsPerSample;
		}

		public HResult CreateMediaType(out IMFMediaType mediaType)
		{
			IMFMediaType ret = null;
			mediaType = null;
			var hr = MFExtern.MFCreateMediaType(out ret);
			// Each attribute is set only while every earlier call succeeded, so hr ends up holding
			// the first failure.
			if (!Failed(hr))
				hr = ret.SetGUID(MFAttributesClsid.MF_MT_MAJOR_TYPE, MFMediaType.Audio);
			if (!Failed(hr))
				hr = ret.SetGUID(MFAttributesClsid.MF_MT_SUBTYPE, MFMediaType.PCM);
			if (!Failed(hr))
				hr = ret.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_NUM_CHANNELS, channels);
			if (!Failed(hr))
				hr = ret.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_SAMPLES_PER_SECOND, sampleRate);
			if (!Failed(hr))
				hr = ret.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_BLOCK_ALIGNMENT, BlockAlign);
			if (!Failed(hr))
				hr = ret.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_AVG_BYTES_PER_SECOND, BytesPerSecond);
			if (!Failed(hr))
				hr = ret.SetUINT32(MFAttributesClsid.MF_MT_AUDIO_BITS_PER_SAMPLE, bitsPerSample);
			if (!Failed(hr))
				hr = ret.SetUINT32(MFAttributesClsid.MF_MT_ALL_SAMPLES_INDEPENDENT, 1);
			if (!Failed(hr))
				mediaType = ret;
			// On any failure the out parameter stays null and the created type is released; on
			// success the caller owns it.
			if (mediaType == null)
				SafeRelease(ret);
			return hr;
		}
	}
}
