/*
 * Declares the managed view of the Windows shell IActiveDesktop COM interface, together with enums
 * that its calls take or that describe desktop items and wallpaper layout. The interface is
 * imported with ComImport as IUnknown-based, so the runtime dispatches each method by its position
 * in the declaration. The method order must therefore stay exactly as written, or calls reach the
 * wrong slot. Every method carries PreserveSig, so a failure comes back as the returned int
 * HRESULT rather than as an exception, and callers must check it. GetWallpaper and GetPattern
 * write into a StringBuilder whose capacity the caller sets and passes as the character count.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using RegistryUtils;
using Microsoft.Win32;

namespace DorreTor.Module.AutoDesk
{
	/// <summary>
	/// Values are numbered explicitly from 0, so their integer meaning does not depend on
	/// declaration order.
	/// </summary>
	public enum CompType
	{
		HTMLDOC = 0,
		PICTURE = 1,
		WEBSITE = 2,
		CONTROL = 3,
		CFHTML = 4,
	}

	/// <summary>
	/// Each base value occupies its own bit, so options combine with bitwise OR. ALL is 0x1 | 0x2 |
	/// 0x4 = 0x7, while FORCE, BUFFERED_REFRESH and DYNAMICREFRESH lie outside ALL and must be ORed
	/// in separately, e.g. ALL | FORCE = 0xF.
	/// </summary>
	[Flags]
	public enum AD_Apply
	{
		SAVE = 0x00000001,
		HTMLGEN = 0x00000002,
		REFRESH = 0x00000004,
		ALL = SAVE | HTMLGEN | REFRESH,
		FORCE = 0x00000008,
		BUFFERED_REFRESH = 0x00000010,
		DYNAMICREFRESH = 0x00000020
	}

	/// <summary>
	/// DEFAULT is 0, the value a default-initialized DtiAddUI holds, and the other two are distinct
	/// single bits. This type is the flags argument of AddDesktopItemWithUI.
	/// </summary>
	public enum DtiAddUI
	{
		DEFAULT = 0x00000000,
		DISPSUBWIZARD = 0x00000001,
		POSITIONITEM = 0x00000002
	}

	/// <summary>
	/// SILENT is the only defined bit, so AddUrl's flags argument is either 0 or SILENT.
	/// </summary>
	[Flags]
	public enum AddURL
	{
		SILENT = 0x0001 // Perform the action silently (no UI will be shown asking for confirmation of the action).
	}

	/// <summary>
	/// NORMAL, FULLSCREEN and SPLIT are the single bits 1, 2 and 4, so VALIDSIZESTATEBITS works out
	/// to 0x7.
	/// </summary>
	[Flags]
	public enum CompItemState
	{
		NORMAL = 1,
		FULLSCREEN = 2,
		SPLIT = 4,
		VALIDSIZESTATEBITS = NORMAL | FULLSCREEN | SPLIT,
		/// <summary>
		/// The enum's underlying type is int, and 0xc0000000 exceeds Int32.MaxValue, so without
		/// unchecked the constant would not compile. The cast yields -1073741824, and ORing in the
		/// three size bits gives 0xc0000007: the top two bits plus the size bits.
		/// </summary>
		VALIDSTATEBITS = unchecked((Int32)0xc0000000) | NORMAL | FULLSCREEN | SPLIT
	}

	/// <summary>
	/// Members take implicit values, so CENTER is 0, TILE 1, STRETCH 2 and WPSTYLE_MAX 3.
	/// </summary>
	public enum WallPaperStyle
	{
		WPSTYLE_CENTER,
		WPSTYLE_TILE,
		/// <summary>
		/// Inserting a member between here and WPSTYLE_MAX would shift WPSTYLE_MAX away from 3.
		/// </summary>
		WPSTYLE_STRETCH,
		// The three values above belong to ADCPS_WALLPAPERSTYLE
		// The values after that belong to ADCPS_PATTERNSTYLE and
		// are used only when the user has selected a pattern rather
		// than a wallpaper bitmap.
		WPSTYLE_MAX
	}

	// IActiveDesktop
	// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/iactivedesktop.asp
	[ComImport(), InterfaceType( ComInterfaceType.InterfaceIsIUnknown ),
	Guid( "F490EB00-1240-11D1-9888-006097DEACF9" )]
	public interface IActiveDesktop
	{
		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/applychanges.asp
		[PreserveSig()]
		int ApplyChanges( AD_Apply dwFlags );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getwallpaper.asp
		[PreserveSig()]
		int GetWallpaper( [MarshalAs( UnmanagedType.LPWStr )] System.Text.StringBuilder pwszWallpaper,
			Int32 cchWallpaper, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/setwallpaper.asp
		[PreserveSig()]
		int SetWallpaper( [MarshalAs( UnmanagedType.LPWStr )] string pwszWallpaper,
			Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getwallpaperoptions.asp
		[PreserveSig()]
		int GetWallpaperOptions( ref WALLPAPEROPT pwpo, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/setwallpaperoptions.asp
		[PreserveSig()]
		int SetWallpaperOptions( ref WALLPAPEROPT pwpo, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getpattern.asp
		[PreserveSig()]
		int GetPattern( [MarshalAs( UnmanagedType.LPWStr )] System.Text.StringBuilder pwszPattern,
			Int32 cchPattern, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/setpattern.asp
		[PreserveSig()]
		int SetPattern( [MarshalAs( UnmanagedType.LPWStr )] string pwszPattern, 
			Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getdesktopitemoptions.asp
		[PreserveSig()]
		int GetDesktopItemOptions( ref COMPONENTSOPT pco, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/setdesktopitemoptions.asp
		[PreserveSig()]
		int SetDesktopItemOptions( ref COMPONENTSOPT pco, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/adddesktopitem.asp
		[PreserveSig()]
		int AddDesktopItem( ref COMPONENT pcomp, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/adddesktopitemwithui.asp
		[PreserveSig()]
		int AddDesktopItemWithUI( IntPtr hwnd,
			ref COMPONENT pcomp,
			DtiAddUI dwFlags );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/modifydesktopitem.asp
		[PreserveSig()]
		int ModifyDesktopItem( ref COMPONENT pcomp,
			ComponentModify dwFlags );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/removedesktopitem.asp
		[PreserveSig()]
		int RemoveDesktopItem( ref COMPONENT pcomp,
			Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getdesktopitemcount.asp
		[PreserveSig()]
		int GetDesktopItemCount( out int lpiCount, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getdesktopitem.asp
		[PreserveSig()]
		int GetDesktopItem( Int32 nComponent,
			ref COMPONENT pcomp, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getdesktopitembyid.asp
		[PreserveSig()]
		int GetDesktopItemByID( IntPtr dwID, 
			ref COMPONENT pcomp,
			Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/generatedesktopitemhtml.asp
		[PreserveSig()]
		int GenerateDesktopItemHtml( [MarshalAs( UnmanagedType.LPWStr )] string pwszFileName,
			ref COMPONENT pcomp, Int32 dwReserved );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/addurl.asp
		// This method is either Windows XP Only or not documented on MSDN.  (In fact, Remove is listed as supporting XP only.)
		[PreserveSig()]
		int AddUrl( IntPtr hwnd,
			[MarshalAs( UnmanagedType.LPWStr )] string pszSource,
			ref COMPONENT pcomp,
			AddURL dwFlags );

		// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/reference/ifaces/iactivedesktop/getdesktopitembysource.asp
		// This method is either Windows XP Only or not documented on MSDN.  (In fact, Remove is listed as supporting XP only.)
		[PreserveSig()]
		int GetDesktopItemBySource( [MarshalAs( UnmanagedType.LPWStr )] string pwszSource,
			ref COMPONENT pcomp,
			Int32 dwReserved );
	};

}
