/*
 * Start page for the puzzle game: it shows the saved puzzle picture as its background and opens a
 * PuzzlePage in swap, cube or block mode, passing on the key it was created with, while other
 * buttons open the help page or go back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;

namespace DorreTor.Game
{
    public partial class PuzzleReady : DorreTor.Module.CustomPage
    {
        /// <summary>
        /// Passed unchanged to every PuzzlePage opened from this page.
        /// </summary>
        private string mKey;
        public PuzzleReady(string key)
        {
            InitializeComponent();
            mKey = key;
            String filePath = System.IO.Path.Combine(DorreTor.Module.Common.SettingsFolder, "puzzle.jpg");
       
            // The picture is loaded only when the file exists; otherwise ImageBackground.Source is
            // not set here.
            if (System.IO.File.Exists(filePath))
            {
                var imageBytes = DorreTor.Module.Common.ConvertFileToMemory(filePath);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = imageBytes;
                image.EndInit();
                ImageBackground.Source = image;
            }
        }
        private void PlaySwap(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new PuzzlePage(PuzzleType.Swap,mKey));
        }
        private void PlayCube(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new PuzzlePage(PuzzleType.Cube ,mKey));
        }
        private void PlayBlock(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new PuzzlePage(PuzzleType.Block, mKey)
               );
        }

        private void Help(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new PuzzleHelper());
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
       
    }
}
