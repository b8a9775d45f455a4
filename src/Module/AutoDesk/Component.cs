using System;
using System.Runtime.InteropServices;

namespace DorreTor.Module.AutoDesk
{
    /// <summary>
    /// Position and size of a desktop item, as the shell's COMPPOS. Each BOOL is a 4-byte Win32
    /// BOOL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct COMPPOS
    {
        public int dwSize;
        public int iLeft;
        public int iTop;
        public int dwWidth;
        public int dwHeight;
        public int izIndex;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fCanResize;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fCanResizeX;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fCanResizeY;
        public int iPreferredLeftPercent;
        public int iPreferredTopPercent;
        public static readonly int SizeOf =
            Marshal.SizeOf(typeof(COMPPOS));
    }

    /// <summary>
    /// A desktop item, as the shell's COMPONENT (the Windows 2000 layout that replaced
    /// IE4COMPONENT). The strings are inline UTF-16 arrays of MAX_PATH (260) and
    /// INTERNET_MAX_URL_LENGTH (2084) characters, so set dwSize to SizeOf before passing it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct COMPONENT
    {
        private const int INTERNET_MAX_URL_LENGTH = 2084;
        private const int MAX_PATH = 260;

        public int dwSize;
        public int dwID;
        public CompType iComponentType;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fChecked;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fDirty;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fNoScroll;
        public COMPPOS cpPos;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
        public string wszFriendlyName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = INTERNET_MAX_URL_LENGTH)]
        public string wszSource;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = INTERNET_MAX_URL_LENGTH)]
        public string wszSubscribedURL;
        public CompItemState dwCurItemState;
        public COMPSTATEINFO csiOriginal;
        public COMPSTATEINFO csiRestored;
        public static readonly int SizeOf =
            Marshal.SizeOf(typeof(COMPONENT));
    }

    /// <summary>
    /// The COMP_ELEM_* flags of ModifyDesktopItem: which members of the COMPONENT to apply.
    /// ALL is every flag, 0x7FFF.
    /// </summary>
    [Flags]
    public enum ComponentModify
    {
        TYPE = 0x00000001,
        CHECKED = 0x00000002,
        DIRTY = 0x00000004,
        NOSCROLL = 0x00000008,
        POS_LEFT = 0x00000010,
        POS_TOP = 0x00000020,
        SIZE_WIDTH = 0x00000040,
        SIZE_HEIGHT = 0x00000080,
        POS_ZINDEX = 0x00000100,
        SOURCE = 0x00000200,
        FRIENDLYNAME = 0x00000400,
        SUBSCRIBEDURL = 0x00000800,
        ORIGINAL_CSI = 0x00001000,
        RESTORED_CSI = 0x00002000,
        CURITEMSTATE = 0x00004000,
        ALL = TYPE | CHECKED | DIRTY | NOSCROLL | POS_LEFT | POS_TOP | SIZE_WIDTH | SIZE_HEIGHT |
            POS_ZINDEX | SOURCE | FRIENDLYNAME | SUBSCRIBEDURL | ORIGINAL_CSI | RESTORED_CSI | CURITEMSTATE
    }
}
