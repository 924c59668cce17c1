/*
 * Declares a memberless COM document interface, identified by its GUID.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	[Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
	[TypeIdentifier]
	[ComImport]
	public interface IHTMLDocument
	{
	}
}
