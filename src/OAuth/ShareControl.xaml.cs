using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor.OAuth
{
    /// <summary>
    /// Popup that shares one picture through one SendMethod: the user writes the text, and the
    /// picture's share link and image go with it.
    /// </summary>
    public partial class ShareControl : UserControl
    {
        private SendMethod mMethod;
        private ApiItem mItem;

        public ShareControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// methodKey is a key of Auth's methods, such as "weibo-add_share". An item without share
        /// data gets it from its detail first; sending stays off until it is there.
        /// </summary>
        public void Reset(string methodKey, ApiItem item)
        {
            mMethod = Auth.Current.Get(methodKey);
            mItem = item;
            txContent.Text = string.Empty;
            btnSend.IsEnabled = false;
            if (mMethod != null)
            {
                WindowTitle.Text = mMethod.name;
            }

            if (item.share == null)
            {
                Http.Get(item.detail, (html) =>
                {
                    ApiDetail result = JsonParser.Parse<ApiDetail>(html);
                    if (result != null)
                    {
                        item.share = result.share;
                    }
                    ShowShare();
                });
            }
            else
            {
                ShowShare();
            }
        }

        private void ShowShare()
        {
            if (mMethod == null || mItem.share == null)
            {
                Toast.Show("获取分享信息失败");
                return;
            }
            // The sender decides how many words fit beside the link.
            txContent.MaxLength = mMethod.source.SumMaxWordWithUrl(mItem.share.url);
            if (!string.IsNullOrEmpty(mItem.share.pic))
            {
                image.Source = new BitmapImage(new Uri(mItem.share.pic));
            }
            btnSend.IsEnabled = true;
        }

        /// <summary>
        /// An account that is no longer bound, or whose sign-in expired, is sent to the binding
        /// page (the method's oauth_url) instead. Any other failure leaves the popup open to retry.
        /// </summary>
        private void Send(object sender, RoutedEventArgs e)
        {
            if (!mMethod.source.available())
            {
                Rebind();
                return;
            }

            btnSend.IsEnabled = false;
            Action<IResult> action = (result) =>
            {
                if (result != null && result.isSucceeded())
                {
                    Toast.Show("分享成功");
                    App.Root.PopupCancel(this);
                }
                else if (result != null && result.isTokenExpire())
                {
                    Rebind();
                }
                else
                {
                    string msg = result != null ? result.message() : null;
                    Toast.Show(string.IsNullOrEmpty(msg) ? "分享失败" : msg);
                    btnSend.IsEnabled = true;
                }
            };
            mMethod.method.Invoke(mMethod.source, new object[] { mItem.share.pic, mItem.share.url, txContent.Text, action });
        }

        private void Rebind()
        {
            Toast.Show("授权已失效，请重新授权");
            App.Root.PopupCancel(this);
            Auth.Current.login(App.Root, mMethod.oauth_url);
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
    }
}
