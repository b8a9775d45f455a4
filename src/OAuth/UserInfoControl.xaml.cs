using System.Windows;
using System.Windows.Controls;

namespace DorreTor.OAuth
{
    /// <summary>
    /// The account button in the main window's title bar. It reads "登录" while signed out and
    /// "我的账户" while signed in; LoginWindow opens the login or the account page accordingly.
    /// </summary>
    public partial class UserInfoControl : UserControl
    {
        public UserInfoControl()
        {
            InitializeComponent();
            // The control lives as long as the main window, so it stays subscribed.
            Auth.Current.Login += new Auth.LoginDelegate(Current_Login);
            UpdateTitle();
        }

        void Current_Login(Auth sender, Auth.LoginEventArgs args)
        {
            UpdateTitle();
        }

        private void UpdateTitle()
        {
            btnUser.Content = Auth.Current.Available ? "我的账户" : "登录";
        }

        private void btnUser_Click(object sender, RoutedEventArgs e)
        {
            Auth.Current.login(App.Root);
        }
    }
}
