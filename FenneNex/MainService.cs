/*
 * Connects the main window's page to native actions. Init must run first: it stores the script
 * callback and the WebView, points HomePage at the configured URL, copies configured URLs into
 * main.VstoStarter and registers its JS extension on the view. GotoClassRoomPage stores four ids
 * and switches the title bar to the classroom view. CloseClass runs a page script, posts those ids
 * to the close-class endpoint, and then returns the view and title bar to the class list.
 */
using EO.Base;
using Microsoft.Win32;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
namespace FenneNex
{
    /// <summary>
    /// 程序的主Service
    /// </summary>
    [Export]
    public class MainService
    {
        public delegate void EvalScript(string js);

        /// <summary>
        /// Set by Init to the main window's ExecuteScript; every page script this service runs goes
        /// through it.
        /// </summary>
        public EvalScript evalScript;

        [Import]
        private AppConfig appConfig { get; set; }
        [Import]
        private MainModel mainModel { get; set; }
        [Import]
        ClassRoomService classRoomService { get; set; }
        [Import]
        private EOBrowser eoBrowser { get; set; }

        /// <summary>
        /// Set by GotoClassRoomPage and read by CloseClass to build its URL; all four stay 0 until
        /// a classroom page is opened.
        /// </summary>
        public long teacherId;
        public long courseId;
        public long lessonTimeId;
        public long classId;

        /// <summary>
        /// Paths assigned to mainModel.TitleBarSource to swap the title bar between the class-list
        /// and classroom views.
        /// </summary>
        private static string classList = "../classList/ClassListTitleBar.xaml";
        private static string classRoom = "../classRoom/ClassRoomTitleBar.xaml";

        /// <summary>
        /// The other methods rely on the evalScript and webView stored here, so this must run
        /// before any of them.
        /// </summary>
        public void Init(EvalScript evalScript, EO.WebBrowser.WebView webView)
        {
            
            this.evalScript = evalScript;
            mainModel.HomePage = appConfig.FenneNexUrl;
            mainModel.TitleBarSource = classList;
            this.webView = webView;
            main.VstoStarter.TkstglUrl = appConfig.TkstglUrl;
            main.VstoStarter.TkVstoUrl = appConfig.TkVstoUrl;
            main.VstoStarter.OssDownloadDomain = appConfig.OssDownloadDomain;
            main.VstoStarter.CssFontFilePath = appConfig.CssFontFilePath;
            main.VstoStarter.AuthUrl = appConfig.AuthUrl;
            main.VstoStarter.IxreTorAuthUrl = appConfig.OAuthUrl;
            main.VstoStarter.SyberioAuthUrl = appConfig.SyberioOAuthUrl;
            main.VstoStarter.registerJSExtension(webView);
        }
        
        EO.WebBrowser.WebView webView;

        public void ShowCloseClassBtn()
        {
            // Reached when the page calls _showButton, through MainWindow's dispatcher call.
            classRoomService.setStatus("PROCESSING");
        }

        public void GotoClassRoomPage(string courseTimeNm, string courseName, string subjectName, string timeperiod, long teacherId, long courseId, long lessonTimeId, long classId, string status)
        {
            classRoomService.Init(courseTimeNm, courseName, subjectName, timeperiod, status);
            mainModel.TitleBarSource = classRoom;
            this.teacherId = teacherId;
            this.courseId = courseId;
            this.lessonTimeId = lessonTimeId;
            this.classId = classId;
        }

        public void GotoClassListPage()
        {
            // The page's close script runs before the view navigates away, because the navigation
            // replaces that page.
            evalScript("window._closewindow();");
            webView.Url = appConfig.FenneNexUrl;
            mainModel.TitleBarSource = classList;
        }

        public void CloseClass()
        {
            evalScript("window._closeClass();");
            // For example, CloseClassUrl "base" with ids 1, 2, 3 and 4 gives
            // base/lessonClass/lesson/class/1/2/3/4.
            string url = string.Format(appConfig.CloseClassUrl + "/lessonClass/lesson/class/{0}/{1}/{2}/{3}", teacherId, courseId, lessonTimeId, classId);
            // The POST goes through the shared EOBrowser and blocks until it finishes; its
            // response is not checked before the view returns to the class list.
            eoBrowser.Post(url);
            GotoClassListPage();
        }

        public string uploadLargeFile(EO.WebBrowser.WebView webview, string fileUrl, string fileName, double fileSize)
        {
            // Hands the shared EOBrowser and the calling view to main.LargeFileOssUtil.PutObject
            // and returns its string to the page function that asked for the upload.
            return main.LargeFileOssUtil.PutObject(this.eoBrowser,webview, fileUrl, fileName, fileSize);
        }
    }
}
