/*
 * Page listing the user's favourite wallpapers, loaded by FavData from the API's love endpoint and
 * bound as the DataContext. It listens to Auth.Current.Login only while loaded and goes back when
 * the user logs out. VIP users can sync the listed favourites to the local image folder: a state
 * check, a confirmation, then one download per missing file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;

namespace DorreTor.OAuth
{
    public partial class FavPage : CustomPage
    {
        private FavData Data { get; set; }

        public FavPage()
        {
            InitializeComponent();

            Data = new FavData();
            Data.Request(App.CurrentApp.Api.user.love);
            this.DataContext = Data;

            // Subscribing on Loaded and unsubscribing on Unloaded keeps the long-lived Auth
            // singleton from holding this page after it leaves the screen.
            Loaded += new RoutedEventHandler(FavPage_Loaded);
            Unloaded += new RoutedEventHandler(FavPage_Unloaded);
        }

        protected override void Destory()
        {
            Data.Destroy();
        }

        void  FavPage_Unloaded(object sender, RoutedEventArgs e)
        {
            Auth.Current.Login -= new Auth.LoginDelegate(Current_Login);
        }

        void  FavPage_Loaded(object sender, RoutedEventArgs e)
        {
            Auth.Current.Login += new Auth.LoginDelegate(Current_Login);
        }

        void Current_Login(Auth sender, Auth.LoginEventArgs args)
        {
            if (args.Status == Auth.LoginEventArgs.LoginStatus.Logout)
            {
                btnBack_Click(null, null);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            Data.Data.Clear();
            Data.Request(App.CurrentApp.Api.user.love);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.GoBack();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listbox = sender as ListBox;
            // Resetting SelectedIndex below raises this handler again with -1, which this guard
            // ignores.
            if (listbox.SelectedIndex == -1) return;

            var item = listbox.SelectedItem as ApiItem;
            App.NavigationWindow.Navigate(new Detail(Data.Data, item));

            // Clearing the selection lets the same item be tapped again to reopen it.
            listbox.SelectedIndex = -1;
        }

        private void Sync(object sender, RoutedEventArgs e) {
            if (!Auth.Current.IsVip) {
                Toast.Show("本功能只有VIP会员才能使用。");
                return;
            }

            // sync_state decides whether syncing is allowed; a refusal shows the server's info
            // text, and a null reply is ignored.
            JsonParser.ParseUrl<ApiSync>(App.CurrentApp.Api.user.sync_state, (state) => {
                if (state == null) {
                    return;
                }

                if (!state.sync) {
                    Toast.Show(state.info);
                    return;
                }

                if (MessageBox.Show("将您收藏的壁纸同步到本地文件夹。", "壁纸同步", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    Sync(false);
                }
            });
        }

        /// <summary>
        /// With overwrite false, only files not already in the folder are downloaded; each file is
        /// named after its key with a .jpg extension.
        /// </summary>
        private void Sync(bool overwrite) {
            JsonParser.ParseUrl<ApiSync>(App.CurrentApp.Api.user.sync, (state) => {
                if (state == null || !state.sync || state.data == null || state.data.Length == 0) {
                    return;
                }

                var http = HttpDownloader.Current;
                var folder = Common.ImageFolder;

                foreach (var downloadFile in state.data) {
                    var filename = Path.Combine(folder, downloadFile.key + ".jpg");
                    // Keys come from the server, so a key with path segments that resolve outside
                    // the image folder is skipped.
                    if (!IsInsideFolder(folder, filename)) {
                        continue;
                    }

                    if (overwrite || !File.Exists(filename)) {
                        http.Create(new Uri(downloadFile.url), filename, HttpOperation.HttpOperationType.Wallpaper);
                    }
                }
            });
        }

        /// <summary>
        /// The trailing separator is added before the prefix test so that a folder "img" does not
        /// match a path under "img2". An empty folder means the current directory, and a path that
        /// GetFullPath rejects counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path) {
            try {
                var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    root += Path.DirectorySeparatorChar;
                }

                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) {
                return false;
            }
        }
    }
}
