using System;
using System.Runtime.InteropServices;

namespace DorreTor.Module.AutoDesk
{
    /// <summary>
    /// The shell's WALLPAPEROPT: dwSize, which must hold SizeOf, and the style. SizeOf is computed
    /// once per type, giving the marshaled byte size of the struct.
    /// </summary>
    public struct WALLPAPEROPT
    {
        public int dwSize;
        public WallPaperStyle dwStyle;
        public static readonly int SizeOf =
            Marshal.SizeOf(typeof(WALLPAPEROPT));
    }

    public struct COMPONENTSOPT
    {
        public int dwSize;
        /// <summary>
        /// UnmanagedType.Bool marshals each flag as a 4-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool fEnableComponents;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fActiveDesktop;
        public static readonly int SizeOf =
            Marshal.SizeOf(typeof(COMPONENTSOPT));
    }

    public struct COMPSTATEINFO
    {
        public int dwSize;
        public int iLeft;
        public int iTop;
        public int dwWidth;
        public int dwHeight;
        public CompItemState dwItemState;
        public static readonly int SizeOf =
            Marshal.SizeOf(typeof(COMPSTATEINFO));
    }

    public class shlobj
    {
        public static readonly Guid CLSID_ActiveDesktop = new Guid("{75048700-EF1F-11D0-9888-006097DEACF9}");
        public static IActiveDesktop GetActiveDesktop()
        {
            Type type = Type.GetTypeFromCLSID(CLSID_ActiveDesktop);
            // The cast asks the COM object for IActiveDesktop and throws InvalidCastException if
            // it does not provide it.
            return (IActiveDesktop) Activator.CreateInstance(type);
        }
    }
}
