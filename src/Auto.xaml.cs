/*
 * Runs a hidden helper window that changes the desktop wallpaper on a timer, lives in the tray and
 * can pop up as a small panel showing the next change time. The constructor reads settings through
 * RegistryHelper, sizes the timer, optionally builds the tray icon and starts a registry monitor.
 * Each registry change is re-read on the UI thread, and the window either closes itself or
 * rebuilds the tray icon and timer. The timer, the tray icon, the double-click hook and the
 * AutoLast snapshot are shared by these handlers, and OnClosed tears all of them down.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;
using DorreTor.Module;
using RegistryUtils;
using DorreTor.Api;

namespace DorreTor
{
    public partial class Auto : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null while the tray icon is off; MinToNotify creates it and the registry handler
        /// disposes it, so every use checks for null.
        /// </summary>
        private ExtendedNotifyIcon notify = null;
        private System.Timers.Timer timer;
        /// <summary>
        /// Filled only in Auto_SourceInitialized, once the window has a native handle;
        /// menuClose_Click passes it to CloseMonitors.
        /// </summary>
        private IntPtr mainHandle = IntPtr.Zero;
        //注册表监听器
        private RegistryMonitor monitor = null;
        /// <summary>
        /// Snapshot of the stored AutoLast value; when the stored value no longer matches it,
        /// monitor_RegChanged closes this window.
        /// </summary>
        private string autoLast;
        private Win32HookDblClk hook;

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public Auto()
        {
            InitializeComponent();
            Common.SetTheme(false);
            SetWindowToBottomRightOfScreen();
            autoLast = RegistryHelper.AutoLast;
            // The helper gets the period in seconds (Minute 5 gives 300), and its seconds result
            // is multiplied by 1000 because Timers.Timer counts milliseconds.
            timer = new System.Timers.Timer(Common.CalculateNextTimeTotalSeconds(Module.RegistryHelper.Minute * 60) * 1000);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            // The timer always exists but runs only while automatic changing is on; timer_Elapsed
            // and monitor_RegChanged restart it later.
            if (RegistryHelper.AutoChanged)
                timer.Start();
            if (RegistryHelper.ShowNotifyIcon)
                MinToNotify();

            //监听注册表变化
            var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\DorreTor", false);
            // OpenSubKey returns null when the key is missing, and then registry changes are not
            // watched at all.
            if (key != null)
            {
                monitor = new RegistryMonitor(key);
                monitor.RegChanged += new System.EventHandler(monitor_RegChanged);
                monitor.Start();
            }

            hook = new Win32HookDblClk();
            // The hook and the handle need the native window, which exists only from
            // SourceInitialized on, so that work waits for this event.
            this.SourceInitialized += new EventHandler(Auto_SourceInitialized);
            this.DataContext = this;
            Module.Common.RequestAnalyze();
        }

        /// <summary>
        /// 下次更新时间
        /// </summary>
        public String NextTime
        {
            // Recomputed on every read; notify_MouseMove raises the change so the binding shows a
            // fresh value.
            get { return Common.CalculateNextTime(Module.RegistryHelper.Minute * 60).ToString("yyyy-MM-dd HH:mm"); }
        }

        /// <summary>
        /// 窗口位置
        /// </summary>
        private void SetWindowToBottomRightOfScreen()
        {
            // Ten units in from the right edge and flush with the bottom of the work area, which
            // excludes the taskbar.
            Left = System.Windows.SystemParameters.WorkArea.Width - this.Width - 10;
            Top = System.Windows.SystemParameters.WorkArea.Height - this.Height;
        }

        void Auto_SourceInitialized(object sender, EventArgs e)
        {
            hook.Start(notify == null ? null : notify.targetNotifyIcon);
            mainHandle = new WindowInteropHelper(this).Handle;
            // Hidden right after the handle is made, so the window shows only while the pointer is
            // over the tray icon.
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 监听注册表值变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void monitor_RegChanged(object sender, EventArgs e)
        {
            // The change is marshalled to the window's thread, because Close, the tray icon and
            // the theme must be handled there.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!autoLast.Equals(RegistryHelper.AutoLast))
                    {
                        Close();
                        return;
                    }

                    // If the setting can't be read, the window stays open; a failed read of the
                    // interval falls back to 5 minutes.
                    bool autoOff = false;
                    try
                    {
                        //是否开启本功能
                        autoOff = !Module.RegistryHelper.AutoChanged;
                    }
                    catch { }
                    if (autoOff)
                    {
                        Close();
                        return;
                    }

                    Common.SetTheme(false);
                    //时间间隔
                    int interval = 5;
                    try
                    {
                        interval = Module.RegistryHelper.Minute;
                    }
                    catch { }

                    //托盘图标
                    if (RegistryHelper.ShowNotifyIcon)
                    {
                        MinToNotify();
                    }
                    else
                    {
                        if (notify != null)
                            notify.Dispose();
                        notify = null;
                    }
                    //计时器重新设置
                    timer.Stop();
                    // Stopping and restarting puts the new interval into effect at once rather
                    // than after the pending period ends.
                    timer.Interval = Common.CalculateNextTimeTotalSeconds(interval * 60) * 1000;
                    timer.Start();
                }), null);
        }

        /// <summary>
        /// 计时器超时事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped so no second change starts while the async change runs; the callback works
            // out the next interval and restarts only if automatic changing is still on.
            timer.Stop();
            // The time of the last change is stored as DateTime ticks.
            RegistryHelper.LastAutoChangedTime = DateTime.Now.Ticks;
            Wallpaper.SetWallpaperRandomAsync((result, error) =>
                {
                    timer.Interval = Common.CalculateNextTimeTotalSeconds(Module.RegistryHelper.Minute * 60) * 1000;
                    if (RegistryHelper.AutoChanged)
                        timer.Start();
                }, null);
        }

        /// <summary>
        /// 最小化到托盘
        /// </summary>
        public void MinToNotify()
        {
            // Runs once; later calls while the icon exists do nothing, so the registry handler can
            // call it on every change.
            if (notify == null)
            {
                notify = new ExtendedNotifyIcon();
                notify.MouseMove += new ExtendedNotifyIcon.MouseMoveHandler(notify_MouseMove);
                notify.MouseLeave += new ExtendedNotifyIcon.MouseLeaveHandler(notify_MouseLeave);
                notify.targetNotifyIcon.DoubleClick += new EventHandler(notify_DoubleClick);
                notify.targetNotifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
                //第一项
                System.Windows.Forms.MenuItem menu = new System.Windows.Forms.MenuItem("换一张");
                //设置高亮Bold
                menu.DefaultItem = true;
                menu.Click += new EventHandler(menuChange_Click);
                notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menu);

                // DblHide holds "True", "Change" or "False" and defaults to "True"; each of the
                // two double-click items keeps its stored value in Tag, and Checked uses a
                // case-insensitive match.
                string dbl = (string)Module.RegistryHelper.Get("DblHide", "True");
                //双击快捷键
                menu = new System.Windows.Forms.MenuItem("双击隐藏桌面图标");
                menu.Tag = "True";
                menu.Click += new EventHandler(menuDbl_Click);
                menu.Checked = string.Compare(dbl, "True", true) == 0;
                notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menu);

                menu = new System.Windows.Forms.MenuItem("双击更换壁纸");
                menu.Tag = "Change";
                menu.Click += new EventHandler(menuDbl_Click);
                menu.Checked = string.Compare(dbl, "Change", true) == 0;
                notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menu);

                menu = new System.Windows.Forms.MenuItem("关闭显示器");
                menu.Click += new EventHandler(menuClose_Click);
                notify.targetNotifyIcon.ContextMenu.MenuItems.Add(menu);

                var item = new System.Windows.Forms.MenuItem("退出");
                item.Click += new EventHandler(menuExit_Click);
                notify.targetNotifyIcon.ContextMenu.MenuItems.Add(item);

                System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(DorreTor.Properties.Resources));
                // The tray icon image comes from the project's resources under the name logo.
                notify.targetNotifyIcon.Icon = (System.Drawing.Icon)rm.GetObject("logo");
            }
        }

        void menuClose_Click(object sender, EventArgs e)
        {
            Win32Api.CloseMonitors(mainHandle);
        }

        /// <summary>
        /// Hides the hover panel when the pointer leaves the tray icon.
        /// </summary>
        void notify_MouseLeave()
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
                this.Visibility = System.Windows.Visibility.Hidden;
        }

        void notify_MouseMove()
        {
            if (this.Visibility == System.Windows.Visibility.Hidden)
            {
                this.Visibility = System.Windows.Visibility.Visible;
                //刷新值
                NotifyPropertyChanged("NextTime");
            }
            // The cursor is in device pixels and the window in 96-DPI units, so the position is
            // divided by DPI/96; the DPI comes from a non-public SystemParameters property and
            // stays 96 if reflection fails.
            float value = 96;
            try
            {
                value = (int)typeof(System.Windows.SystemParameters).GetProperty("Dpi", 
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null, null);
            }
            catch { }
            // Example at DPI 144: cursor X 1500 becomes 1000, so the panel is centred there but
            // never closer than 5 units to the right edge of the work area.
            Left = Math.Min(System.Windows.Forms.Cursor.Position.X / (value / 96f) - (this.Width / 2), SystemParameters.WorkArea.Width - this.Width - 5);
            // Puts the panel above the cursor with a 5-unit gap, capped so its bottom stays inside
            // the work area.
            Top = Math.Min(System.Windows.Forms.Cursor.Position.Y / (value / 96f) - this.Height - 5, SystemParameters.WorkArea.Height - this.Height);
        }

        /// <summary>
        /// The two double-click items act as exclusive options that can both be off: checking one
        /// starts the hook and stores its Tag, unchecking stores "False". Example: checking
        /// "Change" while "True" is checked stores "Change" and the loop clears "True".
        /// </summary>
        void menuDbl_Click(object sender, System.EventArgs e)
        {
            System.Windows.Forms.MenuItem selected = sender as System.Windows.Forms.MenuItem;
            selected.Checked = !selected.Checked;
            if (selected.Checked)
            {
                hook.Start(notify.targetNotifyIcon);
                RegistryHelper.Set("DblHide", (string)selected.Tag);
            }
            else
            {
                hook.Stop();
                RegistryHelper.Set("DblHide", "False");
            }
            foreach (System.Windows.Forms.MenuItem item in notify.targetNotifyIcon.ContextMenu.MenuItems)
            {
                if ("True".Equals(item.Tag) || "Change".Equals(item.Tag))
                {
                    if (item == selected)
                        continue;
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// 换一张
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void menuChange_Click(object sender, System.EventArgs e)
        {
            // A manual change leaves the timer alone; a failure is only reported in a message box.
            Wallpaper.SetWallpaperRandomAsync((result, error) =>
            {
                if (!result)
                    MessageBox.Show(error);
            }, null);
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void menuExit_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show("如果退出将失去自动更换壁纸功能，真的退出吗？", "要退出吗？",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                Close();
        }

        /// <summary>
        /// Stops the timer, hook, tray icon and monitor, then writes the current time to AutoLast,
        /// which any window still watching the registry takes as its signal to close.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            timer.Stop();
            hook.Stop();
            if (notify != null)
                notify.Dispose();
            if (monitor != null)
                monitor.Stop();
            Module.RegistryHelper.AutoLast = DateTime.Now.ToString();
            base.OnClosed(e);
        }

        /// <summary>
        /// Looks for a running process of the same executable whose main window has the given
        /// title; each match gets WM_USER and is brought to the front, and if none matches, a new
        /// copy of this executable is started.
        /// </summary>
        void notify_DoubleClick(object sender, System.EventArgs e)
        {
            var list = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName);
            bool startNew = true;
            foreach (var p in list)
            {
                if (p.MainWindowTitle == "爱壁纸HD")
                {
                    Win32Api.SendMessage(p.MainWindowHandle, Win32Api.WM_USER, IntPtr.Zero, IntPtr.Zero);
                    Win32Api.SetForegroundWindow(p.MainWindowHandle);
                    startNew = false;
                }
                // Every Process object from GetProcessesByName is disposed, whether it matched or
                // not.
                p.Dispose();
            }
            if (startNew)
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                process.Start();
                process.Dispose();
            }
        }
    }
}
