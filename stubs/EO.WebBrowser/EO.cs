// Stand-in for the EO.WebBrowser browser engine (EO.Base, EO.WebEngine, EO.WebBrowser, EO.WebBrowser.Wpf),
// which no registry serves. Rendering and script are not rebuilt: a script given to a view is only
// written to the console. Requests are real: a view loads its URL and LoadRequest sends the request's
// method, headers and post data, and the server's status and body come back.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading.Tasks;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.essentialobjects.com/wpf/", "EO.WebBrowser")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.essentialobjects.com/wpf/", "EO.WebBrowser.Wpf")]

namespace EO.Base
{
    public delegate void Action();

    public static class Runtime
    {
        public static bool EnableEOWP { get; set; }
    }
}

namespace EO.Base.UI
{
    /// <summary>The view's dispatcher: with no rendering thread to marshal to, it runs the call at once.</summary>
    public class Dispatcher
    {
        public object Invoke(Delegate method)
        {
            return method.DynamicInvoke();
        }
    }
}

namespace EO.WebEngine
{
    public class BrowserOptions
    {
        public bool AllowJavaScriptCloseWindow { get; set; }
        public bool EnableWebSecurity { get; set; }
        public bool AllowPlugins { get; set; }
    }

    public enum ErrorCode { OK, ERR_ABORTED, LOAD_STARTED }

    public class Request
    {
        public Request(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
        public string Method { get; set; } = "GET";
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public PostData PostData { get; } = new PostData();
    }

    public class PostData
    {
        internal readonly List<string> Values = new List<string>();

        public void AddValue(string name, string value)
        {
            Values.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value));
        }
    }
}

namespace EO.WebBrowser
{
    using EO.WebEngine;

    public static class Runtime
    {
        public static int RemoteDebugPort { get; set; }
        public static bool AutoScanCommonPlugins { get; set; }
        public static string ExtraCommandLineArgs { get; set; }
        public static void SetDefaultBrowserOptions(BrowserOptions options)
        {
        }

        public static void AddLicense(string key)
        {
        }
    }

    public class ThreadRunner
    {
        public WebView CreateWebView()
        {
            return new WebView();
        }

        /// <summary>Runs the action to its end, one at a time, as the runner's single thread would.</summary>
        public void Send(EO.Base.Action action)
        {
            lock (this)
            {
                action();
            }
        }
    }

    public class JSValue
    {
        public object Value { get; set; }
    }

    public delegate object JSExtInvokeHandler(JSValue[] args);

    public delegate void JSExtInvokeEventHandler(object sender, JSExtInvokeArgs e);

    public class JSExtInvokeArgs : EventArgs
    {
        public object[] Arguments { get; set; }
    }

    public class NavigationTask
    {
        internal Task task;

        internal NavigationTask(WebView webView)
        {
            WebView = webView;
        }

        public WebView WebView { get; private set; }
        public int HttpStatusCode { get; internal set; }

        public void WaitOne()
        {
            task.Wait();
        }
    }

    public class WebView
    {
        private string url;
        private string text;
        private readonly Dictionary<string, Delegate> extensions = new Dictionary<string, Delegate>();

        public EO.Base.UI.Dispatcher Dispatcher { get; } = new EO.Base.UI.Dispatcher();

        public event EventHandler<RequestPermissionEventArgs> RequestPermissions;
        public event EventHandler<BeforeContextMenuEventArgs> BeforeContextMenu;
        public event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;
        public event EventHandler<NewWindowEventArgs> NewWindow;
        public event EventHandler<BeforeDownloadEventArgs> BeforeDownload;
        public event EventHandler<DownloadEventArgs> DownloadCompleted;
        /// <summary>
        /// Of these events only BeforeNavigate is ever raised in this stub. A failed load does not
        /// raise LoadFailed, unlike the engine; the exception's message becomes the page text and
        /// the status is 0.
        /// </summary>
        public event EventHandler<LoadFailedEventArgs> LoadFailed;

        /// <summary>Setting it navigates there: BeforeNavigate is raised and the page is loaded.</summary>
        public string Url
        {
            get { return url; }
            set
            {
                BeforeNavigate?.Invoke(this, new BeforeNavigateEventArgs { NewUrl = value, OldUrl = url });
                url = value;
                LoadRequest(new Request(value));
            }
        }

        public NavigationTask LoadRequest(Request request)
        {
            NavigationTask navigation = new NavigationTask(this);
            navigation.task = Task.Run(() => navigation.HttpStatusCode = Load(request));
            return navigation;
        }

        private int Load(Request request)
        {
            WebResponse response;
            try
            {
                WebRequest web = WebRequest.Create(request.Url);
                web.Method = request.Method;
                web.Headers.Add(request.Headers);
                if (request.Method == "POST")
                {
                    web.ContentType = "application/x-www-form-urlencoded";
                    using (StreamWriter writer = new StreamWriter(web.GetRequestStream()))
                    {
                        writer.Write(string.Join("&", request.PostData.Values));
                    }
                }
                response = web.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = e.Response;
            }
            catch (Exception e)
            {
                text = e.Message;
                return 0;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                text = reader.ReadToEnd();
                HttpWebResponse http = response as HttpWebResponse;
                return http == null ? 200 : (int)http.StatusCode;
            }
        }

        /// <summary>The text of the page last loaded.</summary>
        public string GetText()
        {
            return text;
        }

        public void RegisterJSExtensionFunction(string name, JSExtInvokeHandler handler)
        {
            extensions[name] = handler;
        }

        public void RegisterJSExtensionFunction(string name, JSExtInvokeEventHandler handler)
        {
            extensions[name] = handler;
        }

        /// <summary>
        /// Nothing is evaluated and the result is always null, whereas the engine runs the script
        /// and returns its value.
        /// </summary>
        public object EvalScript(string script)
        {
            Console.WriteLine("EvalScript: " + script);
            return null;
        }

        public void ExecuteScript(string script)
        {
            EvalScript(script);
        }
    }

    public class RequestPermissionEventArgs : EventArgs
    {
        /// <summary>
        /// An empty body: no request is denied, and none is ever made, since RequestPermissions is
        /// never raised.
        /// </summary>
        public void Deny()
        {
        }
    }

    public class MenuItem
    {
        /// <summary>
        /// The text and command id are dropped, so an added item carries neither.
        /// </summary>
        public MenuItem(string text, int commandId)
        {
        }
    }

    public class Menu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();
    }

    public class BeforeContextMenuEventArgs : EventArgs
    {
        public Menu Menu { get; } = new Menu();
    }

    public class BeforeNavigateEventArgs : EventArgs
    {
        public string NewUrl { get; set; }
        public string OldUrl { get; set; }
    }

    public class NewWindowEventArgs : EventArgs
    {
    }

    public class BeforeDownloadEventArgs : EventArgs
    {
        public string FilePath { get; set; }
    }

    public class DownloadItem
    {
        public string FullPath { get; set; }
    }

    public class DownloadEventArgs : EventArgs
    {
        public DownloadItem Item { get; set; }
    }

    public class LoadFailedEventArgs : EventArgs
    {
        public ErrorCode ErrorCode { get; set; }
    }
}

namespace EO.WebBrowser.Wpf
{
    public class WebControl : System.Windows.FrameworkElement
    {
        public WebView WebView { get; set; } = new WebView();
    }
}
