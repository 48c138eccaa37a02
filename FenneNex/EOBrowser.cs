/*
 * Wraps an EO WebView that runs on its own ThreadRunner so that GET and POST requests can be
 * issued synchronously, each returning the status and page text, and it also holds the login model
 * and service built on it. The static constructor registers the license and sets process-wide
 * runtime options before any instance creates its ThreadRunner. InitCommonEvent attaches
 * permission, context-menu, navigation and new-window handlers to any WebView, and for type 1 it
 * also attaches download and load-failure handlers. The static pdfFlag links the navigation and
 * context-menu handlers of every view wired this way. LoginService validates the bound LoginModel,
 * authenticates through EOBrowser.Post and stores the user name in a JSON file in the temp folder.
 */
using EO.Base;
using EO.WebBrowser;
using EO.WebEngine;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;

namespace FenneNex
{
    [Export]
    public class EOBrowser
    {
        /// <summary>
        /// Owns the thread the WebView belongs to; every Get and Post builds and loads its request
        /// inside threadRunner.Send.
        /// </summary>
        private ThreadRunner threadRunner;
        /// <summary>
        /// One WebView is reused for every request, so each Get or Post replaces whatever page the
        /// previous request loaded.
        /// </summary>
        private WebView webView;

        /// <summary>
        /// Shared by every WebView passed to InitCommonEvent: 1 when the latest navigation in any
        /// of them targeted a URL ending in .pdf, otherwise 0; the context-menu handler reads it.
        /// </summary>
        private static int pdfFlag = 0;

        public EOBrowser()
        {
            threadRunner = new ThreadRunner();
            webView = threadRunner.CreateWebView();
            // Passing type 0 wires only the common handlers, so this request view gets no download
            // or load-failure handling.
            InitCommonEvent(webView, "C://", 0);
        }

        /// <summary>
        /// Sends a form POST and returns the status and page text. Type 1 adds the X-Auth-Source
        /// header, and a null dictionary sends no form values; for example, {username: a, password:
        /// b} becomes two PostData values.
        /// </summary>
        public EOResponse Post(string url, Dictionary<string, string> parameters = null, int type = 0)
        {
            EOResponse response = new EOResponse();
            threadRunner.Send(() => {
                Request request = new Request(url);
                request.Method = "POST";
                if (type == 1)
                {
                    request.Headers.Add("X-Auth-Source", "UP");
                }
                if (parameters != null)
                {
                    foreach (var item in parameters)
                    {
                        request.PostData.AddValue(item.Key, item.Value);
                    }
                }
                // LoadRequest starts the navigation and WaitOne blocks the runner thread until it
                // finishes, so the status and text read next belong to this request.
                NavigationTask task = webView.LoadRequest(request);
                task.WaitOne();
                response.Status = task.HttpStatusCode;
                // Content is taken from the page the WebView shows after loading, through GetText.
                response.Content = task.WebView.GetText();
            });
            return response;
        }

        /// <summary>
        /// Follows the same flow as Post, but with no extra headers and no form data.
        /// </summary>
        public EOResponse Get(string url)
        {
            EOResponse response = new EOResponse();
            threadRunner.Send(() => {
                Request request = new Request(url);
                request.Method = "GET";
                NavigationTask task = webView.LoadRequest(request);
                task.WaitOne();
                response.Status = task.HttpStatusCode;
                response.Content = task.WebView.GetText();
            });
            return response;
        }

        /// <summary>
        /// Returns null for any status other than 200; with a 200 status the page text must be a
        /// JSON object, or JObject.Parse throws.
        /// </summary>
        public JObject GetAsJson(string url)
        {
            EOResponse response = this.Get(url);
            if(response.Status == 200)
            {
                return JObject.Parse(response.Content);
            }
            return null;
        }

        /// <summary>
        /// The language runs this once, before the first instance or static member use. That puts
        /// the license and runtime options in place before the constructor creates a ThreadRunner,
        /// with License called before StaticInit.
        /// </summary>
        static EOBrowser()
        {
            License();
            StaticInit();
        }

