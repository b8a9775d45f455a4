/*
 * Shows a list fetched from a URL, handles a shared ad control, and offers a batch image download.
 * The URL constructor hooks Loaded and Unloaded. Loaded puts an ad control on the root window's
 * shared ad panel and, once that control loads, requests the list, which also feeds the control's
 * ads. Unloaded empties the panel again. Picking a row opens a detail page. A VIP user can queue
 * every image of the list, and of each page after it, into the image folder.
 */
using System;
using System.IO;
using System.Windows.Controls;
using DorreTor.Data;
using System.Windows;
using DorreTor.Module;
using DorreTor.Api;

namespace DorreTor
{
	public partial class Specials : CustomPage
	{
		/// <summary>
		/// Set only by the URL constructor and used both for the list request and as the first page
		/// of the batch download.
		/// </summary>
		string mUrl;

		private SpecialsData Data { get; set; }
		private AdControl AdCtrl { get; set; }

		public Specials()
		{
			this.InitializeComponent();
			this.Data = new SpecialsData();
			this.DataContext = this.Data;
		}

		protected override void Destory()
		{
			this.Data.Destroy();
		}

		/// <summary>
		/// Only this constructor hooks Loaded and Unloaded, so a page built with the parameterless
		/// one never shows an ad or requests its list.
		/// </summary>
		public Specials(string url, string title = null)
			: this()
		{
			this.mUrl = url;
			this.Data.Title = title;

			this.Loaded += new RoutedEventHandler(Specials_Loaded);
			this.Unloaded += new RoutedEventHandler(Specials_Unloaded);
		}

		void Specials_Unloaded(object sender, RoutedEventArgs e)
		{
			// Clears every child of the shared panel, not just this page's ad; AdCtrl is kept so
			// Loaded can add it back.
			App.Root.AdPanel.Children.Clear();
		}

		private void Specials_Loaded(object sender, RoutedEventArgs a)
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

				// The callback resets the ad only when the list brought at least one ad entry, so
				// an empty or missing ad list leaves it hidden.
				Data.request(mUrl, () =>
				{
					if (Data.Ad != null && Data.Ad.Count > 0)
					{
						this.AdCtrl.AdReset();
					}
				});

				// The handler refills the control's ad list from the page data each time, and its
				// result reports whether there was anything to supply.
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
			// Setting SelectedIndex to -1 below fires this handler again, and this guard ends that
			// call; clearing also lets the same row be picked twice.
			if (listbox.SelectedIndex == -1) return;

			var o = listbox.SelectedItem as ApiItem;

			App.NavigationWindow.Navigate(new Detail(Data.Data, o));

			listbox.SelectedIndex = -1;
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			App.NavigationWindow.GoBack();
		}

		/// <summary>
		/// Set once the user confirms and never cleared, so a page can start the batch download
		/// only once.
		/// </summary>
		private bool downloadStarted;

		private void Download(object sender, RoutedEventArgs e)
		{
			if (downloadStarted) return;

			if (!OAuth.Auth.Current.IsVip)
			{
				Toast.Show("本功能只有VIP会员才能使用。");
				return;
			}

			if (MessageBox.Show("将专题批量下载到本地文件夹", "批量下载", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				this.downloadStarted = true;
				Download(this.mUrl);
			}
		}

		/// <summary>
		/// Each page's items are queued before the method recurses into link.next, so the toast
		/// appears only after the last page; a null page ends the walk without one.
		/// </summary>
		private void Download(string url)
		{
			if (string.IsNullOrEmpty(url)) return;

			JsonParser.ParseUrl<ApiList>(url, (list) =>
			{
				if (list != null)
				{
					HttpDownloader http = HttpDownloader.Current;
					string folder = Common.ImageFolder;
					string file;

					foreach (var o in list.data)
					{
						file = System.IO.Path.Combine(folder, o.key + ".jpg");
						// A key such as "..\x" would resolve to a file beside the folder rather
						// than in it, so that item is skipped.
						if (!IsInsideFolder(folder, file))
						{
							continue;
						}
						// Files already on disk are not queued again.
						if (!System.IO.File.Exists(file))
						{
							http.Create(new Uri(o.image.original), file, HttpOperation.HttpOperationType.Wallpaper);
						}
					}

					if (list.link != null && !string.IsNullOrEmpty(list.link.next))
					{
						Download(list.link.next);
						return;
					}

					Toast.Show("下载任务增加到下载队列中了。");
				}
			});
		}

		/// <summary>
		/// The root gets exactly one trailing separator before the case-insensitive prefix test, so
		/// root C:\Images\ does not match C:\Images2\a.jpg; an empty folder means the current
		/// directory.
		/// </summary>
		private static bool IsInsideFolder(string folder, string file)
		{
			string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
				.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
				+ System.IO.Path.DirectorySeparatorChar;
			return System.IO.Path.GetFullPath(file).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
	}
}
