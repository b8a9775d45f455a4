/*
 * Full-screen slideshow over a list of ApiItem images. Next fetches the image at index into
 * film.jpg in the settings folder and arms the timer. Each tick shows that file on the front
 * Image, replays the two storyboards with fresh random values, advances index and calls Next
 * again, so the next image loads while the current one is on screen. The two Image controls swap
 * roles by index parity. While a next-page link is known, more items are fetched near the end of
 * the list, and at the end the show either loops or goes back, as set in the registry.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows;

namespace DorreTor
{
    /// <summary>
    /// Bindable source of random transition values. Each read of a property draws a new number, and
    /// Rand raises change notifications for all five properties so that bound targets read them
    /// again.
    /// </summary>
    public class RandomTransition : System.ComponentModel.INotifyPropertyChanged
    {
        public interface ISizeSource
        {
            double GetWidth();
            double GetHeight();
        }

        public ISizeSource sizeSource;
        public RandomTransition(ISizeSource sizeSource)
        {
            this.sizeSource = sizeSource;
        }

        Random rand = new Random((int)DateTime.Now.Ticks);

        public void Rand()
        {
            OnPropertyChanged("X");
            OnPropertyChanged("Y");
            OnPropertyChanged("Angle");
            OnPropertyChanged("AngleX");
            OnPropertyChanged("AngleY");
        }

        double RandomFactor
        {
            get
            {
                // The difference of two uniform draws in [0, 1), which gives a value in (-1, 1)
                // that is most often near 0.
                return this.rand.NextDouble() - this.rand.NextDouble();
            }
        }
        public double X
        {
            get
            {
                // Up to two widths either side: with width 1000 and RandomFactor 0.5 this gives 1000.
                return RandomFactor * sizeSource.GetWidth() * 2;
            }
        }
        public double Y
        {
            get
            {
                return RandomFactor * sizeSource.GetHeight() * 2;
            }
        }
        public double Angle
        {
            get
            {
                // A value between -180 and 180; AngleX and AngleY use the same range.
                return RandomFactor * 180;
            }
        }
        public double AngleX
        {
            get
            {
                return RandomFactor * 180;
            }
        }
        public double AngleY
        {
            get
            {
                return RandomFactor * 180;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// FilmPage.xaml 的交互逻辑
    /// </summary>
    public partial class FilmPage : Page, RandomTransition.ISizeSource
    {
        /// <summary>
        /// Set as the page's DataContext, so bindings in the page read its random values.
        /// </summary>
        public RandomTransition Transition { get; set; }
        DispatcherTimer timer;

        /// <summary>
        /// Seconds a slide stays up, counted from the start of Next, and also the delay before
        /// leaving after the last slide. Read from the registry, 5 by default.
        /// </summary>
        int Sleep = 5;

        /// <summary>
        /// Whether the show starts over after the last item; read from the registry, true by
        /// default.
        /// </summary>
        bool IsLoop = true;

        public FilmPage(IList<ApiItem> list, ApiItem item,string url=null)
        {
            InitializeComponent();
            Transition = new RandomTransition(this);
            DataContext = Transition;

            Sleep = (int)RegistryHelper.Get("FilmSleep", Sleep);
            IsLoop = (bool)RegistryHelper.Get("FilmLoop", IsLoop);
            // A private copy, so items appended by the load-more step do not touch the caller's
            // list.
            mList = new List<ApiItem>();
            foreach (var l in list)
            {
                mList.Add(l);
            }
            // Starts at the given item, or at the first one when the item is not in the list.
            index = list.IndexOf(item);
            if (index < 0) index = 0;
            // Next-page address used to load more items; null or empty turns loading off.
            mUrl = url;

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);

            this.Loaded += new System.Windows.RoutedEventHandler(FilmPage_Loaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(FilmPage_Unloaded);
        }

        void FilmPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ((MainWindow)App.CurrentApp.MainWindow).IsShowBar = true;
            timer.Stop();
        }

        /// <summary>
        /// The main window's bar is hidden while the show is on screen. It is shown again when the
        /// page unloads, which also stops the timer.
        /// </summary>
        void FilmPage_Loaded(object sender, RoutedEventArgs e)
        {
            ((MainWindow)App.CurrentApp.MainWindow).IsShowBar = false;
            // The first slide appears without waiting Sleep seconds.
            Next(false);
        }

        /// <summary>
        /// With wait false, the tick fires as soon as the image is ready.
        /// </summary>
        void Next(bool wait = true)
        {
            var time = DateTime.Now;
            // The big image is used, and the small one when big is null.
            var uri = new Uri( mList[index].image.big ?? mList[index].image.small);
            // A local file is copied over film.jpg directly, with no download.
            if (uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
            {
                string f = Path.Combine(Common.SettingsFolder, "film.jpg");
                File.Copy(uri.LocalPath, f, true);
                // The delay is what is left of Sleep after preparing the image, so a slow load
                // does not add to the pause. Sleep 5 and a 2-second load leave about 3 seconds,
                // and a load past due gives 0.
                var ticks = (time.AddSeconds(Sleep) - DateTime.Now).Ticks;
                if (ticks < 0 || wait == false) ticks = 0;
                timer.Stop();
                timer.Interval = TimeSpan.FromTicks(ticks);
                timer.Start();
                return;
            }
            
            // Only a successful download on a page still shown re-arms the timer, so after an
            // error, or once the page is left, no further slide appears.
            var c = Http.Create(true);
            c.DownloadDataCompleted += ((s, e) =>
            {
                if (e.Error == null && IsLoaded)
                {
                    string f = Path.Combine(Common.SettingsFolder, "film.jpg");
                    // WebP data is decoded and saved as JPEG at quality 90; other formats are
                    // written as received.
                    if (WebP.IsWebP(uri.AbsoluteUri))
                    {
                        var bs = WebP.Get(e.Result);
                        var encoder = new JpegBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bs));
                        encoder.QualityLevel = 90;
                        using (FileStream fileStream = new FileStream(f, FileMode.Create, FileAccess.Write))
                        {
                            encoder.Save(fileStream);
                        }
                    }
                    else
                    {
                        using (FileStream fileStream = new FileStream(f, FileMode.Create, FileAccess.Write))
                        {
                            fileStream.Write(e.Result, 0, e.Result.Length);
                        }
                    }
                    var ticks = (time.AddSeconds(Sleep) - DateTime.Now).Ticks;
                    if (ticks < 0 || wait == false) ticks = 0;
                    timer.Stop();
                    timer.Interval = TimeSpan.FromTicks(ticks);
                    timer.Start();
                }
            });
            c.DownloadDataAsync(uri);
        }

        /// <summary>
        /// Position of the item to show next; its parity also picks Fore and Back.
        /// </summary>
        int index = 0;

        protected IList<ApiItem> mList;

        string mUrl;

        void timer_Tick(object sender, EventArgs e)
        {
            var path = System.IO.Path.Combine(Common.SettingsFolder, "film.jpg");
            var bm = new BitmapImage();
            bm.BeginInit();
            // The next Next call rewrites film.jpg, so the picture is loaded here from the file
            // the last Next left.
            bm.StreamSource = Common.ConvertFileToMemory(path);
            bm.EndInit();
            (Fore).Source = bm;

            timer.Stop();
            Transition.Rand();
            Storyboard storyboardA = (Storyboard)this.FindResource("StoryA");
            Storyboard storyboardB = (Storyboard)this.FindResource("StoryB");
            // Fore is drawn above Back, with StoryA playing on Fore and StoryB on Back.
            Panel.SetZIndex(Fore, 2);
            Panel.SetZIndex(Back, 1);
            storyboardA.Begin(Fore);
            storyboardB.Begin(Back);

            // Advancing index swaps Fore and Back, so the next tick draws on the other Image. Next
            // then prepares the following item while this slide is shown.
            index++;
            // At the end of the list a looping show restarts at 0. Otherwise a toast appears and a
            // one-shot timer goes back after Sleep seconds, unless the page was left meanwhile.
            // Either way, loading more is skipped.
            if (index >= mList.Count)
            {
                if (IsLoop)
                {
                    index = 0;
                    Next();
                }
                else
                {
                    Toast.Show("播放完毕");
                    timer.Stop();
                    DispatcherTimer t = new DispatcherTimer();
                    t.Interval = TimeSpan.FromSeconds(Sleep);
                    t.Tick += ((s, e2) =>
                    {
                        t.Stop();
                        if (IsLoaded) NavigationService.GoBack();
                    });
                    t.Start();
                }
                return;
            }
            else
            {
                Next();
            }
            //load more
            if ((index >= mList.Count - 3) && !string.IsNullOrEmpty(mUrl))
            {
                // Reached when index is within 3 of the end (e.g. 17 of 20 items) and a link is
                // known. Each reply appends its items and keeps its next link, or null, which
                // stops further loading.
                var url = mUrl;
                JsonParser.ParseUrl<ApiList>(url, (list) =>
                {
                    // A failed load keeps mUrl, so a later slide asks again.
                    if (list == null) return;
                    if (list.data != null)
                    {
                        foreach (var l in list.data)
                        {
                            mList.Add(l);
                        }
                    }
                    mUrl = list.link != null ? list.link.next : null;
                });
            }
        }

        /// <summary>
        /// With an even index, Back is Image2 and Fore is Image1; with an odd index it is the
        /// reverse.
        /// </summary>
        public Image Back
        {
            get
            {
                if (index % 2 == 0)
                {
                    return Image2;
                }
                return Image1;
            }
        }

        public Image Fore
        {
            get
            {
                if (index % 2 == 1)
                {
                    return Image2;
                }
                return Image1;
            }
        }

        /// <summary>
        /// Size of the page's Root element, which scales RandomTransition's X and Y.
        /// </summary>
        public double GetWidth()
        {
            return Root.ActualWidth;
        }
        public double GetHeight()
        {
            return Root.ActualHeight;
        }


        /// <summary>
        /// A click anywhere on the page leaves the show.
        /// </summary>
        private void Root_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
