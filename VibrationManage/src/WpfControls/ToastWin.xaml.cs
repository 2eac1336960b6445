/*
 * Shows a modeless window with the message and closes it from a UI-thread timer. Show returns at
 * once, and the caller goes on.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace VibrationManage.WpfControls
{
    /// <summary>
    /// A short message that closes itself after three seconds.
    /// </summary>
    public partial class ToastWin : Window
    {
        public ToastWin(string message)
        {
            InitializeComponent();
            txtMessage.Text = message;
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) =>
            {
                // Stopping first keeps the timer from ticking again after the window has closed.
                timer.Stop();
                Close();
            };
            timer.Start();
        }

        public static void Show(string message)
        {
            new ToastWin(message).Show();
        }
    }
}
