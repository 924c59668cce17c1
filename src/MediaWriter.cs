using System;
using System.Runtime.InteropServices;
using MediaFoundation;
using MediaFoundation.Misc;
using MediaFoundation.ReadWrite;

namespace Taldanor
{
    /// <summary>
    /// Writes audio media content.
    /// </summary>
    internal class MediaWriter : MediaFile
    {
        /// <summary>
        /// The sink writer of the audio media content.
        /// </summary>
        private IMFSinkWriter sinkWriter;

        /// <summary>
        /// The stream index of the audio media content.
        /// </summary>
        private int streamIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaWriter"/> class.
        /// </summary>
        /// <param name="path">The path to the media content.</param>
        /// <param name="waveFormat">The wave format.</param>
        public MediaWriter(string path, WaveFormat waveFormat)
        {
            // The output container is chosen from the path's extension by Media Foundation.
            MFError.ThrowExceptionForHR(MFExtern.MFCreateSinkWriterFromURL(path, null, null, out this.sinkWriter));
            MFError.ThrowExceptionForHR(this.SetMediaType(waveFormat));
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MediaWriter"/> class.
        /// </summary>
        ~MediaWriter()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="MediaWriter"/> and optionally 
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; 
        /// otherwise, <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                COMBase.SafeRelease(this.sinkWriter);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the media type that has <paramref name="waveFormat"/>.
        /// </summary>
        /// <param name="waveFormat">The wave foramt to be converted.</param>
        /// <returns>The error code.</returns>
        private HResult SetMediaType(WaveFormat waveFormat)
        {
            IMFMediaType mediaType = null;

            // Convert the wave format to the media type.
            HResult hr = waveFormat.CreateMediaType(out mediaType);

            if (!COMBase.Failed(hr))
            {
                // Setup the media type to the sink writer.
                hr = this.sinkWriter.AddStream(mediaType, out this.streamIndex);
                if (!COMBase.Failed(hr))
                {
                    hr = this.sinkWriter.SetInputMediaType(this.streamIndex, mediaType, null);
                }
            }

            // Release resources.
            COMBase.SafeRelease(mediaType);

            return hr;
        }

        /// <summary>
        /// Writes the media content.
        /// </summary>
        /// <param name="samples">The wave data.</param>
        public void WriteSamples(byte[] samples)
        {
            IMFMediaBuffer mediaBuffer = null;  // Release resources.
            IMFSample sample = null;  // Release resources.

            try
            {
                // Prepare the sink writer to write samples.
                MFError.ThrowExceptionForHR(this.sinkWriter.BeginWriting());

                // Set up the buffer.
                int length = samples.Length;
                MFError.ThrowExceptionForHR(MFExtern.MFCreateMemoryBuffer(length, out mediaBuffer));
                IntPtr ptr;
                int maxLength;
                int currentLength = 0;
                MFError.ThrowExceptionForHR(mediaBuffer.Lock(out ptr, out maxLength, out currentLength));
                // The whole input is copied into one buffer of exactly its length, so memory use
                // is about twice the input size while writing.
                Marshal.Copy(samples, 0, ptr, length);
                MFError.ThrowExceptionForHR(mediaBuffer.Unlock());
                // The buffer's current length must be set explicitly after the copy, or the sample
                // is treated as empty.
                MFError.ThrowExceptionForHR(mediaBuffer.SetCurrentLength(length));

                // Set up the sample.
                MFError.ThrowExceptionForHR(MFExtern.MFCreateSample(out sample));
                MFError.ThrowExceptionForHR(sample.AddBuffer(mediaBuffer));
                long sampleTime = 0;
                // All data goes out as a single sample starting at time zero, with no duration
                // set.
                MFError.ThrowExceptionForHR(sample.SetSampleTime(sampleTime));

                // Write the samples.
                MFError.ThrowExceptionForHR(this.sinkWriter.WriteSample(this.streamIndex, sample));
                // Finalize_ flushes and closes the file; until it returns the output is
                // incomplete.
                MFError.ThrowExceptionForHR(this.sinkWriter.Finalize_());
            }
            finally
            {
                // Release resources.
                COMBase.SafeRelease(mediaBuffer);
                COMBase.SafeRelease(sample);
            }
        }
    }
}
