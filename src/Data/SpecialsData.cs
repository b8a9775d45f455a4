/*
 * Loads a paged list of items for one special collection. request fetches a page, fills the header
 * properties, appends the page's items to Data and stores the next-page link in baseUrl.
 * ScrollCommand calls request again with that link when the view scrolls, and both paths skip work
 * while Busy is set, so only one page is in flight at a time. The link list in Ad is built once,
 * from the first page that parses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using DorreTor.Module;
using System.Management;
using DorreTor.Api;

namespace DorreTor.Data
{
   public   class SpecialsData:NotifyBaseClass
    {
       /// <summary>
       /// Link to the next page; it becomes null once a page arrives without a link, which stops
       /// ScrollCommand from loading more.
       /// </summary>
       string baseUrl;
       public SpecialsData() {
           this.Data = new ObservableCollection<ApiItem>();
           ScrollCommand = new ScrollViewerMonitor.DelegateCommand(obj => {
               if (Busy)
                   return;
               if (string.IsNullOrEmpty(baseUrl))
                   return;
               this.request(baseUrl);
           });
       }

       /// <summary>
       /// Empties the loaded items only; baseUrl, Ad and the header fields keep their values.
       /// </summary>
       public void Destroy() {
           this.Data.Clear();
       }

       public IList<ApiItem> Data {
           get;
           set;
       }

       public ScrollViewerMonitor.DelegateCommand ScrollCommand {
           get;
           set;
       }

       #region main
        /// <summary>
        /// Writing this field directly skips the notification raised by Image; title and
        /// description behave the same way.
        /// </summary>
        public string image;
        public string Image {
            set {
                image = value;
                this.NotifyPropertyChanged(p => p.Image);
            }
            get {
                return image;
            }
        }

        public string title;
        public string Title {
            set {
                title = value;
                this.NotifyPropertyChanged(p => p.Title);
            }
            get {
                return title;
            }
        }

        public string description;
        public string Description {
            set {
                description = value;
                this.NotifyPropertyChanged(p => p.Description);
            }
            get {
                return description;
            }
        }

       #endregion

       #region 方法
       /// <summary>
       /// Returns at once for an empty url or while a request is pending. Busy is cleared and act
       /// is invoked after every response, including one that fails to parse, and a failed parse
       /// leaves Data and baseUrl unchanged.
       /// </summary>
       public void request(string url, Action act=null) {
           if (string.IsNullOrEmpty(url))
               return;
           if (Busy)
               return;
           Busy = true;
           Http.Get(url, (json) => {
               ApiList item = JsonParser.Parse<ApiList>(json);
               if (item != null) {
                   Title = item.name;
                   Description = item.description;
                   Image = item.image;
                   foreach (var o in item.data) {
                       Data.Add(o);
                   }
                   // Ad is created only on the first parsed page, so later pages never rebuild it.
                   if (Ad == null) {
                       Ad = new List<AdData>();
                       RequestAd(item);
                   }
                   if (item.link != null) {
                       baseUrl = item.link.next;
                   } else {
                       baseUrl = null;
                   }
               }
               Busy = false;
               if (act!=null) {
                   act();
               }
           });
       }
       #endregion

       #region Ad
       public IList<AdData> Ad {
           get;
           set;
       }

       /// <summary>
       /// Turns each clickto entry into link entries: a Store page link built from windows_store, a
       /// browser link from windows_app, then one entry per url. Returns true when at least one
       /// entry was added.
       /// </summary>
       private bool RequestAd(ApiList item) {
           Ad.Clear();
           if (item.clickto != null) {
               foreach (var o in item.clickto) {
                   if (o.apps != null) {
                       if (!string.IsNullOrEmpty(o.apps.windows_store)) {
                           // The ms-windows-store:PDP?PFN= form opens the Store product page for a
                           // package family name.
                           Ad.Add(new AdData {
                               Name = string.Format("在应用商店中查看{0}", o.apps.name),
                               Analyze = o.analyze,
                               Key = "windows_store",
                               Link = string.Format("ms-windows-store:PDP?PFN={0}", o.apps.windows_store)
                           });
                       }
                       if (!string.IsNullOrEmpty(o.apps.windows_app)) {
                           Ad.Add(new AdData {
                               Name = string.Format("在浏览器中查看{0}", o.apps.name),
                               Analyze = o.analyze,
                               Key = "windows_app",
                               Link = o.apps.windows_app
                           });
                       }
                   }
                   if (o.urls != null) {
                       foreach(var ou in o.urls) {
                           Ad.Add(new AdData{
                               Name = ou.name,
                               Analyze = o.analyze,
                               Key = ou.key,
                               Link= ou.link
                           });
                       }
                   }
               }
           }
           return Ad.Count > 0;
       }

       #endregion
   }

}
