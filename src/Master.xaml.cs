using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using DorreTor.OAuth;

namespace DorreTor
{
    /// <summary>
    /// The main page: one tab per area, all joined to MasterData. It is the root of the journal:
    /// the splash pages before it are dropped from it, and the title bar's back is refused here.
    /// </summary>
    public partial class Master : CustomPage
    {
        private MasterData Data { get; set; }

        /// <summary>
        /// A picture number from the splash; opened once the page has loaded.
        /// </summary>
        private string mNumber;

        private bool inited;

        /// <summary>
        /// The browse "special" entry loads the full special list only once.
        /// </summary>
        private bool specialRequested;

        public Master()
        {
            Data = new MasterData();
            InitializeComponent();
            this.DataContext = Data;

            this.Loaded += new RoutedEventHandler(Master_Loaded);
        }

        /// <summary>
        /// Opens the picture with this number after the page has loaded.
        /// </summary>
        public Master(string number)
            : this()
        {
            mNumber = number;
        }

        /// <summary>
        /// The start-up work runs on the first Loaded only. Later loads (returns from other pages)
        /// only reload the favourites when a favourite changed meanwhile.
        /// </summary>
        private void Master_Loaded(object sender, RoutedEventArgs e)
        {
            if (inited)
            {
                if (Auth.Current.RequestRefrash)
                {
                    Data.FavsData.Clear();
                    if (tabFav.IsSelected) Data.RequestFavs(App.CurrentApp.Api.user.love);
                }
                return;
            }
            inited = true;
            // No back step (Backspace, Alt+Left or the mouse's back button) returns to the splash.
            while (App.NavigationWindow.CanGoBack) App.NavigationWindow.RemoveBackEntry();

            App.CurrentApp.Data.Init();
            Auth.Current.InitFromUrl();
            Auth.Current.Login += new Auth.LoginDelegate(Current_Login);

            var api = App.CurrentApp.Api;

            // The home response was already read by Welcome; a failed parse leaves it null.
            var home = App.CurrentApp.ApiHome;
            if (home != null)
            {
                if (home.data != null)
                {
                    foreach (var item in home.data) Data.StartData.Add(item);
                }
                if (home.special != null)
                {
                    foreach (var item in home.special) Data.SpecialData.Add(item);
                }
                Data.homeUrl = home.link != null ? home.link.next : string.Empty;
            }

            browseList.ItemsSource = api.browse;

            Data.EtcData.Add(MasterData.ETC_DOWNLOAD);
            if (!string.IsNullOrEmpty(api.user.goods))
            {
                Data.EtcData.Add(MasterData.ETC_STORE);
            }

            if (!string.IsNullOrEmpty(mNumber))
            {
                OpenNumber(mNumber);
            }

            CheckVersion(api.more.version);

            if (Data.HasSaveFolder)
            {
                var select = MessageBox.Show("还没有壁纸保存文件夹，要现在选择一个吗？\n选择“否”将使用默认文件夹：" + Data.SaveFolder, "选择保存文件夹", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                Data.SelectSaveFolder(select);
            }

            CacheWelcomeAd(api.more.advert_welcome);
            CacheExchangeApps(api.more.exchange_apps);
            CacheWelcome(api.more.loadimage);
        }

        /// <summary>
        /// Raises IsLogin and empties the favourites, which belong to the previous account. A
        /// logout leaves the hidden favourites tab for the home tab.
        /// </summary>
        private void Current_Login(Auth sender, Auth.LoginEventArgs args)
        {
            Data.IsLogin = args.Status == Auth.LoginEventArgs.LoginStatus.Login;
            Data.FavsData.Clear();
            if (tabFav.IsSelected)
            {
                if (Data.IsLogin)
                {
                    Data.RequestFavs(App.CurrentApp.Api.user.love);
                }
                else
                {
                    tabHome.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Same lookup as upload.HistoryPage: a "list" result opens Specials on the url, anything
        /// else opens Detail on its first item.
        /// </summary>
        private void OpenNumber(string number)
        {
            var more = App.CurrentApp.Api.more;
            if (string.IsNullOrEmpty(more.number_download)) return;

            string url = more.number_download.Replace("{id}", Uri.EscapeDataString(number.Trim()));
            JsonParser.ParseUrl<ApiList>(url, (result) =>
            {
                try
                {
                    if (result != null && result.type != null)
                    {
                        if (result.type.Equals("list"))
                        {
                            App.NavigationWindow.Navigate(new Specials(url));
                        }
                        else
                        {
                            App.NavigationWindow.Navigate(new Detail(result.data, result.data[0]));
                        }
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Offers the update only when the server's version_code is newer than this build.
        /// </summary>
        private void CheckVersion(string url)
        {
            if (string.IsNullOrEmpty(url)) return;

            JsonParser.ParseUrl<ApiVersion>(url, (version) =>
            {
                if (version != null && version.version_code > App.versionCode)
                {
                    var message = string.Format("发现新版本 {0}\n\n{1}\n\n要现在更新吗？", version.version_name, version.descripation);
                    if (MessageBox.Show(message, "发现新版本", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Data.Updata(version.download);
                    }
                }
            });
        }

        #region 缓存
        /// <summary>
        /// "start,end,size,flag" as WelcomeAd.Set and Welcome parse it: the window in seconds
        /// since 1970, the picture's byte size, and "w" for WebP ("j" otherwise).
        /// </summary>
        private static string LoadImageName(ApiLoadImage item)
        {
            return string.Format("{0},{1},{2},{3}", item.stime, item.etime, item.heng.size, WebP.IsWebP(item.heng.url) ? "w" : "j");
        }

        /// <summary>
        /// Welcome ads: each picture goes into SettingsFolder\ad.welcome, and the entries are
        /// saved in the "ad.welcome" setting under their file names, which WelcomeAd.Set needs
        /// both of. The answer is taken to be an array of ApiLoadImage; heng is the desktop
        /// picture.
        /// </summary>
        private void CacheWelcomeAd(string url)
        {
            if (string.IsNullOrEmpty(url)) return;

            JsonParser.ParseUrl<List<ApiLoadImage>>(url, (list) =>
            {
                if (list == null) return;

                var folder = Path.Combine(Common.SettingsFolder, "ad.welcome");
                var dict = new Dictionary<string, ApiLoadImage>();
                foreach (var item in list)
                {
                    if (item.heng == null || string.IsNullOrEmpty(item.heng.url)) continue;

                    var name = LoadImageName(item);
                    dict[name] = item;
                    Fetch(item.heng.url, Path.Combine(folder, name), null);
                }
                Settings.Set<Dictionary<string, ApiLoadImage>>("ad.welcome", dict);
            });
        }

        /// <summary>
        /// The splash pictures Welcome shows: SettingsFolder\welcome, named
        /// "start,end,size,flag,number". Welcome keeps no settings entry for them. The answer is
        /// taken to be an array of ApiLoadImage.
        /// </summary>
        private void CacheWelcome(string url)
        {
            if (string.IsNullOrEmpty(url)) return;

            JsonParser.ParseUrl<List<ApiLoadImage>>(url, (list) =>
            {
                if (list == null) return;

                var folder = Path.Combine(Common.SettingsFolder, "welcome");
                foreach (var item in list)
                {
                    if (item.heng == null || string.IsNullOrEmpty(item.heng.url)) continue;

                    var name = LoadImageName(item) + "," + item.number;
                    Fetch(item.heng.url, Path.Combine(folder, name), null);
                }
            });
        }

        /// <summary>
        /// The apps DetailAd.Random shows: each picture goes into SettingsFolder\ad.preview under
        /// the app's key, and the "ad.preview" setting is rebuilt from this answer (an array of
        /// ApiExchangeApp), an app joining it once its picture is on disk.
        /// </summary>
        private void CacheExchangeApps(string url)
        {
            if (string.IsNullOrEmpty(url)) return;

            JsonParser.ParseUrl<List<ApiExchangeApp>>(url, (list) =>
            {
                if (list == null) return;

                var folder = Path.Combine(Common.SettingsFolder, "ad.preview");
                var dict = new Dictionary<string, ApiExchangeApp>();
                foreach (var app in list)
                {
                    if (string.IsNullOrEmpty(app.image)) continue;

                    var key = app.key;
                    Fetch(app.image, Path.Combine(folder, key), () =>
                    {
                        dict[key] = app;
                        Settings.Set<Dictionary<string, ApiExchangeApp>>("ad.preview", dict);
                    });
                }
                Settings.Set<Dictionary<string, ApiExchangeApp>>("ad.preview", dict);
            });
        }

        /// <summary>
        /// Downloads url into file unless a non-empty file is already there. The file is written
        /// only from a complete download, so readers never see a partial picture. done runs once
        /// the file is in place.
        /// </summary>
        private static void Fetch(string url, string file, Action done)
        {
            var fi = new FileInfo(file);
            if (fi.Exists && fi.Length > 0)
            {
                if (done != null) done();
                return;
            }

            try
            {
                Directory.CreateDirectory(fi.DirectoryName);
                var client = Http.Create(true);
                client.DownloadDataCompleted += (s, e) =>
                {
                    if (e.Error == null && !e.Cancelled && e.Result != null && e.Result.Length > 0)
                    {
                        try
                        {
                            File.WriteAllBytes(file, e.Result);
                            if (done != null) done();
                        }
                        catch { }
                    }
                };
                client.DownloadDataAsync(new Uri(url));
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Each tab loads its data the first time it is shown (the data's requests share one Busy
        /// flag, so they cannot all start at once). The inner lists raise the same routed event,
        /// so only the tab control's own changes count.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != tabControl) return;
            if (Data == null || App.CurrentApp.Api == null) return;

            var api = App.CurrentApp.Api;
            if (tabTag.IsSelected)
            {
                if (Data.TagData.Count == 0) Data.RequestTag(api.tag.cloud, false);
            }
            else if (tabLucky.IsSelected)
            {
                if (Data.LuckyData.Count == 0) Data.RequestLucky(api.tryluck);
            }
            else if (tabLocal.IsSelected)
            {
                Data.RequestLocal();
            }
            else if (tabTheme.IsSelected)
            {
                Data.RequestTheme();
            }
            else if (tabFav.IsSelected)
            {
                if (Data.FavsData.Count == 0) Data.RequestFavs(api.user.love);
            }
        }

        #region 首页
        /// <summary>
        /// A picture in any of the lists opens Detail on that list; only the home list hands on
        /// its next page, as the other next-page addresses stay inside MasterData.
        /// </summary>
        private void Item_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var item = list.SelectedItem as ApiItem;
            var items = (IList<ApiItem>)list.ItemsSource;
            App.NavigationWindow.Navigate(new Detail(items, item, list == homeList ? Data.homeUrl : null));
            list.SelectedIndex = -1;
        }

        private void Special_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var item = list.SelectedItem as ApiSpecial;
            App.NavigationWindow.Navigate(new Specials(item.detail, item.name));
            list.SelectedIndex = -1;
        }
        #endregion

        #region 浏览
        /// <summary>
        /// "category", "everyday", "special" and "tops" fill a list beside the entries (each
        /// loaded once); any other entry opens a List page on its api.
        /// </summary>
        private void Browse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var browse = list.SelectedItem as ApiRoot.ApiBrowse;
            list.SelectedIndex = -1;

            switch (browse.id)
            {
                case "category":
                    ShowBrowse(categoryList);
                    if (Data.CategoryData.Count == 0 && !Data.Busy && !string.IsNullOrEmpty(browse.api))
                    {
                        Data.Busy = true;
                        JsonParser.ParseUrl<List<ApiCategory>>(browse.api, (categories) =>
                        {
                            if (categories != null)
                            {
                                foreach (var item in categories) Data.CategoryData.Add(item);
                            }
                            Data.Busy = false;
                        });
                    }
                    break;
                case "everyday":
                    ShowBrowse(everyList);
                    if (Data.EveryData.Count == 0) Data.RequestEvery();
                    break;
                case "special":
                    ShowBrowse(specialList);
                    // The home specials are replaced by the full list.
                    if (!specialRequested && !Data.Busy && !string.IsNullOrEmpty(browse.api))
                    {
                        specialRequested = true;
                        Data.SpecialData.Clear();
                        Data.RequestSpecial(browse.api);
                    }
                    break;
                case "tops":
                    ShowBrowse(topsList);
                    if (Data.TopsData.Count == 0) Data.RequestTops(browse.api);
                    break;
                default:
                    App.NavigationWindow.Navigate(new List(browse.api, browse.name));
                    break;
            }
        }

        private void ShowBrowse(ListBox shown)
        {
            foreach (var list in new ListBox[] { categoryList, everyList, specialList, topsList })
            {
                list.Visibility = list == shown ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var item = list.SelectedItem as ApiCategory;
            App.NavigationWindow.Navigate(new List(item.url, item.name));
            list.SelectedIndex = -1;
        }
        #endregion

        #region 标签
        /// <summary>
        /// Tags and everyday entries open a Search on the tag's url.
        /// </summary>
        private void Tag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var item = list.SelectedItem as ApiTag;
            App.NavigationWindow.Navigate(new Search(item.url, item.name));
            list.SelectedIndex = -1;
        }

        /// <summary>
        /// The typed word is appended, escaped, to the tag search address.
        /// </summary>
        private void TagSearch_Click(object sender, RoutedEventArgs e)
        {
            var word = tbWord.Text.Trim();
            if (string.IsNullOrEmpty(word) || Data.Busy) return;

            Data.TagData.Clear();
            Data.RequestTag(App.CurrentApp.Api.tag.search + Uri.EscapeDataString(word), true);
        }

        /// <summary>
        /// "刷新" or, after a search, "随机标签": both reload the tag cloud.
        /// </summary>
        private void TagCloud_Click(object sender, RoutedEventArgs e)
        {
            if (Data.Busy) return;

            Data.TagData.Clear();
            Data.RequestTag(App.CurrentApp.Api.tag.cloud, false);
        }
        #endregion

        #region 手气
        private void Lucky_Click(object sender, RoutedEventArgs e)
        {
            Data.RequestLucky(App.CurrentApp.Api.tryluck);
        }
        #endregion

        #region 本地
        private void SaveFolder_Click(object sender, RoutedEventArgs e)
        {
            Data.SelectSaveFolder(true);
        }
        #endregion

        #region 主题
        private void ThemeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var item = list.SelectedItem as Api.Theme;
            Data.RequestTheme(item.api);
        }

        private void Theme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var item = list.SelectedItem as Api.Theme;
            list.SelectedIndex = -1;
            Data.DownloadTheme(item.url);
        }
        #endregion

        #region 收藏
        private void FavPage_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.Navigate(new FavPage());
        }
        #endregion

        #region 更多
        private void Etc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            var item = list.SelectedItem as string;
            list.SelectedIndex = -1;

            switch (item)
            {
                case MasterData.ETC_SETUP:
                    App.NavigationWindow.Navigate(new Setup());
                    break;
                case MasterData.ETC_ABOUT:
                    App.NavigationWindow.Navigate(new About());
                    break;
                case MasterData.ETC_FAQ:
                    App.Root.Popup(new FaqWindow()
                    {
                        Width = App.Root.ActualWidth / 1.2f,
                        Height = App.Root.ActualHeight / 1.2f
                    });
                    break;
                case MasterData.ETC_FEEDBACK:
                    App.NavigationWindow.Navigate(new Feedback());
                    break;
                case MasterData.ETC_CLIENT:
                    App.NavigationWindow.Navigate(new Client());
                    break;
                case MasterData.ETC_HISTORY:
                    App.NavigationWindow.Navigate(new History());
                    break;
                case MasterData.ETC_REQUESTIMAGE:
                    var imagehelp = App.CurrentApp.Api.more.imagehelp;
                    if (!string.IsNullOrEmpty(imagehelp))
                    {
                        System.Diagnostics.Process.Start(imagehelp);
                    }
                    break;
                case MasterData.ETC_DOWNLOAD:
                    App.NavigationWindow.Navigate(new Downloader());
                    break;
                case MasterData.ETC_STORE:
                    Auth.Current.login(App.Root, App.CurrentApp.Api.user.goods);
                    break;
            }
        }
        #endregion

        private void CancelDownload_Click(object sender, RoutedEventArgs e)
        {
            Data.CancelDownload();
        }
    }
}
