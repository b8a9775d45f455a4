/*
 * Holds the signed-in user's session in one lazily created shared instance. The constructor loads
 * saved user JSON from settings through update. update stores the user, derives the escaped lwc
 * cookie value, rebuilds the per-service share methods, raises Login and saves the JSON back.
 * update and logout both raise Login, so pages subscribe to it to react to sign-in and sign-out.
 * Fav and Share act on an ApiItem only while a user is present; otherwise they lead to the login
 * popup. The Cookie value reaches requests through GetCookieContainer or AddCookieToUrl.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;

namespace DorreTor.OAuth
{
    public class Auth
    {
        public class LoginEventArgs : EventArgs
        {
            public enum LoginStatus
            {
                Login,
                Logout
            }

            public Auth.LoginEventArgs.LoginStatus Status { get; set; }

            /// <summary>
            /// Defaults to Logout, so logout raises the event with a bare instance while update
            /// sets Login explicitly.
            /// </summary>
            public LoginEventArgs()
            {
                this.Status = Auth.LoginEventArgs.LoginStatus.Logout;
            }
        }

        public delegate void LoginDelegate(Auth sender, Auth.LoginEventArgs args);

        private const string CONFIG_FILE = "oauth.config";

        private static Auth mCurrent;

        /// <summary>
        /// Read-once flag, set after a successful favourite change and cleared by the first read of
        /// RequestRefrash.
        /// </summary>
        private bool requestRefrash;

        private ContextMenu ShareMenu;

        public UserData oAuth { get; set; }

        public event Auth.LoginDelegate Login;

        public Dictionary<string, ISend> Senders = new Dictionary<string, ISend>();

        /// <summary>
        /// Keyed "source-call", for example the source tencent with a share call named X gives
        /// "tencent-X"; filled only by updateMethod.
        /// </summary>
        private Dictionary<string, SendMethod> methods = new Dictionary<string, SendMethod>();

        /// <summary>
        /// Items with a favourite request in flight, keyed by item.key.
        /// </summary>
        private Dictionary<string, ApiItem> FavQueue = new Dictionary<string, ApiItem>();

        public Auth()
        {
            // The container starts with an empty lwc cookie for the service host;
            // GetCookieContainer overwrites it once a Cookie exists.
            CookieJar = new CookieContainer();
            CookieJar.Add(Module.Http.Host, new Cookie("lwc", string.Empty));
            Senders.Add("tencent", new QQ());
            Senders.Add("weibo", new Sina());
            
            // Runs inside the constructor, so a Login raised here reaches no handler, because
            // nothing can have subscribed yet.
            LoadFromFile();
        }

        public static Auth Current
        {
            get
            {
                if (mCurrent == null) {
                    mCurrent = new Auth();
                }

                return mCurrent;
            }
        }

        public void InitFromUrl() {
            if (App.CurrentApp.Api != null && !string.IsNullOrEmpty(Cookie)) {
                var url = App.CurrentApp.Api.user.init;
                Module.Http.Get(url, (html) => update(html));
            }
        }

        public void LoadFromFile()
        {
            var json = Module.Settings.Get<string>("config.oauth", null);
            update(json);
        }

        /// <summary>
        /// Acts on user_id: a positive id signs the user in, -1 signs them out, and any other
        /// value, or a parse that yields null, leaves the state unchanged.
        /// </summary>
        public void update(string json) {
            var response = Module.JsonParser.Parse<UserData>(json);
            if (response != null) {
                if (response.user_id > 0) {
                    this.oAuth = response;

                    makeCookieStore(oAuth);

                    // Every sender is cleared first, so a service missing from the new oauth list
                    // keeps no stale credentials; updateMethod then sets the listed ones again.
                    foreach (var pair in Senders) {
                        pair.Value.setOAuth(null);
                    }

                    updateMethod();

                    if (Login != null) {
                        Login(this, new LoginEventArgs() {
                            Status = LoginEventArgs.LoginStatus.Login
                        });
                    }

                    // Re-encodes the parsed object rather than saving the raw json, and
                    // LoadFromFile reads it back at the next start.
                    Module.Settings.Set("config.oauth", Module.JsonParser.Encode(response));
                }
                else if (response.user_id == -1) {
                    logout();
                }
            }
        }

        public bool Available {
            get { return this.oAuth != null; }
        }

        public bool IsVip {
            get { return Current.Available && Current.oAuth.is_vip; }
        }

        public SendMethod Get(string key)
        {
            if (this.methods.ContainsKey(key)) {
                return this.methods[key];
            }

            return null;
        }
        
        /// <summary>
        /// If the user has no oauth list, the return comes before Clear, so the previous methods
        /// and menu stay as they were.
        /// </summary>
        private void updateMethod() {
            if (!Available) {
                return;
            }

            if (this.oAuth.oauth == null) {
                return;
            }

            this.methods.Clear();
            // The share menu is built from methods, so it is built again on the next share.
            ShareMenu = null;

            foreach (var oauth in this.oAuth.oauth) {
                if (this.Senders.ContainsKey(oauth.source)) {
                    // The try sits inside the loop, so an exception skips only the remaining
                    // shares of this source. One example is Add meeting a duplicate key. setOAuth
                    // has already run for it, and the other sources still run.
                    try {
                        var item = this.Senders[oauth.source];
                        item.setOAuth(oauth);

                        foreach(var share in oauth.share) {
                            // GetMethod returns null when the sender has no public method named
                            // share.call with this four-parameter signature, so m.method can be
                            // null.
                            MethodInfo method = item.GetType().GetMethod(share.call, new Type[] {
                                typeof (string),
                                typeof (string),
                                typeof (string),
                                typeof (Action<IResult>)
                            });

                            SendMethod m = new SendMethod();
                            m.source = item;
                            m.method = method;
                            m.id = share.id;
                            m.name = share.name;
                            m.oauth_url = oauth.oauth_url;

                            this.methods.Add(string.Format("{0}-{1}", oauth.source, share.call), m);
                        }
                    } catch { }
                }
            }
        }



        public void login(FrameworkElement root, string navigate = null) {
           
            // The popup is sized at 1/1.2 of the root, so a root 1200 wide gives a popup 1000
            // wide.
            var popup = new LoginWindow(navigate) {
                Width = App.Root.ActualWidth / 1.2f,
                Height = App.Root.ActualHeight / 1.2f
            };

            App.Root.Popup(popup);
        }

        public void logout() {
            this.oAuth = null;
            clearCookies();

            foreach (var pair in this.Senders) {
                pair.Value.setOAuth(null);
            }

            if (Login != null) {
                Login(this, new LoginEventArgs());
            }
            
            try {
                Module.Settings.Clear("config.oauth");
            } catch{}
        }

        public bool RequestRefrash {
            get {
                if (requestRefrash) {
                    requestRefrash = false;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Each early exit reports false with an empty message. When no user is present, the login
        /// popup opens only if the user answers Yes.
        /// </summary>
        public void Fav(ApiItem item, Action<bool, string> action) {
            if (!Available) {
                if (MessageBox.Show("您需要登录才能进行此操作。", "爱壁纸HD", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    login(App.Root);
                }

                action(false, string.Empty);

                return;
            }

            if (item.user == null) {
                action(false, string.Empty);
                return;
            }

            if (FavQueue.ContainsKey(item.key)) {
                action(false, string.Empty);
                return;
            }

            var data = new Dictionary<string, string>();
            data.Add("user_id", this.oAuth.user_id.ToString());
            data.Add("group_id", item.group_id.ToString());

            // A favourite that is already set posts to the remove URL, otherwise to the create
            // URL, with the user and group ids as form data.
            string url = item.user.love.create;
            if (item.Fav) {
                url = item.user.love.remove;
            }

            // Queued while the request runs, so a second tap on the same item sends nothing.
            FavQueue[item.key] = item;
            Module.Http.Post(url, data, (json) => {
                // Removed first, so the item can be favourited again whatever the response.
                FavQueue.Remove(item.key);
                string msg = string.Empty;
                bool isLoved = false;

                var value = Module.JsonParser.Parse<ApiResult>(json);
                if (value != null) {
                    if (value.state > 0) {
                        requestRefrash = true;

                        // On success the local status is flipped rather than read from the
                        // response. isLoved reports true only when the new status is loved; the
                        // server count replaces counts.loved.
                        item.user.love.status = !item.user.love.status;
                        if (item.counts == null) item.counts = new ApiCounts();
                        item.counts.loved = value.count.ToString();

                        if (item.user.love.status) {
                            isLoved = true;
                            msg = "添加收藏成功";
                        }
                        else {
                            msg = "取消收藏成功";
                        }
                    }
                    else if (value.info != null) { msg = value.info; }
                    else { msg = "操作失败"; }
                }
                else {
                    msg = "操作失败";
                }

                action(isLoved, msg);
            });
        }

        public void Share(FrameworkElement element, ApiItem item) {

            if (Available) {
                if (methods.Count > 0) {
                    // The menu is built once and reused until updateMethod clears it, and Tag
                    // carries the item the current click applies to.
                    if (ShareMenu == null) {
                        ShareMenu = new ContextMenu();
                        
                        foreach (var method in methods) {
                            MenuItem menu = new MenuItem();
                            menu.Header = method.Value.name;

                            menu.Click += delegate(object s, RoutedEventArgs e) {
                                var popup = new ShareControl() {
                                    Width = App.Root.ActualWidth / 1.5,
                                    Height = App.Root.ActualHeight / 1.5
                                };
                                popup.Reset(method.Key, (ApiItem)ShareMenu.Tag);
                                App.Root.Popup(popup);
                            };

                            ShareMenu.Items.Add(menu);
                            ShareMenu.Items.Add(new Separator());
                        }

                        // A separator is added after every item, so the trailing one is removed:
                        // two methods give item, separator, item. methods.Count > 0 ensures there
                        // is one to remove.
                        ShareMenu.Items.RemoveAt(ShareMenu.Items.Count - 1);
                    }

                    ShareMenu.Tag = item;
                    ShareMenu.IsOpen = true;
                }
            }
            else {
                login(App.Root);
            }
        }

        

        public CookieContainer GetCookieContainer(string url) {
            Uri u = new Uri(url);
            // Only the service host and its subdomains get the login cookie.
            string host = Module.Http.Host.Host;
            // The leading dot keeps lookalike hosts out. With service host h, a URL on h or on
            // sub.h gets the cookie, but one on xh does not.
            if (u.Host.Equals(host, StringComparison.OrdinalIgnoreCase) || u.Host.EndsWith("." + host, StringComparison.OrdinalIgnoreCase)) {
                // The cookie is set on the scheme and host root so every path on that host gets
                // it. The same shared container is returned for any URL.
                CookieJar.SetCookies(new Uri(string.Format("{0}://{1}", u.Scheme, u.Host)), string.Format("lwc={0}", Cookie));
            }

            return CookieJar;
        }

        private CookieContainer CookieJar { get; set; }
        public string Cookie { get; set; }

        public void makeCookieStore(UserData oAuth) {
            if (!string.IsNullOrEmpty(oAuth.cookie)) {
                // Escaped so it can be placed directly in a query string or cookie header; an
                // empty user cookie leaves the previous value in place.
                Cookie = Uri.EscapeDataString(oAuth.cookie);
            }
        }

        public void clearCookies() {
            Cookie = string.Empty;
        }

        /// <summary>
        /// Example: with query "?a=1&amp;lwc=x&amp;b", the leading "?" is cut, the old lwc is
        /// dropped, b becomes "b=", and the result ends "a=1&amp;b=&amp;lwc=" followed by Cookie.
        /// </summary>
        public string AddCookieToUrl(string url) {
            if (string.IsNullOrEmpty(Cookie)) {
                return url;
            }

            UriBuilder builder = new UriBuilder(url);
            
            string query = builder.Query;
            if (!string.IsNullOrEmpty(query)) {
                query = query.Substring(1);
            }

            string[] queryArray = query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            // A list of pairs, so a parameter that repeats keeps each value; any lwc is replaced.
            var dict = queryArray.Select(q => { return q.Split('=');})
                .Where(k => k[0] != "lwc")
                .Select(k => new KeyValuePair<string, string>(k[0], k.Length > 1 ? k[1] : string.Empty)).ToList();

            
            dict.Add(new KeyValuePair<string, string>("lwc", Cookie));

            var values = dict.Select(kv => { return string.Format("{0}={1}", kv.Key, kv.Value); });
            builder.Query = string.Join("&", values.ToArray());

            return builder.ToString();
        }
    }
}
