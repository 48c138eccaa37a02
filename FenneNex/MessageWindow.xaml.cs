/*
 * Modal confirm dialog that can be moved by dragging with the left button. Its two buttons end it
 * with DialogResult true or false, which ShowDialog hands back to the caller; ClassRoomTitleBar
 * uses this to confirm closing a class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace FenneNex
{
    /// <summary>
    /// MessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
            ResizeWindow();
          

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
            // Setting DialogResult on a modal window ends ShowDialog with this value.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
