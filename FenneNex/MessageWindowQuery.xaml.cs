/*
 * Modal yes/no dialog with no data of its own. Dragging with the left button moves it; the confirm
 * handler makes ShowDialog return true and the cancel handler false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace FenneNex
{
    /// <summary>
    /// MessageWindowQuery.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindowQuery : Window
    {
      
        public MessageWindowQuery()
        {
            InitializeComponent();
            ResizeWindow();
          

        }
        private void ResizeWindow()
        {
           
        }

        private void frame_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, hence the check.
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
            // Only meaningful when the window is shown with ShowDialog; setting DialogResult on a
            // window opened with Show throws.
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
