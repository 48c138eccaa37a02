/*
 * Hosts the main page in a web control and exposes native functions to its scripts. The
 * constructor injects the imports and passes ExecuteScript and the control's WebView to
 * MainService.Init, which sets HomePage. Init then binds the model, loads HomePage and registers
 * the extension functions the page calls. Classroom navigation and button changes run on the
 * application dispatcher, while the large-file upload runs inside its callback and returns its
 * result to the page. ExecuteScript is the path by which MainService runs scripts in the page.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using EO.Base.UI;
using EO.WebBrowser;
using Action = EO.Base.Action;

namespace FenneNex
{
    public partial class MainWindow : Window
    {
        [Import]
        private MainModel mainModel { get; set; }
        [Import]
        private MainService mainService { get; set; }
        [Import]
        private EOBrowser eoBrowser { get; set; }
        
        WebView webView;

        public MainWindow()
        {
            InitializeComponent();

            MEFContainer.Inject(this);
            // Must come before Init, because it sets mainModel.HomePage, which Init loads into the
            // view.
            mainService.Init(ExecuteScript, this.webControl.WebView);
            Init();
        }

        private void Init()
        {
            this.DataContext = mainModel;
            webView = this.webControl.WebView;
            webView.Url = mainModel.HomePage;
            // The page passes nine values in a fixed order, and the four ids are parsed from their
            // text; for example "42" becomes 42. A missing argument or a non-numeric id throws
            // inside the callback.
            webView.RegisterJSExtensionFunction("_gotoClassroomPage", (JSValue[] args) =>
            {
                string courseTimeNm = args[0].Value.ToString();
                string courseName = args[1].Value.ToString();
                string subjectName = args[2].Value.ToString();
                string timeperiod = args[3].Value.ToString();
                long teacherId = long.Parse(args[4].Value.ToString());
                long courseId = long.Parse(args[5].Value.ToString());
                long lessonTimeId = long.Parse(args[6].Value.ToString());
                long classId = long.Parse(args[7].Value.ToString());
                string status = args[8].Value.ToString();
                // The title-bar and classroom changes run on the application dispatcher; the
                // function returns null to the page.
                Application.Current.Dispatcher.Invoke(new EO.Base.Action(() =>
                {
                    mainService.GotoClassRoomPage(courseTimeNm, courseName, subjectName, timeperiod, teacherId,courseId,lessonTimeId,classId, status);
                }));
                return null;
            });
            webView.RegisterJSExtensionFunction("_showButton", (JSValue[] args) =>
            {
                Application.Current.Dispatcher.Invoke(new EO.Base.Action(() =>
                {
                    mainService.ShowCloseClassBtn();
                }));
                return null;
            });
            webView.RegisterJSExtensionFunction("_encryptUserName", (JSValue[] args) =>
            {
                var username = args[0].Value.ToString();
                var password = args[1].Value.ToString();

                return null;
            });
            webView.RegisterJSExtensionFunction("_uploadLargeFile", (JSValue[] args) =>
            {
                string fileUrl = args[0].Value.ToString();
                string fileName = args[1].Value.ToString();
                // fileSize is parsed with double.Parse under the current culture, and the returned
                // upload string becomes the JS call's result.
                double fileSize = double.Parse(args[2].Value.ToString());
                return mainService.uploadLargeFile(webView, fileUrl, fileName, fileSize);
            });
        }

        /// <summary>
        /// Blocks the calling thread for 300 ms, then runs the script on the view's dispatcher.
        /// Script errors are written to the console and not rethrown, so callers keep going;
        /// CloseClass runs two scripts and therefore waits at least 600 ms.
        /// </summary>
        public void ExecuteScript(string js)
        {
            Thread.Sleep(300);
            webView.Dispatcher.Invoke(new EO.Base.Action(() =>
            {
                try
                {
                    webView.ExecuteScript(js);
                }
                catch(Exception e)
                {
                    Console.WriteLine(e);
                }
            }));
        }


        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }
}
