using System.Drawing;

namespace Taldanor.Properties
{
	/// <summary>
	/// The program's images. The throbber art is not part of the sources, so it is a blank
	/// placeholder image.
	/// </summary>
	internal static class Resources
	{
		public static Bitmap throbber
		{
			get { return new Bitmap(16, 16); }
		}
	}
}
