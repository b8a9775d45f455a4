/*
 * Login and account popup that hosts a Windows Forms WebBrowser once the opening storyboard
 * completes. Before the first navigation the stored lwc cookie is written to the WinINet cookie
 * store, which the browser control reads. ScriptNotify is exposed to the page script, which can
 * show dialogs, close the popup, pass login JSON to Auth.Current.update and run HTTP requests
 * whose results go back to a named script function.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DorreTor.Module;
using WebBrowser = System.Windows.Forms.WebBrowser;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;

namespace DorreTor.OAuth
{
    public partial class LoginWindow : UserControl
    {
        private WebBrowser Web;
        private string mNavigateUrl; 

        public LoginWindow(string navigate)
        {
            InitializeComponent();

            mNavigateUrl = navigate;
        }

        private void Web_DocumentTitleChanged(object sender, EventArgs e)
        {
            WindowTitle.Text = Web.DocumentTitle ?? "爱壁纸HD";
        }

        private void Web_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Only a case-insensitive exact match of that pseudo-URL is cancelled; every other
            // navigation proceeds.
            e.Cancel = string.Compare(e.Url.OriginalString, "javascript:void(0);", true) == 0;
        }

        /// <summary>
        /// With no URL given, a signed-in user is sent to the account page and anyone else to the
        /// login page.
        /// </summary>
        private string GetUrl(string url) {
            if (string.IsNullOrEmpty(url)) {
                if (Auth.Current.Available) {
                    url = App.CurrentApp.Api.user.account;
                }
                else {
                    url = App.CurrentApp.Api.user.login;
                }
            }

            if (Auth.Current.Available) {
                ScriptNotify.InternetSetCookie(Http.Host.AbsoluteUri, null, string.Format("lwc={0}", Auth.Current.Cookie, "service.example"));
            }

            return url;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }

        private void Refresh(object sender, RoutedEventArgs e)
        {
            Web.Refresh(WebBrowserRefreshOption.Completely);
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            // The browser is created only after the animation finishes, then hosted in a
            // WindowsFormsHost inside WebRoot.
            WindowsFormsHost host = new WindowsFormsHost();
            Web = new WebBrowser();
            host.Child = Web;
            WebRoot.Children.Add(host);

            Web.Navigating += Web_Navigating;
            Web.DocumentTitleChanged += Web_DocumentTitleChanged;

            Web.IsWebBrowserContextMenuEnabled = false;
            Web.ScriptErrorsSuppressed = true;

            // Makes this object's public members callable from page script through
            // window.external.
            Web.ObjectForScripting = new ScriptNotify(Web, this);
            Web.Navigate(new Uri(GetUrl(mNavigateUrl)));
        }
    }
   

    [ComVisible(true)]
    public class ScriptNotify {
        public WebBrowser mWeb;
        public UserControl mWindow;

        public ScriptNotify(WebBrowser web, UserControl window) {
            mWeb = web;
            mWindow = window;
        }

        #region JS->C#
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string url, string name, string data);

        public bool confirm(string message)
        {
            return MessageBox.Show(message, "爱壁纸HD", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        public void alert(string message)
        {
            MessageBox.Show(message, "爱壁纸HD");
        }

        public void back() {
            App.Root.PopupCancel(mWindow);
        }

        /// <summary>
        /// Auth.Current.update raises Login and saves the user; isback decides whether the popup
        /// also closes.
        /// </summary>
        public void login_succeeded(string json, bool isback) {
            Auth.Current.update(json);
            if (isback) {
                App.Root.PopupCancel(mWindow);
            }
        }

        public void login_failed() {
            App.Root.PopupCancel(mWindow);
        }

        public void toast(string message) {
            Toast.Show("爱壁纸HD", message);
        }

        /// <summary>
        /// The response text is passed as the single argument to the script function named by
        /// action; any failure of that call is ignored.
        /// </summary>
        public void http_get(string url, string action) {
            Http.Get(url, delegate(string html) {
                try {
                    mWeb.Document.InvokeScript(action, new object[] { html });
                }
                catch { }
            });
        }

        public void http_post(string url, string data, string action) {
            Http.Post(url, data, delegate(string html) {
                try {
                    mWeb.Document.InvokeScript(action, new object[] { html });
                }
                catch { }
            });
        }
        #endregion JS->C#

        #region C#->JS
        public void remove_all_cookie()
        {
        }

        public int get_version() {
            return App.versionCode;
        }

        public string get_channel() {
            return Common.GetChannel();
        }

        public string get_resolution() {
            // Width and height are truncated to integers, so 1920.7 becomes 1920, then encoded as
            // JSON with width and height fields.
            var display = Common.GetDisplaySize();
            var size = new ScreenSize(display.Width, display.Height);

            return JsonParser.Encode(size);
        }

        public string get_client_id(){
            return App.clientId;
        }

        #endregion C#->JS

        public class ScreenSize {
            /// <summary>
            /// DataContractJsonSerializer writes only types with a parameterless constructor.
            /// </summary>
            public ScreenSize() {
            }

            public ScreenSize(double w, double h) {
                width = (int)w;
                height = (int)h;
            }

            public int width { get; set; }
            public int height { get; set; }
        }
    }
}