        /// <summary>
        /// Adds a fresh set of handlers on each call, so it should be called once per view.
        /// defaultDownloadDir matters only when type is 1.
        /// </summary>
        public static void InitCommonEvent(WebView webView, string defaultDownloadDir = "C://", int type = 0)
        {
            webView.RequestPermissions += (sender, e) =>
            {
                // Every permission request from a page is refused.
                e.Deny();
            };
            //改变过右键菜单栏
            webView.BeforeContextMenu += (sender, e) =>
            {
                // Replaces the whole default menu: the item in reloadButton is always added, and
                // the item in backButton only while pdfFlag is 1.
                e.Menu.Items.Clear();
                MenuItem reloadButton = new MenuItem("刷新", 102);
                MenuItem backButton = new MenuItem("后退", 100);

                e.Menu.Items.Add(reloadButton);
                if (pdfFlag == 1)
                {
                    e.Menu.Items.Add(backButton);
                }
            };
            webView.BeforeNavigate += (sender, e) =>
            {
                // This is a case-sensitive suffix test on the full URL: a.pdf matches, but A.PDF
                // and a.pdf?x=1 do not.
                if (e.NewUrl.EndsWith(".pdf"))
                {
                    pdfFlag = 1;
                }
                else
                {
                    pdfFlag = 0;
                }
                // 文件管理上传返回后,清空link之前已上传的文件的数据
                if(e.NewUrl.Equals(e.OldUrl) && e.NewUrl.Contains("http://questionbank.example/"))
                {
                    // Runs only for a navigation whose new URL equals the old one on that host;
                    // moving to any other URL leaves the stored upload state untouched.
                    main.LargeFileOssUtil.restore();
                }
            };
            webView.NewWindow += (sender, e) =>
            {
                // The handler only shows a modal notice; it opens no window of its own for the
                // request.
                MessageWindowOK winmessageBox = new MessageWindowOK("客户端不支持该操作，请你到web浏览器操作");
                winmessageBox.ShowDialog();
            };

            //文件下载地址控制和加载失败
            if (type == 1)
            {
                // Captured by both download handlers, so this view remembers, between downloads,
                // the last folder a download finished in.
                string directoryName = defaultDownloadDir;
                webView.BeforeDownload += (sender, e) =>
                {
                    // Falls back to the default when the remembered folder no longer exists. For
                    // example, after a file lands in D:\docs the next one goes there too, but once
                    // D:\docs is deleted it goes to defaultDownloadDir.
                    if (!Directory.Exists(directoryName))
                    {
                        directoryName = defaultDownloadDir;
                    }
                    string fileName = Path.GetFileName(e.FilePath);
                    // Keeps only the suggested file name and joins it to the folder with a
                    // backslash; for example, C:\dl plus report.pdf gives C:\dl\report.pdf.
                    e.FilePath = directoryName + "\\" + fileName;
                };
                webView.DownloadCompleted += (sender, e) =>
                {
                    // Stores the folder of the file that just finished, which the next
                    // BeforeDownload uses.
                    directoryName = Path.GetDirectoryName(e.Item.FullPath);
                };
                webView.LoadFailed += (sender, e) =>
                {
                    // Aborted, OK and LOAD_STARTED codes are not treated as failures, so they show
                    // no dialog.
                    if (e.ErrorCode == ErrorCode.ERR_ABORTED || e.ErrorCode == ErrorCode.OK || e.ErrorCode == ErrorCode.LOAD_STARTED) return;

                    MessageWindowOK winmessageBox = new MessageWindowOK("装载失败！可能需要暂时关闭应用程序！");
                    // The application main window is closed only when the dialog returns true.
                    bool dialogResult = winmessageBox.ShowDialog().Value;
                    if (dialogResult == true)
                    {
                        Application.Current.MainWindow.Close();
                    }
                };
            }
        }

        
        /// <summary>
        /// Sets process-wide EO runtime defaults that views created afterwards pick up: remote
        /// debug port 0, JavaScript may close windows, web security on, plugins allowed and common
        /// plugins scanned.
        /// </summary>
        private static void StaticInit()
        {
            EO.WebBrowser.Runtime.RemoteDebugPort = 0;
            
            BrowserOptions options = new BrowserOptions();
            options.AllowJavaScriptCloseWindow = true;
            options.EnableWebSecurity = true;
            options.AllowPlugins = true;
            EO.Base.Runtime.EnableEOWP = true;
            EO.WebBrowser.Runtime.SetDefaultBrowserOptions(options);
            EO.WebBrowser.Runtime.AutoScanCommonPlugins = true;

            //pepflashplayer32_27_0_0_183.dll

            string exeFullPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // Builds a command-line argument that points the engine at a PPAPI plugin DLL beside
            // the executable; the quotes keep a base path containing spaces as one argument.
            string fileFlashplayerNm = exeFullPath + "\\pepflashplayer32_27_0_0_183.dll";
            string strFlashplayerNm = "\"" + fileFlashplayerNm + "\"";
            String flashStr = "--ppapi-flash-version=27.0.0.183 --ppapi-flash-path=" + strFlashplayerNm;
            EO.WebBrowser.Runtime.ExtraCommandLineArgs = flashStr;
        }

