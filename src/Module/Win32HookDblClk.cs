/*
 * Watches global left presses through a low-level mouse hook. Two presses under 0.35 seconds apart
 * count as a desktop double click when the desktop window is in the foreground and no icon is
 * selected. Depending on the DblHide registry value, the double click either starts a random
 * wallpaper change or toggles the icon list view between shown and hidden. Start installs the hook
 * once, Stop removes it and shows the icons again, and the static helpers find the desktop list
 * view for other callers.
 */
using System;
using System.Windows.Forms;

namespace DorreTor.Module
{
    public class Win32HookDblClk
    {
        IntPtr mouseHook;
        /// <summary>
        /// hasFirstPress marks that a first press has been seen, and lastTime holds its tick count.
        /// </summary>
        bool hasFirstPress;
        long lastTime;

        private NotifyIcon mNotify;
        /// <summary>
        /// Keeps the hook delegate referenced for as long as native code may call it; if it were
        /// collected, the hook would point at freed code.
        /// </summary>
        Win32Api.HookProc mouseHookProcedure;

        /// <summary>
        /// Walks Progman &gt; SHELLDLL_DefView &gt; SysListView32, or the same under the WorkerW
        /// window that hosts the view instead, and returns IntPtr.Zero if no level is found.
        /// </summary>
        public static IntPtr GetDesktopHWnd()
        {
            IntPtr progman = Win32Api.FindWindow("Progman", null);
            if (progman != IntPtr.Zero)
            {
                IntPtr shellDLLHWnd = Win32Api.FindWindowEx(progman, IntPtr.Zero, "SHELLDLL_DefView", null);
                if (shellDLLHWnd != IntPtr.Zero)
                {
                    return Win32Api.FindWindowEx(shellDLLHWnd, IntPtr.Zero, "SysListView32", null);
                }
            }
            // FindWindowEx with a zero parent steps through top-level WorkerW windows, each search
            // starting after the previous one, until one hosts SHELLDLL_DefView.
            IntPtr worker = IntPtr.Zero;
            while ((worker = Win32Api.FindWindowEx(IntPtr.Zero, worker, "WorkerW", null)) != IntPtr.Zero)
            {
                IntPtr shellDLLHWnd = Win32Api.FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
                if (shellDLLHWnd != IntPtr.Zero)
                {
                    return Win32Api.FindWindowEx(shellDLLHWnd, IntPtr.Zero, "SysListView32", null);
                }
            }
            return IntPtr.Zero;
        }

        public static void ShowDesktop()
        {
            Win32Api.ShowWindow(GetDesktopHWnd(), Win32Api.SW_RESTORE);
        }
        public static void HideDesktop()
        {
            Win32Api.ShowWindow(GetDesktopHWnd(), Win32Api.SW_HIDE);
        }

        /// <summary>
        /// A second call reuses the existing delegate and hook. Thread id 0 with no module handle
        /// installs a global low-level hook, whose callbacks arrive on this thread, so the thread
        /// must keep a message loop running.
        /// </summary>
        public void Start(NotifyIcon notify)
        {
            mNotify = notify;

            if (mouseHookProcedure == null)
            {
                mouseHookProcedure = new Win32Api.HookProc(this.MouseHookProc);
            }
            if (mouseHook == IntPtr.Zero)
            {
                mouseHook = Win32Api.SetWindowsHookEx(Win32Api.WH_MOUSE_LL, mouseHookProcedure, IntPtr.Zero, 0);
            }
        }

        public void Stop()
        {
            if (mouseHook != IntPtr.Zero)
            {
                // Uninstall the hook    
                Win32Api.UnhookWindowsHookEx(mouseHook);
                mouseHook = IntPtr.Zero;
                // Restores the icons so they are not left hidden after the hook is removed, and the
                // next double click hides them again.
                ShowDesktop();
                IsShow = true;
            }
        }

        /// <summary>
        /// Tracks the visibility set by the last toggle; Stop resets it to true when it shows the
        /// icons.
        /// </summary>
        private bool IsShow = true;
        private int MouseHookProc(int nCode, int wParam, IntPtr lParam)
        {
            //wParam:标识消息类型
            //lParam:消息的结构类型(MOUSEHOOKSTRUCT)
            if (nCode >= 0 && wParam == Win32Api.WM_LBUTTONDOWN)
            {
                if (hasFirstPress)
                {
                    long time = DateTime.Now.Ticks;
                    // Ticks are 100 ns, so 3,500,000 ticks is 0.35 s. Presses at 0 and 0.2 s count
                    // as a double click, while a second press at 0.5 s becomes the new first
                    // press.
                    if (time - lastTime < 3500000)
                    {
                        IntPtr foreground = Win32Api.GetForegroundWindow();
                        IntPtr progman = Win32Api.FindWindow("Progman", null);
                        IntPtr worker = Win32Api.FindWindow("WorkerW", null);
                        if (foreground == progman || foreground == worker)
                        {
                            IntPtr shellDLLHWnd = Win32Api.FindWindowEx(foreground, IntPtr.Zero, "SHELLDLL_DefView", null);
                            if(shellDLLHWnd!=IntPtr.Zero)
                            {
                                IntPtr SysListView32 = Win32Api.FindWindowEx(shellDLLHWnd, IntPtr.Zero, "SysListView32", null);
                                if(SysListView32!=IntPtr.Zero)
                                {
                                    int item = Win32Api.SendMessage(SysListView32, Win32Api.LVM_GETNEXTITEM, new IntPtr(-1), new IntPtr(Win32Api.LVNI_SELECTED));
                                    // -1 means no icon is selected, so a double click that selects
                                    // an icon does nothing here.
                                    if (item == -1)
                                    {
						                // DblHide defaults to True. Change, in any case, starts a
						                // random wallpaper change and shows its error text on
						                // failure; any other value toggles the icons.
						                string command = (string)RegistryHelper.Get("DblHide","True");
                                        if (string.Compare(command, "Change", true) == 0)
                                        {
                                            Wallpaper.SetWallpaperRandomAsync((result, error) =>
                                            {
                                                if (!result)
                                                    System.Windows.MessageBox.Show(error);
                                            });
                                        }
                                        else
                                        {
                                            IsShow = !IsShow;
                                            Win32Api.ShowWindow(SysListView32, IsShow ? Win32Api.SW_RESTORE : Win32Api.SW_HIDE);
                                        }
                                    }
                                }
                            }
                        }
                        // Cleared after any fast second press, even one away from the desktop, so
                        // the next press starts a new pair.
                        hasFirstPress = false;
                    }
                    else
                    {
                        lastTime = time;
                    }
                }
                else
                {
                    lastTime = DateTime.Now.Ticks;
                    hasFirstPress = true;
                }
            }
            // Every event is passed on, so the hook never blocks a click.
            return Win32Api.CallNextHookEx(mouseHook, nCode, wParam, lParam);
        }
    }
}
