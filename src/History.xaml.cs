/*
 * Keeps a most-recent-first list of viewed wallpapers in settings under "wallpaper.history" and
 * shows it through a bindable collection. On load it fills missing detail links from the API's
 * showinfo template, hides entries whose local image file is gone, and writes the list back when
 * either happened. The static Add methods, usable without a page, put an entry at the front from
 * an API item or a local file path. Selecting an entry opens Detail over the whole visible
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// 作品列表
    /// </summary>
    public partial class History : CustomPage
    {
        public ObservableCollection<ApiItem> Data { get; set; }

        public History()
        {
            this.InitializeComponent();
            this.Data = new ObservableCollection<ApiItem>();
            this.DataContext = this;

            this.Loaded += History_Loaded;
        }

        private void History_Loaded(object sender, RoutedEventArgs e)
        {
            this.Data.Clear();

            List<ApiItem> list = Settings.Get<List<ApiItem>>("wallpaper.history", null);
            if (list != null)
            {
                string showinfo = string.Empty;
                if (App.CurrentApp.Api != null && App.CurrentApp.Api.more != null)
                {
                    showinfo = App.CurrentApp.Api.more.showinfo;
                }
                bool save = false;
                foreach (var i in list)
                {
                    if (string.IsNullOrEmpty(i.detail) && !string.IsNullOrEmpty(showinfo))
                    {
                        i.detail = showinfo.Replace("{key}", i.key);
                        save = true;
                    }

                    // A small image whose text does not begin with "http" is treated as a local
                    // path; if that file no longer exists the entry is skipped, and the save flag
                    // makes the pruning persist.
                    if (i.image.small.IndexOf("http", StringComparison.OrdinalIgnoreCase) != 0 && !File.Exists(i.image.small))
                    {
                        save = true;
                        continue;
                    }
                    else
                    {
                        this.Data.Add(i);
                    }
                }


                if (save)
                {
                    Settings.Set<ObservableCollection<ApiItem>>("wallpaper.history", this.Data);
                }
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            ApiItem item = list.SelectedItem as ApiItem;

            App.NavigationWindow.Navigate(new Detail(this.Data, item));
            // Clearing the selection lets the same entry be opened again; the change event this
            // raises returns early on the -1 check.
            list.SelectedIndex = -1;
        }


        public static void Add(ApiItem item)
        {
            try
            {
                List<ApiItem> list = Settings.Get<List<ApiItem>>("wallpaper.history", null);
                if (list == null)
                {
                    list = new List<ApiItem>();
                }
                // Removing every earlier entry with the same key keeps one entry per key, so
                // revisiting an item moves it to the front.
                foreach (var i in list.Where(o => o.key == item.key).ToArray())
                {
                    list.Remove(i);
                }

                // The stored entry is built by encoding and parsing the item, and the fields
                // clickto, counts and a set love status are cleared on it before it is stored.
                ApiItem apiItem = JsonParser.Parse<ApiItem>(JsonParser.Encode<ApiItem>(item));
                apiItem.clickto = null;
                apiItem.counts = null;
                if (apiItem.user != null && apiItem.user.love != null && apiItem.user.love.status == true)
                {
                    apiItem.user.love.status = false;
                }
                list.Insert(0, apiItem);

                // Caps the history at 60 by dropping from the end, which holds the oldest entries.
                while (list.Count > 60)
                {
                    list.RemoveAt(list.Count - 1);
                }
                Settings.Set<List<ApiItem>>("wallpaper.history", list);
            }
            catch { }
        }

        public static void Add(string path)
        {
            try
            {
                ApiItem item = new ApiItem();
                item.image = new ApiImage();
                item.image.small = path;

                FileInfo file = new FileInfo(path);
                string name = file.Name;
                // The key is the file name without its last extension, e.g. "b.c.jpg" gives "b.c";
                // a name with no dot makes Substring throw, and the catch then adds nothing.
                item.key = name.Substring(0, name.LastIndexOf("."));
                if (App.CurrentApp.Api != null && App.CurrentApp.Api.more != null && !string.IsNullOrEmpty(App.CurrentApp.Api.more.showinfo))
                {
                    item.detail = App.CurrentApp.Api.more.showinfo.Replace("{key}", item.key);
                }

                Add(item);
            }
            catch { }
        }


    }
}
