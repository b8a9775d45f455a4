/*
 * Code-behind for a WPF page whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using Fx = System.Windows.Forms;
using Forms = System.Windows.Forms;
using System.Windows.Interop;
using System.Runtime.Serialization.Json;
using DorreTor.Module;


namespace DorreTor {
	public partial class Viewing : Page {
		public Viewing() {
			this.InitializeComponent();
		}
	}


}
