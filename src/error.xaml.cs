using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorreTor
{
    public partial class Error : Window
    {
        public Error()
        {
            ErrorInfomation model;

            InitializeComponent();

            model = ErrorInfomation.FromTempFile();
            // With no saved report or no connection the window closes as soon as it is shown (a
            // window closed before Show cannot be shown); otherwise it stays open until sending
            // finishes.
            if (model == null || !Win32Api.IsInternetConnected)
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.Close()));
            }
            else
            {
                model.SendMessageAsync((ss, ee) =>
                {
                    // Close is marshalled through the Dispatcher so it runs on the window's
                    // thread, whatever thread calls the completion callback.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Close();
                    }));
                });
            }
        }
    }
}
