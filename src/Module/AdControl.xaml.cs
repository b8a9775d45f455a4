using DorreTor.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.Module
{
    /// <summary>
    /// Ad links shown over a page. The page fills AdData from its AdShowing handler; picking a
    /// link opens it and reports the click.
    /// </summary>
    public partial class AdControl : UserControl
    {
        /// <summary>
        /// Returns true when the handler has filled AdData and the list should be shown.
        /// </summary>
        public delegate bool AdShowingDelegate(AdControl sender);

        public event AdShowingDelegate AdShowing;

        public IList<AdData> AdData { get; private set; }

        public AdControl()
        {
            InitializeComponent();

            AdData = new ObservableCollection<AdData>();
            adList.ItemsSource = AdData;
        }

        /// <summary>
        /// Asks the page for the current ads. The list is shown only when the handler returns
        /// true; with no handler, or false, it is hidden.
        /// </summary>
        public void AdReset()
        {
            if (AdShowing != null && AdShowing(this))
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                AdHide();
            }
        }

        public void AdHide()
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// As DetailInfo does: the link opens only if it is a web or app link, and the click key
        /// is posted to Analyze either way. The -1 reset lets the same link be picked again.
        /// </summary>
        private void adList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (adList.SelectedIndex == -1)
            {
                return;
            }
            AdData ad = adList.SelectedItem as AdData;

            if (DetailInfo.IsWebOrAppLink(ad.Link))
            {
                System.Diagnostics.Process.Start(ad.Link);
            }

            adList.SelectedIndex = -1;

            IDictionary<string, string> post = new Dictionary<string, string>();
            post["key"] = ad.Key;

            Http.Post(ad.Analyze, post, (r) => { });
        }
    }
}
