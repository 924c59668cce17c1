using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using MediaFoundation;
using MediaFoundation.Misc;
using MediaFoundation.ReadWrite;

namespace Taldanor
{
    /// <summary>
    /// Reads audio media content.
    /// </summary>
    internal class MediaReader : MediaFile
    {
        /// <summary>
        /// The source reader of the audio media content.
        /// </summary>
        private IMFSourceReader sourceReader;

        /// <summary>
        /// Protects the source reader from accessing by more than one thread at a time.
        /// </summary>
        private readonly object sourceReaderLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaReader"/> class.
        /// </summary>
        /// <param name="path">The path to the media content.</param>
        /// <exception cref="FileNotFoundException">The <paramref name="path"/> is not found.</exception>
        /// <exception cref="NotSupportedException">The <paramref name="path"/> contains an unsupported content.</exception>
        public MediaReader(string path)
        {
            // Checked up front so a missing file gives FileNotFoundException instead of a COM
            // error code from Media Foundation.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("file not found", path);
            }

            MFError.ThrowExceptionForHR(MFExtern.MFCreateSourceReaderFromURL(path, null, out this.sourceReader));
            // Only the first audio stream is read; any video or other streams are left as the
            // reader's default selection.
            MFError.ThrowExceptionForHR(this.sourceReader.SetStreamSelection((int)MF_SOURCE_READER.FirstAudioStream, true));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaReader"/> class.
        /// </summary>
        /// <param name="path">The path to the media content.</param>
        /// <param name="waveFormat">The wave format to be converted.</param>
        /// <exception cref="FileNotFoundException">The <paramref name="path"/> is not found.</exception>
        /// <exception cref="NotSupportedException">The <paramref name="path"/> contains an unsupported content.</exception>
        public MediaReader(string path, WaveFormat waveFormat)
            : this(path)
        {
            // Media Foundation decodes and resamples to this format, so callers get raw PCM in the
            // format they asked for whatever the source encoding.
            MFError.ThrowExceptionForHR(this.SetMediaType(waveFormat));
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MediaReader"/> class.
        /// </summary>
        ~MediaReader()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="MediaReader"/> and optionally 
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; 
        /// otherwise, <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Takes the same lock as ReadSample, so the reader cannot be released while
                // another thread is in the middle of a read.
                lock (this.sourceReaderLock)
                {
                    COMBase.SafeRelease(this.sourceReader);
                }
            }

            // The base class sets the disposed flag, which is why the release above is guarded by
            // it and runs at most once.
            base.Dispose(disposing); // The disposed flag is set here.
        }

        /// <summary>
        /// Sets the media type to convert the wave format to that has <paramref name="waveFormat"/>.
        /// </summary>
        /// <param name="waveFormat">The wave foramt to be converted.</param>
        /// <returns>The error code.</returns>
        private HResult SetMediaType(WaveFormat waveFormat)
        {
            IMFMediaType mediaType = null;

            // Convert the wave format to the media type.
            HResult hr = waveFormat.CreateMediaType(out mediaType);
            // The media type is released whether or not it was created or applied, and the first
            // failing HResult is returned.
            if (!COMBase.Failed(hr))
            {
                // Set the media type to the source reader.
                hr = this.sourceReader.SetCurrentMediaType(unchecked((int)MF_SOURCE_READER.FirstAudioStream), null, mediaType);
            }

            // Release resources.
            COMBase.SafeRelease(mediaType);

            return hr;
        }

        /// <summary>
        /// Gets the wave format.
        /// </summary>
        /// <returns>The wave fotmat.</returns>
        public WaveFormat GetWaveFormat()
        {
            IMFMediaType mediaType = null;

            try
            {
                // Get the current media type from the source reader.
                MFError.ThrowExceptionForHR(this.sourceReader.GetCurrentMediaType(unchecked((int)MF_SOURCE_READER.FirstAudioStream), out mediaType));

                // The WaveFormat is built before the finally block runs, so it must not keep a
                // reference to the media type once that is released.
                return new WaveFormat(mediaType);
            }
            finally
            {
                COMBase.SafeRelease(mediaType);
            }
        }

