/*
 * Drives the add-in's start-up and its UDP bridge to the question-bank client against the
 * in-process test server, with NLog routed into memory so log lines can be asserted. The first
 * test starts the add-in with a saved user and a paper, then checks the shared user record and the
 * finish message on the console. Other tests exercise the bridge's recovery after bad messages,
 * login URL choice per user kind, and the HTTP post and download helpers. Every test that starts
 * the bridge stops it in a finally block, because its ports are fixed.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenneNex;
using FenneNex.main;
using import_questions_c.http;
using import_questions_c.util;
using NLog;
using NLog.Targets;
using Xunit;

public class AddInStartTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test logs into its own empty target; the
    /// message-only layout lets assertions compare bare text.
    /// </summary>
    private readonly MemoryTarget log = new MemoryTarget { Layout = "${message}" };
    private readonly AppConfig appConfig = new AppConfig();

    public AddInStartTests()
    {
        TestServer.Ensure();
        // Replaces the whole NLog configuration, sending every logger to the memory target.
        LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteTo(log));
    }

    [Fact]
    public void WordStartsTheAddInWithTheClientsUserAndTheClientHearsWhenItIsDone()
    {
        // The saved client user the start-up reads; its username and flag reappear in the shared
        // record asserted below.
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "QuestionBankClientUser.json"), "{\"username\":\"张老师\",\"isIxretorYonghu\":true,\"isSyberioYonghu\":false}");
        var container = new CompositionContainer(new TypeCatalog(typeof(MainService), typeof(MainModel), typeof(ClassRoomService), typeof(ClassRoomModel), typeof(AppConfig), typeof(EOBrowser)));
        // The script callback ignores everything: this test reads console output, not scripts.
        container.GetExportedValue<MainService>().Init(js => { }, new EO.WebBrowser.WebView());
        // a user of the second platform must not be signed in at the plain one
        VstoStarter.AuthUrl = appConfig.FenneNexUrl + "missing?";
        // Starts the bridge before the add-in runs so the add-in's request for the login user gets
        // an answer.
        VstoStarter.initRecv();
        try
        {
            string start = "/{'paperId':104,'numberClientId':1,'authType':2,'userId':1,'clientType':2}";
            // Mono has no COM: the cut step ends in the release of Word's objects (NOTES).
            string output = TestServer.WaitForConsole(() => Assert.Throws<ArgumentException>(() => WINWORD.Program.Main(new[] { "/XX", start, CuttingWordDocumentTests.Paper })), "window.wordImportFinish(");
            Assert.Equal("张老师", UdpClientHelper.udpInfoVO.username);
            Assert.Equal("true", UdpClientHelper.udpInfoVO.isIxretorYonghu);
            // The upload URL and auth URL come from AppConfig, not from the user file.
            Assert.Equal(appConfig.TkstglUrl + "/questionbankquestion/upload", UdpClientHelper.udpInfoVO.uploadFileUrl);
            Assert.Equal(appConfig.OAuthUrl, UdpClientHelper.udpInfoVO.ixreTorAuthUrl);
            Assert.Contains("UploadFile login result    {\"username\":\"张老师\",\"authSource\":\"UP\"}", log.Logs);
            // The cut produced a question file whose text is compared through the cutting tests'
            // helper.
            Assert.Equal("|2. 看图计算。|(1) 2+3=?", CuttingWordDocumentTests.Text("2_qa.docx"));
            Assert.Contains("window.wordImportFinish({\"type\":\"VSTOActived\",\"batchQuestionBankQuestionCmdId\":null,\"paperId\":0});", output);
        }
        finally
        {
            // Frees the bridge's fixed ports for the next test.
            VstoStarter.destroy();
        }
    }

    [Fact]
    public void TheClientsBridgeGoesOnAnsweringAfterAMessageItCannotServe()
    {
        string userFile = Path.Combine(Path.GetTempPath(), "QuestionBankClientUser.json");
        // With no user file, the first login request has no user to report.
        File.Delete(userFile);
        VstoStarter.initRecv();
        try
        {
            // Binds the port where the bridge sends its answers.
            using (UdpClient word = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5555)))
            {
                // Without a timeout a missing reply would hang the test; now Receive throws after
                // five seconds.
                word.Client.ReceiveTimeout = 5000;
                // asked before anyone has logged in, then a message that is no JSON
                SendToClient("{\"type\":\"ObtainLoginUser\"}");
                SendToClient("no json");
                // Gives the bridge time to handle both bad messages before the user file exists,
                // so the first request cannot see it.
                Thread.Sleep(500);
                File.WriteAllText(userFile, "{\"username\":\"张老师\"}");
                SendToClient("{\"type\":\"ObtainLoginUser\"}");
                IPEndPoint client = null;
                // Only one datagram is read, so this passes only if neither earlier message
                // produced a reply.
                Assert.Contains("\"username\":\"张老师\"", Encoding.Unicode.GetString(word.Receive(ref client)));
            }
        }
        finally
        {
            VstoStarter.destroy();
        }
    }

    /// <summary>
    /// Sends one UTF-16 datagram from a fresh, unbound socket to the bridge's receive port on
    /// loopback.
    /// </summary>
    private static void SendToClient(string message)
    {
        byte[] buffer = Encoding.Unicode.GetBytes(message);
        using (UdpClient sender = new UdpClient())
        {
            sender.Send(buffer, buffer.Length, new IPEndPoint(IPAddress.Loopback, 8888));
        }
    }

    [Fact]
    public void LoginPostsToTheUrlOfTheUsersKindWithTheAuthSourceHeader()
    {
        string missing = appConfig.FenneNexUrl + "missing";
        // Only the URL matching each kind points at a working login; the others point at a missing
        // page, so a logged success shows the kind picked the right URL.
        foreach (string kind in new[] { "plain", "ixreTor", "syberio" })
        {
            UdpClientHelper.udpInfoVO = new UdpClientHelper.UdpInfoVO
            {
                username = kind,
                password = "secret",
                isIxretorYonghu = kind == "ixreTor" ? "True" : "False",
                isSyberioYonghu = kind == "syberio" ? "True" : "False",
                rzPTDomain = kind == "plain" ? appConfig.AuthUrl : missing + "?",
                ixreTorAuthUrl = kind == "ixreTor" ? appConfig.OAuthUrl : missing,
                syberioAuthUrl = kind == "syberio" ? appConfig.SyberioOAuthUrl : missing,
            };
            UploadFile.login();
            // Last() is the entry just written by this loop pass.
            Assert.Equal("UploadFile login result    {\"username\":\"" + kind + "\",\"authSource\":\"UP\"}", log.Logs.Last());
        }
    }

    [Fact]
    public void HttpPostGivesTheAnswersBody()
    {
        // The test server echoes the posted body, so HttpPost must return the response body
        // unchanged.
        Assert.Equal("{\"paperId\":104}", UploadFile.HttpPost(appConfig.TkVstoUrl + "/import", "{\"paperId\":104}"));
    }

    [Fact]
    public void DownloadFileWritesTheFileOrSaysItFailed()
    {
        // GetTempFileName creates an empty file, which the download overwrites.
        string file = Path.GetTempFileName();
        Assert.True(UploadFile.DownloadFile(appConfig.OssDownloadDomain + "?appname=paper&date=static&filename=link.png", file));
        Assert.Equal(File.ReadAllBytes(TestServer.LinkedPicture), File.ReadAllBytes(file));
        // A file the server lacks must give false rather than an exception.
        Assert.False(UploadFile.DownloadFile(appConfig.OssDownloadDomain + "?appname=paper&date=static&filename=none.png", file));
    }
}
