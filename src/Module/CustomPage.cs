/*
 * Base page that links shared chrome to the page. It re-applies the theme on each load, copies its
 * DataContext to the bottom bar whenever either one changes, and writes PageTitle into the root
 * window's title. It calls Destory on unload only when DestroyFlag is set. The rest are bindable
 * settings for top bar content, its visibility, the back key and full screen.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.Module
{
    public class CustomPage : Page
    {
        public CustomPage()
        {
            // With the default false, Destory never runs unless a subclass or caller sets the
            // flag.
            DestroyFlag = false;
            this.Loaded += new RoutedEventHandler(CustomPage_Loaded);
            this.Unloaded += new RoutedEventHandler(CustomPage_Unloaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(CustomPage_DataContextChanged);
        }

        /// <summary>
        /// With BottomBarChanging this covers both orders: the bar set before or after the
        /// DataContext ends up with the page's context.
        /// </summary>
        private void CustomPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (BottomBar != null)
                BottomBar.DataContext = this.DataContext;
        }

        private void CustomPage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DestroyFlag)
                Destory();
        }

        /// <summary>
        /// Cleanup hook for subclasses; the base does nothing.
        /// </summary>
        protected virtual void Destory()
        {
        }

        public bool DestroyFlag {get; set;}
        private void CustomPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded, so a page reached again by back navigation picks up the
            // current theme.
            Common.SetTheme(false);
        }

        public string PageTitle
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        public static readonly DependencyProperty PageTitleProperty =
            DependencyProperty.Register("PageTitle", typeof(string), typeof(CustomPage),
                                        new PropertyMetadata(string.Empty, new PropertyChangedCallback(PageTitleChanged)));

        /// <summary>
        /// The callback is static and writes into App.Root, so the last page to set a title wins
        /// and App.Root must exist by then; the empty default fires no callback.
        /// </summary>
        private static void PageTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            App.Root.title.Text = (string)e.NewValue;
        }

        public bool IsBackKeyShow
        {
            get { return (bool)GetValue(IsBackKeyShowProperty); }
            set { SetValue(IsBackKeyShowProperty, value); }
        }


        /// <summary>
        /// Defaults to false; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsBackKeyShowProperty =
            DependencyProperty.Register("IsBackKeyShow", typeof(bool), typeof(CustomPage), new PropertyMetadata(false));

        public FrameworkElement BottomBar
        {
            get { return (FrameworkElement)GetValue(BottomBarProperty); }
            set { SetValue(BottomBarProperty, value); }
        }

        public static readonly DependencyProperty BottomBarProperty =
            DependencyProperty.Register("BottomBar", typeof(FrameworkElement), typeof(CustomPage),
            new PropertyMetadata(new PropertyChangedCallback(BottomBarChanging)));

        public event DependencyPropertyChangedEventHandler BottomBarChanged;
        /// <summary>
        /// Copies the page's DataContext into the new bar before raising BottomBarChanged, so
        /// listeners see a ready bar; a null new value only raises the event.
        /// </summary>
        private static void BottomBarChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                ((FrameworkElement)e.NewValue).DataContext = ((FrameworkElement)d).DataContext;
            if (((CustomPage)d).BottomBarChanged != null)
                ((CustomPage)d).BottomBarChanged(d, e);
        }

        public FrameworkElement TopBarContent
        {
            get { return (FrameworkElement)GetValue(TopBarContentProperty); }
            set { SetValue(TopBarContentProperty, value); }
        }

        public static readonly DependencyProperty TopBarContentProperty =
            DependencyProperty.Register("TopBarContent", typeof(FrameworkElement), typeof(CustomPage),
            new PropertyMetadata(null));

        public Visibility TopBarContentVisibility
        {
            get { return (Visibility)GetValue(TopBarContentVisibilityProperty); }
            set { SetValue(TopBarContentVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to Collapsed, so top bar content stays hidden until a page opts in.
        /// </summary>
        public static readonly DependencyProperty TopBarContentVisibilityProperty =
            DependencyProperty.Register("TopBarContentVisibility", typeof(Visibility), typeof(CustomPage),
            new PropertyMetadata(Visibility.Collapsed));

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        /// <summary>
        /// Defaults to false and is only a bindable flag here; nothing in this class acts on it.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty =
            DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(CustomPage),
            new PropertyMetadata(false));
    }
}
