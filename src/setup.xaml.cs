/*
 * Runs the settings page: the opening tab, shortcuts, theme and background, the image folder and
 * the sources for automatic wallpaper change. GetSettings turns the bound SetupData into an
 * ApiSources snapshot. That snapshot is saved locally when a checkbox changes or the page unloads,
 * and it is posted to the server on upload. A download from the server writes its values back into
 * the same data.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using System.Collections.Generic;
using DorreTor.Data;
using DorreTor.Module;
using DorreTor.Api;

namespace DorreTor
{
	public partial class Setup : CustomPage
	{
		public enum Tab
		{
			Common,
			Theme,
			Auto
		}
		private SetupData Data { get; set; }
		public Setup()
		{
			this.InitializeComponent();
			this.Data = new SetupData();
			this.DataContext = this.Data;
		}
		/// <summary>
		/// The tab is found by matching its Tag against the mode string, not by position; tabs
		/// without a Tag are skipped, and if none match, the default selection stays.
		/// </summary>
		public Setup(Tab tab) : this()
		{
			string mode = "common";

			if (tab == Tab.Theme)
			{
				mode = "theme";
			}
			else if (tab == Tab.Auto)
			{
				mode = "auto";
			}

			for (int i = 0; i < this.tabControl.Items.Count; i++)
			{
				TabItem item = (this.tabControl.Items[i] as TabItem);

				if (item.Tag != null && mode.Equals(item.Tag))
				{
					this.tabControl.SelectedIndex = i;
					break;
				}
			}
		}
		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			this.NavigationService.GoBack();
		}
		private void btnShort_Click(object sender, RoutedEventArgs e)
		{
			Common.CreateShortCut(true);
			MessageBox.Show("创建完毕。");
		}
		private void btnLink_Click(object sender, RoutedEventArgs e)
		{
			Common.CreateShortCut(false);
			MessageBox.Show("创建完毕。");
		}
		private void btnRestore_Click(object sender, RoutedEventArgs e)
		{
			Wallpaper.disableCustomBackground();
			MessageBox.Show("还原完毕。");
		}
		private void btnTheme_Click(object sender, RoutedEventArgs e)
		{
			Common.SetTheme(true);
		}
		/// <summary>
		/// These indexes are tab positions and do not follow the Tab enum. Index 3 fills
		/// Data.Categories, which GetSettings reads. BeginInvoke holds back the question until the
		/// selection change has finished.
		/// </summary>
		private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (tabControl.SelectedIndex == 2)
			{
				if (RegistryHelper.AutoChanged && Common.AutoProcess == null)
				{
					this.Dispatcher.BeginInvoke(
						new Action(() =>
						{
							if (MessageBox.Show("您已经设置自动更换壁纸功能，但自动更换壁纸服务并未开启，需要开启吗？", "自动切换", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
							{
								Common.StartProcess(); 
							}
						}));
				}
			}
			else if (tabControl.SelectedIndex == 3)
			{
				Data.RequestCategories();
			}
		}
		private void btnPath_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(this.Data.Path);
		}
		private void btnBackground_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

			dialog.Filter = "Images(*.jpg;*.png)|*.jpg;*.png";

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Loading the file as a Bitmap checks that it decodes to a non-empty image before
				// it becomes the background; disposing it afterwards keeps the file from staying
				// open.
				Bitmap bitmap = new Bitmap(dialog.FileName);

				if ((bitmap.Width * bitmap.Height) > 0)
				{
					App.CurrentApp.Data.Background = dialog.FileName;

					// A hand-picked background turns automatic background change off.
					if (Data.AutoChangeBackground)
					{
						Data.AutoChangeBackground = false;
					}
				}

				bitmap.Dispose();
			}
		}
		private void btnBackgroundRestore_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("还原默认值将清除您现在的界面设置，您是否确认还原默认值。", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				// Refresh follows Reset so the page shows the restored defaults.
				App.CurrentApp.Data.Reset();
				Data.Refresh();
			}
		}
		private void btnPathChange_Click(object sender, RoutedEventArgs e)
		{
			string oldPath = Common.ImageFolder;
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.SelectedPath = oldPath;

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The comparison ignores case, so picking the same folder with different letter
				// case changes nothing; the copy offer comes after the new path is stored, and
				// Move is given the old path.
				if (string.Compare(dialog.SelectedPath, oldPath, true) != 0)
				{
					Common.ImageFolder = dialog.SelectedPath;
					this.Data.Path = Common.ImageFolder;

					if (MessageBox.Show("要复制已有壁纸到新目录吗?", "爱壁纸HD", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						Data.Move(oldPath);
					}
				}
			}
		}
		/// <summary>
		/// If the category tab was never opened, Categories is empty and the ids already stored in
		/// mSource are kept. Any exception is swallowed, and the object is returned as filled so
		/// far.
		/// </summary>
		private ApiSources GetSettings()
		{
			ApiSources source = new ApiSources();

			try
			{
				source.local.open = Data.IsLocal;
				source.loved.open = Data.IsFav;
				source.category.open = Data.IsCategories;
				if (Data.Categories.Count > 0)
				{
					source.category.data = Data.Categories.Where(o => o.selected).Select(o => o.tid).ToArray();
				}
				else
				{
					source.category.data = Data.mSource.category.data;
				}
			}
			catch { }

			return source;
		}
		private void Upload(object sender, RoutedEventArgs e)
		{
			if (OAuth.Auth.Current.Available)
			{
				ApiSources source = GetSettings();
				var postData = new Dictionary<string, string>();

				postData["user_id"] = OAuth.Auth.Current.oAuth.user_id.ToString();
				// The snapshot goes as JSON in the options field, next to the signed-in user id.
				postData["options"] = JsonParser.Encode<ApiSources>(source);

				Http.Post(App.CurrentApp.Api.user.auto_wallpaper_options, postData, (html) =>
				{
					MessageBox.Show("上传完毕。");
				});
			}
			else
			{
				MessageBox.Show("您需要登录才能使用此功能。");
			}
		}
		private void Download(object sender, RoutedEventArgs e)
		{
			if (OAuth.Auth.Current.Available)
			{
				JsonParser.ParseUrl<ApiSources>(App.CurrentApp.Api.user.auto_wallpaper_options, (source) =>
				{
					if (source != null)
					{
						Data.IsLocal = source.local.open;
						Data.IsFav = source.loved.open;
						Data.IsCategories = source.category.open;
						// Only categories already loaded get their selected flag; Notify makes
						// each row update its checkbox.
						foreach (var o in Data.Categories)
						{
							o.selected = source.category.data.Contains(o.tid);
							o.Notify();
						}

						MessageBox.Show("下载完毕。");
					}
				});
			}
			else
			{
				MessageBox.Show("您需要登录才能使用此功能。");
			}
		}

		/// <summary>
		/// Settings are saved only when at least one source would be active: local, loved, or
		/// categories open with at least one id. With all three off, nothing is written and the
		/// earlier stored source stays. Saving also blanks the stored category list.
		/// </summary>
		private void CustomPage_Unloaded(object sender, RoutedEventArgs e)
		{
			ApiSources source = GetSettings();
			bool change = false;

			if (source.local.open)
			{
				change = true;
			}

			if (source.loved.open)
			{
				change = true;
			}

			if (source.category.open && source.category.data.Length > 0)
			{
				change = true;
			}

			if (change)
			{
				Settings.Set("autochange.category.list", string.Empty);
				Settings.Set("autochange.source", source);
			}
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox lb = sender as ListBox;

			if (lb.SelectedIndex == -1) return;
			lb.SelectedIndex = -1;
		}

		/// <summary>
		/// Applies the same save rule as unload on every checkbox change, so the stored source
		/// stays current while the page is open.
		/// </summary>
		private void CbChanged(object sender, RoutedEventArgs e)
		{
			ApiSources source = GetSettings();
			bool change = false;

			if (source.local.open)
			{
				change = true;
			}

			if (source.loved.open)
			{
				change = true;
			}

			if (source.category.open && source.category.data.Length > 0)
			{
				change = true;
			}

			if (change)
			{
				Settings.Set("autochange.category.list", string.Empty);
				Settings.Set("autochange.source", source);
			}
		}

		private void HistoryClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			App.NavigationWindow.Navigate(new History());
		}

		private void btnRandBackground_Click(object sender, RoutedEventArgs e)
		{
			App.CurrentApp.Data.RandomBackground();
		}
	}
}
