/*
 * Loads three paged wallpaper feeds, newest, hot and recommended, into observable lists for
 * binding, along with tags and colour choices from the first newest page. start clears the lists
 * and requests the given URL as the newest feed; that first response also supplies the hot and
 * recommended URLs. Scroll commands and request(type) then fetch each feed's stored next-page URL.
 * Every request goes through one private method sharing the Busy flag, so while any feed is
 * loading, requests for all feeds are dropped; HttpComplate appends each page and replaces that
 * feed's URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorreTor.Module;
using DorreTor.Api;
using System.Collections.ObjectModel;

namespace DorreTor.Data
{
    public class ListData : NotifyBaseClass
    {
        /// <summary>
        /// KTag has no case in request(type), so asking for it does nothing.
        /// </summary>
        public enum TRequestType
        {
            KNewest,    //最新
            KHot,       //最热
            KTag,       //标签
            KRecommend  //推荐
        }
        public IList<ApiItem> NewestList { set; get; }
        public IList<ApiItem> HotList { set; get; }
        public IList<ApiItem> RecommendList { set; get; }
        public IList<ApiTag> TagList { set; get; }
        public IList<SelectColor> Colors { get; set; }

        /// <summary>
        /// Next-page URLs for each feed; null or empty stops further requests for that feed.
        /// </summary>
        public string newestUrl;
        public string hotUrl;
        public string recommendUrl;

        /// <summary>
        /// Raised from the first newest page: recommend is the page's recommend value, and category
        /// is true when that page brought tags.
        /// </summary>
        public delegate void TagsTabDelegate(bool recommend,bool category);
        private TagsTabDelegate tagsTabEvent;
        public event TagsTabDelegate TagsTabEvent
        {
            add
            {
                TagsTabDelegate handler;
                TagsTabDelegate assumed;
                do
                {
                    assumed = tagsTabEvent;
                    handler = (TagsTabDelegate)Delegate.Combine(assumed, value);
                }
                while (Interlocked.CompareExchange<TagsTabDelegate>(ref tagsTabEvent, handler, assumed) != assumed);
            }
            remove
            {
                TagsTabDelegate handler;
                TagsTabDelegate assumed;
                do
                {
                    assumed = tagsTabEvent;
                    handler = (TagsTabDelegate)Delegate.Remove(assumed, value);
                }
                while (Interlocked.CompareExchange<TagsTabDelegate>(ref tagsTabEvent, handler, assumed) != assumed);
            }
        }

        /// <summary>
        /// Bound scroll commands; each asks for the next page of its own feed.
        /// </summary>
        public ScrollViewerMonitor.DelegateCommand NewestScrollCommand
        {
            get;
            set;
        }

        public ScrollViewerMonitor.DelegateCommand HotScrollCommand
        {
            get;
            set;
        }

        public ScrollViewerMonitor.DelegateCommand RecommendScrollCommand
        {
            get;
            set;
        }

        private string title = "爱壁纸";
        public ListData()
        {
            NewestList = new ObservableCollection<ApiItem>();
            HotList = new ObservableCollection<ApiItem>();
            RecommendList = new ObservableCollection<ApiItem>();
            TagList = new ObservableCollection<ApiTag>();
            Colors = new ObservableCollection<SelectColor>();
            // No colour is selected until the first page names one (the list binds this index).
            SelectColorIndex = -1;
            NewestScrollCommand = new ScrollViewerMonitor.DelegateCommand((obj) =>
            {
                request(newestUrl, TRequestType.KNewest);
            });
            HotScrollCommand = new ScrollViewerMonitor.DelegateCommand((obj) =>
            {
                request(hotUrl, TRequestType.KHot);
            });
            RecommendScrollCommand = new ScrollViewerMonitor.DelegateCommand((obj) =>
            {
                request(recommendUrl, TRequestType.KRecommend);
            });
        }

        public void Destroy()
        {
            NewestList.Clear();
            HotList.Clear();
            RecommendList.Clear();
            TagList.Clear();
            Colors.Clear();
        }

        /// <summary>
        /// Clears newest, hot and tags before loading, but not RecommendList or Colors, so colours
        /// from an earlier start remain and are only selected again.
        /// </summary>
        public void start(string url)
        {
            NewestList.Clear();
            HotList.Clear();
            TagList.Clear();

            request(url, TRequestType.KNewest);
        }

        public void request(TRequestType type)
        {
            switch (type)
            {
                case TRequestType.KNewest:
                    request(newestUrl, TRequestType.KNewest);
                    break;
                case TRequestType.KHot:
                    request(hotUrl, TRequestType.KHot);
                    break;
                case TRequestType.KRecommend:
                    request(recommendUrl, TRequestType.KRecommend);
                    break;
            }
        }

        /// <summary>
        /// Drops the call when there is no URL or another request is running; the type rides along
        /// in the args array for HttpComplate.
        /// </summary>
        private void request(string url, TRequestType type)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            if (Busy)
            {
                return;
            }

            Busy = true;

            Http.Get(url, HttpComplate, new object[] { type });
        }

        /// <summary>
        /// Handles every feed's response. If parsing fails nothing changes except Busy, so the same
        /// URL is fetched on the next scroll. Otherwise Title takes the page's name and the page is
        /// appended to the list its type names.
        /// </summary>
        private void HttpComplate(string html, object[] args)
        {
            ApiList list = JsonParser.Parse<ApiList>(html);
            if (list != null)
            {
                Title = list.name;
                switch ((TRequestType)args[0])
                {
                    case TRequestType.KNewest:
                        // Only the first newest page, seen while NewestList is still empty, sets
                        // up tags, colours and the hot and recommended URLs.
                        if (NewestList.Count == 0)
                        {
                            if (list.tags != null && list.tags.Count > 0)
                            {
                                // When tags arrive but TagList already has entries, neither the
                                // list nor the event is touched.
                                if (TagList.Count == 0)
                                {
                                    foreach (var t in list.tags)
                                    {
                                        TagList.Add(t);
                                    }
                                    if (this.tagsTabEvent != null)
                                    {
                                        tagsTabEvent(list.recommend, true);
                                    }
                                }
                            }
                            else
                            {
                                if (this.tagsTabEvent != null)
                                {
                                    tagsTabEvent(list.recommend, false);
                                }
                            }

                            if (Colors.Count == 0)
                            {
                                if (list.colorlist != null && list.colorlist.Count > 0)
                                {
                                    foreach (var c in list.colorlist)
                                    {
                                        Colors.Add(new SelectColor() { Image = string.Format("/image/color/{0}.png", c.name), Url = c.url });
                                    }
                                }
                            }
                            // Selects the first colour whose image path contains the page's color
                            // value; if none matches, SelectColorIndex keeps its previous value.
                            // It is an auto-property, so the change is announced here by hand.
                            if (Colors.Count > 0)
                            {
                                for (var i = 0; i < Colors.Count; i++)
                                {
                                    if (Colors[i].Image.Contains(list.color))
                                    {
                                        SelectColorIndex = i;
                                        this.NotifyPropertyChanged(p => p.SelectColorIndex);
                                        break;
                                    }
                                }
                            }

                            hotUrl = list.url.hot;
                            recommendUrl = list.url.recommend;
                        }

                        // next replaces the stored URL. When it is empty or missing, later scrolls
                        // stop requesting.
                        newestUrl = list.link != null ? list.link.next : string.Empty;
                        foreach (var i in list.data)
                        {
                            this.NewestList.Add(i);
                        }
                        // EmptyNewest, EmptyTop and EmptyRecommend are auto-properties, so each is
                        // announced explicitly right after being set.
                        EmptyNewest = NewestList.Count == 0;
                        this.NotifyPropertyChanged(o => o.EmptyNewest);
                        break;
                    case TRequestType.KHot:
                        hotUrl = list.link != null ? list.link.next : string.Empty;
                        foreach (var i in list.data)
                        {
                            this.HotList.Add(i);
                        }
                        EmptyTop = HotList.Count == 0;
                        this.NotifyPropertyChanged(o => o.EmptyTop);
                        break;
                    case TRequestType.KRecommend:
                        recommendUrl = list.link != null ? list.link.next : string.Empty;
                        foreach (var i in list.data)
                        {
                            this.RecommendList.Add(i);
                        }
                        EmptyRecommend = RecommendList.Count == 0;
                        this.NotifyPropertyChanged(o => o.EmptyRecommend);
                        break;
                }
            }
            this.Busy = false;
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                this.NotifyPropertyChanged(p => p.Title);
            }
        }

        public bool EmptyNewest
        {
            get;
            set;
        }

        public bool EmptyTop
        {
            get;
            set;
        }

        public bool EmptyRecommend
        {
            get;
            set;
        }

        public int SelectColorIndex
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Pairs an icon path under /image/color/ with the URL of the matching colour entry from the
    /// first newest page.
    /// </summary>
    public class SelectColor
    {
        public string Image
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }
    }
}
