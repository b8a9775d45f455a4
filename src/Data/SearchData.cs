/*
 * Backs one paged list of items: request fetches a page through Http.Get, appends its items to
 * Data, takes Title from the reply and stores the next-page link in baseUrl, which ScrollCommand
 * then loads. On the first page that parses it also builds the Ad list of store, browser and other
 * links from the reply's clickto entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorreTor.Api;

namespace DorreTor.Data
{
    public class SearchData : Data.NotifyBaseClass
    {
        private string baseUrl;

        private string title;

        public SearchData()
        {
            Data = new ObservableCollection<ApiItem>();
            ScrollCommand = new ScrollViewerMonitor.DelegateCommand(obj =>
            {
                // Scrolling loads the next page only while idle and while a next link exists; the
                // empty link stored after the last page ends the paging.
                if (Busy) return;
                if (string.IsNullOrEmpty(baseUrl)) return;
                request(baseUrl, null);
            });
        }

        /// <summary>
        /// Only the items are cleared; baseUrl, Title and Ad keep their values.
        /// </summary>
        public void Destroy()
        {
            Data.Clear();
        }

        /// <summary>
        /// Unlike ScrollCommand, request does not test Busy before starting; act runs after Busy is
        /// cleared, whether or not the reply parsed.
        /// </summary>
        public void request(string url, Action act = null)
        {
            Busy = true;
            Module.Http.Get(url, json =>
            {
                var api = Module.JsonParser.Parse<ApiList>(json);
                if (api != null)
                {
                    Title = api.name;
                    foreach (var item in api.data) Data.Add(item);
                    baseUrl = api.link != null ? api.link.next : string.Empty;
                    // Ad is built only once, from the first page that parses; later pages leave it
                    // as it is.
                    if (Ad == null)
                    {
                        Ad = new List<AdData>();
                        RequestAd(api);
                    }
                }
                Busy = false;
                if (act != null) act();
            });
        }

        public string Title { get { return title; } set { title = value; this.NotifyPropertyChanged(p => p.Title); } }

        public IList<ApiItem> Data { get; set; }

        public IList<AdData> Ad { get; set; }

        public ScrollViewerMonitor.DelegateCommand ScrollCommand { get; set; }

        /// <summary>
        /// Each clickto with apps yields up to two links, a store product page built from the
        /// package family name and a browser link, followed by one entry per url; a clickto with
        /// both app fields and two urls adds four entries, all carrying its analyze value. Returns
        /// whether anything was added.
        /// </summary>
        private bool RequestAd(ApiList item)
        {
            Ad.Clear();
            if (item.clickto != null)
            {
                foreach (var clickto in item.clickto)
                {
                    if (clickto.apps != null)
                    {
                        if (!string.IsNullOrEmpty(clickto.apps.windows_store))
                        {
                            Ad.Add(new AdData
                            {
                                Name = string.Format("在应用商店中查看{0}", clickto.apps.name),
                                Analyze = clickto.analyze,
                                Key = "windows_store",
                                Link = string.Format("ms-windows-store:PDP?PFN={0}", clickto.apps.windows_store)
                            });
                        }
                        if (!string.IsNullOrEmpty(clickto.apps.windows_app))
                        {
                            Ad.Add(new AdData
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
                            Ad.Add(new AdData { Name = url.name, Analyze = clickto.analyze, Key = url.key, Link = url.link });
                    }
                }
            }
            return Ad.Count > 0;
        }
    }
}
