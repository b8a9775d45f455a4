/*
 * Shows one wallpaper from a list, with paging, ad handling and actions on the current picture.
 * DetailData holds the list, the current item and the download and setup work; the page binds to
 * it, forwards clicks to it and turns its completion states into toasts. Paging uses storyboards:
 * a click starts a "pre" animation, and its completion moves DetailData and plays the entry
 * animation. While loaded, the page owns an AdControl in the root window's ad panel and listens to
 * that window's keys and wheel; Unloaded undoes both.
 */
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Game;
using DorreTor.Module;
using DorreTor.OAuth;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace DorreTor
{
    /// <summary>
    /// Interaction logic for Detail.xaml
    /// </summary>
    public partial class Detail : CustomPage
    {
        /// <summary>
        /// Set only by the list constructors; Loaded and Unloaded read it, so the page needs one of
        /// them to run.
        /// </summary>
        DetailData Data { get; set; }
        private AdControl AdCtrl;

        public Detail()
        {
            InitializeComponent();

            // Handlers on the shared App.Root are attached on Loaded and removed on Unloaded, so a
            // page left behind stops reacting to keys and wheel.
            this.Loaded += Detail_Loaded;
            this.Unloaded += Detail_Unloaded;
        }

        void timer_Tick(object sender, EventArgs e)
        {
        }
        void Detail_Unloaded(object sender, RoutedEventArgs e)
        {
            App.Root.AdPanel.Children.Clear();
           
            this.Data.IndexChanged -= Data_IndexChanged;


            App.Root.KeyDown -= Root_KeyDown;
            App.Root.MouseWheel -= Root_MouseWheel;
        }
        void Detail_Loaded(object sender, RoutedEventArgs e)
        {
            AdCtrl = new AdControl();

            AdCtrl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            AdCtrl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            AdCtrl.Margin =new Thickness(150, 0, 150, 0);
            App.Root.AdPanel.Children.Add(AdCtrl);

            // The first ad state is applied once the control is in the tree: hide, then reset only
            // if the current item is an ad.
            this.AdCtrl.Loaded += (s, a) => {
               
                this.AdCtrl.AdHide();


                if (this.Data.Current.IsAd)
                {
                   
                    this.AdCtrl.AdReset();
                }

            
            };
            // This runs before the subscription below; if the control is not loaded yet it does
            // nothing, and the Loaded handler above covers the first item.
            this.Data_IndexChanged(0);

            this.Data.IndexChanged += Data_IndexChanged;


            App.Root.KeyDown += Root_KeyDown;
            App.Root.MouseWheel += Root_MouseWheel;

            // The control gets true only when DetailData.RequestAd succeeds, after its AdData is
            // replaced with the items of Data.Ad; false leaves its list untouched.
            this.AdCtrl.AdShowing += (s) =>
                {
                    if (this.Data.RequestAd())
                    {

                        this.AdCtrl.AdData.Clear();
                        foreach (AdData a in this.Data.Ad)
                        {
                            this.AdCtrl.AdData.Add(a);
                        }
                      
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                };
        }



        /// <summary>
        /// Wheel up (positive Delta) steps to the previous item via btnRight_Click; wheel down or
        /// zero steps to the next item. Neither handler reads the null arguments.
        /// </summary>
        void Root_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                btnRight_Click(null, null);
            }
            else
            {
                btnLeft_Click(null, null);
            }
        }

        void Root_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                btnRight_Click(null, null);
            }
            else if (e.Key == Key.Right)
            {
                btnLeft_Click(null, null);
            }
        }

       

        public Detail(IList<ApiItem> list, ApiItem item, string url)
            : this()
        {
            this.Data = new DetailData(list, item, url, this.image);
            this.Data.ComplateDetailEvent += Data_ComplateDetailEvent;
            this.DataContext = this.Data;
            // The top bar content is shown only when a big image URL exists and differs from the
            // original one.
            if (this.Data.Current.image.big != null && this.Data.Current.image.big != this.Data.Current.image.original)
            {
                this.TopBarContentVisibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// newindex is not read; the state comes from Data.Current. Ads are reset for ad items and
        /// hidden otherwise, and nothing happens until the AdControl has loaded.
        /// </summary>
        void Data_IndexChanged(int newindex)
        {
            if (AdCtrl.IsLoaded)
            {
                if (this.Data.Current.IsAd)
                {
                   
                    AdCtrl.AdReset();
                }
                else
                {
                    AdCtrl.AdHide();
                }
            }
           
        }
        void Data_ComplateDetailEvent(DetailData.ComplateState state)
        {
            switch (state)
            {
                case DetailData.ComplateState.Download:
                    Toast.Show("爱壁纸HD", "保存成功");
                    break;
                case DetailData.ComplateState.SetWallpaper:
                    Toast.Show("爱壁纸HD", "设置壁纸成功");
                    break;
                case DetailData.ComplateState.SetLock:
                    Toast.Show("爱壁纸HD", "设置锁屏壁纸成功");
                    break;
                default:
                    break;
            }
        }

        public Detail(IList<ApiItem> list, ApiItem item)
            : this(list, item, null)
        {
        }
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.Data.Download();
        }
        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            this.Data.DownloadAndSetup();
        }
        private void move_left_pre_Completed(object sender, EventArgs e)
        {
            // Runs when the outgoing animation ends: the item changes first, then the incoming
            // animation plays.
            this.Data.Next();
            Storyboard left = (Storyboard)this.FindResource("move_left");
            left.Begin();
            // Only forward moves count. With adPower 1 the pop-up comes on every 10th move, with 2
            // (set by DetailAd.GoMore) on every 20th; DetailAd resets adCount to 0.
            App.CurrentApp.adCount += 1;
            if (App.CurrentApp.adCount % (App.CurrentApp.adPower * 10) == 0)
            {
                ApiExchangeApp app = DetailAd.Random();
                if (app != null)
                {
                    var min = Math.Min(App.Root.ActualWidth, App.Root.ActualHeight);
                    App.Root.Popup(new DetailAd(app) { Width = min / 1.3f, Height = min / 1.3f });
                }
            }
        }

        private void move_right_pre_Completed(object sender, EventArgs e)
        {
            this.Data.Prev();
            Storyboard right = (Storyboard)this.FindResource("move_right");
            right.Begin();
        }
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            // ShowInfo returns false, so only HasPrev gates the step; the pre storyboard's
            // Completed handler does the actual move.
            if (!this.ShowInfo && this.Data.HasPrev)
            {
                Storyboard right_pre = (Storyboard)this.FindResource("move_right_pre");
                right_pre.Begin();
            }
        }
        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            if (!this.ShowInfo && this.Data.HasNext)
            {
                Storyboard left_pre = (Storyboard)this.FindResource("move_left_pre");
                left_pre.Begin();
            }
        }
        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            // The lock-screen picture is only attempted for an administrator account; others get a
            // message box and nothing is downloaded.
            if (Common.IsAdministrator)
            {
                this.Data.DownloadAndSetupLock();
            }
            else
            {
                MessageBox.Show("您所在的账户没有管理员权限，无法执行设置锁屏壁纸本操作。");
            }
        }
        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;

            // Resetting SelectedIndex to -1 below raises this event again, which this return
            // ignores; the reset lets the same tag be picked again.
            if (lb.SelectedIndex == -1)
            {
                return;
            }
            ApiTag tag = lb.SelectedItem as ApiTag;
            this.NavigationService.Navigate(new Search(tag.url, tag.name));
            lb.SelectedIndex = -1;
        }
        public bool ShowInfo
        {
            get
            {
                return false;
            }
        }



        protected override void OnMouseUp(MouseButtonEventArgs e)
        {

            base.OnMouseUp(e);



            // Only a left-button release counts, and only below the top 65 pixels of the page.
            if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
            {
                if (e.GetPosition(this).Y > 65)
                {
                    bool full = this.Data.Full;
                    this.Data.Full = full;

                    // When Data.Full is true the ad and the main window bar are hidden; otherwise
                    // the ad state for the current item is re-applied and the bar shown.
                    if (full)
                    {
                        this.AdCtrl.AdHide();
                    }
                    else
                    {
                        this.Data_IndexChanged(0);
                    }

                    ((MainWindow)App.CurrentApp.MainWindow).IsShowBar = !full;
                }
            }
        }
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            Auth.Current.Share(App.Root, this.Data.Current);
        }
        private void btnPuzzle_Click(object sender, RoutedEventArgs e)
        {
            string key = Data.Current.key == null ? string.Empty : Data.Current.key;

            var filePath = Path.Combine(Common.SettingsFolder, "puzzle.jpg");


            // With a big URL the picture is downloaded; otherwise the small image path is copied
            // as a local file. Either way it ends up at puzzle.jpg.
            if (!string.IsNullOrEmpty(Data.Current.image.big))
            {
                // While DetailData is still loading the big image, the user is told to wait and
                // nothing starts.
                if (this.Data.IsLoadBig)
                {

                    Toast.Show("请等待加载完成.");

                    return;
                }




                Uri url = new Uri(Data.Current.image.big);


                var client = Http.Create(true);



                client.DownloadDataCompleted += (s, a) =>
                {
                    try
                    {
                        // A failed download, or any exception while decoding, writing or
                        // navigating, is swallowed and the page stays where it is.
                        if (a.Error == null)
                        {
                            // The format is judged from the URL. WebP is re-encoded as JPEG at
                            // quality 90; other data is written as received.
                            if (WebP.IsWebP(url.AbsoluteUri))
                            {
                                BitmapSource bitmapSource = WebP.Get(a.Result);
                                JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
                                jpegEncoder.Frames.Add( BitmapFrame.Create(bitmapSource ));
                                jpegEncoder.QualityLevel = 90;
                                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                                {
                                    jpegEncoder.Save(fs);
                                }
                            }
                            else
                            {
                                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                                {
                                    fs.Write(a.Result, 0, a.Result.Length);
                                }
                            }
                            this.NavigationService.Navigate(new PuzzleReady(key));
                        }
                    }
                    catch { 
                    
                    }
                };
                client.DownloadDataAsync(url);
                return;
            }


         
      
            File.Copy(Data.Current.image.small, filePath , true);

            this.NavigationService.Navigate(new PuzzleReady(key));
        }
        private void btnFilm_Click(object sender, RoutedEventArgs e)
        {
            FilmControl film = new FilmControl();
            App.Root.Popup(film);
            film.OnPlay += (s, a) =>
            {
                this.NavigationService.Navigate(new FilmPage(this.Data.Items, this.Data.Current, this.Data.NextUrl));
            };

        }
        private void btnTag_Click(object sender, RoutedEventArgs e)
        {
            // Tagging needs a signed-in account; the pop-up is two thirds of the window each way.
            if (Auth.Current.Available)
            {
                DetailTaging tag = new DetailTaging(this.Data.Current) { Width = App.Root.ActualWidth / 1.5, Height = App.Root.ActualHeight / 1.5 };
                App.Root.Popup(tag);
            }
            else
            {
                MessageBox.Show("您需要登录才能使用此功能.");
            }
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {


            // Setting Info makes DetailInfo bind to an InfoData for the current item.
            DetailInfo info = new DetailInfo()
            {
                Width = App.Root.ActualWidth / 1.5,
                Height = App.Root.ActualHeight / 1.5,
                Info = new InfoData(this.Data.Current)
            };

            App.Root.Popup(info);
        }
    }
}
