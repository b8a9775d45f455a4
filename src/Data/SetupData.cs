/*
 * Backs a settings view in which each public property wraps a value persisted through
 * RegistryHelper, a value on App.CurrentApp.Data, or a local field, and raises change
 * notifications for itself and for the properties derived from it, such as the on/off labels. The
 * refresh interval appears as a slider whose positions are the entries of a fixed minute-to-label
 * map, so SilderValue and SilderLabel translate between slider index, stored minutes and display
 * text. Move copies images on a BackgroundWorker while publishing Progress and Busy. The
 * constructor loads the saved source flags, which RequestCategories later uses to mark which
 * fetched categories are selected.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using DorreTor.Module;
using System.Collections.ObjectModel;
using DorreTor.Api;
using System.Linq;

namespace DorreTor.Data
{
    public class SetupData:NotifyBaseClass
    {
        /// <summary>
        /// Falls back lazily to Common.ImageFolder whenever the field is empty, so assigning null
        /// or an empty string makes the next read return that folder and store it.
        /// </summary>
        public string Path {
            get
            {
                if (string.IsNullOrEmpty(_Path)) {
                    _Path = Common.ImageFolder;
                }
                return _Path;
            }
            set {
                _Path = value;
                this.NotifyPropertyChanged(p => p.Path);
            }
        }
        private string _Path = string.Empty;

        /// <summary>
        /// Choices for the refresh interval, keyed by minutes with a display label; a choice's
        /// slider index is its position in this map's enumeration, so the keys also limit which
        /// intervals the slider can store.
        /// </summary>
        private Dictionary<int, string> MinuteMap;

        public SetupData()
        {
            MinuteMap = new Dictionary<int, string>();
            MinuteMap.Add(1, "1分钟");
            MinuteMap.Add(2, "2分钟");
            MinuteMap.Add(5, "5分钟");
            MinuteMap.Add(10, "10分钟");
            MinuteMap.Add(15, "15分钟");
            MinuteMap.Add(30, "30分钟");
            MinuteMap.Add(60, "1小时");
            MinuteMap.Add(2 * 60, "2小时");
            MinuteMap.Add(6 * 60, "6小时");
            MinuteMap.Add(12 * 60, "12小时");
            MinuteMap.Add(24 * 60, "1天");
            MinuteMap.Add(2 * 24 * 60, "2天");

            Categories = new ObservableCollection<ApiCategory>();

            LoadSource();
        }

        /// <summary>
        /// Enabling also calls Common.StartProcess; disabling only updates the stored flag and the
        /// label.
        /// </summary>
        public bool Auto {
            set {
                RegistryHelper.AutoChanged = value;
                this.NotifyPropertyChanged(p => p.Auto);
                this.NotifyPropertyChanged(p => p.AutoLabel);
                if (value) {
                    Common.StartProcess();
                }
            }
            get {
                return RegistryHelper.AutoChanged;
            }
        }

        /// <summary>
        /// Bindings re-read this label only because the Auto setter raises a notification for
        /// AutoLabel as well.
        /// </summary>
        public string AutoLabel {
            get {
                if (!Auto) {
                    return "关";
                }
                return "开";
            }
        }

        public bool ShowNotify {
            set {
                RegistryHelper.ShowNotifyIcon = value;
                this.NotifyPropertyChanged(p => p.ShowNotify);
                this.NotifyPropertyChanged(p => p.ShowNotifyLabel);
            }
            get {
                return RegistryHelper.ShowNotifyIcon;
            }
        }

        public string ShowNotifyLabel {
            get {
                if (!ShowNotify) {
                    return "关";
                }
                return "开";
            }
        }

        public int Minute {
            set {
                RegistryHelper.Minute = value;
                this.NotifyPropertyChanged(p => p.Minute);
                this.NotifyPropertyChanged(p => p.NextTime);
            }
            get {
                return RegistryHelper.Minute;
            }
        }

        /// <summary>
        /// Highest slider index; with the twelve entries added in the constructor it is 11.
        /// </summary>
        public int SilderMax {
            get {
                return MinuteMap.Count - 1;
            }
        }

        public int SilderValue {
            get {
                // Only a map with exactly one entry reaches this throw, since the check is against
                // SilderMax rather than the entry count.
                if (SilderMax == 0) {
                    throw new Exception("不能为空");
                }

                // Counts the entries that precede the stored minute; with the entries enumerated
                // as added, 60 gives 6. A stored value that is not a key runs the loop to the end
                // and yields the entry count, one past SilderMax.
                int i = 0;
                int minute = RegistryHelper.Minute;
                foreach (var kv in MinuteMap) {
                    if (kv.Key == minute) {
                        break;
                    }
                    i++;
                }
                return i;
            }
            set {
                // Walks to the entry at the given index and stores its minutes; an index outside
                // 0..SilderMax matches nothing, so nothing is stored or notified.
                int i = 0;
                foreach (var kv in MinuteMap) {
                    if (i++ == value) {
                        RegistryHelper.Minute = kv.Key;
                        this.NotifyPropertyChanged(p => p.Minute);
                        this.NotifyPropertyChanged(p => p.NextTime);
                        this.NotifyPropertyChanged(p => p.SilderLabel);
                        break;
                    }
                }
            }
        }

        public string SilderLabel {
            get {
                // Indexing the map throws KeyNotFoundException when the stored minute is not one
                // of its keys.
                return MinuteMap[RegistryHelper.Minute];
            }
        }

        public string NextTime {
            get
            {
                // Minute is multiplied by 60 before being passed to Common.CalculateNextTime, so
                // 30 becomes 1800, and the result is formatted to minute precision.
                return Common.CalculateNextTime(Minute*60).ToString("yyyy-MM-dd HH:mm");
            }
        }
         
        public bool AutoChangeBackground {
            set {
                App.CurrentApp.Data.IsRandomBackground = value;
                this.NotifyPropertyChanged(p => p.AutoChangeBackground);
                this.NotifyPropertyChanged(p => p.AutoChangeBackgroundLabel);
            }
            get {
                return App.CurrentApp.Data.IsRandomBackground;
            }
        }

        public string AutoChangeBackgroundLabel {
            get {
                if (!AutoChangeBackground) {
                    return "关";
                }
                return "开";
            }
        }

        /// <summary>
        /// Exposes the stored opacity on a tenfold scale: a bound value of 7 is stored as 0.7 and
        /// read back as 7.
        /// </summary>
        public double Opacity {
            set {
                App.CurrentApp.Data.Opacity = value / 10;
            }
            get {
                return App.CurrentApp.Data.Opacity * 10;
            }
        }

        public int Blur {
            set {
                App.CurrentApp.Data.Blur = value;
            }
            get {
                return App.CurrentApp.Data.Blur;
            }
        }

        /// <summary>
        /// Re-raises notifications for the properties that read App.CurrentApp.Data, since the
        /// Opacity and Blur setters raise none, so bindings pick up values changed elsewhere.
        /// </summary>
        public void Refresh() {
            this.NotifyPropertyChanged(p => p.AutoChangeBackground);
            this.NotifyPropertyChanged(p => p.AutoChangeBackgroundLabel);
            this.NotifyPropertyChanged(p => p.Opacity);
            this.NotifyPropertyChanged(p => p.Blur);
        }

        /// <summary>
        /// Copies every .jpg from the source folder into Common.ImageFolder and from its inc
        /// subfolder into Common.ImageIncFolder, overwriting files with the same name; Busy stays
        /// true until the worker completes.
        /// </summary>
        public void Move(string source) {
            Busy = true;
            var bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += (s, a) => {
                string des = Common.ImageFolder;
                string desFav = Common.ImageIncFolder;
                DirectoryInfo di = new DirectoryInfo(a.Argument as string);
                // The inc subfolder must exist: GetFiles on a missing directory throws, and that
                // exception ends the work and reaches RunWorkerCompleted as a.Error.
                string pathFav = System.IO.Path.Combine(di.FullName, "inc");
                DirectoryInfo diFav = new DirectoryInfo(pathFav);

                FileInfo[] arrDi = di.GetFiles("*.jpg");
                FileInfo[] arrDiFav = diFav.GetFiles("*.jpg");
                // Progress is the share of files copied across both folders, so with 4 files the
                // reports are 25, 50, 75 and 100. With no files neither loop runs, total is never
                // used as a divisor, and only 0 and 100 are reported.
                int total = arrDi.Length + arrDiFav.Length;
                int i = 0;
                (s as BackgroundWorker).ReportProgress(0);
                foreach(var item in arrDi) {
                    item.CopyTo(System.IO.Path.Combine(des, item.Name), true);
                    (s as BackgroundWorker).ReportProgress(++i * 100 / total);
                }
                foreach(var item in arrDiFav) {
                    item.CopyTo(System.IO.Path.Combine(desFav, item.Name), true);
                    (s as BackgroundWorker).ReportProgress(++i * 100 / total);
                }
                (s as BackgroundWorker).ReportProgress(100);
            };
            // BackgroundWorker raises ProgressChanged on the synchronization context captured by
            // RunWorkerAsync, so Progress notifications are raised there and not on the worker
            // thread.
            bw.ProgressChanged += (s, a) => {
                Progress = a.ProgressPercentage;
            };
            // Runs whether the copy finished or threw, so Busy is cleared in both cases.
            bw.RunWorkerCompleted += (s, a) => {
                Busy = false;
                // A worker that threw says why the copy stopped.
                System.Windows.MessageBox.Show(a.Error == null ? "复制文件完成。" : "复制文件失败：" + a.Error.Message, "爱壁纸HD");
            };
            // The source path travels as the worker argument and is read back through a.Argument
            // in DoWork.
            bw.RunWorkerAsync(source);
        }

        private int progress = 0;
        public int Progress {
            set {
                progress = value;
                this.NotifyPropertyChanged(p => p.Progress);
            }
            get {
                return progress;
            }
        }

        public bool IsNotEvritraMode { get { return !App.CurrentApp.IsEvritraMode; } }

        #region 来源分类
        
        public ApiSources mSource { set; get; }
     
        public ObservableCollection<ApiCategory> Categories { set; get; }
        
        /// <summary>
        /// Fetches the list only while Categories is empty, and marks each category as selected
        /// when its tid appears in the saved source's category data, so mSource must already be
        /// loaded. The constructor does this. Items are added only in the callback, so a second
        /// call made before the response arrives sends the request again.
        /// </summary>
        public void RequestCategories() {
            if (Categories.Count == 0) {
                var categoryApi = App.CurrentApp.Api.GetBrowse("category").api;
                Http.Get(categoryApi, json => {
                    var items = JsonParser.Parse<List<ApiCategory>>(json);
                    if (items != null) {
                        foreach (var item in items) {
                            item.selected = mSource.category.data.Contains(item.tid);
                            Categories.Add(item);
                        }
                    }
                });
            }
        }

        private bool _IsFav = false;
        private bool _IsCategories = false;

        /// <summary>
        /// Reads the saved source settings, uses a new ApiSources when none are stored, and copies
        /// its three open flags into the notifying properties.
        /// </summary>
        public void LoadSource() {
            mSource = Settings.Get<ApiSources>("autochange.source");
            if (mSource == null) {
                mSource = new ApiSources();
            }
            IsLocal = mSource.local.open;
            IsFav = mSource.loved.open;
            IsCategories = mSource.category.open;
        }

        public bool IsLocal {
            set {
                _IsLocal = value;
                this.NotifyPropertyChanged(o => o.IsLocal);
            }
            get {
                return _IsLocal;
            }
        }
        /// <summary>
        /// The constructor's call to LoadSource replaces this initial value.
        /// </summary>
        private bool _IsLocal = true;

        public bool IsFav {
            set {
                _IsFav = value;
                this.NotifyPropertyChanged(o => o.IsFav);
            }
            get {
                return _IsFav;
            }
        }
        public bool IsCategories {
            set {
                _IsCategories = value;
                this.NotifyPropertyChanged(o => o.IsCategories);
            }
            get {
                return _IsCategories;
            }
        }

        #endregion


    }

 

}
