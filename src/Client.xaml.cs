/*
 * Page listing client downloads for other platforms, using itself as its binding source so the
 * XAML can read IsWin8. Each platform button hands a web address or a store protocol address to
 * the shell, which opens it in the registered handler. The back button returns through the page's
 * navigation history.
 */
using System;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// 关于客户端
    /// </summary>
    public partial class Client :CustomPage
    {
        public Client()
        {
            InitializeComponent();
            // Bindings in the page's XAML resolve against this instance, which is how IsWin8
            // reaches the view.
            this.DataContext = this;
        }

        public bool IsWin8
        {
            get
            {
                // Windows 8 reports version 6.2, so this is true for 6.2, 6.3 and any later version.
                Version os = Environment.OSVersion.Version;
                // For example, Windows 7 reports 6.1, so the result is false, while 10.0 gives
                // true through the major-version check.
                return os.Major > 6 || (os.Major == 6 && os.Minor >= 2);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // This relies on the page having been reached by navigation so that a back entry
            // exists.
            NavigationService.GoBack();
        }

        private void Android(object sender, RoutedEventArgs e)
        {
            // Process.Start with an address lets the shell open it in the default browser. The
            // other platform buttons work the same way.
            Process.Start("http://www.selrovio.com/android.html");
        }

        private void IPhone(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.selrovio.com/iphone.html");
        }

        private void IPad(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.selrovio.com/ipad.html");
        }

        private void Wp7(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.selrovio.com/wp.html");
        }

        private void Wp8(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.selrovio.com/wp8.html");
        }

        private void Win8(object sender, RoutedEventArgs e)
        {
            // With no format arguments, string.Format returns the text unchanged. The store
            // protocol address is opened by the shell like the web links.
            Process.Start(string.Format("ms-windows-store:PDP?PFN=YOUR_PACKAGE_FAMILY_NAME"));
        }
    }
}
