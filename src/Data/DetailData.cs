/*
 * Backs a detail view that steps through wallpaper items one at a time, drawing each into a single
 * Image control and downloading, saving or applying the current one. The constructor copies the
 * items, subscribes to the static ImageQueue completion event and loads the starting item. Next
 * and Prev move the shared current index, and SetImage reloads the picture, fetches the next
 * item's images in advance and pages in more items near the end. The download methods share the
 * isDownload and DownEnable flags, and each download ends in client_DownloadFileCompleted, which
 * stores the file, applies it and raises ComplateDetailEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using DorreTor.Api;
using DorreTor.Module;
using System.Collections.ObjectModel;
using System.Net.Cache;
using System.Windows;
using System.ComponentModel;

namespace DorreTor.Data
{
    public class DetailData : NotifyBaseClass
    {
        /// <summary>
        /// Text placed in Message while the full-size original downloads; Download sets it again
        /// before each download.
        /// </summary>
        private const string MessageLoading = "高清原图下载中";
        /// <summary>
        /// Text placed in Message while a lock-screen wallpaper is being applied.
        /// </summary>
        private const string MessageSetting = "正在设置锁屏壁纸";

        /// <summary>
        /// Chooses what client_DownloadFileCompleted does with the saved file; it travels through
        /// the download's user state.
        /// </summary>
        public enum DownloadOption
        {
            Download,
            DownloadAndSetWallpaper,
            DownloadAndSetLockWallpaper
        }

        /// <summary>
        /// Working copy of the items, filled from the constructor's list and extended by
        /// RequestNextData; current indexes into it.
        /// </summary>
        public IList<ApiItem> Items
        {
            get;
            set;
        }

        private string message = MessageLoading;
        public string Message
        {
            set
            {
                message = value;
                this.NotifyPropertyChanged(p => p.Message);
            }
            get { return message; }
        }
        /// <summary>
        /// progress, isReady and isLoading are public fields; writing them directly skips the
        /// change notification that the matching properties raise.
        /// </summary>
        public int progress;
        public bool isReady = true;
        public bool isLoading;
        private bool isLoadBig;
        public int Progress { 
            get { return progress;} 
            set {
                progress = value;
                this.NotifyPropertyChanged(p => p.Progress);
            } 
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                this.NotifyPropertyChanged(p => p.IsLoading);
            }
        }

        /// <summary>
        /// True from the moment SetImage queues the big image until ImageQueue reports that big
        /// URL; only while it is true are results for the current item accepted.
        /// </summary>
        public bool IsLoadBig
        {
            get { return isLoadBig; }
            set
            {
                isLoadBig = value;
                this.NotifyPropertyChanged(p => p.IsLoadBig);
            }
        }

        /// <summary>
        /// Set true when a download starts and false once progress passes zero or a lock-screen set
        /// from a local file begins.
        /// </summary>
        public bool IsReady
        {
            get { return isReady; }
            set
            {
                isReady = value;
                this.NotifyPropertyChanged(p => p.IsReady);
            }
        }

        /// <summary>
        /// The one Image control every item is drawn into; SetImage clears it before each load.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Display size read once in the constructor; its width is passed to ImageQueue for each
        /// small image.
        /// </summary>
        private Size disp;
        private IndexChangedDelegate indexChanged;
        /// <summary>
        /// Revalidate cache policy, applied only to the client that downloads the original image.
        /// </summary>
        private RequestCachePolicy Cache;
        /// <summary>
        /// Blocks a second download while one is running; cleared when a download completes or the
        /// shown item changes.
        /// </summary>
        private bool isDownload;
        private DorreTor.Module.Wallpaper wallpaper;

        /// <summary>
        /// Passed to ComplateDetailEvent subscribers to say what finished: a plain download, a
        /// desktop wallpaper or a lock-screen wallpaper.
        /// </summary>
        public enum ComplateState
        {
            Download,
            SetWallpaper,
            SetLock,
        }

        public IList<AdData> Ad
        {
            get;
            set;
        }

        public delegate void ComplateDetailDelegate(ComplateState state);

        public delegate void IndexChangedDelegate(int newindex);
        
        /// <summary>
        /// Index into Items of the item on screen; SetImage clamps it into range, so it is -1 only
        /// until that clamp runs.
        /// </summary>
        private int current;
        /// <summary>
        /// URL of the next page of items; null or empty means there are no more pages.
        /// </summary>
        public string NextUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Fetches the next page and appends its items to Items, using the Busy flag so only one
        /// page request is in flight. NextUrl is replaced by the page's next link, or emptied when
        /// the link is missing, which ends paging. If parsing gives null, NextUrl is left as it was
        /// and Busy is cleared, so the next call retries the same URL.
        /// </summary>
        private void RequestNextData()
        {
            if (Busy)
            {
                return;
            }

            if (!string.IsNullOrEmpty(NextUrl))
            {
                Busy = true;

                Http.Get(NextUrl, (json) =>
                    {
                        ApiList list = JsonParser.Parse<ApiList>(json);
                        if (list != null)
                        {
                            for (var i = 0; i < list.data.Count; i++)
                            {
                                Items.Add(list.data[i]);
                            }
                            NextUrl = list.link != null ? list.link.next : string.Empty;
                        }
                        this.Busy = false;
                    });
            }
        }

        /// <summary>
        /// Copies list so pages appended later leave the caller's list unchanged. If item is not in
        /// list, IndexOf gives -1 and SetImage only clamps current to 0 without loading anything;
        /// the same happens with an empty list, where Current then returns null.
        /// </summary>
        public DetailData( IList<ApiItem> list, ApiItem item, string next, System.Windows.Controls.Image img)
        {
            disp = Common.GetDisplaySize();
            wallpaper = new DorreTor.Module.Wallpaper();
            // The event is static, so this handler sees completions for every queued image and
            // must filter them by URL.
            ImageQueue.OnComplate += new ImageQueue.ComplateDelegate(ImageQueue_OnComplate);
            _image = img;
            Cache = new RequestCachePolicy(RequestCacheLevel.Revalidate);
            Items = new List<ApiItem>();
            Ad = new ObservableCollection<AdData>();
            foreach (var i in list)
            {
                Items.Add(i);
            }
            current = Items.IndexOf(item);
            NextUrl = next;
            SetImage();
        }

        /// <summary>
        /// Decides whether a finished image may be shown in img. When the item has a big URL, a
        /// result is shown only while IsLoadBig is set and only if it is the item's small or big
        /// URL; the big one clears IsLoadBig. Example: small arrives and is shown, big arrives, is
        /// shown and clears the flag, then a late small arrives and is ignored, so it never
        /// replaces the big image. Without a big URL every completion is shown.
        /// </summary>
        void ImageQueue_OnComplate(System.Windows.Controls.Image img, string url, BitmapSource bitmap)
        {
            if (Items[current].image.big != null)
            {
                if (IsLoadBig)
                {//处理已开始的大图请求
                    if (url.Equals(Items[current].image.big) || url.Equals(Items[current].image.small))
                    {
                        if (url.Equals(Items[current].image.big))
                        {
                            IsLoadBig = false;
                        }
                        img.Source = bitmap;
                    }
                }
            }
            else
            {//图片设置为大图
                img.Source = bitmap;
            }
        }

        /// <summary>
        /// Returns null when current is out of range, such as with an empty item list.
        /// </summary>
        public ApiItem Current
        {
            get
            {
                if (current >= 0 && current < Items.Count)
                {
                    return Items[current];
                }
                return null;
            }
        }

        /// <summary>
        /// Example: with 10 items this is true for indices 0 through 8.
        /// </summary>
        public bool HasNext
        {
            get { return current < Items.Count - 1; }
        }

        /// <summary>
        /// At the last item the increment is undone by SetImage, which then returns without
        /// reloading or raising any notification. Example: 5 items, current 4 becomes 5 and is
        /// clamped back to 4.
        /// </summary>
        public void Next()
        {
            current++;
            SetImage();
        }

        public bool HasPrev
        {
            get { return current > 0; }
        }

        /// <summary>
        /// At index 0 the decrement to -1 is undone by SetImage, which returns without reloading.
        /// </summary>
        public void Prev()
        {
            current--;
            SetImage();
        }

        /// <summary>
        /// Lock-free subscribe: if another thread changed indexChanged between the read and the swap,
        /// CompareExchange fails and the combine is retried on the new value.
        /// </summary>
        public event IndexChangedDelegate IndexChanged
        {
            add
            {
                IndexChangedDelegate handler;
                IndexChangedDelegate assumed;
                do
                {
                    assumed = indexChanged;
                    handler = (IndexChangedDelegate)Delegate.Combine(assumed, value);
                }
                while (Interlocked.CompareExchange<IndexChangedDelegate>(ref indexChanged, handler, assumed) != assumed);
            }
            remove
            {
                IndexChangedDelegate handler;
                IndexChangedDelegate assumed;
                do
                {
                    assumed = indexChanged;
                    handler = (IndexChangedDelegate)Delegate.Remove(assumed, value);
                }
                while (Interlocked.CompareExchange<IndexChangedDelegate>(ref indexChanged, handler, assumed) != assumed);
            }
        }

        /// <summary>
        /// Shows the item at current. An out-of-range index is clamped and the method returns at
        /// once, so nothing is loaded or notified. Otherwise it tells IndexChanged subscribers,
        /// refreshes the navigation and download bindings, resets the download state for the new
        /// item, and queues the small image before the big one.
        /// </summary>
        private void SetImage()
        {
            if(current < 0)
            {
                current = 0;
                return;
            }

            if(current >= Items.Count)
            {
                current = Items.Count - 1;
                return;
            }

            // Subscribers learn the new index before the bound properties are refreshed.
            if (indexChanged != null)
            {
                indexChanged(current);
            }

            this.NotifyPropertyChanged(p => p.HasPrev);
            this.NotifyPropertyChanged(p => p.HasNext);
            this.NotifyPropertyChanged(p => p.Fav);

            this.NotifyPropertyChanged(p => p.DownloadTitle);

            // Lets the new item be downloaded even if the previous item's download is still
            // running; that download's completion resets these flags again.
            isDownload = false;

            DownEnable = true;

            //释放资源
            _image.Source = null;

            // The small image is queued first, with the display width, so it can appear before the
            // big one.
            ImageQueue.Queue(_image, Items[current].image.small, (int)disp.Width);

            Uri _smalluri = new Uri(Items[current].image.small);
            // Only http and https items load the big image, fetch more pages and prefetch. Other
            // schemes, such as local files, stop after the small image.
            if (_smalluri.Scheme == Uri.UriSchemeHttp || _smalluri.Scheme == Uri.UriSchemeHttps)
            {//载入大图      
                // Set before the big image is queued so ImageQueue_OnComplate accepts both results
                // for this item.
                IsLoadBig = true;

                ImageQueue.Queue(_image, Items[current].image.big);

                // Asks for more items once within the last three. Example: with 20 items, index 17
                // or later triggers it; RequestNextData ignores the call while a page is still
                // loading.
                if (current >= Items.Count - 3)
                {
                    RequestNextData();
                }

                // The fetched bytes are not read here; the two requests only fetch the next item's
                // small and big images ahead of navigation.
                if (current < Items.Count - 1)
                {//预先加载
                    if (Items[current + 1].image.small.IndexOf("http", StringComparison.OrdinalIgnoreCase) == 0)
                    {//非本地
                        System.Net.WebClient client = Http.Create(true);
                        client.DownloadDataAsync(new Uri(Items[current + 1].image.small));
                        System.Net.WebClient client2 = Http.Create(true);
                        client2.DownloadDataAsync(new Uri(Items[current + 1].image.big));
                    }
                }
            }
        }

        void client_DownloadDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if(current == (int)e.UserState)
                {
                    MemoryStream ms = new MemoryStream(e.Result);
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = ms;
                    bi.EndInit();
                    _image.Source = bi;
                    NotifyPropertyChanged("Image");
                }
            }

            IsLoadBig = false;
        }

        /// <summary>
        /// Saves the current item's original without applying it; does nothing when the item has no
        /// original URL or a download is already running.
        /// </summary>
        public void Download()
        {
            if (!string.IsNullOrEmpty(Items[current].image.original))
            {
                if (isDownload)
                {//防止重复下载
                    return;
                }
                isDownload = true;

                Download(DownloadOption.Download);
            }
        }

        /// <summary>
        /// With an original URL the wallpaper is applied after download; without one, the small
        /// value is used directly as the image path and recorded in History.
        /// </summary>
        public void DownloadAndSetup()
        {
            if (!string.IsNullOrEmpty(Items[current].image.original))
            {
                if (isDownload)
                {//防止重复下载
                    return;
                }
                isDownload = true;

                Download(DownloadOption.DownloadAndSetWallpaper);
            }
            else
            {//已经下载直接设置壁纸
                Wallpaper.SetWallpaper(Items[current].image.small);
                History.Add(Items[current].image.small);
            }
        }

        /// <summary>
        /// Same split as DownloadAndSetup, for the lock screen. The local branch drives Message,
        /// Progress and IsLoading from the setter's progress callback, and IsLoading clears only
        /// when progress reaches exactly 100.
        /// </summary>
        public void DownloadAndSetupLock()
        {
            if (!string.IsNullOrEmpty(Items[current].image.original))
            {
                if (isDownload)
                {//防止重复下载
                    return;
                }
                isDownload = true;

                Download(DownloadOption.DownloadAndSetLockWallpaper);
            }
            else
            {
                Message = MessageSetting;
                Progress = 0;
                IsLoading = true;
                IsReady = false;
                wallpaper.SetLockWallpaper(Items[current].image.small, (obj, args) =>
                {
                    this.Progress = args.ProgressPercentage;
                    if (this.Progress == 100)
                    {
                        this.IsLoading = false;
                    }
                });
            }
        }

        /// <summary>
        /// Downloads the original into a temp file named by the current tick count. The user state
        /// carries the option, the temp path and the index at start, so completion works on that
        /// item even if the user has moved on. DownEnable stays off until completion, and the
        /// loading indicator is shown only when the original URL differs from the big one.
        /// </summary>
        void Download(DownloadOption set)
        {
            string imageurl = Items[current].image.original;

            Message = MessageLoading;
            System.Net.WebClient client = Http.Create(true);
            
            client.CachePolicy = Cache;

            client.DownloadProgressChanged += client_DownloadProgressChanged;
            client.DownloadFileCompleted += client_DownloadFileCompleted;

            DownEnable = false;
            if (Items[current].image.big != imageurl)
            {
                IsLoading = true;
            }
            // Stays true until client_DownloadProgressChanged first sees progress above zero.
            IsReady = true;
            string temp_file = Path.Combine(Common.TempFolder, DateTime.Now.Ticks.ToString());
            client.DownloadFileAsync(new Uri(imageurl, UriKind.Absolute), temp_file, new object[] { set, temp_file, current });
        }

        /// <summary>
        /// Runs when the original download ends. On error or missing user state only the flags are
        /// reset. Otherwise the file is stored in ImageFolder as the item key plus .jpg: WebP
        /// originals are decoded and re-encoded as JPEG at quality 90, others are copied, and the
        /// temp file is removed. Exceptions in this step are swallowed and the chosen option is
        /// still carried out.
        /// </summary>
        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Cleared first so the indicator goes away on success and failure alike; the
            // lock-screen case turns it back on.
            IsLoading = false;
            if (e.Error == null && e.UserState != null)
            {
                object[] args = e.UserState as object[];
                // The index captured when the download began, not the one now on screen.
                int index = (int)args[2];

                string filename = System.IO.Path.Combine(Common.ImageFolder, Items[index].key + ".jpg");

                try
                {
                    if (WebP.IsWebP(Items[index].image.original))
                    {//特殊处理WebP图片
                        try
                        {
                            BitmapSource bmpsrc = WebP.Get((string)args[1]);
                            if (File.Exists(filename))
                            {
                                File.Delete(filename);
                            }
                            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bmpsrc));
                            encoder.QualityLevel = 90;
                            using (System.IO.FileStream filestream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                encoder.Save(filestream);
                            }
                        }
                        catch { }
                    }
                    else
                    {//下载源文件
                        File.Delete(filename);
                        File.Copy((string)args[1], filename);
                    }
                    File.Delete((string)args[1]);
                }
                catch { }

                // Each option reports through ComplateDetailEvent; the lock-screen case does so
                // only once the setter's progress reaches 100.
                switch ((DownloadOption)args[0])
                {
                    case DownloadOption.DownloadAndSetWallpaper:
                        Wallpaper.SetWallpaper(filename);
                        if (this.complateDetailEvent != null)
                        {
                            complateDetailEvent(ComplateState.SetWallpaper);
                        }
                        History.Add(Items[index]);
                        break;
                    case DownloadOption.DownloadAndSetLockWallpaper:
                        Message = MessageSetting;
                        Progress = 0;
                        IsLoading = true;
                        wallpaper.SetLockWallpaper(filename, (obj, progressArgs) =>
                        {
                            this.Progress = progressArgs.ProgressPercentage;
                            if (this.Progress == 100)
                            {
                                this.IsLoading = false;
                                if (this.complateDetailEvent != null)
                                {
                                    complateDetailEvent(ComplateState.SetLock);
                                }
                            }
                        });
                        break;
                    case DownloadOption.Download:
                        if (this.complateDetailEvent != null)
                        {
                            complateDetailEvent(ComplateState.Download);
                        }
                        break;
                }

                //发送下载统计，每张只发一次
                if (!App.CurrentApp.SourceIds.Contains(Items[index].key))
                {
                    App.CurrentApp.SourceIds.Add(Items[index].key);
                    Http.Get(Items[index].dlview, (html) =>
                    {
                    });
                }
            }
            // Reset whether or not the download succeeded, so another download can start.
            isDownload = false;
            DownEnable = true;
        }

        /// <summary>
        /// Turns IsReady off at the first non-zero progress report and copies each percentage into
        /// Progress.
        /// </summary>
        void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage > 0)
            {
                if (IsReady)
                {
                    IsReady = false;
                }
            }

            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// True only when the OS version is exactly 6.1, comparing major and minor numbers.
        /// </summary>
        public bool IsNt6
        {
            get
            {
                return Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1;
            }
        }

        /// <summary>
        /// True whenever the current item has an original URL, whatever its scheme.
        /// </summary>
        public bool IsHttp
        {
            get { return Items[current].image.original != null; }
        }

        private bool full = false;
        public bool Full
        {
            set
            {
                full = value;
                this.NotifyPropertyChanged(p => p.Full);
            }
            get { return !full; }
        }

        private bool downEnable = true;
        public bool DownEnable
        {
            set
            {
                downEnable = value;
                this.NotifyPropertyChanged(p => p.DownEnable);
            }
            get { return downEnable; }
        }

        /// <summary>
        /// Gives the first label when the original URL equals the big one and the second otherwise;
        /// SetImage re-raises it on each item change.
        /// </summary>
        public string DownloadTitle
        {
            get
            {
                if (Items.Count > current && Items[current].image.original == Items[current].image.big)
                {
                    return "保存";
                }
                else
                {
                    return "下载";
                }
            }
        }

        /// <summary>
        /// Uses the same lock-free add and remove as IndexChanged.
        /// </summary>
        private ComplateDetailDelegate complateDetailEvent;
        public event ComplateDetailDelegate ComplateDetailEvent
        {
            add
            {
                ComplateDetailDelegate handler;
                ComplateDetailDelegate assumed;
                do
                {
                    assumed = complateDetailEvent;
                    handler = (ComplateDetailDelegate)Delegate.Combine(assumed, value);
                }
                while (Interlocked.CompareExchange<ComplateDetailDelegate>(ref complateDetailEvent, handler, assumed) != assumed);
            }
            remove
            {
                ComplateDetailDelegate handler;
                ComplateDetailDelegate assumed;
                do
                {
                    assumed = complateDetailEvent;
                    handler = (ComplateDetailDelegate)Delegate.Remove(assumed, value);
                }
                while (Interlocked.CompareExchange<ComplateDetailDelegate>(ref complateDetailEvent, handler, assumed) != assumed);
            }
        }

        /// <summary>
        /// The assigned value is ignored; the setter calls Current.fav and, once its callback runs,
        /// re-raises Fav so the binding reads Current.Fav again, then shows the returned message as
        /// a toast.
        /// </summary>
        public bool Fav
        {
            get { return Current.Fav; }
            set
            {
                Current.fav((msg) =>
                    {
                        //更新UI
                        this.NotifyPropertyChanged(p => p.Fav);
                        //显示提示框
                        Toast.Show("爱壁纸HD", msg);
                    });
            }
        }

        /// <summary>
        /// Rebuilds Ad from the current item's clickto entries and returns whether any link was
        /// found. Each entry can add a store link, a browser link and one link per url entry, all
        /// sharing the entry's analyze value.
        /// </summary>
        public bool RequestAd()
        {
            Ad.Clear();
            ApiItem curr = Current;
            if (curr.clickto != null)
            {
                foreach (var click in curr.clickto)
                {
                    if (click.apps != null)
                    {
                        if (!string.IsNullOrEmpty(click.apps.windows_store))
                        {
                            // Builds an ms-windows-store protocol link to the store page for the
                            // given package family name.
                            Ad.Add(new AdData()
                            {
                                Name = string.Format("在应用商店中查看{0}", click.apps.name),
                                Analyze = click.analyze,
                                Key = "windows_store",
                                Link = string.Format("ms-windows-store:PDP?PFN={0}", click.apps.windows_store)
                            });
                        }
                        if (!string.IsNullOrEmpty(click.apps.windows_app))
                        {
                            Ad.Add(new AdData()
                            {
                                Name = string.Format("在浏览器中查看{0}", click.apps.name),
                                Analyze = click.analyze,
                                Key = "windows_app",
                                Link = click.apps.windows_app
                            });
                        }
                    }
                    if (click.urls != null)
                    {
                        foreach (var u in click.urls)
                        {
                            Ad.Add(new AdData() { Name = u.name, Analyze = click.analyze, Key = u.key, Link = u.link });
                        }
                    }
                }
            }
            return Ad.Count > 0;
        }
    }
}