        private static void License()
        {
            // Registers the license; the static constructor calls this before any WebView exists.
            EO.WebBrowser.Runtime.AddLicense("YOUR_EO_WEBBROWSER_LICENSE_KEY");
        }
    }


    /// <summary>
    /// Bound as the login window's DataContext. Only ErrorMessage1, ErrorMessage2 and
    /// LoadingVisibility raise PropertyChanged; the other properties do not notify bindings.
    /// </summary>
    [Export]
    public class LoginModel : System.ComponentModel.INotifyPropertyChanged
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// These flags pick the endpoint in LoginService.Login. When both are true the
        /// IxretorYonghu branch wins, and when neither is true AuthUrl is used.
        /// </summary>
        public bool IxretorYonghu { get; set; }
        public bool SyberioYonghu { get; set; }

        string _errorMessage1;
        /// <summary>
        /// Shows user-name validation errors, while ErrorMessage2 carries both password validation
        /// and server outcomes.
        /// </summary>
        public string ErrorMessage1
        {
            get { return _errorMessage1; }
            set
            {
                _errorMessage1 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ErrorMessage1"));
                }
            }
        }

        string _errorMessage2;
        public string ErrorMessage2
        {
            get { return _errorMessage2; }
            set
            {
                _errorMessage2 = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ErrorMessage2"));
                }
            }
        }

        Visibility _loadingVisibility;
        public Visibility LoadingVisibility
        {
            get { return _loadingVisibility; }
            set
            {
                _loadingVisibility = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LoadingVisibility"));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    [Export]
    public class LoginService
    {
        /// <summary>
        /// Kept in the current user's temp folder, so the remembered user name outlives the
        /// process.
        /// </summary>
        private static string userInfoFile = Path.GetTempPath() + "QuestionBankClientUser.json" ;


        LoginModel _loginModel;
        [Import]
        LoginModel loginModel
        {
            set
            {
                // MEF calls this setter during injection, and it immediately loads the saved user
                // name into the new model; LoadUserInfo needs no other import, so the order in
                // which imports are set does not affect it.
                _loginModel = value;
                LoadUserInfo();
            }
        }

        [Import]
        AppConfig appConfig { get; set; }
        [Import]
        EOBrowser eoBrowser { get; set; }



        public void Init()
        {
            // Called by the login window before it binds the model, so the loading indicator
            // starts hidden.
            _loginModel.LoadingVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Validates on the calling thread and then posts on a new background task, so Post's wait
        /// does not block the caller. Callbacks return through Dispatcher.Invoke: 200 saves user
        /// info and calls onSuccess, 401 sets a wrong-credentials message, and any other status
        /// sets a server-error message; both of those call onError.
        /// </summary>
        public void Login(System.Action onSuccess, System.Action onError)
        {
            if (!validate())
            {
                Application.Current.Dispatcher.Invoke(onError);
                return;
            }
            _loginModel.LoadingVisibility = Visibility.Visible;
            new System.Threading.Tasks.Task(() =>
            {
                // Branch order decides the endpoint: IxretorYonghu first, then SyberioYonghu, then
                // AuthUrl.
                if (_loginModel.IxretorYonghu)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("username", _loginModel.UserName);
                    parameters.Add("password", _loginModel.Password);
                    EOResponse response = eoBrowser.Post(appConfig.OAuthUrl, parameters, 1);
                    // Hidden before the status is examined, so the indicator clears on every
                    // outcome.
                    _loginModel.LoadingVisibility = Visibility.Hidden;
                    if (response.Status == 200)
                    {
                        SaveUserInfo();
                        Application.Current.Dispatcher.Invoke(onSuccess);
                    }
                    else if (response.Status == 401)
                    {
                        _loginModel.ErrorMessage2 = "用户名或密码错误, 请重新输入";
                        Application.Current.Dispatcher.Invoke(onError);
                    }
                    else
                    {
                        _loginModel.ErrorMessage2 = "服务器出现问题, 请稍后重试";
                        Application.Current.Dispatcher.Invoke(onError);
                    }
                }
                else  if(_loginModel.SyberioYonghu)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("username", _loginModel.UserName);
                    parameters.Add("password", _loginModel.Password);
                    EOResponse response = eoBrowser.Post(appConfig.SyberioOAuthUrl, parameters, 1);
                    _loginModel.LoadingVisibility = Visibility.Hidden;
                    if (response.Status == 200)
                    {
                        SaveUserInfo();
                        Application.Current.Dispatcher.Invoke(onSuccess);
                    }
                    else if (response.Status == 401)
                    {
                        _loginModel.ErrorMessage2 = "用户名或密码错误, 请重新输入";
                        Application.Current.Dispatcher.Invoke(onError);
                    }
                    else
                    {
                        _loginModel.ErrorMessage2 = "服务器出现问题, 请稍后重试";
                        Application.Current.Dispatcher.Invoke(onError);
                    }
                }else
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("username", _loginModel.UserName);
                    parameters.Add("password", _loginModel.Password);
                    // Only the default endpoint receives the extra loginFrom field.
                    parameters.Add("loginFrom", "solrevex_clent");
                    EOResponse response = eoBrowser.Post(appConfig.AuthUrl, parameters, 1);
                    _loginModel.LoadingVisibility = Visibility.Hidden;
                    if (response.Status == 200)
                    {
                        SaveUserInfo();
                        Application.Current.Dispatcher.Invoke(onSuccess);
                    }
                    else if (response.Status == 401)
                    {
                        _loginModel.ErrorMessage2 = "用户名或密码错误, 请重新输入";
                        Application.Current.Dispatcher.Invoke(onError);
                    }
                    else
                    {
                        _loginModel.ErrorMessage2 = "服务器出现问题, 请稍后重试";
                        Application.Current.Dispatcher.Invoke(onError);
                    }
                }
            }).Start();
        }

        private static byte[] FromHex(String hex)
        {
            List<byte> raw = new List<byte>();
            for (int i = 0; i < hex.Length; i += 2)
            {
                raw.Add(Convert.ToByte(hex.Substring(i, 2), 16));
            }
            return raw.ToArray();
        }

        private bool validate()
        {
            // Clearing both messages first keeps a retry from showing stale errors. Both fields
            // are checked, so two messages can appear together, and whitespace-only input counts
            // as empty.
            _loginModel.ErrorMessage1 = _loginModel.ErrorMessage2 = null;
            bool result = true;
            if (_loginModel.UserName == null || _loginModel.UserName.Trim().Length == 0)
            {
                _loginModel.ErrorMessage1 = "●请输入用户名";
                result = false;
            }

            if (_loginModel.Password == null || _loginModel.Password.Trim().Length == 0)
            {
                _loginModel.ErrorMessage2 = "●请输入密码";
                result = false;
            }
            return result;
        }

        private void LoadUserInfo()
        {
            // With no saved file, the model keeps whatever user name it already had.
            if (!File.Exists(userInfoFile))
                return ;
            string fileContent = File.ReadAllText(userInfoFile, System.Text.Encoding.UTF8);
            Dictionary<string, string> userinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(fileContent);
            // Only the user name is restored; the two flags written by SaveUserInfo are not read
            // back.
            _loginModel.UserName = userinfo["username"];
        }

        private void SaveUserInfo()
        {
            // Overwrites the file after each successful login with the user name and both flags;
            // the password is not stored.
            Dictionary<string, object> userinfo = new Dictionary<string, object>();
            userinfo.Add("username", _loginModel.UserName);
            userinfo.Add("isIxretorYonghu", _loginModel.IxretorYonghu);
            userinfo.Add("isSyberioYonghu", _loginModel.SyberioYonghu);
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(userinfo);
            File.WriteAllText(userInfoFile, json, System.Text.Encoding.UTF8);
        }
    }
}
