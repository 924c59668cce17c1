/*
 * COM interop declarations for the MSHTML document and style sheet, used to create a style sheet
 * and read or set its CSS text.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
	[Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
	[TypeIdentifier]
	[ComImport]
	public interface IHTMLDocument2 : IHTMLDocument
	{
		[DispId(1071)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IHTMLStyleSheet createStyleSheet([In][MarshalAs(UnmanagedType.BStr)] string bstrHref = "", [In] int lIndex = -1);
	}


	[Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B")]
	[ComImport]
	[TypeIdentifier]
	public interface IHTMLStyleSheet
	{
		[DispId(1014)]
		string cssText { [DispId(1014)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1014)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
	}
}
