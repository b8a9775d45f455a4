/*
 * Popup content whose only action passes itself to the root window's PopupCancel.
 */
using System.Windows;
using System.Windows.Controls;
using DorreTor.Module;

namespace DorreTor.upload
{
	public partial class Help : UserControl
	{
		public Help()
		{
			this.InitializeComponent();
		}

		private void Close(object sender, RoutedEventArgs e)
		{
			App.Root.PopupCancel(this);
		}
	}
}
