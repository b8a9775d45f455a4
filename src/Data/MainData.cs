/*
 * Holds the background settings: image path, opacity, blur and the random-wallpaper switch. Each
 * is persisted in the registry through RegistryHelper and raises change notifications for binding.
 * Init loads the stored values once into the backing fields. After that, each setter writes to the
 * registry first and then notifies. BackgroundImage is rebuilt from the stored path on every read,
 * and IsRandomBackground rereads the registry each time it is read.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO;
using DorreTor.Module;

namespace DorreTor.Data
{
    public class MainData : NotifyBaseClass
    {
        private bool isInit = false;//保证只初始化一次

        public void Init()
        {
            if (isInit) return;//防止多次初始化
            isInit = true;
            try
            {
                // Fields are assigned directly so that loading neither writes back to the registry
                // nor notifies mid-load. A cast failure is swallowed by the empty catch, keeping
                // the defaults for that value and every value after it.
                background = (string)RegistryHelper.Get("background", null);
                opacity = (double)RegistryHelper.Get("backgroundOpacity", 0.5);
                blur = (int)RegistryHelper.Get("backgroundBlur", 5);
                // RandomBackground sets Background through its setter, which already notifies
                // BackgroundImage. Only the other branch needs an explicit notification.
                if (IsRandomBackground)
                {
                    RandomBackground();
                }
                else
                {
                    this.NotifyPropertyChanged(p => p.BackgroundImage);
                }
            }
            catch { }
            // These run outside the try, so bindings refresh even when loading failed partway.
            this.NotifyPropertyChanged(p => p.Opacity);
            this.NotifyPropertyChanged(p => p.Blur);
            this.NotifyPropertyChanged(p => p.IsRandomBackground);
        }

        /// <summary>
        /// 背景图片
        /// </summary>
        private string background;
        public string Background
        {
            set
            {
                if (background != value)
                {
                    RegistryHelper.Set("background", value);
                    background = value;
                    // Views bind to the derived BackgroundImage, so that name is notified instead
                    // of Background.
                    this.NotifyPropertyChanged(p => p.BackgroundImage);
                }
            }
            get
            {
                return background;
            }
        }

        /// <summary>
        /// 背景
        /// </summary>
        /// <value>背景.</value>
        public BitmapImage BackgroundImage
        {
            get
            {
                // Each read opens and decodes the file again. An empty, null or missing path
                // yields null, which clears the bound image.
                if (!String.IsNullOrEmpty(Background) && File.Exists(Background))
                {

                    using (FileStream fs = File.OpenRead(Background))
                    {
                        Stream sourceStream = DorreTor.Module.Common.ConvertStreamToMemory(fs);
                        var item = new BitmapImage
                        {
                            CacheOption = BitmapCacheOption.OnLoad
                        };
                        // With OnLoad, EndInit decodes the whole image at once. The bitmap then no
                        // longer needs the stream, and the using block can close the file.
                        item.BeginInit();
                        item.StreamSource = sourceStream;
                        item.EndInit();
                        return item;
                    }
                }
                else
                {
                    return null;
                }
            }
        }


        private double opacity = 0.5f;
        /// <summary>
        /// 背景透明度
        /// </summary>
        public double Opacity
        {
            set
            {
                // An equal value skips both the registry write and the notification. Reset and
                // Init depend on this.
                if (opacity != value)
                {
                    RegistryHelper.Set("backgroundOpacity", value);
                    opacity = value;
                    this.NotifyPropertyChanged(p => p.Opacity);
                }
            }
            get
            {
                return opacity;
            }
        }


        private int blur = 5;
        /// <summary>
        /// 背景模糊度
        /// </summary>
        public int Blur
        {
            set
            {
                if (blur != value)
                {
                    RegistryHelper.Set("backgroundBlur", value);
                    blur = value;
                    this.NotifyPropertyChanged(p => p.Blur);
                }
            }
            get
            {
                return blur;
            }
        }


        private bool isRandomBackground = true;
        /// <summary>
        /// 是否启用随机获取壁纸
        /// </summary>
        public bool IsRandomBackground
        {
            set
            {
                if (isRandomBackground != value)
                {
                    // The registry key name differs from the property name.
                    RegistryHelper.Set("AutoChangeBackground", value);
                    isRandomBackground = value;
                    this.NotifyPropertyChanged(p => p.IsRandomBackground);
                }
            }
            get
            {
                // The getter reads the registry on every call, default true, and overwrites the
                // field. A value stored outside this setter therefore shows up on the next read.
                isRandomBackground = (bool)RegistryHelper.Get("AutoChangeBackground", true);
                return isRandomBackground;
            }
        }

        /// <summary>
        /// 随机壁纸
        /// </summary>
        public void RandomBackground()
        {
            string path = DorreTor.Module.Wallpaper.GetRandomWallpaper(Background);
            // A null or empty result leaves the current background unchanged.
            if (!string.IsNullOrEmpty(path))
            {
                Background = path;
            }
        }

        public void Reset()
        {
            // The path is cleared only when random wallpaper is off. The empty string is
            // persisted, and BackgroundImage becomes null.
            if (!IsRandomBackground)
            {
                Background = string.Empty;
            }
            // Going through the setters persists and notifies only the values that differ from the
            // defaults.
            Opacity = 0.5f;
            Blur = 5;
        }
    }
}
