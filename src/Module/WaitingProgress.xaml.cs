/*
 * A waiting indicator that loops the "waiting" storyboard on its image once the image loads. Stop
 * pauses the animation and hides the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorreTor.Module
{
    /// <summary>
    /// 等待进度窗口
    /// </summary>
    public partial class WaitingProgress : UserControl
    {
        /// <summary>
        /// 故事板，用于执行动画
        /// </summary>
        private Storyboard story;

        /// <summary>
        /// 初始化对象
        /// </summary>
        public WaitingProgress()
        {
            InitializeComponent();

            story = this.Resources["waiting"] as Storyboard;
        }

        /// <summary>
        /// 停止显示进度
        /// </summary>
        public void Stop()
        {
            // The work is queued on the control's dispatcher, so Stop can be called from another
            // thread.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                story.Pause(image);
                this.Visibility = Visibility.Collapsed;
            }));
        }

        private void Image_Loaded_1(object sender, RoutedEventArgs e)
        {
            // The storyboard is started as controllable, which Stop needs in order to pause it on
            // this image later.
            this.story.Begin(this.image, true);
        }
    }
}
