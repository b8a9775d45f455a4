/*
 * Holds the lists and settings the UI binds to: each Request method fetches JSON through Http.Get,
 * parses it with JsonParser and appends the items to an observable collection. The network list
 * requests share one Busy flag, so only one runs at a time and any call made meanwhile is dropped
 * rather than queued. Paged lists keep their next-page link in a field that the scroll commands
 * built in the constructor read when they fire. Local wallpapers are listed from disk in small
 * batches by a DispatcherTimer and kept current by a FileSystemWatcher that is rebuilt whenever
 * the image folder changes. Theme and update downloads run through a BackgroundWorker, guarded by
 * a separate Downloading flag and reporting Progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ScrollViewerMonitor;
using DorreTor.Api;
using DorreTor.Module;
namespace DorreTor.Data
{
    /// <summary>
    /// The constructor must run before any Request call, since it creates every collection that the
    /// HTTP callbacks append to.
    /// </summary>
    public class MasterData : NotifyBaseClass
    {
        #region public

        public const string ETC_FEEDBACK = "反馈";
        public const string ETC_ABOUT = "关于";
        public const string ETC_SETUP = "设置";
        public const string ETC_CLIENT = "手机客户端";
        public const string ETC_FAQ = "帮助";
        public const string ETC_HISTORY = "壁纸更换历史";
        public const string ETC_REQUESTIMAGE = "求图区";
        public const string ETC_STORE = "会员业务";
        public const string ETC_DOWNLOAD = "下载队列";

        public MasterData()
        {
            StartData = new System.Collections.ObjectModel.ObservableCollection<ApiItem>();
            TopsData = new System.Collections.ObjectModel.ObservableCollection<ApiItem>();
            FavsData = new System.Collections.ObjectModel.ObservableCollection<ApiItem>();

            CategoryData = new System.Collections.ObjectModel.ObservableCollection<ApiCategory>();
            SpecialData = new System.Collections.ObjectModel.ObservableCollection<ApiSpecial>();
            TagData = new System.Collections.ObjectModel.ObservableCollection<ApiTag>();
            EveryData = new System.Collections.ObjectModel.ObservableCollection<ApiTag>();
            LuckyData = new System.Collections.ObjectModel.ObservableCollection<ApiItem>();
            LocalData = new System.Collections.ObjectModel.ObservableCollection<ApiItem>();
            ThemeCategorys = new System.Collections.ObjectModel.ObservableCollection<Api.Theme>();
            ThemeData = new System.Collections.ObjectModel.ObservableCollection<Api.Theme>();
            // Seven of the ETC labels are seeded here, and this is the order in which the
            // collection holds them.
            EtcData = new System.Collections.ObjectModel.ObservableCollection<string>()
            {
                ETC_SETUP,
                ETC_ABOUT,
                ETC_FAQ,
                ETC_FEEDBACK,
                ETC_CLIENT,
                ETC_HISTORY,
                ETC_REQUESTIMAGE,
            };
            // Each scroll command reads its URL field when it fires, not when it is built, so it
            // requests whatever next-page link the previous response stored; once that link is
            // empty the Request method returns at once and paging stops.
            TagScrollCommand = new DelegateCommand(obj =>
            {
                // Only a bool parameter, of either value, triggers a load; passing false keeps
                // tagUrl set for the next scroll.
                if (obj is bool) RequestTag(tagUrl, false);
            });
            TopsScrollCommand = new DelegateCommand(obj =>
            {
                RequestTops(topsUrl);
            });
            FavsScrollCommand = new DelegateCommand(obj =>
            {
                RequestFavs(favsUrl);
            });
            HomeScrollCommand = new DelegateCommand(obj =>
            {
                RequestHomes(homeUrl);
            });
            // Subscribing before RegistWatcher lets a later folder change tear down and rebuild
            // the watcher through Common_ImageFolderChanged.
            Module.Common.ImageFolderChanged += new Module.Common.ImageFolderChangedDelegate(Common_ImageFolderChanged);
            RegistWatcher();
        }

        /// <summary>
        /// A listing of the old folder ends here; one that was started lists the new folder.
        /// </summary>
        private void Common_ImageFolderChanged()
        {
            LocalData.Clear();
            var listing = pendding != null;
            // Setting pendding to null makes the watcher handlers ignore events and lets
            // RequestLocal build a fresh queue for the new folder.
            pendding = null;
            RegistWatcher();
            this.NotifyPropertyChanged(p => p.SaveFolder);
            this.NotifyPropertyChanged(p => p.HasSaveFolder);
            if (listing) RequestLocal();
        }

        private void RegistWatcher()
        {
            // The old watcher is switched off before disposal so no further events from the
            // previous folder reach LocalData.
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }

            // When the folder is missing, no new watcher is made, so file changes go unseen until
            // the folder changes again. Only ImageFolder and its subfolders are watched;
            // ImageIncFolder, which RequestLocal also lists, is not.
            if (Directory.Exists(Common.ImageFolder))
            {
                watcher = new FileSystemWatcher(Common.ImageFolder, "*.jpg");
                watcher.IncludeSubdirectories = true;
                watcher.Changed += new FileSystemEventHandler(watcher_Changed);
                watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
                watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// All three handlers act only once a local listing has started (pendding non-null), and
        /// they marshal to the UI dispatcher because FileSystemWatcher raises events on a worker
        /// thread. A rename drops the entry whose path matches the old name and puts the new path
        /// at the top.
        /// </summary>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (pendding != null)
            {
                App.CurrentApp.Dispatcher.Invoke(new Action(() =>
                {
                    var f = LocalData.FirstOrDefault(o => o.image.small == e.OldFullPath);
                    LocalData.Remove(f);
                    LocalData.Insert(0, new ApiItem { image = new ApiImage() { small = e.FullPath } });
                }));
            }
        }

        /// <summary>
        /// Entries are matched by the full path stored in image.small; Invoke blocks the watcher
        /// thread until the UI has removed the entry.
        /// </summary>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (pendding != null)
            {
                App.CurrentApp.Dispatcher.Invoke(new Action(() =>
                {
                    var f = LocalData.FirstOrDefault(o => o.image.small == e.FullPath);
                    LocalData.Remove(f);
                }));
            }
        }

        /// <summary>
        /// A changed file moves to the top: any existing entry for the path is removed and a fresh
        /// one without detail is inserted at index 0. BeginInvoke queues this without waiting, and
        /// the path is passed in as an argument.
        /// </summary>
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (pendding != null)
            {
                App.CurrentApp.Dispatcher.BeginInvoke(new Action<string>((obj) =>
                {
                    var f = LocalData.FirstOrDefault(o => o.image.small == obj);
                    LocalData.Remove(f);
                    LocalData.Insert(0, new ApiItem { image = new ApiImage() { small = obj } });
                }), e.FullPath);
            }
        }

        /// <summary>
        /// Appends, never clears, so repeated calls add more specials. Busy is set before the
        /// request and cleared only in the callback, so any other list request issued meanwhile
        /// returns without doing anything.
        /// </summary>
        public void RequestSpecial(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            Busy = true;
            Http.Get(url, json =>
            {
                var list = JsonParser.Parse<List<ApiSpecial>>(json);
                if (list != null)
                {
                    foreach (var item in list) SpecialData.Add(item);
                }
                Busy = false;
            });
        }

        public void RequestEvery()
        {
            if (Busy) return;
            Busy = true;
            // The URL comes from the browse entry named everyday in the app's loaded API
            // description.
            var api = App.CurrentApp.Api.GetBrowse("everyday").api;
            Http.Get(api, json =>
            {
                var list = JsonParser.Parse<List<ApiTag>>(json);
                if (list != null)
                {
                    foreach (var item in list) EveryData.Add(item);
                }
                Busy = false;
            });
        }

        /// <summary>
        /// Write-only switch: it only sets the button label, choosing between two texts, and raises
        /// the change for SearchButtonTitle.
        /// </summary>
        private bool IsSearch { set { SearchButtonTitle = value ? "随机标签" : "刷新"; this.NotifyPropertyChanged(p => p.SearchButtonTitle); } }

        public string SearchButtonTitle { get; set; }

        public void RequestTag(string url, bool issearch)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            IsSearch = issearch;
            // A search clears tagUrl so the tag scroll command then asks for nothing more; a plain
            // listing keeps url, so scrolling fetches the same URL again and the duplicate filter
            // below keeps only new tags.
            tagUrl = issearch ? null : url;
            Busy = true;
            Http.Get(url, json =>
            {
                var list = JsonParser.Parse<List<ApiTag>>(json);
                if (list != null)
                {
                    // Tags are merged by name: an incoming tag whose name is already in TagData is
                    // skipped, so a reply repeating earlier tags adds only the new ones. EmptyTags
                    // is recomputed only when the response parsed.
                    var comparer = new TagComparer();
                    foreach (var item in list)
                    {
                        if (!TagData.Contains(item, comparer))
                        {
                            TagData.Add(item);
                        }
                    }
                    EmptyTags = TagData.Count == 0;
                }
                Busy = false;
            });
        }

        public void RequestTops(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            Busy = true;
            Http.Get(url, json =>
            {
                // A parsed ApiList appends its data and stores link.next as the next page; with no
                // link, topsUrl becomes empty and the next RequestTops, e.g. from
                // TopsScrollCommand, returns at its first check, ending the paging. A failed parse
                // leaves topsUrl as it was.
                var api = JsonParser.Parse<ApiList>(json);
                if (api != null)
                {
                    foreach (var item in api.data) TopsData.Add(item);
                    topsUrl = api.link != null ? api.link.next : string.Empty;
                }
                Busy = false;
            });
        }

        public void RequestFavs(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            Busy = true;
            Http.Get(url, json =>
            {
                var api = JsonParser.Parse<ApiList>(json);
                if (api != null)
                {
                    // Same paging rule as RequestTops, kept in favsUrl.
                    foreach (var item in api.data) FavsData.Add(item);
                    favsUrl = api.link != null ? api.link.next : string.Empty;
                }
                Busy = false;
            });
        }

        public void RequestHomes(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            Busy = true;
            Http.Get(url, json =>
            {
                // Same paging rule, but the reply is read as ApiHome and the next link goes to
                // homeUrl.
                var api = JsonParser.Parse<ApiHome>(json);
                if (api != null)
                {
                    foreach (var item in api.data) StartData.Add(item);
                    homeUrl = api.link != null ? api.link.next : string.Empty;
                }
                Busy = false;
            });
        }

        public void RequestLucky(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            Busy = true;
            Http.Get(url, json =>
            {
                var api = JsonParser.Parse<ApiList>(json);
                if (api != null)
                {
                    foreach (var img in api.data)
                    {
                        // Images are deduplicated by key, so repeated calls add only images not
                        // yet held; a reply with keys a and b where a is present adds only b. No
                        // next link is kept here.
                        if (LuckyData.Count(o => o.key == img.key) == 0) LuckyData.Add(img);
                    }
                }
                Busy = false;
            });
        }

        public void RequestLocal()
        {
            // pendding stays set after the queue drains, so the disk is listed only once per
            // folder; later calls do nothing and the watcher keeps LocalData current instead.
            if (pendding == null)
            {
                pendding = new Queue<FileInfo>();
                // Both folders are queued, ImageFolder first, each sorted newest write time first;
                // a folder that is missing or unreadable is skipped by the empty catch.
                string[] saves = { Common.ImageFolder, Common.ImageIncFolder };
                foreach (var item in saves)
                {
                    try
                    {
                        var folder = new DirectoryInfo(item);
                        var files = folder.GetFiles("*.jpg", SearchOption.TopDirectoryOnly).OrderByDescending(o => o.LastWriteTime);
                        foreach (var fi in files) pendding.Enqueue(fi);
                    }
                    catch { }
                }

                // Any earlier timer is stopped before a new one starts, so only one timer drains
                // the queue.
                if (timer != null) timer.Stop();
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds((250));
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
            }
        }

        public void RequestTheme()
        {
            // Filled once from the loaded API description; later calls see a non-empty list and do
            // nothing, and nothing happens while the API is not loaded.
            if (App.CurrentApp.Api != null && ThemeCategorys.Count == 0)
            {
                foreach (var item in App.CurrentApp.Api.theme) ThemeCategorys.Add(item);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Each 250 ms tick moves at most four files from pendding into LocalData; with 10
            // files the ticks add 4, 4 and 2, and the fourth tick finds the queue empty and stops
            // the timer.
            if (pendding.Count == 0)
            {
                ((DispatcherTimer)sender).Stop();
                return;
            }
            var count = 0;
            while (count++ < 4 && pendding.Count > 0)
            {
                var fi = pendding.Dequeue();
                string detail = null;
                if (App.CurrentApp.Api != null)
                {
                    // The extension is cut at the last dot; a bare name such as 12345-678 matches
                    // the regex and gets a detail URL made by substituting the name for {key} in
                    // the API's showinfo template. The match is unanchored, so such a run anywhere
                    // in the name counts.
                    var dot = fi.Name.LastIndexOf('.');
                    var name = fi.Name.Substring(0, dot);
                    if (regex.IsMatch(name))
                    {
                        detail = App.CurrentApp.Api.more.showinfo.Replace("{key}", name);
                    }
                }
                LocalData.Add(new ApiItem { image = new ApiImage() { small = fi.FullName }, detail = detail });
            }
        }

        public void RequestTheme(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Busy) return;
            Busy = true;
            Http.Get(url, json =>
            {
                var api = JsonParser.Parse<ApiTheme>(json);
                // ThemeData is replaced only by a non-empty reply, so a failed or empty response
                // keeps the themes already held.
                if (api != null && api.data != null && api.data.Count > 0)
                {
                    ThemeData.Clear();
                    foreach (var item in api.data) ThemeData.Add(item);
                }
                Busy = false;
            });
        }

        /// <summary>
        /// Raises the change on every set, even when the text is the same.
        /// </summary>
        public string DownloadTitle { get { return downloadTitle; } set { downloadTitle = value; this.NotifyPropertyChanged(p => p.DownloadTitle); } }

        /// <summary>
        /// Requests cancellation on the worker of the most recent download, if there is one.
        /// </summary>
        public void CancelDownload()
        {
            if (worker != null) worker.CancelAsync();
        }

        public void DownloadTheme(string url, string taget = null)
        {
            if (string.IsNullOrEmpty(url)) return;
            // Downloads are guarded by Downloading, separate from Busy, so a download and a list
            // request can run together; a second download is ignored until the first completes.
            if (Downloading) return;
            DownloadTitle = "正在下载主题，请稍候...";
            Downloading = true;
            worker = App.CurrentApp.DownloadExe(url, (s, e) =>
            {
                Progress = e.ProgressPercentage;
            }, (s, e) =>
            {
                Downloading = false;
                // Result is used as the path of the downloaded file. With no target, the user is
                // asked to apply the theme; yes renames the file to .themepack, deleting any file
                // of that name first because File.Move fails if the destination exists, and opens
                // it through the shell. With a target, the file is copied over it and Explorer
                // opens with it selected.
                if (e.Error == null && !e.Cancelled && e.Result != null)
                {
                    if (string.IsNullOrEmpty(taget))
                    {
                        if (MessageBox.Show("下载完成，要应用这个主题吗？", "下载完成", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            var cache = e.Result.ToString();
                            var themepack = cache + ".themepack";
                            if (File.Exists(themepack)) File.Delete(themepack);
                            File.Move(cache, cache + ".themepack");
                            System.Diagnostics.Process.Start(themepack);
                        }
                    }
                    else
                    {
                        File.Copy(e.Result.ToString(), taget, true);
                        System.Diagnostics.Process.Start("explorer", "/select,\"" + taget + "\"");
                    }
                }
            });
        }

        public void Updata(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Downloading) return;
            DownloadTitle = "正在下载最新版本，请稍候...";
            Downloading = true;
            // Same flow as DownloadTheme; on OK the downloaded path is handed to StartUpdata.
            worker = App.CurrentApp.DownloadExe(url, false, (s, e) =>
            {
                Progress = e.ProgressPercentage;
            }, (s, e) =>
            {
                Downloading = false;
                if (e.Error == null && !e.Cancelled && e.Result != null)
                {
                    if (MessageBox.Show("下载完成，点击确定完成更新。", "下载完成", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        App.CurrentApp.StartUpdata(e.Result.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Progress, Downloading and EmptyTags raise PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public int Progress { set { if (progress != value) { progress = value; this.NotifyPropertyChanged(p => p.Progress); } } get { return progress; } }

        public bool Downloading { set { if (downloading != value) { downloading = value; this.NotifyPropertyChanged(p => p.Downloading); } } get { return downloading; } }

        public bool EmptyTags { set { if (emptyTags != value) { emptyTags = value; this.NotifyPropertyChanged(p => p.EmptyTags); } } get { return emptyTags; } }

        /// <summary>
        /// True for Windows versions 6.1 and 6.2 as reported by Environment.OSVersion; any other
        /// version, including 6.0, gives false.
        /// </summary>
        public bool HasTheme
        {
            get
            {
                if (Environment.OSVersion.Version.Major == 6)
                {
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 1: return true;
                        case 2: return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True only for version 6.1.
        /// </summary>
        public bool IsWindows7
        {
            get
            {
                if (Environment.OSVersion.Version.Major == 6)
                {
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 1: return true;
                    }
                }
                return false;
            }
        }

        public bool IsNotEvritraMode { get { return !App.CurrentApp.IsEvritraMode; } }

        /// <summary>
        /// True exactly when Common.ImageFolder does not exist on disk; SaveFolder and
        /// Common_ImageFolderChanged both raise its change.
        /// </summary>
        public bool HasSaveFolder { get { return !Directory.Exists(Common.ImageFolder); } }

        public string SaveFolder
        {
            get { return Common.ImageFolder; }
            // Writes through to Common.ImageFolder and raises both dependent properties; in this
            // class the watcher and LocalData are rebuilt only by Common_ImageFolderChanged.
            set
            {
                Common.ImageFolder = value;
                this.NotifyPropertyChanged(p => p.SaveFolder);
                this.NotifyPropertyChanged(p => p.HasSaveFolder);
            }
        }

        public void SelectSaveFolder(bool select)
        {
            var old = SaveFolder;
            if (select)
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.SelectedPath = old;
                // The choice is applied only if confirmed and different from the current path
                // ignoring case, so picking the same folder again sets nothing.
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && string.Compare(dlg.SelectedPath, old, true) != 0)
                {
                    SaveFolder = dlg.SelectedPath;
                }
            }
            else
            {
                // Without a dialog the current folder is assigned back to itself, which reruns the
                // setter and its change notifications.
                SaveFolder = old;
            }
            if (Directory.Exists(Common.ImageFolder))
            {
                var desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // Once the folder exists, the user is offered a desktop shortcut unless
                // Common.CurrentFolder is the desktop folder, compared ignoring case, or
                // IsEvritraMode is on.
                if (string.Compare(desktopFolder, Common.CurrentFolder, true) != 0 && !App.CurrentApp.IsEvritraMode && MessageBox.Show("爱壁纸HD不在桌面上，为了更快的访问，要创建一个快捷方式吗?", "要创建快捷方式吗?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Common.CreateShortCut(false);
                }
            }
        }

        public ICommand TagScrollCommand { get; set; }

        public ICommand TopsScrollCommand { get; set; }

        public ICommand FavsScrollCommand { get; set; }

        public ICommand HomeScrollCommand { get; set; }

        public IList<ApiItem> StartData { get; set; }

        public IList<ApiItem> TopsData { get; set; }

        public IList<ApiItem> FavsData { get; set; }

        public IList<ApiCategory> CategoryData { get; set; }

        public IList<ApiSpecial> SpecialData { get; set; }

        public IList<ApiTag> TagData { get; set; }

        public IList<ApiTag> EveryData { get; set; }

        public IList<ApiItem> LuckyData { get; set; }

        public IList<ApiItem> LocalData { get; set; }

        public IList<string> EtcData { get; set; }

        public IList<Api.Theme> ThemeCategorys { get; set; }

        public IList<Api.Theme> ThemeData { get; set; }
        #endregion

        #region noPublic
        /// <summary>
        /// tagUrl and homeUrl hold the URL their scroll commands request next; null or empty makes
        /// the matching Request return at once.
        /// </summary>
        public string tagUrl;

        private string topsUrl;

        private string favsUrl;

        public string homeUrl;

        /// <summary>
        /// Matches five to nine digits, a comma or hyphen, then three digits; timer_Tick uses it to
        /// decide which local files get a detail URL.
        /// </summary>
        private Regex regex = new Regex(@"\d{5,9}[,-]\d{3}");

        /// <summary>
        /// Null until RequestLocal first runs for the current folder; non-null means a listing has
        /// started, which the watcher handlers use as their on switch.
        /// </summary>
        private Queue<FileInfo> pendding;

        /// <summary>
        /// Fills LocalData from pendding.
        /// </summary>
        private DispatcherTimer timer;

        private string downloadTitle;

        /// <summary>
        /// Only the latest download's worker is kept, and it is the one CancelDownload reaches.
        /// </summary>
        private BackgroundWorker worker;

        private int progress;

        private bool downloading;

        private bool emptyTags;

        private FileSystemWatcher watcher;
        #endregion

        /// <summary>
        /// Tags are equal by name alone; their other fields are ignored when RequestTag merges.
        /// </summary>
        public class TagComparer : IEqualityComparer<ApiTag>
        {
            #region IEqualityComparer<ApiTag> 成员

            public bool Equals(ApiTag x, ApiTag y)
            {
                return x.name == y.name;
            }

            public int GetHashCode(ApiTag obj)
            {
                return obj.name.GetHashCode();
            }

            #endregion
        }
        #region 登陆
        /// <summary>
        /// The getter reads the current auth state; the setter ignores its value and only raises
        /// the change, so assigning anything makes bindings read the state again.
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return OAuth.Auth.Current.Available;
            }
            set
            {
                this.NotifyPropertyChanged(p => p.IsLogin);
            }
        }
        #endregion
    }

    /// <summary>
    /// Lets a property be named by a lambda, so this.NotifyPropertyChanged(p =&gt; p.SaveFolder)
    /// raises the change for SaveFolder and the name is checked at compile time.
    /// </summary>
    public static class PropertyChangedBaseEx
    {
        public static void NotifyPropertyChanged<T, TProperty>(this T propertyChangedBase, System.Linq.Expressions.Expression<Func<T, TProperty>> expression) where T : NotifyBaseClass
        {
            // Only a plain member access works; any other body, such as a method call, throws
            // ArgumentException.
            System.Linq.Expressions.MemberExpression propertyExpression = expression.Body as System.Linq.Expressions.MemberExpression;
            if (propertyExpression != null)
            {
                propertyChangedBase.NotifyPropertyChanged(propertyExpression.Member.Name);
            }
            else
            {
                throw new ArgumentException("expression");
            }
        }
    }
}