        /// <summary>
        /// Gets the duration of this media content.
        /// </summary>
        /// <returns>The duration of this media content.</returns>
        public TimeSpan GetDuration()
        {
            long ticks = 0;

            using (PropVariant value = new PropVariant())
            {
                MFError.ThrowExceptionForHR(this.sourceReader.GetPresentationAttribute(unchecked((int)MF_SOURCE_READER.MediaSource), MFAttributesClsid.MF_PD_DURATION, value));
                // MF_PD_DURATION is stored in 100-nanosecond units, the same unit as TimeSpan
                // ticks, so no conversion is needed; 30 seconds is 300,000,000.
                ticks = (long)value.GetULong();
            }

            return TimeSpan.FromTicks(ticks);
        }

        /// <summary>
        /// Reads the sample of the media content.
        /// </summary>
        /// <param name="result">The wave data.</param>
        public void ReadSamples(out short[] result)
        {
            byte[] bytes = null;

            this.ReadSamples(out bytes);
            // Assumes 16-bit samples; any odd trailing byte is dropped by the integer division,
            // and BlockCopy copies only the bytes of whole samples.
            result = new short[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, result, 0, result.Length * 2);
        }

        /// <summary>
        /// Reads the sample of the media content.
        /// </summary>
        /// <param name="result">The wave data.</param>
        public void ReadSamples(out byte[] result)
        {
            // Double.MaxValue means "to the end of the stream", which skips the length limit in
            // the overload below.
            this.ReadSamples(out result, 0, Double.MaxValue);
        }

        /// <summary>
        /// Reads the sample of the media content.
        /// </summary>
        /// <param name="result">The wave data.</param>
        /// <param name="offset">The time offset in seconds to locate to the start position.</param>
        /// <param name="length">The read length in seconds.</param>
        public void ReadSamples(out byte[] result, double offset, double length)
        {
            IMFMediaBuffer mediaBuffer = null; // Release resources.
            IMFSample sample = null; // Release resources.
            List<byte> samples = new List<byte>();

            try
            {
                // Locate the reading position.
                TimeSpan position = TimeSpan.FromSeconds(offset);
                // SetCurrentPosition takes 100-nanosecond units, which matches TimeSpan ticks; an
                // offset of 1.5 seconds seeks to 15,000,000.
                using (PropVariant value = new PropVariant(position.Ticks))
                {
                    MFError.ThrowExceptionForHR(this.sourceReader.SetCurrentPosition(Guid.Empty, value));
                }

                // Calculate the read length.
                int max = Int32.MaxValue;
                // The byte limit comes from the converted format, e.g. 2.5 s at 16 kHz mono 16-bit
                // (32,000 bytes per second) gives 80,000 bytes.
                if (length < Double.MaxValue)
                {
                    WaveFormat waveFormat = this.GetWaveFormat();
                    // A length beyond about 67,000 seconds at 32,000 bytes per second overflows
                    // int in this cast.
                    max = (int)Math.Ceiling(length * waveFormat.BytesPerSecond);
                }

                // Read the samples in the range to the end of the stream.
                for (; ; )
                {
                    int actualStreamIndex = 0;
                    MF_SOURCE_READER_FLAG flags = 0;
                    long timestamp = 0;
                    HResult hr = 0;

                    // Only ReadSample runs under the lock; buffer copying happens outside it so
                    // Dispose is not blocked for long.
                    lock (this.sourceReaderLock)
                    {
                        hr = this.sourceReader.ReadSample(
                            unchecked((int)MF_SOURCE_READER.FirstAudioStream),
                            MF_SOURCE_READER_CONTROL_FLAG.None,
                            out actualStreamIndex,
                            out flags,
                            out timestamp,
                            out sample);
                    }

                    MFError.ThrowExceptionForHR(hr);

                    // Check whether stream ended.
                    if ((flags & MF_SOURCE_READER_FLAG.EndOfStream) != 0)
                    {
                        break;
                    }

                    // ReadSample can succeed without a sample, for example on stream ticks or
                    // format changes, so a null sample is skipped and the loop continues.
                    if (sample != null)
                    {
                        // Lock the buffer and get the array of bytes.
                        hr = sample.ConvertToContiguousBuffer(out mediaBuffer);
                        MFError.ThrowExceptionForHR(hr);
                        IntPtr ptr;
                        int maxLength;
                        int currentLength = 0;
                        hr = mediaBuffer.Lock(out ptr, out maxLength, out currentLength);
                        MFError.ThrowExceptionForHR(hr);
                        byte[] buff = new byte[currentLength];
                        Marshal.Copy(ptr, buff, 0, currentLength);
                        samples.AddRange(buff);

                        // Release resources.
                        hr = mediaBuffer.Unlock();
                        MFError.ThrowExceptionForHR(hr);
                        COMBase.SafeRelease(mediaBuffer);
                        mediaBuffer = null;
                        COMBase.SafeRelease(sample);
                        sample = null;

                        // The samples exceed the read length.
                        if (max < samples.Count)
                        {
                            // Remove the samples exceeding the read length.
                            samples.RemoveRange(max, samples.Count - max);
                            break;
                        }
                    }
                }

                // Unlock the buffer because of the stream end.
                if (mediaBuffer != null)
                {
                    MFError.ThrowExceptionForHR(mediaBuffer.Unlock());
                }
            }
            finally
            {
                // Release resources.
                COMBase.SafeRelease(mediaBuffer);
                COMBase.SafeRelease(sample);
            }

            result = samples.ToArray();
        }

