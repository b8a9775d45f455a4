/*
 * Pop-up for one cached promoted app, chosen at random from the "ad.preview" settings dictionary
 * whose pictures lie in a folder of the same name, keyed by app key. Building it with an app shows
 * the cached picture, resets the shared adCount, posts a view to the app's analyze URL and drops
 * the entry from the cache. GoMore opens the app's link and posts a click.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace DorreTor
{
    /// <summary>
    /// DetailAd.xaml 的交互逻辑
    /// </summary>
    public partial class DetailAd : UserControl
    {
        private ApiExchangeApp mApp = null;


        public DetailAd( ApiExchangeApp app = null)
        {

            InitializeComponent();

            // Without an argument the pop-up draws its own app; if none has a usable cached file
            // it stays empty and no state changes.
            if (app == null)
            {
                app = Random();
            }

            if (app != null)
            {
                mApp = app;
                SetImage();
                App.CurrentApp.adCount = 0;
                // The view is reported under the escaped mApp.view value; the response is not
                // read.
                Http.Post(mApp.analyze, "key=" + Uri.EscapeDataString(mApp.view));


                // Each cached ad is shown once: its entry is removed and the settings are saved
                // only if something was removed. With no saved ads there is nothing to remove.
                Dictionary<string,ApiExchangeApp> dict = Settings.Get<Dictionary<string, ApiExchangeApp>>("ad.preview");
                if (dict != null && dict.Remove(app.key))
                {
                    Settings.Set<Dictionary<string, ApiExchangeApp>>("ad.preview", dict);
                }
            }
             
        }

        /// <summary>
        /// Loads the cached picture file named by the app key, if it is there. WebP is detected from
        /// mApp.image, not from the file contents.
        /// </summary>
        void SetImage()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(Common.SettingsFolder, "ad.preview"));
            if(dir.Exists){
                FileInfo fi = new FileInfo(Path.Combine(dir.FullName, mApp.key));
                // Without its cached picture the pop-up keeps its plain background.
                if (!fi.Exists) return;
                using (FileStream stream = new FileStream(fi.FullName, FileMode.Open))
                {
                    try
                    {
                        BitmapSource bmp = null;

                        if (WebP.IsWebP(mApp.image))
                        { 
                        
                            bmp = WebP.Get( stream);
                        }
                        else
                        {
                            // The file is copied into memory and decoded with OnLoad, so the
                            // pixels are read before both streams are disposed.
                            using (Stream s = Common.ConvertStreamToMemory(stream))
                            {
                                BitmapImage m = new BitmapImage();
                                m.BeginInit();
                                m.CacheOption = BitmapCacheOption.OnLoad;
                                m.StreamSource = s;
                                m.EndInit();

                                bmp = m;
                            }
                        }
                        // A frozen bitmap can no longer change and can be shared across threads.
                        bmp.Freeze();

                        ImageBrush brush = new ImageBrush(bmp);
                        brush.Stretch = Stretch.UniformToFill;
                        PopupContent.Background = brush;
                    }
                    catch (Exception)
                    {
                       
                    }
                }
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }

        private void GoMore(object sender, RoutedEventArgs e)
        {
            if (mApp != null)
            {
                // A click doubles the gap between pop-ups in Detail from 10 to 20 forward moves.
                App.CurrentApp.adPower = 2;
                if (IsWebOrAppLink(this.mApp.windows_app))
                {
                    Process.Start(this.mApp.windows_app);
                }

                Http.Post(mApp.analyze, "key=" + Uri.EscapeDataString(mApp.click));
            }
        }

        private static bool IsWebOrAppLink(string link)
        {
            Uri uri;
            return !string.IsNullOrEmpty(link)
                && Uri.TryCreate(link, UriKind.Absolute, out uri)
                && !uri.IsFile
                && !uri.IsUnc;
        }

        public static ApiExchangeApp Random()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(Common.SettingsFolder, "ad.preview"));
            if (dir.Exists)
            {
                Dictionary<string, ApiExchangeApp> dict = Settings.Get<Dictionary<string, ApiExchangeApp>>("ad.preview");

                if (dict != null && dict.Count > 0)
                {

                    // The seed is the current tick count truncated to int.
                    var index = new Random((int)DateTime.Now.Ticks).Next(dict.Count);


                    String key = dict.Keys.ToArray()[index];

                    FileInfo fi = new FileInfo(Path.Combine(dir.FullName, key));
                    // One draw only: if the chosen key has no file or an empty one, null is
                    // returned even when other entries have pictures.
                    if (fi.Exists && fi.Length > 0)
                    {
                        return dict[key];
                    }
                }
            }
            return null;
        }
    }
}
