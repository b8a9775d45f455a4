using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorreTor.Module
{
    /// <summary>
    /// 提示
    /// </summary>
    public class Toast
    {
        /// <summary>
        /// 实现在窗体上执行操作的实例
        /// </summary>
        private static Action<string, string> toast;

        /// <summary>
        /// 显示出来
        /// </summary>
        /// <param name="description">描述</param>
        public static void Show(string description)
        {
            // Same default title as ToastControl.
            Show("爱壁纸HD", description);
        }

        /// <summary>
        /// 显示出来
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="description">描述</param>
        public static void Show(string title, string description)
        {

            // BeginInvoke runs the toast on the UI thread, so Show may be called from any thread
            // and returns before the notice appears.
            App.Root.Dispatcher.BeginInvoke((Action<string, string>)((t, d) =>
            {
                App.Root.Toast(t, d);
            }), title, description);
        }
    }
}
