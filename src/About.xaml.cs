using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DorreTor
{
    /// <summary>
    /// About.xaml 的交互逻辑
    /// </summary>
    public partial class About : Module.CustomPage
    {
        public About()
        {
            InitializeComponent();
            // The page is its own binding source, so the XAML bindings read the properties below.
            this.DataContext = this;
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public String Version
        {
            get { return App.version; }
        }

        /// <summary>
        /// .NET Framework
        /// </summary>
        public String Framework
        {
            // This is the CLR version, not the framework release; every 4.x framework reports
            // 4.0.30319.x.
            get { return Environment.Version.ToString(); }
        }

        /// <summary>
        /// 运行目录
        /// </summary>
        public String Directory
        {
            get { return "当前运行目录: " + AppDomain.CurrentDomain.BaseDirectory; }
        }
        
        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Needs the page to be hosted by a navigation container; otherwise NavigationService
            // is null.
            NavigationService.GoBack();
        }

        /// <summary>
        /// 访问网站
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.vendor-home.example");
        }

        /// <summary>
        /// 访问目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // A folder path given to Process.Start opens in the shell's file browser.
            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
