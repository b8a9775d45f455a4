using System;
using System.Windows;
using System.Windows.Controls;
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// The pictures under one tag, paged as the list scrolls, with the list's ads above it.
    /// </summary>
    public partial class Search : CustomPage
    {
        string mUrl;

        private SearchData Data { get; set; }
        private AdControl AdCtrl { get; set; }

        /// <summary>
        /// The title shows until the first page brings the list's own name.
        /// </summary>
        public Search(string url, string title)
        {
            this.InitializeComponent();
            this.Data = new SearchData();
            this.Data.Title = title;
            this.DataContext = this.Data;
            this.mUrl = url;

            this.Loaded += new RoutedEventHandler(Search_Loaded);
            this.Unloaded += new RoutedEventHandler(Search_Unloaded);
        }

        protected override void Destory()
        {
            this.Data.Destroy();
        }

        void Search_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears the shared ad panel, including the AdControl added on load.
            App.Root.AdPanel.Children.Clear();
        }

        private void Search_Loaded(object sender, RoutedEventArgs a)
        {
            // Returning to the page puts back the ad control that Unloaded took off the shared
            // panel, rather than adding another.
            if (this.AdCtrl != null)
            {
                App.Root.AdPanel.Children.Add(this.AdCtrl);
                return;
            }

            this.AdCtrl = new AdControl();
            this.AdCtrl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            this.AdCtrl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            this.AdCtrl.Margin = new Thickness(150, 0, 150, 0);

            App.Root.AdPanel.Children.Add(this.AdCtrl);

            this.AdCtrl.Loaded += (s, e) =>
            {
                // The ad stays hidden until the list data arrives, and it is reset only when ads
                // came back. Once a page has come, a later load only shows its ads again.
                this.AdCtrl.AdHide();
                if (Data.Ad != null)
                {
                    this.AdCtrl.AdReset();
                    return;
                }

                Data.request(mUrl, () =>
                {
                    if (Data.Ad != null && Data.Ad.Count > 0)
                    {
                        this.AdCtrl.AdReset();
                    }
                });

                // Returning false suppresses the ad when no ad data exists.
                this.AdCtrl.AdShowing += (adc) =>
                {
                    if (Data.Ad != null && Data.Ad.Count > 0)
                    {
                        adc.AdData.Clear();
                        foreach (var o in Data.Ad)
                        {
                            adc.AdData.Add(o);
                        }

                        return true;
                    }

                    return false;
                };
            };
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the index at the end re-raises this event; this guard ends that pass.
            if (listbox.SelectedIndex == -1) return;

            var o = listbox.SelectedItem as ApiItem;

            App.NavigationWindow.Navigate(new Detail(Data.Data, o));

            listbox.SelectedIndex = -1;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }
    }
}
