/*
 * Hosts an embedded web view that shows a help page from the application's install folder, and
 * closes through confirm or cancel buttons. The constructor loads the page right after
 * InitializeComponent, because the web view control exists only from then on. The button handlers
 * hand DialogResult true or false back to the caller that opened the window.
 */
using EO.WebBrowser;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;


namespace FenneNex
{
    /// <summary>
    /// HelpMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HelpMessageWindow : Window
    {
        public HelpMessageWindow(string message)
        {
            InitializeComponent();
            EOBrowser.InitCommonEvent(this.webView, "", 1);
            // BaseDirectory usually ends with a backslash, so trimming it keeps the relative help
            // path from following a doubled separator.
            string directory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');    
            this.webView.Url = "file://" + directory + "//h5//help//stsj-worddtbz.html";
            ResizeWindow();
        }

        /// <summary>
        /// 绘制窗体
        /// </summary>
        private void ResizeWindow()
        {
          
        }

        /// <summary>
        /// DragMove is called only while the left button is held, because WPF throws when DragMove
        /// runs without a pressed left button.
        /// </summary>
        private void frame_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// 左键双击
        /// </summary>
        private void frame_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ResizeWindow();
        }

        /// <summary>
        /// 点击确定
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // True is what ShowDialog returns to the caller for confirm; the cancel handler below
            // returns false in the same way.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
