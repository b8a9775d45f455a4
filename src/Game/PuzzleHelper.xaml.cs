/*
 * Help page for the puzzle; its only code is a back button that returns to the previous page.
 */
using System.Windows.Controls;
using System.Windows;
using DorreTor.Module;

namespace DorreTor.Game
{
    /// <summary>
    /// PuzzleHelper.xaml 的交互逻辑
    /// </summary>
    public partial class PuzzleHelper : CustomPage
    {
        public PuzzleHelper()
        {
            InitializeComponent();
        }
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
