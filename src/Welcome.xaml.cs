/*
 * Runs the startup page, which shows rotating tips and an optional dated custom background.
 * Meanwhile it walks a chain of four HTTP requests whose responses fill the start, init, root and
 * home data on App.CurrentApp. HttpComplate handles every response, using the stage constant
 * passed back in args[0] to choose the parse step and the next request. A failed parse at any of
 * the first three stages goes to Retry. After the home data arrives, the page leaves for the
 * welcome ad or the main window, or first shows the number attached to the custom background. Go
 * is the single exit, guarded by mLeft.
 */
using DorreTor.Module;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace DorreTor {
    /// <summary>
    /// Welcome.xaml 的交互逻辑
    /// </summary>
    public partial class Welcome : Page {
        public Welcome() {
            InitializeComponent();
            Http.Get(
                "http://api.picture-service.example/windows_v2.php",
                this.HttpComplate,
                Welcome.KStart
            );

            // Next(tips.Length) yields 0 to Length-1, so the starting tip index is always valid.
            this.tipindex = new Random((int)DateTime.Now.Ticks).Next(tips.Length);
            txMessage.Text = tips[tipindex];
            this.mTipTimer = Common.RunDelay(() => {
                // Each tick moves to the next tip and wraps to index 0 after the last one.
                this.tipindex++;
                if (this.tipindex >= tips.Length) {
                    this.tipindex = 0;
                }
                txMessage.Text = tips[this.tipindex];
            }, TimeSpan.FromSeconds(Welcome.waitSecond), false);

            // Custom backgrounds are files whose names carry comma-separated fields: start and end
            // times in seconds since 1970 at indexes 0 and 1, a format flag at index 3, and a
            // number at index 4.
            DirectoryInfo custom = new DirectoryInfo(System.IO.Path.Combine(Common.SettingsFolder, "welcome"));
            if (custom.Exists) {
                bool find = true;
                DateTime dt1970 = new DateTime(1970, 1, 1);
                // Ticks count 100-nanosecond units, so dividing by 10,000,000 gives whole seconds.
                long now = (DateTime.Now.Ticks - dt1970.Ticks) / 10000000;

                FileInfo[] paths = custom.GetFiles();
                for (int i = 0; i < paths.Length; i++) {
                    try {
                        string[] temp = paths[i].Name.Split(',');
                        // Names without exactly five fields are deleted; a name whose times fail
                        // long.Parse is skipped by the outer catch and kept.
                        if (temp.Length != 5) {
                            paths[i].Delete();
                            continue;
                        }

                        long start = long.Parse(temp[0]);
                        long end = long.Parse(temp[1]);

                        // Only the first file whose window strictly contains now is shown; for
                        // example, a name starting 100,200 is used at now 150 but not at 100 or
                        // 200.
                        if (find && now > start && now < end) {
                            using (FileStream fs = new FileStream(paths[i].FullName, FileMode.Open)) {
                                try {
                                    BitmapSource bitmap = null;
                                    // A flag of "w" decodes through WebP, and any other flag
                                    // through BitmapImage.
                                    if (temp[3] == "w") {
                                        bitmap = WebP.Get(fs);
                                    } else {
                                        using (MemoryStream ms = Common.ConvertStreamToMemory(fs)) {
                                            BitmapImage b = new BitmapImage();
                                            b.BeginInit();
                                            // OnLoad decodes the whole image during EndInit, so
                                            // the memory stream can be disposed when its using
                                            // block ends.
                                            b.CacheOption = BitmapCacheOption.OnLoad;
                                            b.StreamSource = ms;
                                            b.EndInit();
                                            bitmap = b;
                                        }
                                    }
                                    // Freezing makes the bitmap read-only and usable from any
                                    // thread.
                                    bitmap.Freeze();
                                    ImageBrush thumb = new ImageBrush(bitmap);
                                    thumb.Stretch = Stretch.UniformToFill;
                                    root.Background = thumb;
                                    find = false;
                                    // A stored number later changes what happens once loading
                                    // finishes, and it enables the tap handler.
                                    mNumber = temp[4];
                                } catch (Exception) {

                                }
                            }
                        }
                        // Files whose window has ended are deleted, whether or not a background
                        // was already shown.
                        if (now > end) {
                            paths[i].Delete();
                        }
                    } catch {

                    }
                }
                // When a background was shown, the display time is recorded and the logo is
                // hidden.
                if (!find) {
                    mCustomBackgroundTime = DateTime.Now.Ticks;
                    logo.Visibility = Visibility.Hidden;
                }
            }
        }

        [Obsolete]
        private void SetMessage(string message) {
            this.Dispatcher.BeginInvoke(new Action<string>((String msg) => {
                this.txMessage.Text = msg;
            }), message);
        }

        private T parseJson<T>(WebResponse response) {
            if (response == null) {
                return default(T);
            }
            using (Stream stream = response.GetResponseStream()) {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
        }

        private string[] tips = {
            "搜索？在标签里了搜搜你想要的标签",
            "壁纸挑花眼了？试试手气！数万张高清壁纸为您随机推荐",
            "界面背景图可以自由更换,什么你不知道么？去设置里看看",
            "自动更换壁纸，部分安全软件会弹出警告，请放心使用",
            "锁屏壁纸设置时需要您有管理员权限",
            "壁纸下载路径在设置里，点击可以直接打开文件夹",
            "我们还有 Android、iPhone、iPad、WP7、WP8、Mac 版客户端，欢迎使用",
            "每日，排行，专题，分类都在浏览里",
            "微博互动可以 @星空图库 ",
            "图片预览里点击“←”“→”键可以预览上一张下一张",
            "双击桌面可以隐藏桌面图标，这个可以有：）试试吧",
            "可以自定义导入图片"
        };

        private const int waitSecond = 3;
        /// <summary>
        /// Stage tags passed with each request and returned in args[0], so HttpComplate knows which
        /// step a response belongs to.
        /// </summary>
        const int KStart = 0x1001;
        const int KInit = 0x1002;
        const int KRoot = 0x1003;
        const int KHome = 0x1004;
        long mCustomBackgroundTime = 0;
        int tipindex = 0;
        DispatcherTimer mTimer = null;
        DispatcherTimer mTipTimer = null;
        string mNumber = null;
        /// <summary>
        /// Set by Go on its first call; every later exit attempt is then ignored.
        /// </summary>
        bool mLeft = false;
        string UUID = Common.GetUUID();
        string channel = Common.GetChannel();
        Size disp = Common.GetDisplaySize();
        private void HttpComplate(String json, Object[] args) {
            // The display size is truncated to whole pixels before it goes into the query strings.
            int width = (int)this.disp.Width;
            int height = (int)this.disp.Height;
            switch ((int)args[0]) {
                case KStart:
                    // Stage one: the start data supplies the stats URL, which is stored in the
                    // registry, and the init URL that is requested next.
                    App.CurrentApp.ApiStart = json.Parse<Api.ApiStart>(); //请求解码
                    if (App.CurrentApp.ApiStart != null) {
                        RegistryHelper.Set("AnalyzeUrl", App.CurrentApp.ApiStart.stat);

                        string url = App.CurrentApp.ApiStart.init;
                        // Appends with & when the URL already has a query and with ? otherwise;
                        // for example, "x?a=1" becomes "x?a=1&os=windows…".
                        if (url.IndexOf("?") >= 0) {
                            url += "&";
                        } else {
                            url += "?";
                        }
                        url += "os=" + Uri.EscapeDataString("windows");
                        url += "&os_version=" + Uri.EscapeDataString(Environment.OSVersion.ToString());
                        url += "&screen_width=" + width;
                        url += "&screen_height=" + height;
                        url += "&bizhi_width=" + width;
                        url += "&bizhi_height=" + height;
                        url += "&uuid=" + UUID;
                        url += "&channel=" + channel;
                        url += "&user_id=" + 0;
                        Http.Get(url, HttpComplate, Welcome.KInit);
                    } else {
                        Retry("请求数据失败");
                    }
                    break;
                case KInit:
                    // Stage two: the init data supplies model_id and the wallpaper size, which are
                    // added to the data URL taken from the start response.
                    App.CurrentApp.ApiInit = json.Parse<Api.ApiInit>(); //请求解码
                    if (App.CurrentApp.ApiInit != null) {
                        string url = App.CurrentApp.ApiStart.data;
                        if (url.IndexOf("?") >= 0) {
                            url += "&";
                        } else {
                            url += "?";
                        }
                        url += "model_id=" + App.CurrentApp.ApiInit.model_id;

                        url += "&width=" + width;
                        url += "&height=" + height;
                        url += "&client_id=" + App.clientId;
                        url += "&channel=" + channel;
                        url += "&uuid=" + UUID;
                        url += "&screen_width=" + width;
                        url += "&screen_height=" + height;
                        url += "&bizhi_width=" + App.CurrentApp.ApiInit.bizhi_width;
                        url += "&bizhi_height=" + App.CurrentApp.ApiInit.bizhi_height;
                        url += "&language=" + System.Globalization.CultureInfo.CurrentUICulture.Name;
                        url += "&version_code=" + App.versionCode;
                        url += "&runtime_version=" + Uri.EscapeDataString(System.Environment.Version.ToString());
                        url += "&os_version=" + Uri.EscapeDataString(Environment.OSVersion.Version.ToString());
                        Http.Get(url, HttpComplate, Welcome.KRoot);
                    } else {
                        Retry("请求初始化数据失败");
                    }
                    break;
                case KRoot:
                    // Stage three: the root data's auto-wallpaper URL is saved to settings before
                    // the home URL is requested.
                    App.CurrentApp.Api = json.Parse<Api.ApiRoot>(); //请求解码
                    if (App.CurrentApp.Api != null) {
                        Settings.Set<string>("autochange.url", App.CurrentApp.Api.more.auto_wallpaper);

                        Http.Get(App.CurrentApp.Api.home, HttpComplate, Welcome.KHome);
                    } else {
                        Retry("请求首页数据失败");
                    }
                    break;
                case KHome:
                    // Stage four: the home data is parsed without a null check, and the navigation
                    // decision runs through the Dispatcher.
                    App.CurrentApp.ApiHome = json.Parse<Api.ApiHome>(); //请求解码
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        // A page the user already left starts nothing more.
                        if (this.mLeft) {
                            return;
                        }
                        if (string.IsNullOrEmpty(this.mNumber)) {
                            // Without a custom number, WelcomeAd.Set() is called with no panel, so
                            // it only reports whether a current ad exists.
                            if (WelcomeAd.Set() != null) {
                                this.Go(new WelcomeAd());
                            } else {
                                this.Go(new Master());
                            }
                        } else {
                            // With a custom number, the tips and progress are hidden and the
                            // ShowNumber storyboard plays. Master then opens after two seconds,
                            // unless a tap or the button leaves sooner.
                            this.mTipTimer.Stop();
                            progress.Visibility = Visibility.Collapsed;
                            txMessage.Visibility = Visibility.Collapsed;

                            Storyboard sb = (Storyboard)this.root.FindResource("ShowNumber");
                            sb.Begin();

                            mTimer = Common.RunDelay(() => {
                                this.Go(new Master());
                            }, TimeSpan.FromSeconds(2), true);
                        }
                    }));
                    break;
            }
        }

        /// <summary>
        /// Only the first call navigates: a tap, the button or a late last response can each
        /// call this. Both timers are stopped so that no late tick changes text after leaving.
        /// </summary>
        private void Go(Page page) {
            if (this.mLeft) {
                return;
            }
            this.mLeft = true;
            if (this.mTimer != null) {
                this.mTimer.Stop();
            }
            if (this.mTipTimer != null) {
                this.mTipTimer.Stop();
            }
            NavigationService.Navigate(page);
        }

        private void Retry(string message,string exception = null) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                // Yes restarts the whole chain from the start request; No ends by shutting the
                // application down.
                if (MessageBox.Show(message + "，如果网络正常，请务必检查防火墙设置，要重新请求数据吗？", "出错了，要重试吗？", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    Http.Get("http://api.picture-service.example/windows_v2.php", HttpComplate, Welcome.KStart);
                } else {
                    // The clipboard offer appears only when exception text was passed, and any
                    // clipboard failure is ignored.
                    if (!String.IsNullOrEmpty(exception)) {
                        if (MessageBox.Show("您可以将出错信息复制到剪切板反馈给我们，帮助我们改进程序。", "复制出错信息", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            try {
                                Clipboard.SetText(message + "\r\n" + exception);
                                MessageBox.Show("出错信息成功复制到剪切板了。");
                            } catch {
                            }
                        }
                    }
                    App.exit = true;
                    App.CurrentApp.Shutdown();
                }
            }));
        }

        private void GoApp(object sender, RoutedEventArgs e) {
            Go(new Master());
        }

        private void Tap(object sender, MouseButtonEventArgs e) {
            // Taps do nothing unless a custom background supplied a number, which is then passed
            // on to Master.
            if (!string.IsNullOrEmpty(this.mNumber)) {
                Go(new Master(this.mNumber));
            }
        }
    }
}
