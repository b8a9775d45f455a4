/*
 * Pop-up for tagging one picture. TagingData fetches two tag lists for the item; Tagings feeds the
 * list the user picks from and Tageds holds the user's tags. A picked tag fills the text box, and
 * submitting posts the word with the user and group ids, then puts it at the top of Tagings once
 * the reply parses.
 */
using DorreTor.Api;
using DorreTor.Module;
using DorreTor.OAuth;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    /// <summary>
    /// DetailTaging.xaml 的交互逻辑
    /// </summary>
    public partial class DetailTaging : UserControl
    {
        public ApiItem mItem = null;
        public TagingData Data { get; set; }
        public DetailTaging(ApiItem item)
        {
            InitializeComponent();
            this.mItem = item;
            this.Data = new TagingData();
            this.DataContext = this.Data;
            this.Loaded += DetailTaging_Loaded;
        }

        void DetailTaging_Loaded(object sender, RoutedEventArgs e)
        {
            this.Data.Request(this.mItem);
        }

        private void TagingClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blank or whitespace-only input sends nothing.
                string word = this.tbWord.Text.Trim();

                if (string.IsNullOrEmpty(word))
                {
                    return;
                }

                Dictionary<string, string> post = new Dictionary<string, string>();
                post["user_id"] = Auth.Current.oAuth.user_id.ToString();
                post["group_id"] = mItem.group_id.ToString();

                post["word"] = word;
                // The post goes to the item's addtag URL; any reply that parses as ApiResult
                // counts as success, and any exception while building it is swallowed.
                Http.Post(mItem.user.addtag, post, (html) =>
                {
                    ApiResult result = JsonParser.Parse<ApiResult>(html);

                    if (result != null)
                    {
                        ApiTag tag = new ApiTag();
                        tag.name = word;

                        // Insert at 0 puts the new tag first in the bound list.
                        this.Data.Tagings.Insert(0, tag);
                    }

                });
            }
            catch
            {
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            ListBox lb = sender as ListBox;

            if (lb.SelectedIndex == -1)
            {
                return;
            }
            ApiTag tag = lb.SelectedValue as ApiTag;

            // Picking a tag only copies its name into the box; submitting is left to TagingClick.
            this.tbWord.Text = tag.name;

            lb.SelectedIndex = -1;
        }
    }

    public class TagingData
    {
        public ObservableCollection<ApiTag> Tagings { get; set; }
        public ObservableCollection<ApiTag> Tageds { get; set; }

        public TagingData()
        {
            Tagings = new ObservableCollection<ApiTag>();
            Tageds = new ObservableCollection<ApiTag>();
        }

        /// <summary>
        /// A GET on the addtag URL; image tags go to Tagings and user tags to Tageds, appended,
        /// with null parts or replies skipped.
        /// </summary>
        public void RequestTags(ApiItem item)
        {
            Http.Get(item.user.addtag, (html) =>
            {

                ApiTaging result = JsonParser.Parse<ApiTaging>(html);

                if (result != null)
                {
                    if (result.image != null)
                    {
                        foreach (ApiTag tag in result.image)
                        {
                            this.Tagings.Add(tag);
                        }
                    }

                    if (result.user != null)
                    {
                        foreach (ApiTag tag in result.user)
                        {
                            this.Tageds.Add(tag);
                        }
                    }
                }
            });
        }
        public void Request(ApiItem item)
        {
            // Without user data the detail is fetched first, and user, group_id and share are
            // written onto the passed item itself, so later requests skip the fetch.
            if (item.user == null)
            {
                Http.Get(item.detail, (html) =>
                {
                    ApiDetail result = JsonParser.Parse<ApiDetail>(html);
                    if (result != null)
                    {
                        item.user = result.user;
                        item.group_id = result.group_id;

                        item.share = result.share;

                        RequestTags(item);
                    }
                });
            }
            else
            {
                RequestTags(item);
            }
        }

    }
}
