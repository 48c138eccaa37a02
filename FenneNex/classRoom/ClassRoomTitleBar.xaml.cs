/*
 * Title bar page for an open class, bound to the shared ClassRoomModel after MEF injection. Its
 * close button goes back to the class list through MainService instead of closing the window.
 * Closing the class itself goes through a confirmation dialog first.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Net.Security;
// <summary>
// ClassRoomTitleBar.xaml 的交互逻辑
// </summary>
namespace FenneNex
{
    public partial class ClassRoomTitleBar : Page
    {
        [Import]
        private MainService mainService { get; set; }
        [Import]
        private ClassRoomModel classRoomModel { get; set; }
        [Import]
        private ClassRoomService classRoomService { get; set; }

        public ClassRoomTitleBar()
        {
            InitializeComponent();
            MEFContainer.Inject(this);

            this.DataContext = classRoomModel;
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            mainService.GotoClassListPage();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void btnCloseClass_Click(object sender, RoutedEventArgs e)
        {

            MessageWindow messageWindow = new MessageWindow();
            //关闭班级
            bool result = messageWindow.ShowDialog().Value;
            if (result == true)
            {
                mainService.CloseClass();
            }
        }
    }
}
