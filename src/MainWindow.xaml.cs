/*
 * Hosts the application shell: a borderless window whose navigation frame swaps pages, a title
 * area that drags and maximizes the window, resize handles that pass resizing to the system, and
 * panels for pop-ups and toasts. A Win32 message hook set up once the window handle exists fits
 * maximizing to the monitor's work area and restarts the minimum-size timer on size messages.
 * Navigation goes through a fade: frame_Navigating cancels the request and saves its arguments,
 * FadeOutCompleted replays it with a flag set so it passes straight through, then fades the frame
 * back in. frame_Navigated then lays out the bars from the CustomPage that arrived. Three value
 * converters in the second namespace map booleans, strings or a parameter match to Visibility for
 * bindings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorreTor.Module;
using System.Windows.Data;
using System.Threading;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace DorreTor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// GetMonitorInfo fills the MONITORINFO it is given; that type is a class, so it is passed
        /// by reference and the native side writes into the managed object read afterwards in
        /// WmGetMinMaxInfo.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, DorreTor.MainWindow.MONITORINFO lpmi);
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, Int32 flags);

        /// <summary>
        /// Set only by FadeOutCompleted so the replayed navigation is not cancelled again;
        /// frame_Navigating clears it after each pass.
        /// </summary>
        private bool _allowDirectNavigation;
        /// <summary>
        /// The arguments of the last cancelled navigation; FadeOutCompleted replays them and GoBack
        /// reads their Content, so they stay null until a fade has started.
        /// </summary>
        private NavigatingCancelEventArgs _navArgs;
        /// <summary>
        /// Stays null until SourceInitialized runs; ResizeWindow takes the window handle from it.
        /// </summary>
        private HwndSource _HwndSource;
        /// <summary>
        /// Maps each resize edge or corner to its two-headed arrow cursor; each pair of opposite
        /// corners shares one diagonal cursor.
        /// </summary>
        private Dictionary<MainWindow.ResizeDirection, Cursor> cursors;
        private DispatcherTimer sizeTimer;

        public MainWindow()
        {
            // Built before InitializeComponent, so the map is ready before any XAML event can
            // reach ResizePressed.
            cursors = new Dictionary<MainWindow.ResizeDirection, Cursor>()
            {
                { ResizeDirection.Top, Cursors.SizeNS},
                { ResizeDirection.Bottom, Cursors.SizeNS},
                { ResizeDirection.Left, Cursors.SizeWE},
                { ResizeDirection.Right, Cursors.SizeWE},
                { ResizeDirection.TopLeft, Cursors.SizeNWSE},
                { ResizeDirection.BottomRight, Cursors.SizeNWSE},
                { ResizeDirection.TopRight, Cursors.SizeNESW},
                { ResizeDirection.BottomLeft, Cursors.SizeNESW},
            };

            // Named controls such as frame, btnSetup and User exist only after this call, so every
            // line that touches them must come later.
            InitializeComponent();
            IsMove = true;
            App.Root = this;
            App.NavigationWindow = frame;
            DorreTor.Module.Common.SetTheme(false);

            btnSetup.Visibility = Visibility.Hidden;
            User.Visibility = Visibility.Hidden;
            // 把实例传递给窗口的数据上下文，使窗口在上下文中绑定控件和可数数据
            DataContext = App.CurrentApp.Data;

            // The HwndSource exists only once the native window is created, so the message hook is
            // added here and not in the constructor body.
            SourceInitialized += (sender, e) =>
            {
                _HwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
                if (_HwndSource != null)
                {
                    _HwndSource.AddHook(WindowProc);
                }
            };

            MouseMove += Window_MouseMove;

            // The timer re-checks the minimum size 500 ms after the most recent size change; each
            // size event stops and restarts it, pushing the next tick back.
            sizeTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(500),
            };
            sizeTimer.Tick += sizeTimer_Tick;

            // In this mode the window stays topmost and maximized without max, min or full
            // buttons; dragging and resizing also return early in this mode.
            if (App.CurrentApp.IsEvritraMode)
            {
                Topmost = true;
                btnMax.Visibility = Visibility.Collapsed;
                btnMin.Visibility = Visibility.Collapsed;
                btnFull.Visibility = Visibility.Collapsed;
                WindowState = System.Windows.WindowState.Maximized;
            }

            // Called before the first navigation; OnClosing calls Save on the same object only
            // when closing goes ahead.
            DorreTor.Module.HttpDownloader.Current.Load();
            frame.Navigate(new Welcome());
        }

        /// <summary>
        /// Clamps the window back to MinWidth and MinHeight; for example with MinWidth 800, a width
        /// of 640 is reset to 800 on the next tick.
        /// </summary>
        void sizeTimer_Tick(object sender, EventArgs e)
        {
            if (Width < MinWidth)
            {
                Width = MinWidth;
            }
            if (Height < MinHeight)
            {
                Height = MinHeight;
            }
        }
        /// <summary>
        /// Does the same restart as the 0x0005 case in WindowProc, so either path puts the clamp
        /// 500 ms after the latest change.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            sizeTimer.Stop();
            sizeTimer.Start();
        }
        const int WM_GETMINMAXINFO = 0x0024;
        /// <summary>
        /// Always returns IntPtr.Zero; only the min/max case sets handled, so every other message
        /// still reaches WPF's own handling.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    // A topmost window skips the work-area adjustment, so its maximize uses the
                    // system default size, which is what the full-screen path of Max relies on.
                    if (Topmost)
                    {
                        break;
                    }
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
                case 0x0005://该消息在该窗口的大小已更改后发送到该窗口。
                    sizeTimer.Stop();
                    sizeTimer.Start();
                    break;
                // Win32Api.WM_USER restores a minimized window to Normal and does nothing in any
                // other state.
                case Win32Api.WM_USER:
                    if (WindowState == System.Windows.WindowState.Minimized)
                    {
                        WindowState = System.Windows.WindowState.Normal;
                    }
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Reads the MINMAXINFO the system passed, replaces the maximized position and size with
        /// those of the nearest monitor's work area, and writes the result back into the same
        /// memory.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The position is the work area's offset inside its monitor, and the size is the
                // work area's own extent; for example a 1920-wide monitor with a 40-pixel strip on
                // its left gives x 40 and width 1880.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }
            // Writing back is what makes the system use the new values; if no monitor is found,
            // the structure is written back unchanged.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        /// <summary>
        /// A left press within 65 pixels of the window's top acts as a title bar: a double click
        /// toggles maximize through Max and a single press starts DragMove.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (App.CurrentApp.IsEvritraMode)
            {
                return;
            }
            if (IsMove && e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y < 65)
                {
                    if (e.ClickCount == 2)
                    {
                        Max();
                    }
                    else
                    {
                        DragMove();
                    }
                }
            }
        }

        public bool IsMove { get; set; }

        #region Frame事件
        /// <summary>
        /// Hides User on welcome pages and btnSetup on welcome and setup pages, then sets the
        /// frame's grid rows and the bars from the page's own settings.
        /// </summary>
        void frame_Navigated(object sender, NavigationEventArgs e)
        {

            User.Visibility = (e.Content is Welcome || e.Content is WelcomeAd) ? Visibility.Hidden : Visibility.Visible;
            btnSetup.Visibility = (e.Content is Welcome || e.Content is Setup || e.Content is WelcomeAd) ? Visibility.Hidden : Visibility.Visible;

            // The layout follows the page that was navigated to.
            if (e.Content is CustomPage)
            {
                // The page supplies its bottom bar content, top bar content, back key flag and
                // title, and the bars are collapsed when the page gives none.
                var page = (CustomPage)e.Content;
                BottomBar.Content = page.BottomBar;
                bottomBar.Visibility = page.BottomBar == null ? Visibility.Collapsed : Visibility.Visible;

                topBarContent.Content = page.TopBarContent;
                topBarContent.Visibility = page.TopBarContentVisibility;

                topBar.Visibility = page.IsBackKeyShow ? Visibility.Visible : Visibility.Collapsed;
                title.Text = page.PageTitle;
                // A full-screen page spans four grid rows from row 0 and tints both bars with the
                // theme background color so they blend with it.
                if (page.IsFullScreen)
                {
                    frame.SetValue(Grid.RowProperty, 0);
                    frame.SetValue(Grid.RowSpanProperty, 4);
                    BottomBar.Margin = new Thickness(0, 0, 0, 0);
                    ((SolidColorBrush)topBar.Background).Color = (Color)App.CurrentApp.Resources["themeBackgroundColor"];
                    ((SolidColorBrush)titleBar.Background).Color = (Color)App.CurrentApp.Resources["themeBackgroundColor"];
                }
                else
                {
                    // A normal page sits in row 2 alone, with a 5-pixel margin around its bottom
                    // bar and transparent bars.
                    frame.SetValue(Grid.RowProperty, 2);
                    frame.SetValue(Grid.RowSpanProperty, 1);
                    BottomBar.Margin = new Thickness(5, 5, 5, 5);
                    ((SolidColorBrush)topBar.Background).Color = Colors.Transparent;
                    ((SolidColorBrush)titleBar.Background).Color = Colors.Transparent;
                }
            }
            else
            {
                // Content that is not a CustomPage spans rows 0 to 2 with both bars collapsed.
                frame.SetValue(Grid.RowProperty, 0);
                frame.SetValue(Grid.RowSpanProperty, 3);
                BottomBar.Margin = new Thickness(0, 0, 0, 0);
                ((SolidColorBrush)topBar.Background).Color = Colors.Transparent;
                ((SolidColorBrush)titleBar.Background).Color = Colors.Transparent;
                bottomBar.Visibility = System.Windows.Visibility.Collapsed;
                topBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        void frame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
        }
        /// <summary>
        /// Each navigation is cancelled and replayed after a 300 ms fade-out, except a back
        /// navigation to Welcome, a navigation while the window has no content, and the replay
        /// itself.
        /// </summary>
        void frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Welcome页不需要动画
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back
                && e.Content is Welcome)
            {
                return;
            }
            // 只有一个页面没有页面记录的跳转不需要动画
            if (this.Content != null
                && !_allowDirectNavigation)
            {
                // The cancelled arguments are kept so FadeOutCompleted can redo the same kind of
                // navigation, and hit testing is turned off so no clicks land during the fade.
                e.Cancel = true;
                _navArgs = e;
                // 让frame不可按
                frame.IsHitTestVisible = false;
                // 制作动画
                var anima = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(300)));
                anima.Completed += FadeOutCompleted;
                frame.BeginAnimation(Image.OpacityProperty, anima);
            }
            // Cleared on every pass, so the permission granted by FadeOutCompleted covers just one
            // navigation.
            _allowDirectNavigation = false;
        }

        /// <summary>
        /// Unhooks itself first so a later fade does not call it twice, then replays the saved
        /// navigation by its mode.
        /// </summary>
        private void FadeOutCompleted(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= FadeOutCompleted;
            // 把frame变回可按
            frame.IsHitTestVisible = true;
            // 允许直接转向
            _allowDirectNavigation = true;
            // 继承这次转向
            switch (_navArgs.NavigationMode)
            {
                // A navigation by URI is replayed with that URI, and any other with the saved
                // content object.
                case System.Windows.Navigation.NavigationMode.New://告诉导航器应该导航到新页面
                    if (_navArgs.Uri != null)
                    {
                        frame.Navigate(_navArgs.Uri);
                    }
                    else
                    {
                        frame.Navigate(_navArgs.Content);
                    }
                    break;
                case System.Windows.Navigation.NavigationMode.Back:
                    // The page being left gets DestroyFlag set before the frame goes back.
                    var content = frame.Content;
                    if (content is CustomPage)
                    {
                        ((CustomPage)content).DestroyFlag = true;
                    }
                    // Going back is skipped when there is no journal entry or when the target is
                    // Welcome.
                    if (frame.CanGoBack && !(_navArgs.Content is Welcome))
                    {
                        frame.GoBack();
                    }
                    break;
                case System.Windows.Navigation.NavigationMode.Forward:
                    if (frame.CanGoForward)
                    {
                        frame.GoForward();
                    }
                    break;
                // Refresh reloads the current content in place.
                case System.Windows.Navigation.NavigationMode.Refresh:
                    this.frame.Refresh();
                    break;
            }
            // 然后再更新UI线程上的Grid且恢复透明度，让它们错开点便可以消除卡顿
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(delegate
            {
                // The 200 ms fade-in runs at Loaded priority, so the new page is laid out before
                // its opacity returns to 1.
                var anima = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(200)));
                frame.BeginAnimation(Image.OpacityProperty, anima);
            }));
        }
        #endregion

        #region 按钮
        /// <summary>
        /// Close raises OnClosing, where the user may still cancel.
        /// </summary>
        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Asks for confirmation unless App.exit is set, with a warning icon and an extra line when
        /// the downloader has running tasks.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var msg = string.Empty;
            var img = MessageBoxImage.Question;
            if (HttpDownloader.Current.IsTasking)
            {
                msg += "您的下载队列中还有下载任务。\n";
                img = MessageBoxImage.Warning;
            }
            msg += "确认退出吗？";
            if (!App.exit && MessageBox.Show(msg, "要退出吗？", MessageBoxButton.OKCancel, img) != MessageBoxResult.OK)
            {
                e.Cancel = true;
            }
            // Download state is saved only when closing will actually proceed, so a cancelled
            // close leaves it untouched.
            if (!e.Cancel)
            {
                HttpDownloader.Current.Save();
            }
            base.OnClosing(e);
        }
        void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Topmost = false;
            WindowState = System.Windows.WindowState.Minimized;
        }
        void btnMax_Click(object sender, RoutedEventArgs e)
        {
            Max();
        }
        void btnFull_Click(object sender, RoutedEventArgs e)
        {
            Max(true);
        }
        /// <summary>
        /// With full set, this toggles a topmost maximize that covers the whole monitor; without
        /// it, a normal maximize that fits the work area.
        /// </summary>
        void Max(bool full = false)
        {
            if (full)
            {
                if (WindowState == System.Windows.WindowState.Maximized && Topmost)
                {
                    Topmost = false;
                    WindowState = System.Windows.WindowState.Normal;
                }
                else
                {
                    // Passing through Normal makes Maximized a real state change, so the size is
                    // computed again under the new Topmost value, because WindowProc skips the
                    // work-area fit when Topmost is true.
                    Topmost = true;
                    WindowState = System.Windows.WindowState.Normal;
                    WindowState = System.Windows.WindowState.Maximized;
                }
            }
            else
            {
                if (WindowState == System.Windows.WindowState.Maximized && !Topmost)
                {
                    WindowState = System.Windows.WindowState.Normal;
                }
                else
                {
                    Topmost = false;
                    WindowState = System.Windows.WindowState.Normal;
                    WindowState = System.Windows.WindowState.Maximized;
                }
            }
        }
        //设置
        void btnSetup_Click(object sender, RoutedEventArgs e)
        {
            frame.Navigate(new Setup());
        }
        #endregion

        #region 非客户区窗口
        /// <summary>
        /// Puts the cursor back to an arrow when no button is held and the element under it is not
        /// a resize handle, so the resize cursor stays only over those handles.
        /// </summary>
        void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                var ob = e.OriginalSource as FrameworkElement;
                if (ob != null && !ob.Name.Contains("Resize"))
                {
                    Cursor = Cursors.Arrow;
                }
            }
        }
        enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }
        /// <summary>
        /// The sender's name must be "Resize" followed by a member of ResizeDirection; for example
        /// "ResizeTopLeft" becomes TopLeft and shows the diagonal cursor.
        /// </summary>
        private void ResizePressed(object sender, MouseEventArgs e)
        {
            if (App.CurrentApp.IsEvritraMode)
            {
                return;
            }
            var ob = sender as FrameworkElement;
            // Enum.Parse throws for a name that matches no member, so every element wired to this
            // handler must follow the naming rule.
            var direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), ob.Name.Replace("Resize", ""));
            Cursor = cursors[direction];
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ResizeWindow(direction);
            }
        }

        const int WM_SYSCOMMAND = 0x0112;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// The direction's value is added to 61440 and sent as WM_SYSCOMMAND, so the system runs
        /// the resize drag; BottomRight, which is 8, sends 61448.
        /// </summary>
        private void ResizeWindow(ResizeDirection direction)
        {
            SendMessage(_HwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }
        #endregion

        /// <summary>
        /// Goes back only when the journal has an entry and the last animated navigation was not to
        /// Master; it reads _navArgs, which is set once a fade has started.
        /// </summary>
        void GoBack(object sender, RoutedEventArgs e)
        {
            if (frame.CanGoBack
                && !(_navArgs.Content is Master))
            {
                frame.GoBack();
            }
        }

        #region MONITORINFO RECT POINT MINMAXINFO
        /// <summary>
        /// Sequential layout keeps the fields in the order GetMonitorInfo writes them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// Win32 requires cbSize to hold the structure's own size before the call, so it is set
            /// when the object is created.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary> Win32 </summary>
            public int left;
            /// <summary> Win32 </summary>
            public int top;
            /// <summary> Win32 </summary>
            public int right;
            /// <summary> Win32 </summary>
            public int bottom;

            public static readonly RECT Empty = new RECT();
            /// <summary>
            /// Width takes the absolute difference, so swapped left and right still give a positive
            /// width.
            /// </summary>
            public int Width { get { return Math.Abs(right - left); } }
            public int Height { get { return bottom - top; } }
            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }
            public bool IsEmpty
            {
                get
                {
                    // A rectangle is empty when it has no positive width or height; for example
                    // (10, 0, 10, 5) is empty.
                    return left >= right || top >= bottom;
                }
            }

            public override string ToString()
            {
                if (this == Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }
            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return this == (RECT)obj;
            }

            /// <summary>
            /// Sums the four field hashes, so rectangles that are equal by the operator below also
            /// share a hash code.
            /// </summary>
            public override int GetHashCode()
            {
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }


            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }
            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }
        /// <summary>
        /// The five points follow the Win32 MINMAXINFO order, which PtrToStructure and
        /// StructureToPtr rely on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }
        /// <summary>
        /// A C# struct is laid out sequentially by default, so POINT matches the native pair of
        /// ints without an attribute.
        /// </summary>
        public struct POINT
        {
            public int x;
            public int y;
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
        #endregion

        #region IsShowBar 共有全局属性
        /// <summary>
        /// 视图页显示时需要先将其置否
        /// </summary>
        public bool IsShowBar
        {
            // The setter switches all three bars together and overrides the per-page visibility
            // set in frame_Navigated.
            set
            {
                // A single value drives the title bar, top bar and bottom bar at once.
                var visibility = value ? Visibility.Visible : Visibility.Collapsed;
                titleBar.Visibility = visibility;
                topBar.Visibility = visibility;
                bottomBar.Visibility = visibility;
            }
        }
        #endregion

        #region Popup 子窗口
        /// <summary>
        /// Adds the element on top of any pop-ups already shown and makes the panel visible.
        /// </summary>
        public void Popup(FrameworkElement element)
        {
            PopupPanel.Children.Add(element);
            PopupPanel.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// With no element, every pop-up is removed; otherwise only the given one. The panel
        /// collapses only once it has no children left.
        /// </summary>
        public void PopupCancel(FrameworkElement element = null)
        {
            if (element == null)
            {
                PopupPanel.Children.Clear();
            }
            else
            {
                PopupPanel.Children.Remove(element);
            }
            if (PopupPanel.Children.Count == 0)
            {
                PopupPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private void PopupPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Toast 右下角消息推送弹窗
        /// <summary>
        /// Stacks each toast 80 pixels below the last one, starting at 30; for example the second
        /// toast goes at 110 when 110 + 72 fits within the panel's height, otherwise it goes back
        /// to 30.
        /// </summary>
        public void Toast(string title, string description)
        {
            var VerticalMargin = 30.0;
            if (ToastPanel.Children.Count > 0)
            {
                // Only the last child's margin is read, so stacking assumes every child of the
                // panel is a ToastControl.
                var margin = ((ToastControl)ToastPanel.Children[ToastPanel.Children.Count - 1]).Margin.Top + 80;
                // ToastPanel.ActualHeight 有数据的前提是已经打开此界面
                if (margin + 72 < ToastPanel.ActualHeight)
                {
                    VerticalMargin = margin;
                }
            }
            var toast = new ToastControl
            {
                Title = title,
                Description = description,
                Width = 308,
                Height = 72,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new Thickness(0, VerticalMargin, 0, 0),
            };
            ToastPanel.Children.Add(toast);
            // Each toast has its own timer, which stops after its first tick and removes that
            // toast three seconds after it appears.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                ToastPanel.Children.Remove(toast);
            };
            timer.Interval = TimeSpan.FromSeconds(3);
            timer.Start();
        }
        /// <summary>
        /// With no argument, every ToastControl is removed; otherwise only the given toast.
        /// </summary>
        public void ToastCancel(ToastControl toast = null)
        {
            if (toast == null)
            {
                // Walking from the end keeps RemoveAt from shifting the indices still to be
                // visited.
                for (int i = ToastPanel.Children.Count - 1; i >= 0; i--)
                {
                    if (ToastPanel.Children[i] is ToastControl)
                    {
                        ToastPanel.Children.RemoveAt(i);
                    }
                }
            }
            else
            {
                ToastPanel.Children.Remove(toast);
            }
        }
        #endregion
    }
}

namespace DorreTor.Module
{
    /// <summary>
    /// 转换Bool类型到Visibility
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// A parameter takes priority: the result is Visible only when it Equals the bound value,
        /// so it must match in both type and value. Otherwise a non-empty string or true gives
        /// Visible, and anything else gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null)
            {
                return parameter.Equals(value) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (value is string)
            {
                return string.IsNullOrEmpty((string)value) ? Visibility.Collapsed : Visibility.Visible;
            }
            if (value is bool)
            {
                return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// 转换Bool类型到Visibility
    /// </summary>
    public class BoolToNotVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Reverses the parameter, string and bool cases of BoolToVisibilityConverter, but a value
        /// of any other type still gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null)
            {
                return parameter.Equals(value) ? Visibility.Collapsed : Visibility.Visible;
            }
            if (value is string)
            {
                return string.IsNullOrEmpty((string)value) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (value is bool)
            {
                return ((bool)value) ? Visibility.Collapsed: Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// ANDs every bound value, so a single false gives Collapsed, and an empty array gives
        /// Visible; each value must be a bool for the cast to succeed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool set = true;
            foreach (var item in values)
            {
                set = set && (bool)item;
            }
            if (set)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
        /// <summary>
        /// Every converter here throws in ConvertBack, so they can only be used in one-way
        /// bindings.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
