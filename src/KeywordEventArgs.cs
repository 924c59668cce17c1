using System;

namespace Taldanor
{
    /// <summary>
    /// Represents a keyword with which an event occurs.
    /// </summary>
    internal class KeywordEventArgs : EventArgs
    {
        /// <summary>
        /// The keyword to be searched.
        /// </summary>
        private string keyword;

        /// <summary>
        /// Gets the keyword to be searched.
        /// </summary>
        public string Keyword
        {
            get { return this.keyword; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeywordEventArgs"/> class.
        /// </summary>
        /// <param name="keyword">The keyword to be searched.</param>
        public KeywordEventArgs(string keyword)
        {
            this.keyword = keyword;
        }
    }
}
