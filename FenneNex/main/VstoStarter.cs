/*
 * Links the embedded web page to Word. Script functions registered on the view launch WINWORD.EXE
 * with question parameters, either to import a chosen file or to edit a downloaded document. A
 * receive thread on loopback UDP port 8888 records VSTOActived messages and answers
 * ObtainLoginUser with user and address settings, sent from port 6666 to port 5555. A half-second
 * timer treats more than a second without VSTOActived messages as the end of the session, then
 * calls the page's questionEdited or wordImportFinish. All state is static, so one import or edit
 * is tracked at a time; registerJSExtension and initRecv must both run before messages can be
 * handled.
 */
using EO.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace FenneNex.main
{
    public class VstoStarter
    {
        //导入试题参数
        static string PARAMS = string.Empty;
        /// <summary>
        /// Set by the receive thread while VSTOActived messages arrive and cleared by the refresh
        /// heartbeat; while true, new import or edit requests are refused.
        /// </summary>
        static bool hasActive = false;
        /// <summary>
        /// Decides which page callback the heartbeat fires when the session ends: questionEdited
        /// after an edit, wordImportFinish after an import.
        /// </summary>
        static bool isEdited = false;

        /// <summary>
        /// File time, in 100 ns ticks, of the last accepted request; zero means none, and requests
        /// within 6 seconds of it are dropped.
        /// </summary>
        static long preTime = 0;
        /// <summary>
        /// Time of the latest VSTOActived message; zero means no session is being watched.
        /// </summary>
        static long VSTOActivedTime = 0;

        // 题库试题管理URL
        public static string TkstglUrl = string.Empty;
        // 题库试题VSTO URL
        public static string TkVstoUrl = string.Empty;
        // 图片绑定Oss数据Form
        public static string OssDownloadDomain = string.Empty;
        // 图片绑定Oss文件add-dbwjk.css下载路径
        public static string CssFontFilePath = string.Empty;
        // 认证平台URL
        public static string AuthUrl = string.Empty;
        // 第二认证平台URL
        public static string IxreTorAuthUrl = string.Empty;
        // 第三认证平台URL
        public static string SyberioAuthUrl = string.Empty;

        //当前成功导入的试卷Id
        static long currentPaperId = 0;

        //用户信息文件
        static string userInfoFile = Path.Combine(Path.GetTempPath(), "QuestionBankClientUser.json");

        static Thread thrReceive = null;
        static WebView _webView = null;
        /// <summary>
        /// The message most recently decoded by the receive thread. It is never null when the
        /// heartbeat reads it, because VSTOActivedTime becomes nonzero only after a message has
        /// been decoded.
        /// </summary>
        static MessageInfo messageInfo = null;

        /// <summary>
        /// Stores the view, starts the refresh heartbeat and registers the page-callable functions.
        /// Each call starts another heartbeat timer.
        /// </summary>
        public static void registerJSExtension(WebView webView)
        {
            _webView = webView;
            initRefreshViewHeartBeat();

            webView.RegisterJSExtensionFunction("originalImportQuestions", (sender, _event) =>
            {
                if (hasActive)
                {
                    MessageBox.Show("您正在进行导入或者编辑试题操作。");
                    return;
                }
                isEdited = false;
                // Throttling: the first request only records the time, and later ones pass only
                // after at least 6 whole seconds. For example, 5.9 s truncates to 5 and the
                // request is ignored, leaving preTime unchanged.
                if (preTime == 0)
                {
                    preTime = DateTime.UtcNow.ToFileTimeUtc();
                }
                else
                {
                    long localTime = DateTime.UtcNow.ToFileTimeUtc();
                    long seconds = (localTime - preTime) / TimeSpan.TicksPerSecond;
                    if (seconds < 6)
                    {
                        return;
                    }
                    preTime = localTime;
                }

                //"{"paperId":104, "numberClientId":1, "authType":2, "userId":1, "clientType":2, "bankType":1, "drawType":2, "hashCode":"abcd1234"}"  
                PARAMS = (String)_event.Arguments[0];
                // A one-shot 500 ms timer moves the work off this callback; when it fires, it asks
                // the page to call preRetryAsync, which opens the file dialog with the saved
                // PARAMS.
                Timer heartbeatTimer = new Timer(500);
                heartbeatTimer.Elapsed += new ElapsedEventHandler(OriginalImportHeartbeat);
                heartbeatTimer.AutoReset = false;
                heartbeatTimer.Enabled = true;

            });

            webView.RegisterJSExtensionFunction("editSingleQuestions", (sender, _event) =>
            {
                if (hasActive)
                {
                    MessageBox.Show("您正在进行导入或者编辑试题操作。");
                    return;
                }
                isEdited = true;
                if (preTime == 0)
                {
                    preTime = DateTime.UtcNow.ToFileTimeUtc();
                }
                else
                {
                    long localTime = DateTime.UtcNow.ToFileTimeUtc();
                    long seconds = (localTime - preTime) / TimeSpan.TicksPerSecond;
                    if (seconds < 6)
                    {
                        return;
                    }
                    preTime = localTime;
                }

                PARAMS = (String)_event.Arguments[0];
                // The edit path calls OnEditQuestion straight from the timer, without the page
                // round trip that imports use.
                Timer heartbeatTimer = new Timer(500);
                heartbeatTimer.Elapsed += new ElapsedEventHandler(EditSingleHeartbeat);
                heartbeatTimer.AutoReset = false;
                heartbeatTimer.Enabled = true;
            });

            webView.RegisterJSExtensionFunction("runingInC", (sender, e) => { });

            // Re-runs the import with the last saved PARAMS, so the page can trigger it again
            // without passing arguments.
            webView.RegisterJSExtensionFunction("preRetryAsync", (sender, e) =>
            {
                OnImportQuestion(PARAMS);
            });
        }

        /// <summary>
        /// Both heartbeat handlers check hasActive again, because a session may have started during
        /// the 500 ms wait.
        /// </summary>
        private static void OriginalImportHeartbeat(Object source, ElapsedEventArgs e)
        {
            if (!hasActive)
            {
                _webView.EvalScript("window.preRetryAsync();");
            }
        }

        private static void EditSingleHeartbeat(Object source, ElapsedEventArgs e)
        {
            if (!hasActive)
            {
                OnEditQuestion(PARAMS);
            }
        }

        private static void OnImportQuestion(string _params)
        {
            var j = new { paperId = 0, numberClientId = 0, authType = 0, userId = 0, clientType = 0 };
            // Only paperId is used from these fields; it is kept so the finish callback can report
            // which paper was imported.
            j = JsonConvert.DeserializeAnonymousType(_params, j);
            _params = ToWordArgument(_params);
            currentPaperId = j.paperId;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "word文件|*.docx;*.doc|All files(*.*)|*.*";
            openFileDialog.RestoreDirectory = true;
            openFileDialog.FilterIndex = 1;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string selectedFile = openFileDialog.FileName;

                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "WINWORD.EXE";
                // Word receives the compacted parameter JSON as one switch token, then the chosen
                // file path in quotes.
                startInfo.Arguments = string.Format("/XX  /{0}  \"{1}\"", _params, selectedFile);
                process.StartInfo = startInfo;
                process.Start();
            }
            else
            {
                // Cancelling the dialog clears the throttle, so the next request goes through at
                // once.
                preTime = 0;
            }
        }

        private static void OnEditQuestion(string _params)
        {
            var j = new { docUrl = string.Empty };
            j = JsonConvert.DeserializeAnonymousType(_params, j);

            // The document always downloads to the same document.docx in a temp subfolder,
            // replacing any earlier one. A failed download launches nothing and tells the page
            // nothing.
            string dirPath = Path.Combine(Path.GetTempPath(), "import_questions_temp_document");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            string filePath = Path.Combine(dirPath, "document.docx");

            bool isSuc = DownloadFile(j.docUrl, filePath);
            if (isSuc)
            {
                var jt = new { singleQueId = 0, questionBankCmdId = 0, serverCmdVersion = 0, paperId = 0, batchQuestionBankQuestionCmdId = string.Empty, paperRecordId = 0, questionBankId = 0, groupId = 0, topicId = 0, subTopicId = 0, paperType = string.Empty, stemType = string.Empty, hashCode = string.Empty };
                // Round-tripping through this fixed field list drops unknown properties, gives
                // missing ones 0 or null, and sets the order Word receives.
                jt = JsonConvert.DeserializeAnonymousType(_params, jt);
                _params = JsonConvert.SerializeObject(jt);

                // paperType becomes a number by text replacement: "test" turns into 2 and null
                // into 1, while any other string, such as "exam", stays as it is. The commas in
                // the patterns always match, because paperType sits between subTopicId and
                // stemType.
                if (jt.paperType == "test")
                {
                    _params = _params.Replace(",\"paperType\":\"test\",", ",\"paperType\":2,");
                }
                else
                {
                    _params = _params.Replace(",\"paperType\":null,", ",\"paperType\":1,");
                }

                _params = ToWordArgument(_params);

                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "WINWORD.EXE";
                startInfo.Arguments = string.Format("/XX  /{0}  \"{1}\"", _params, filePath);
                process.StartInfo = startInfo;
                process.Start();
            }
        }

        private static string ToWordArgument(string json)
        {
            JToken token = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            string compact = JsonConvert.SerializeObject(token, Formatting.None, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
            return compact.Replace(" ", "\\u0020").Replace("\"", "'");
        }

        /// <summary>
        /// Copies the response body to the file in 1 KB reads until Read returns 0. Any failure
        /// returns false, including HTTP error statuses, which GetResponse raises before the file
        /// is created. A failure partway through leaves a partial file.
        /// </summary>
        private static bool DownloadFile(string URL, string filename)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (Stream fileStream = new FileStream(filename, FileMode.Create))
                {
                    byte[] buffer = new byte[1024];
                    int size = responseStream.Read(buffer, 0, buffer.Length);
                    while (size > 0)
                    {
                        fileStream.Write(buffer, 0, size);
                        size = responseStream.Read(buffer, 0, buffer.Length);
                    }
                }
                request.Abort();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        static UdpClient udpcSend, udpcRecv;
        /// <summary>
        /// Binds the receive socket to loopback port 8888, which throws if the port is taken, and
        /// starts the reading thread. That thread is a foreground thread, so it keeps running until
        /// destroy ends it.
        /// </summary>
        public static void initRecv()
        {
            IPEndPoint localIpep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 8888);
            udpcRecv = new UdpClient(localIpep);

            //主线程继续要做的事
            thrReceive = new Thread(new ParameterizedThreadStart(ClientReceiveMessage));
            thrReceive.Start();
        }

        private static void initRefreshViewHeartBeat()
        {
            // Repeats every 500 ms for the life of the process; nothing keeps a reference to stop
            // it.
            Timer refreshViewHeartbeatTimer = new Timer(500);
            refreshViewHeartbeatTimer.AutoReset = true;
            refreshViewHeartbeatTimer.Enabled = true;
            refreshViewHeartbeatTimer.Elapsed += new ElapsedEventHandler(RefreshViewHeartbeat);
        }

        private static void RefreshViewHeartbeat(Object source, ElapsedEventArgs e)
        {
            long localTime = DateTime.UtcNow.ToFileTimeUtc();
            // seconds is truncated, so the session ends once at least 2 whole seconds have passed
            // since the last VSTOActived message; for example, 1.9 s gives 1 and it waits. The
            // zero check keeps the heartbeat idle between sessions.
            long seconds = (localTime - VSTOActivedTime) / TimeSpan.TicksPerSecond;

            if (VSTOActivedTime != 0 && seconds > 1)
            {
                hasActive = false;
                if (isEdited)
                {
                    _webView.EvalScript("window.questionEdited();");
                }
                else
                {
                    messageInfo.paperId = currentPaperId;
                    string _params = JsonConvert.SerializeObject(messageInfo);
                    _webView.EvalScript("window.wordImportFinish(" + _params + ");");
                }
                // Resetting to zero makes the page callback fire only once per session.
                VSTOActivedTime = 0;
            }
        }

        public static void SendMessage(string message)
        {
            // UTF-16 encoding matches the decoding used on the receive side. A socket is bound to
            // port 6666 for each send and closed straight after it.
            byte[] buffer = Encoding.Unicode.GetBytes(message);

            //指定发送端的地址
            IPEndPoint localIpep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 6666);
            udpcSend = new UdpClient(localIpep);

            //指定数据发往的网络地址
            IPEndPoint remoteIpep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 5555);
            udpcSend.Send(buffer, buffer.Length, remoteIpep);
            udpcSend.Close();
        }

        static void ClientReceiveMessage(object obj)
        {
            // This endpoint only serves as a buffer, since Receive overwrites it with each
            // sender's address; the socket's own port 8888 decides what arrives.
            IPEndPoint localIpep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 9999);
            try
            {
                // Receive blocks until a datagram arrives; the outer catch ends the thread when
                // Receive throws, as it does after destroy closes the socket.
                while (true)
                {
                    byte[] buffer = udpcRecv.Receive(ref localIpep);
                    // 一条消息处理失败只丢弃这条消息, 接收线程继续
                    try
                    {
                        string message = Encoding.Unicode.GetString(buffer, 0, buffer.Length);
                        // messageInfo is replaced before type is checked, so whatever message came
                        // last becomes the payload sent later with wordImportFinish; unknown types
                        // are otherwise ignored.
                        messageInfo = JsonConvert.DeserializeObject<MessageInfo>(message);

                        switch (messageInfo.type)
                        {
                            case "VSTOActived":
                                {
                                    hasActive = true;
                                    // Each such message pushes the session's end further out,
                                    // because the heartbeat measures from this time.
                                    VSTOActivedTime = DateTime.UtcNow.ToFileTimeUtc();
                                    break;
                                }
                            case "ObtainLoginUser":
                                {
                                    // Without a saved user file, no reply is sent.
                                    if (!File.Exists(userInfoFile))
                                    {
                                        break;
                                    }
                                    string info = File.ReadAllText(userInfoFile, Encoding.UTF8);
                                    Dictionary<string, string> userInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(info);
                                    // Add throws if the saved file already has one of these keys,
                                    // so that request falls into the inner catch and gets no
                                    // reply.
                                    userInfo.Add("uploadFileUrl", TkstglUrl + "/questionbankquestion/upload");
                                    userInfo.Add("tkVstoDomain", TkVstoUrl);
                                    userInfo.Add("rzPTDomain", AuthUrl);
                                    userInfo.Add("ixreTorAuthUrl", IxreTorAuthUrl);
                                    userInfo.Add("syberioAuthUrl", SyberioAuthUrl);
                                    userInfo.Add("ossDownloadDomain", TkstglUrl + "/questionbankquestions/download");
                                    userInfo.Add("cssFontFilePath", CssFontFilePath);
                                    userInfo.Add("currentDirectory", Path.Combine(Environment.CurrentDirectory, "ref"));
                                    SendMessage(JsonConvert.SerializeObject(userInfo));
                                    break;
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Aborts the receive thread and closes its socket; initRecv must run again before messages
        /// are received.
        /// </summary>
        public static void destroy()
        {
            if (thrReceive != null) thrReceive.Abort();
            if (udpcRecv != null) udpcRecv.Close();
        }
    }

    /// <summary>
    /// Shape of incoming UDP JSON messages. type selects the handling, and paperId is overwritten
    /// with the current paper before the object goes to the page.
    /// </summary>
    public class MessageInfo
    {
        public String type;

        public String batchQuestionBankQuestionCmdId;

        public long paperId;
    }
}
