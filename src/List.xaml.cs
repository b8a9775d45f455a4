/*
 * A page that binds to a ListData holding newest, hot and recommended item lists plus tags, and
 * turns clicks in those lists into navigation. Opening it with a url and title starts loading that
 * source. ListData's tags event removes the recommend and category tabs it reports as absent.
 * Selecting an item opens Detail over that tab's list and its source url. Selecting a tag opens a
 * new List for the tag, and changing the color choice restarts loading from the chosen color's
 * url.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using DorreTor.Module;
using DorreTor.Api;
using DorreTor.Data;
namespace DorreTor
{
    /// <summary>
    /// 作品列表
    /// </summary>
    public partial class List : CustomPage
    {
        protected ListData data { get; set; }

        public List()
        {
            InitializeComponent();
            data = new ListData();
            data.TagsTabEvent += new ListData.TagsTabDelegate(data_TagsTabEvent);
            this.DataContext = data;
        }
        protected override void Destory()
        {
            data.Destroy();
        }
        public List(string url, string title) : this()
        {
            data.Title = title;
            // Chains to the parameterless constructor, so data exists and is the DataContext
            // before it is given a title and a url to load.
            data.start(url);
        }

        /// <summary>
        /// 最热 and 推荐 ask for their first page when shown while still empty; the end of each
        /// list asks for the pages after it. The inner lists raise the same routed event, so only
        /// the tab control's own changes count.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != tabControl) return;
            if (tabHot.IsSelected && data.HotList.Count == 0) data.request(ListData.TRequestType.KHot);
            if (tabRecommend.IsSelected && data.RecommendList.Count == 0) data.request(ListData.TRequestType.KRecommend);
        }

        void data_TagsTabEvent(bool recommend, bool category)
        {
            // A false flag removes the tab item from the control; a true flag leaves it in place.
            if (category == false) tabControl.Items.Remove(tabCategory);
            if (recommend == false) tabControl.Items.Remove(tabRecommend);
        }

        private void tagList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            ApiTag item = list.SelectedItem as ApiTag;
            App.NavigationWindow.Navigate(new List(item.url, item.name));
            // Resetting to -1 lets the same tag be picked again; the event this raises stops at
            // the -1 check.
            list.SelectedIndex = -1;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }

        private void newestList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            ApiItem item = list.SelectedItem as ApiItem;
            // Detail receives the whole newest list and its source url along with the chosen item.
            App.NavigationWindow.Navigate(new Detail(data.NewestList, item,data.newestUrl));
            list.SelectedIndex = -1;
        }

        private void hotList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            ApiItem item = list.SelectedItem as ApiItem;
            App.NavigationWindow.Navigate(new Detail(data.HotList, item,data.hotUrl));
            list.SelectedIndex = -1;
        }

        private void recommendList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;

            ApiItem item = list.SelectedItem as ApiItem;
            App.NavigationWindow.Navigate(new Detail(data.RecommendList, item,data.recommendUrl));
            list.SelectedIndex = -1;
        }

        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedIndex == -1) return;
            SelectColor item = list.SelectedItem as SelectColor;
            // A selection with no removed item, as when a color is first chosen from none, does
            // not reload; only switching from one color to another calls start.
            if (e.RemovedItems.Count > 0)
            {
                data.start(item.Url);
            }
        }
    }
}
