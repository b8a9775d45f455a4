/*
 * A notification panel that shows a title and a description. Both are dependency properties, and
 * the control is its own data context so its XAML bindings can read them. The close button asks
 * App.Root to remove this instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DorreTor.Module
{
    /// <summary>
    /// 提示悬浮框
    /// </summary>
    public partial class ToastControl : UserControl
    {
        /// <summary>
        /// 标题
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ToastControl));

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(ToastControl));

        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ToastControl()
        {
            InitializeComponent();
            // This default title stays unless a caller sets Title.
            Title = "爱壁纸HD";
            // Without this, the XAML bindings to Title and Description would have no source.
            this.DataContext = this;
        }

        /// <summary>
        ///  关闭本提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Passes this instance so the root removes only this notification.
            App.Root.ToastCancel(this);
        }
    }
}
