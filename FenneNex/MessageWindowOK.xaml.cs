/*
 * Modal message dialog that shows the text passed to its constructor through a MessageModel it
 * creates and sets as DataContext. The window can be dragged with the left button, and its buttons
 * end the dialog with DialogResult true or false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace FenneNex
{
    /// <summary>
    /// MessageWindowOK.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindowOK : Window
    {
        private MessageModel messageModel { get; set; }
        public MessageWindowOK(string message)
        {
            // Each window gets its own MessageModel, so messages from separate windows share no
            // state.
            messageModel = new MessageModel();
            InitializeComponent();
            ResizeWindow();
            this.DataContext = messageModel;
            messageModel.message = message;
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
