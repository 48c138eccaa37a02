/*
 * Runs the login window. The constructor injects the MEF imports, hides the loading indicator and
 * binds LoginModel. On load it calls main.VstoStarter.initRecv; if that throws, it shows a notice
 * that only one client may run and closes, and otherwise it runs the update check. A login click
 * copies the password and both checkbox states into the model and calls LoginService.Login. On
 * success it opens MainWindow as the application main window and closes this one; on error it
 * re-enables the button.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenneNex
{
    public partial class LoginWindow : Window
    {
        [Import]
        private LoginModel loginModel { get; set; }
        [Import]
        private LoginService loginService { get; set; }
        [Import]
        private UpdateCheckService updateCheckService { get; set; }

        public bool ixretorBool;
        public bool syberioBool;

        public LoginWindow()
        {
            InitializeComponent();

            // Injection has to come first, because loginService and loginModel are null until MEF
            // sets them.
            MEFContainer.Inject(this);
            loginService.Init();

            this.DataContext = loginModel;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Stays disabled until the error callback re-enables it, so a second click cannot
            // start a parallel login.
            btnLogin.IsEnabled = false;
            // WPF cannot data-bind PasswordBox.Password, so it is copied into the model on each
            // click.
            loginModel.Password = txtPassword.Password;
            ixretorBool = yunhaiuser.IsChecked.Value;
            loginModel.IxretorYonghu = ixretorBool;
            syberioBool = syberiouser.IsChecked.Value;
            loginModel.SyberioYonghu = syberioBool;
            loginService.Login(() =>
            {
                // Set before Close so OnClosed sees 1 and skips main.VstoStarter.destroy when
                // control passes to MainWindow.
                loginFlag = 1;
                MainWindow mainWindow = new MainWindow();
                // Makes the new window the application main window, so later uses of
                // Application.Current.MainWindow, such as the load-failure handler, refer to it.
                Application.Current.MainWindow = mainWindow;
                mainWindow.Show();
                this.Close();
            }, () =>
            {
                btnLogin.IsEnabled = true;
            });
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            //当焦点在输入框上时禁止窗体移动
            UIElement focusedControl = Keyboard.FocusedElement as UIElement;
            // Dragging is skipped while a text or password box has focus, so mouse text selection
            // still works. Clicking the background moves focus to the login button and enables
            // dragging again.
            if (focusedControl is TextBox || focusedControl is PasswordBox)
                return;
            Application.Current.MainWindow.DragMove();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Destroy runs only when the window closes without a successful login; loginFlag is
            // static and stays 1 once set.
            if (loginFlag == 0)
            {
                main.VstoStarter.destroy();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnChecked_lorsario(object sender, RoutedEventArgs e)
        {
            // Keeps the two checkboxes mutually exclusive: checking one clears the other.
            // Unchecking leaves both off, which selects the default AuthUrl at login.
            ixretorBool = yunhaiuser.IsChecked.Value;
            if (ixretorBool)
            {
                syberiouser.IsChecked = false;
                syberioBool = false;
            }
        }
        private void btnChecked_syberio(object sender, RoutedEventArgs e)
        {
            syberioBool = syberiouser.IsChecked.Value;
            if (syberioBool)
            {
                yunhaiuser.IsChecked = false;
                ixretorBool = false;
            }
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pulls focus off the input boxes, which lets Grid_MouseMove drag the window.
            this.btnLogin.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If initRecv throws, another client is taken to be running: the window shows a
                // notice, closes and skips the update check.
                main.VstoStarter.initRecv();
            }catch (Exception)
            {
                MessageWindowOK winmessageBox = new MessageWindowOK("题库客户端已经打开，不支持同时打开多个客户端！");
                winmessageBox.ShowDialog();
                this.Close();
                return;
            }
            updateCheckService.Check();
        }

        private static int loginFlag = 0;
    }
}