        /// <summary>
        /// Gets the title of the music file.
        /// </summary>
        /// <returns>The title of the music file.</returns>
        /// <param name = "path">The path to the music file.</param>
        public static string GetTitle(string path)
        {
            IMFMediaSource mediaSource = null;
            IMFPresentationDescriptor presentationDescriptor = null;
            IMFMetadataProvider metadataProvider = null;
            IMFMetadata metadata = null;

            string result = null;

            try
            {
                // MFShutdown in the finally block always runs, even when MFStartup failed, so the
                // two calls are not balanced on that path.
                HResult hr = MFExtern.MFStartup(MediaFile.MF_VERSION, MFStartup.Full); // Has to be shutdown.
                MFError.ThrowExceptionForHR(hr);

                // Create the media source for the specified URL.
                hr = MediaFile.CreateMediaSource(path, out mediaSource);
                MFError.ThrowExceptionForHR(hr);

                // Create the presentation descriptor for the media source.
                hr = mediaSource.CreatePresentationDescriptor(out presentationDescriptor);
                MFError.ThrowExceptionForHR(hr);

                // Get the metadata provider from the MF service.
                object comobj;
                Guid service = MFServices.MF_METADATA_PROVIDER_SERVICE;
                Guid iid = typeof(IMFMetadataProvider).GUID;
                hr = MFExtern.MFGetService(mediaSource, service, iid, out comobj);
                // Sources without a metadata provider return null rather than throwing.
                if (hr == unchecked((HResult)0xC00D36BA)) // MF_E_UNSUPPORTED_SERVICE
                {
                    // Returning from inside the try still runs the finally block, so everything
                    // created so far is released and Media Foundation is shut down.
                    return null; // NOT SUPPORTED.
                }

                MFError.ThrowExceptionForHR(hr);
                metadataProvider = (IMFMetadataProvider)comobj;

                // Get the metadata from the media source.
                hr = metadataProvider.GetMFMetadata(presentationDescriptor, 0, 0, out metadata);
                MFError.ThrowExceptionForHR(hr);

                using (PropVariant value = new PropVariant())
                {
                    // Get Metadata/Title property.
                    hr = metadata.GetProperty("Title", value);
                    // A missing Title property is reported with this code and treated as "no
                    // title" rather than an error.
                    if (hr == unchecked((HResult)0xC00D3E8D)) // The property is not found.
                    {
                        return null; // NOT SUPPORTED.
                    }

                    MFError.ThrowExceptionForHR(hr);

                    // Get the value.
                    if (value.GetVariantType() == ConstPropVariant.VariantType.StringArray)
                    {
                        // Some containers store the title as a string array; only the first entry
                        // is used.
                        result = value.GetStringArray()[0];
                    }
                    else
                    {
                        result = value.GetString();
                    }
                }
            }
            finally
            {
                // Release resources.
                if (mediaSource != null)
                {
                    mediaSource.Shutdown();
                }

                COMBase.SafeRelease(mediaSource);
                COMBase.SafeRelease(presentationDescriptor);
                COMBase.SafeRelease(metadataProvider);
                COMBase.SafeRelease(metadata);
                MFExtern.MFShutdown();
            }

            return result;
        }
    }
}
