/*
 * Popup control that shows a FAQ web page once its opening storyboard ends, and closes itself
 * through App.Root.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    public partial class FaqWindow : UserControl
    {
        public FaqWindow()
        {
            InitializeComponent();
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            Web.Visibility = Visibility.Visible;
            // The page address carries the app version, the API version code and the channel id as
            // query values.
            var url = string.Format("http://www.wallpaper-faq.example/windows-faq.html?version={0}&version_code={1}&channel_id={2}",AssemblyInfomation.Version, AssemblyInfomation.Config.api.version_code, Common.GetChannel());
            Web.Navigate(new Uri(url, UriKind.Absolute));
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
    }
}
