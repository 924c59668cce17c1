using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;

namespace Taldanor
{
    /// <summary>
    /// Recognizes the speech in a wave file.
    /// </summary>
    internal class Recognizer : IDisposable
    {
        /// <summary>
        /// Indicates if the object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Occurs when the state of the recognition is updated.
        /// </summary>
        public event EventHandler<Speech.ProgressEventArgs> Updating;

        /// <summary>
        /// The instance to recognize speech.
        /// </summary>
        private Speech.Recognition recognition;

        /// <summary>
        /// Initializes a new instance of the <see cref="Recognizer"/> class.
        /// </summary>
        /// <param name="jconfFile">The path to a JULIUS configuration file.</param>
        /// <exception cref="NotSupportedException">The current machine is not supported.</exception>
        public Recognizer(string jconfFile)
        {
            this.recognition = new Speech.Recognition();
            // Init reads the JULIUS configuration; the object is unusable if it throws.
            this.recognition.Init(jconfFile);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Recognizer"/> class.
        /// </summary>
        ~Recognizer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Recognizer"/> and optionally releases 
        /// the managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="Recognizer"/> and optionally 
        /// releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; 
        /// otherwise, <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (this.recognition != null)
                {
                    this.recognition.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Recognizes the speech in a wave file.
        /// </summary>
        /// <param name="voice">The voice.</param>
        /// <param name="token">The token to cancel the recognition.</param>
        public Speech.Word[] Recognize(Voice voice, CancellationToken token)
        {
            if (this.Updating != null)
            {
                // Progress runs from 0.0 at the start to 1.0 on success; cancelled or terminated
                // runs never report 1.0.
                this.Updating(voice, new Speech.ProgressEventArgs(0.0)); // BEGINNING...
            }

            short[] samples;
            // The whole file is decoded to 16 kHz mono 16-bit PCM in memory before recognition,
            // e.g. one hour is about 115 MB of samples.
            WaveFormat waveFormat = new WaveFormat(1, 16000, 16);
            using (MediaReader mediaReader = new MediaReader(voice.Path, waveFormat))
            {
                mediaReader.ReadSamples(out samples);
            }

            if (token.IsCancellationRequested)
            {
                // Null, not an empty array, means cancelled, so callers can tell it apart from a
                // recording with no words.
                return null;
            }

            bool terminated = false; // Terminated in the middle of processing.

            EventHandler<Speech.ProgressEventArgs> pass1ProgressHandler = (sender, e) =>
            {
                if (token.IsCancellationRequested)
                {
                    // Setting Canceled asks the engine to stop pass 1; terminated records that the
                    // result is partial.
                    e.Canceled = true;
                    terminated = true;
                    return;
                }

                if (this.Updating != null)
                {
                    this.Updating(voice, e); // PROCESSING...
                }

                // A subscriber to Updating can also cancel by setting Canceled on the shared event
                // args.
                if (e.Canceled)
                {
                    terminated = true;
                }
            };

            Collection<Speech.Word> result = new Collection<Speech.Word>();
            EventHandler<Speech.WordEventArgs> pass2Handler = (sender, e) =>
            {
                foreach (Speech.Word word in e.Words)
                {
                    // Create the word.
                    if (!String.IsNullOrWhiteSpace(word.Text))
                    {
                        int sampleRate = waveFormat.SampleRate;
                        // Offset and Span are in seconds; at 16,000 Hz a word at 1.25 s lasting
                        // 0.5 s covers samples 20,000 to 28,000.
                        int start = (int)(word.Offset * sampleRate);
                        // Only the end is clamped to the sample count; a start past the end gives
                        // start > end, and GetSoundPressure then divides by a negative count.
                        int end = Math.Min((int)((word.Offset + word.Span) * sampleRate), samples.Length);
                        word.Volume = GetSoundPressure(samples, start, end);
                        // The mean and skewness of the fundamental frequency over the word's
                        // voiced frames.
                        double[] f0 = GetF0(samples, start, end, sampleRate).Where(x => x > 0).ToArray();
                        double mean = f0.Length == 0 ? 0.0 : f0.Average();
                        double deviation = f0.Length == 0 ? 0.0 : Math.Sqrt(f0.Average(x => (x - mean) * (x - mean)));
                        word.F0Mean = (int)Math.Round(mean);
                        word.F0Skew = deviation == 0.0 ? 0.0 : f0.Average(x => Math.Pow((x - mean) / deviation, 3));
                        result.Add(word);
                    }
                }
            };

            this.recognition.Pass1Progress += pass1ProgressHandler;
            this.recognition.Pass2Result += pass2Handler;
            // Recognize runs synchronously, so both handlers fire during this call and can be
            // removed right after it, also when it throws.
            try
            {
                this.recognition.Recognize(samples);
            }
            finally
            {
                this.recognition.Pass1Progress -= pass1ProgressHandler;
                this.recognition.Pass2Result -= pass2Handler;
            }

            if (terminated || token.IsCancellationRequested)
            {
                return null;
            }

            if (this.Updating != null)
            {
                this.Updating(voice, new Speech.ProgressEventArgs(1.0)); // ENDED...
            }

            return result.ToArray();
        }

        /// <summary>
        /// Calculates the effective voltage.
        /// </summary>
        /// <param name="samples">The wave form.</param>
        /// <param name="start">The offset of the start of the period.</param>
        /// <param name="end">The offset of the end of the period.</param>
        /// <returns>The effective voltage.</returns>
        private static double GetSoundPressure(short[] samples, int start, int end)
        {
            if (start == end)
            {
                return 0.0;
            }

            double sum = 0.0;
            for (int i = start; i < end; i++)
            {
                // Each sample is normalized to full scale before squaring; dividing in double
                // keeps the sum from overflowing.
                sum += 1.0 * samples[i] * samples[i] / (32768 * 32768);
            }

            // RMS relative to full scale, from 0 to about 1.0; a constant sample of 16384 gives
            // 0.5.
            return Math.Sqrt(sum / (end - start));
        }

        /// <summary>
        /// Calculates the fundamental frequencies.
        /// </summary>
        /// <param name="samples">The wave form.</param>
        /// <param name="start">The offset of the start of the period.</param>
        /// <param name="end">The offset of the end of the period.</param>
        /// <param name="sampleRate">The sample rate of the wave form.</param>
        /// <returns>The fundamental frequencies.</returns>
        private static double[] GetF0(short[] samples, int start, int end, int sampleRate)
        {
            if (start == end)
            {
                return new double[0];
            }

            short[] periodSamples = new short[end - start];
            Array.Copy(samples, start, periodSamples, 0, end - start);

            double[] result;
            using (Speech.Analysis analysis = new Speech.Analysis(periodSamples, sampleRate))
            {
                result = analysis.F0();
            }

            return result;
        }
    }
}
