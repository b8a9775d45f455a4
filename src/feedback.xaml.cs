/*
 * Feedback page. The user types content and an optional contact, and Send posts them to the
 * feedback API together with the device UUID, the app version and the client id. The JSON reply
 * decides which message is shown. Back and a successful send both return to the previous page.
 */
using DorreTor.Api;
using DorreTor.Module;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    /// <summary>
    /// Feedback.xaml 的交互逻辑
    /// </summary>
    public partial class Feedback : CustomPage
    {
        public Feedback()
        {
            InitializeComponent();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only the content box is cleared; the contact is kept.
            txContent.Text = "";
        }

        /// <summary>
        /// Blocks a second post while one is in flight; it is cleared in the completion callback,
        /// or at once when the post could not be started.
        /// </summary>
        bool feedbacking = false;
        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txContent.Text))
            {
                if (feedbacking)
                {
                    MessageBox.Show("信息发送中，请稍候...");
                    return;
                }
                feedbacking = true;

                try
                {
                    // Form-encoded body. Content and contact are escaped with EscapeDataString, so
                    // characters such as & or = in them cannot split the fields. The other values
                    // are added as they are.
                    string strPostParam = "uuid=" + Common.GetUUID();
                    strPostParam += "&version=" + AssemblyInfomation.Version;
                    strPostParam += "&client_id="+AssemblyInfomation.Config.api.client_id;
                    strPostParam += "&content=" + System.Uri.EscapeDataString(txContent.Text);
                    strPostParam += "&contact=" + System.Uri.EscapeDataString(txContact.Text);
                    Http.Post(App.CurrentApp.Api.more.feedback, 
                        strPostParam
                        ,client_UploadStringCompleted);
                }
                catch
                {
                    // Nothing was sent, so a later send is let through.
                    feedbacking = false;
                }
            }
            else
            {
                // Empty content is refused before any post, and the focus goes back to the content
                // box.
                MessageBox.Show("请输入信息。");
                txContent.Focus();
            }
        }

        private void client_UploadStringCompleted(string html)
        {
            // A state of 0 counts as success: the text is cleared, a thank-you is shown and the
            // page goes back. A reply that cannot be parsed, or any other state, shows a retry
            // message, and the guard is released in every case.
            var result = JsonParser.Parse<ApiResult>(html);
            if (result != null && result.state == 0)
            {
                txContent.Text = "";
                MessageBox.Show("谢谢.");
                NavigationService.GoBack();
            }
            else
            {
                MessageBox.Show("发送失败，请稍后重试.");
            }
            feedbacking = false;
        }
    }
}
