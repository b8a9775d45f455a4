/*
 * Download list page. Its DownloaderData is the binding context: it is loaded when the page is
 * shown and unloaded when the page goes away. Each row's cancel button passes the HttpOperation
 * bound to that row to the shared HttpDownloader.
 */
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    /// <summary>
    /// Downloader.xaml 的交互逻辑
    /// </summary>
    public partial class Downloader : CustomPage
    {
        private DownloaderData Data { get; set; }

        public Downloader()
        {
            InitializeComponent();
            Data = new DownloaderData();
            this.DataContext = Data;
            this.Loaded += Downloader_Loaded;
            this.Unloaded += Downloader_Unloaded;
        }

        void Downloader_Unloaded(object sender, RoutedEventArgs e)
        {
            Data.Unload();
        }

        void Downloader_Loaded(object sender, RoutedEventArgs e)
        {
            Data.Load();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // The as cast gives null when the clicked element's context is not an HttpOperation.
            HttpDownloader.Current.Cancel(((FrameworkElement)sender).DataContext as HttpOperation);
        }
    }
}
