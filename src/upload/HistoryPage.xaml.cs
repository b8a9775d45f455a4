/*
 * Shows the artist history from the server and lets the user open, delete or inspect each entry.
 * Load runs once on the first Loaded and again on a refresh. Load and the selection lookup share
 * one busy flag, so only one of these requests runs at a time. Selecting an entry resolves its
 * number and opens either a list page or a detail page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using DorreTor.Module;
using DorreTor.Api;

namespace DorreTor.upload
{
	public partial class HistoryPage : CustomPage
	{
		/// <summary>
		/// Refresh() reloads only while this is true, and every finished Load clears it.
		/// </summary>
		public static bool IsRequestRefresh { get; set; }
		public ObservableCollection<ApiArtist> Data { get; set; }
		public HistoryPage()
		{
			this.InitializeComponent();
			this.Data = new ObservableCollection<ApiArtist>();
			this.DataContext = this;

			this.Loaded += new RoutedEventHandler(HistoryPage_Loaded);
		}

		private void HistoryPage_Loaded(object sender, RoutedEventArgs e)
		{
			// Unhooking keeps a return to the page from loading again.
			this.Loaded -= HistoryPage_Loaded;

			this.Load();
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox lb = sender as ListBox;
			if (lb.SelectedIndex == -1) return;

			ApiArtist artist = lb.SelectedItem as ApiArtist;
			lb.SelectedIndex = -1;

			// Empty numbers are ignored, and a pick made while a load or lookup runs is dropped.
			if (string.IsNullOrEmpty(artist.number)) return;
			if (busy) return;

			try
			{
				// The trimmed number is escaped before it replaces {id} in the lookup URL.
				string url = App.CurrentApp.Api.more.number_download.Replace("{id}", Uri.EscapeDataString(artist.number.Trim()));

				busy = true;

				JsonParser.ParseUrl<ApiList>(url, (result) =>
				{
					try
					{
						if (result != null && result.type != null)
						{
							// A "list" result opens Specials on the same URL, which fetches it
							// again; any other type opens Detail on the first item. The inner
							// catch lets busy be reset even when navigation throws.
							if (result.type.Equals("list"))
							{
								App.NavigationWindow.Navigate(new Specials(url));
							}
							else
							{
								App.NavigationWindow.Navigate(new Detail(result.data, result.data[0]));
							}
						}
					}
					catch { }

					busy = false;
				});
			}
			catch { }
		}

		private void DeleteArtist(object sender, RoutedEventArgs e)
		{
			ApiArtist artist = (sender as Button).Tag as ApiArtist;

			// The row leaves the collection only in the callback, after the post has returned.
			Http.Post(artist.delete, string.Format("group_id={0}", artist.group_id), (html) =>
			{
				this.Data.Remove(artist);
			});
		}

		public void Refresh()
		{
			if (IsRequestRefresh)
			{
				this.Load();
			}
		}

		private void Refresh(object sender, RoutedEventArgs e)
		{
			this.Load();
		}

		bool busy;
		private void Load()
		{
			if (busy) return;
			busy = true;

			JsonParser.ParseUrl<List<ApiArtist>>(App.CurrentApp.Api.more.artist_history, (list) =>
			{
				// A null result leaves the current rows in place but still clears both flags.
				if (list != null)
				{
					this.Data.Clear();

					foreach (ApiArtist artist in list)
					{
						this.Data.Add(artist);
					}
				}

				IsRequestRefresh = false;
				busy = false;
			});
		}

		private void ShowArtist(object sender, RoutedEventArgs e)
		{
			ApiArtist artist = (sender as Button).Tag as ApiArtist;

			MessageBox.Show(artist.details);
		}
	}
}
