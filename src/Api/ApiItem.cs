/*
 * Holds one picture entry read from the service, with derived flags for binding and a favourite
 * toggle. The Fav setter calls fav. When the love state is not yet known, fav first fetches the
 * detail URL, copies identifying fields from the parsed copy, and calls itself again so that the
 * OAuth request runs with user.love present. When that request finishes, change notifications for
 * Fav and Loved are raised.
 */
using DorreTor.Module;
using System;
using System.Collections.Generic;

namespace DorreTor.Api {
    public class ApiItem : System.ComponentModel.INotifyPropertyChanged {
        public int group_id { get; set; }
        public string number { get; set; }
        public string detail { get; set; }
        public string dlview { get; set; }
        public ApiImage image { get; set; }
        public ApiShare share { get; set; }
        public ApiItemUser user { get; set; }
        public ApiCounts counts { get; set; }
        public List<ApiClickto> clickto { get; set; }
        /// <summary>
        /// The properties marked like this are derived from other fields and are skipped by
        /// data-contract serialization; IsAd is true only when clickto has at least one entry.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool IsAd { get { return clickto != null && clickto.Count > 0; } }
        public string key { get; set; }
        /// <summary>
        /// vis is true when dlview is null or empty, and hasimage when image is set.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool vis { get { return String.IsNullOrEmpty(this.dlview); } }
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool hasimage { get { return image != null; } }
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool Fav {
            get {
                // Reads true only if the stored love status is set and an OAuth session is
                // available, so it shows false for a signed-out user whatever the stored status.
                return this.user != null && this.user.love != null && this.user.love.status && OAuth.Auth.Current.Available;
            }
            set {
                // Assigning the value it already has does nothing; otherwise fav runs and any
                // non-empty message it reports is shown as a toast.
                if (this.Fav != value) {
                    this.fav((String msg) => {
                        if (!String.IsNullOrEmpty(msg)) {
                            Toast.Show(msg);
                        }
                    });
                }
            }
        }
        public void fav(Action<string> action) {
            if (this.user == null || this.user.love == null) {
                // Without love state the detail URL is fetched first; if the parsed copy also
                // lacks user.love, the chain stops there and action is never called.
                Http.Get(this.detail, (String html) => {
                    ApiItem item = html.Parse<ApiItem>();
                    if (item != null) {
                        this.group_id = item.group_id;
                        this.number = item.number;
                        this.key = item.key;
                        if (this.share == null) {
                            this.share = item.share;
                        }
                        if (item.user != null && item.user.love != null) {
                            this.user = item.user;
                            // The fetched love status is reset to false before the recursive call,
                            // which now takes the else branch because user.love is set.
                            this.user.love.status = false;
                            this.fav(action);
                        }
                    }
                });
            } else {
                OAuth.Auth.Current.Fav(this, (succeed, msg) => {
                    if (action != null) {
                        action(msg);
                    }
                    this.OnPropertyChanged("Fav");
                    this.OnPropertyChanged("Loved");
                });
            }
        }
        [System.Runtime.Serialization.IgnoreDataMember]
        public String Loved {
            get {
                if (this.counts != null) {
                    return this.counts.loved.ToString();
                } else {
                    return String.Empty;
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
