/*
 * Collects Win32 constants and P/Invoke signatures for window messages, shell windows, the
 * low-level mouse hook, wallpaper setting and WOW64 file-system redirection. It adds small
 * wrappers for connection state, monitor power and redirection. The redirection wrappers share one
 * static saved value, so each disable must be matched by a revert before the next disable.
 */
using System;
using System.Runtime.InteropServices;

namespace DorreTor.Module
{
    public class Win32Api
    {
        public const int WM_COPYDATA = 0x004A;
        public const int WM_USER = 0x400;
        public const uint SPI_SETDESKWALLPAPER = 0x14;
        public const uint SPIF_SENDCHANGE = 0x2;
        public const uint SPIF_UPDATEINIFILE = 0x1;
        public const int LW_AUTOEXIT = 0x1001;    //退出
        public const int LW_AUTOCHANGE = 0x1002;    //更换壁纸
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;
        public const int SW_RESTORE = 9;

        /// <summary>
        /// Callback signature for SetWindowsHookEx; the delegate passed in must stay referenced
        /// while the hook is installed.
        /// </summary>
        public delegate int HookProc(int nCode, int wParam, IntPtr lParam);
        public const int WH_MOUSE_LL = 14;
        public const int WM_LBUTTONDOWN = 0x0201;

        public const int LVM_FIRST = 0x1000;  // ListView messages
        /// <summary>
        /// With LVNI_SELECTED and a start of -1, this message returns the index of the first
        /// selected list-view item, or -1 if none is selected.
        /// </summary>
        public const int LVM_GETNEXTITEM = (LVM_FIRST + 12);
        public const int LVNI_SELECTED = 0x0002;

        public const uint WM_SYSCOMMAND = 0x0112;
        public const uint SC_MONITORPOWER = 0xF170;

        /// <summary>
        /// Two SendMessage overloads bind the same export with different parameter types; the uint
        /// one carries WM_SYSCOMMAND in CloseMonitors.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll", EntryPoint = "ShowWindowAsync")]
        public static extern int ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern IntPtr ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern int SetForegroundWindow(IntPtr handle);
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        public static extern int SystemParametersInfo(uint uiAction, int uiParam, string pvParam, uint fWinIni);
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(IntPtr idHook, int nCode, int wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr idHook);
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint wMsg, uint wParam, int lParam);

        /// <summary>
        /// Only the function's result is used; the connection flags it fills are discarded.
        /// </summary>
        public static bool IsInternetConnected
        {
            get
            {
                int ConnectionDescription;
                return InternetGetConnectedState(out ConnectionDescription, 0);
            }
        }

        /// <summary>
        /// SendMessage is synchronous, so this returns only after the target window's procedure has
        /// handled the SC_MONITORPOWER command.
        /// </summary>
        public static void CloseMonitors(IntPtr handle)
        {
            SendMessage(handle, WM_SYSCOMMAND, SC_MONITORPOWER, 2);

        }
        /// <summary>
        /// Holds the value filled by the last disable call. Redirection applies per thread, so the
        /// revert should run on the thread that disabled it.
        /// </summary>
        static IntPtr Wow64Ptr = new IntPtr();
        // The disable call fills the old value through its pointer argument; the revert takes it.
        [DllImport("Kernel32.dll", EntryPoint = "Wow64DisableWow64FsRedirection")]
        private static extern bool DisableWow64FsRedirection(out IntPtr oldValue);
        [DllImport("Kernel32.dll", EntryPoint = "Wow64RevertWow64FsRedirection")]
        private static extern bool RevertWow64FsRedirection(IntPtr oldValue);
        /// <summary>
        /// Any exception, such as a missing export, is swallowed, which leaves redirection as it
        /// was and Wow64Ptr unchanged.
        /// </summary>
        public static void Wow64DisableWow64FsRedirection()
        {
            try
            {
                DisableWow64FsRedirection(out Wow64Ptr);
            }
            catch(Exception ex) { }
        }
        public static void Wow64RevertWow64FsRedirection()
        {
            try
            {
                RevertWow64FsRedirection(Wow64Ptr);
            }
            catch (Exception ex) { }
        }
    }
}
