/*
 * Self-closing notification window. The constructor binds the message through its own
 * MessageModel, keeps the window above others and starts a one-second repeating timer. The timer
 * handler counts ticks and, on the fifth, stops the timer and closes the window on the UI thread.
 * Either button closes it at once without setting DialogResult, so it can be opened with Show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Timers;
namespace FenneNex
{
    /// <summary>
    /// MessageWindowToast.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindowToast : Window
    {
        private System.Timers.Timer timeoutCloseTimer;
        private int timecnt = 0;
        private MessageModel messageModel { get; set; }
        public MessageWindowToast(string message)
        {
            messageModel = new MessageModel();
            InitializeComponent();
            ResizeWindow();
            this.DataContext = messageModel;
            messageModel.message = message;

            // A 1000 ms interval with AutoReset means timecnt counts elapsed seconds.
            timeoutCloseTimer = new System.Timers.Timer(1000);
            timeoutCloseTimer.Elapsed += timeoutCloseTimerFunc;
            timeoutCloseTimer.AutoReset = true;
            timeoutCloseTimer.Start();

            Topmost = true;
        }
        /// <summary>
        /// 定时关闭定时器方法
        /// </summary>
        public void timeoutCloseTimerFunc(object source, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread, so Close is marshaled through the application
            // Dispatcher; calling it directly would throw a cross-thread exception.
            timecnt++;
            if (timecnt == 5)
            {
                timeoutCloseTimer.Stop();
                Application.Current.Dispatcher.Invoke(new Action(Close));
                
            }
        }
        private void ResizeWindow()
        {
      
        }

        private void frame_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void frame_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
