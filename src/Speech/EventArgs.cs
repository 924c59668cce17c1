using System;

namespace Speech
{
	/// <summary>
	/// Reports how much of a recognition is done, from 0 to 1; a handler sets Canceled to stop it.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		readonly double progress;

		public ProgressEventArgs(double progress)
		{
			this.progress = progress;
		}

		public double Progress {
			get { return progress; }
		}

		public bool Canceled { get; set; }
	}

	/// <summary>
	/// Carries the words of a recognition result, in order.
	/// </summary>
	public class WordEventArgs : EventArgs
	{
		readonly Word[] words;

		public WordEventArgs(Word[] words)
		{
			this.words = words;
		}

		public Word[] Words {
			get { return words; }
		}
	}
}
