namespace Speech
{
	/// <summary>
	/// A recognized word: its text, where it lies in the recording in seconds, what kind of word
	/// it is and how sure the recognizer is of it.
	/// </summary>
	public class Word
	{
		readonly string text;
		readonly double offset;
		readonly double span;
		readonly Category category;
		readonly double confidence;

		public Word(string text, double offset, double span, Category category, double confidence)
		{
			this.text = text;
			this.offset = offset;
			this.span = span;
			this.category = category;
			this.confidence = confidence;
		}

		public string Text {
			get { return text; }
		}

		public double Offset {
			get { return offset; }
		}

		public double Span {
			get { return span; }
		}

		public Category Category {
			get { return category; }
		}

		public double Confidence {
			get { return confidence; }
		}

		public double Volume { get; set; }

		public int F0Mean { get; set; }

		public double F0Skew { get; set; }

		public override string ToString()
		{
			return text;
		}
	}

	/// <summary>
	/// The part of speech of a word; Other is any word that is none of the rest.
	/// </summary>
	public enum Category
	{
		Other,
		Noun,
		Postposition,
		Symbol,
	}
}
