using DorreTor.Module;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    /// <summary>
    /// Slideshow options popup: seconds per slide and looping, kept in the registry where
    /// FilmPage reads them.
    /// </summary>
    public partial class FilmControl : UserControl
    {
        public event EventHandler OnPlay;

        public FilmControl()
        {
            InitializeComponent();

            // The defaults are FilmPage's: 5 seconds, looping.
            sleepSlider.Value = (int)RegistryHelper.Get("FilmSleep", 5);
            loopCheck.IsChecked = (bool)RegistryHelper.Get("FilmLoop", true);
        }

        /// <summary>
        /// The settings are saved before OnPlay is raised, because FilmPage reads them when it is
        /// built.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            RegistryHelper.Set("FilmSleep", (int)sleepSlider.Value);
            RegistryHelper.Set("FilmLoop", loopCheck.IsChecked == true);

            App.Root.PopupCancel(this);

            if (OnPlay != null)
            {
                OnPlay(this, EventArgs.Empty);
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
    }
}
