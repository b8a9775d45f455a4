/*
 * Holds the display data for one wallpaper item: its number, its counts, its tags and the ad links
 * built from it. The constructor fills the number and counts from the item itself, builds the ads
 * at once, and then starts an asynchronous fetch of the item's detail URL. When that fetch
 * returns, its tags are appended and the number and counts are overwritten, each with a change
 * notification so that bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorreTor.Api;
using DorreTor.Module;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace DorreTor.Data
{
    public class InfoData : NotifyBaseClass
    {

        public String No { get; set; }
        public String Downloads { get; set; }
        public String Favs { get; set; }
        public String Shares { get; set; }
        public String Puzzles { get; set; }
        public IList<ApiTag> Tags { get; set; }
        public IList<AdData> Ads { get; set; }

        public InfoData(ApiItem item)
        {
            mItem = item;
            // These values from the list item show until the detail request returns; the counts
            // stay null if the item has none.
            No = item.number;
            if (item.counts != null)
            {
                Downloads = item.counts.down;
                Favs = item.counts.loved;
                Shares = item.counts.share;
                Puzzles = item.counts.puzzle;
            }
            // Observable collections, so tags added later by the detail callback show up in
            // bindings.
            Tags = new ObservableCollection<ApiTag>();
            Ads = new ObservableCollection<AdData>();
            // Ads must already exist here, because RequestAd clears it first.
            RequestAd(item);
            GetInfoAsync();
        }

        /// <summary>
        /// Computed on every read and never raised as a property change.
        /// </summary>
        public bool IsAd
        {
            get
            {
                return Ads.Count > 0;
            }
        }
        private ApiItem mItem;
        #region 获取图片信息
        private void GetInfoAsync()
        {
            // When info is null, the values from the constructor stay as they are.
            JsonParser.ParseUrl<ApiDetail>(mItem.detail, info =>
            {
                if (info != null)
                {
                    if (info.tags != null)
                    {
                        foreach (var item in info.tags)
                        {
                            // Tags are appended without checking for duplicates.
                            Tags.Add(item);
                        }
                    }
                    No = info.number;
                    // No is notified even when unchanged; the counts are notified only when the
                    // detail has counts.
                    this.NotifyPropertyChanged(p => p.No);
                    if (info.counts != null)
                    {
                        Downloads = info.counts.down;
                        Favs = info.counts.loved;
                        Shares = info.counts.share;
                        Puzzles = info.counts.puzzle;
                        this.NotifyPropertyChanged(p => p.Downloads);
                        this.NotifyPropertyChanged(p => p.Favs);
                        this.NotifyPropertyChanged(p => p.Shares);
                        this.NotifyPropertyChanged(p => p.Puzzles);

                    }

                }
            });
        }
        #endregion
        #region 广告
        /// <summary>
        /// Clears Ads and rebuilds it from the item's clickto entries. Each entry can add a store
        /// link and a browser link for its app, plus one ad per URL, all sharing that entry's
        /// analyze value. For example, an entry with both app fields and two URLs yields four ads.
        /// Returns true when at least one ad exists.
        /// </summary>
        public bool RequestAd(ApiItem item)
        {
            Ads.Clear();
            if (item.clickto != null)
            {
                foreach (var clickto in item.clickto)
                {
                    if (clickto.apps != null)
                    {
                        if (!string.IsNullOrEmpty(clickto.apps.windows_store))
                        {
                            // The link uses the ms-windows-store PDP scheme, which opens a store
                            // product page by its package family name.
                            Ads.Add(new AdData
                            {
                                Name = string.Format("在应用商店中查看{0}", clickto.apps.name),
                                Analyze = clickto.analyze,
                                Key = "windows_store",
                                Link = string.Format("ms-windows-store:PDP?PFN={0}", clickto.apps.windows_store)
                            });
                        }
                        if (!string.IsNullOrEmpty(clickto.apps.windows_app))
                        {
                            Ads.Add(new AdData
                            {
                                Name = string.Format("在浏览器中查看{0}", clickto.apps.name),
                                Analyze = clickto.analyze,
                                Key = "windows_app",
                                Link = clickto.apps.windows_app
                            });
                        }
                    }
                    if (clickto.urls != null)
                    {
                        foreach (var url in clickto.urls)
                        {
                            Ads.Add(new AdData
                            {
                                Name = url.name,
                                Analyze = clickto.analyze,
                                Key = url.key,
                                Link = url.link
                            });
                        }
                    }
                }
            }
            return Ads.Count > 0;
        }
        #endregion
    }
}
