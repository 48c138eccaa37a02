/*
 * Title bar page for the class list. After MEF fills its imports it initializes the shared
 * ClassListModel and binds to it. Its buttons close or minimize the application's main window, or
 * open a modal help window.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

namespace FenneNex
{
    /// <summary>
    /// ClassListTitleBar.xaml 的交互逻辑
    /// </summary>
    public partial class ClassListTitleBar : Page
    {
        [Import]
        private ClassListModel classListModel { get; set; }
        [Import]
        private ClassListService classListService { get; set; }
        public ClassListTitleBar()
        {
            InitializeComponent();
            // Imports stay null until Inject runs, so it must come before the Init call and the
            // DataContext assignment.
            MEFContainer.Inject(this);
            classListService.Init();
            this.DataContext = classListModel;
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {

            Application.Current.MainWindow.Close();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpMessageWindow messageWindow = new HelpMessageWindow("帮助");
            messageWindow.ShowDialog();
        }
    }
}
