/*
 * Pop-up listing details of one picture, driven by an InfoData set through Info. Picking a tag
 * goes to the search page and closes the pop-up; picking an ad opens its link and posts its key to
 * the ad's analyze URL.
 */
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Collections.Generic;

namespace DorreTor
{
    /// <summary>
    /// DetailInfo.xaml 的交互逻辑
    /// </summary>
    public partial class DetailInfo : UserControl
    {

        public static DependencyProperty InfoProperty = DependencyProperty.RegisterAttached("Info", typeof(InfoData), typeof(DetailInfo), new PropertyMetadata(null, OnInfoChanged));

        public InfoData Info
        {
            get { return (InfoData)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        public static void OnInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DetailInfo ctrl = d as DetailInfo;

            // The XAML binds against the InfoData itself, so each new Info value replaces the
            // DataContext.
            ctrl.DataContext = e.NewValue;
        }

        public DetailInfo()
        {
            InitializeComponent();
        }
        private void Tags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;

            if (lb.SelectedIndex == -1)
            {
                return;
            }
            ApiTag tag = lb.SelectedItem as ApiTag;
            // Navigation goes through the main window, not a page's NavigationService.
            App.NavigationWindow.Navigate(new Search(tag.url, tag.name));
            lb.SelectedIndex = -1;
            App.Root.PopupCancel(this);
        }
        private void Ads_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;

            if (lb.SelectedIndex == -1)
            {
                return;
            }
            AdData ad = lb.SelectedItem as AdData;

            // Only absolute non-file, non-UNC links are opened; the analytics post is sent either
            // way.
            if (IsWebOrAppLink(ad.Link))
            {
                System.Diagnostics.Process.Start( ad.Link);
            }


            // Resetting raises this event again, caught by the -1 check above, and lets the same
            // ad be picked again.
            lb.SelectedIndex = -1;


            IDictionary<string, string> post = new Dictionary<string, string>();
            post["key"] = ad.Key;

            DorreTor.Module.Http.Post(ad.Analyze, post, (r)=>{ });

          
        }

        internal static bool IsWebOrAppLink(string link)
        {
            System.Uri uri;
            return !string.IsNullOrEmpty(link)
                && System.Uri.TryCreate(link, System.UriKind.Absolute, out uri)
                && !uri.IsFile
                && !uri.IsUnc;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }

        private void Copy(object sender, RoutedEventArgs e)
        {
            // The number shown in the info is what lands on the clipboard.
            Clipboard.SetText(this.Info.No);


            MessageBox.Show("已经复制到剪切板了.");
        }
        
    }
}
