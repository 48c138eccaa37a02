/*
 * Tests the EO browser HTTP wrapper, the class-room title formatting, the main service's page
 * switching and large-file upload, and the update check, all against the in-process test server.
 * Most tests build a MEF container from the listed types, so each service gets the model and
 * config instances it imports. Script calls made by the main service are observed either through a
 * list passed as its callback or by capturing the console.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using FenneNex;
using Newtonsoft.Json.Linq;
using Xunit;

public class EOBrowserTests
{
    private readonly AppConfig appConfig = new AppConfig();
    private readonly EOBrowser eoBrowser = new EOBrowser();

    public EOBrowserTests()
    {
        TestServer.Ensure();
    }

    [Fact]
    public void PostSendsTheFormToEachLoginWithTheAuthSourceHeaderForType1()
    {
        var parameters = new Dictionary<string, string> { { "username", "张老师" }, { "password", "secret" } };
        // Type 1 adds the auth-source header, and each login echoes "UP" only when it receives it.
        foreach (string url in new[] { appConfig.AuthUrl, appConfig.OAuthUrl, appConfig.SyberioOAuthUrl })
        {
            EOResponse response = eoBrowser.Post(url, parameters, 1);
            Assert.Equal(200, response.Status);
            Assert.Equal("张老师", (string)JObject.Parse(response.Content)["username"]);
            Assert.Equal("UP", (string)JObject.Parse(response.Content)["authSource"]);
        }
        // Without the type argument no header is sent, so authSource is absent.
        Assert.Null((string)JObject.Parse(eoBrowser.Post(appConfig.AuthUrl, parameters).Content)["authSource"]);
    }

    [Fact]
    public void GetGivesTheServersStatusAndBodyAndGetAsJsonParsesOnly200()
    {
        EOResponse home = eoBrowser.Get(appConfig.FenneNexUrl);
        Assert.Equal(200, home.Status);
        Assert.Contains("题库", home.Content);
        // Get returns the status even for 404 instead of throwing.
        Assert.Equal(404, eoBrowser.Get(appConfig.FenneNexUrl + "missing").Status);
        // GetAsJson yields null for any status other than 200.
        Assert.Null(eoBrowser.GetAsJson(appConfig.FenneNexUrl + "missing"));
        // The STS reply's fileName ends with the requested name.
        Assert.EndsWith("/a.mp4", (string)eoBrowser.GetAsJson("http://sts.questionbank.example/wj-db-mst/mst/vod/sts?fileName=a.mp4")["fileName"]);
    }
}

public class ClassRoomServiceTests
{
    [Fact]
    public void CourseLineSpacingAndCloseButtonFollowTheLengthAndStatusRules()
    {
        // Only the service and its model are in the container; the model export is shared, so the
        // instance fetched below is the one the service writes to.
        var container = new CompositionContainer(new TypeCatalog(typeof(ClassRoomService), typeof(ClassRoomModel)));
        var service = container.GetExportedValue<ClassRoomService>();
        var model = container.GetExportedValue<ClassRoomModel>();

        service.Init("1-2班", "语文", "古诗", "01/01", "PROCESSING");
        // Short fields are joined by four spaces.
        Assert.Equal("1-2班    语文    古诗", model.courseTimeNm);
        Assert.Equal("01/01", model.timeperiod);
        Assert.Equal("Visible", model.visibility);

        service.Init(new string('a', 20), new string('b', 40), "s", "t", "processing");
        // Here the fields total 61 characters and are joined by three spaces instead.
        Assert.Equal(new string('a', 20) + "   " + new string('b', 40) + "   s", model.courseTimeNm);
        // Lower-case "processing" hides the close button, so the status check is case-sensitive.
        Assert.Equal("Hidden", model.visibility);
        // setStatus alone updates the button on the same model.
        service.setStatus("PROCESSING");
        Assert.Equal("Visible", model.visibility);
    }
}

public class MainServiceTests
{
    /// <summary>
    /// A fresh container per test instance keeps the service's state from carrying between tests.
    /// </summary>
    private readonly CompositionContainer container = new CompositionContainer(new TypeCatalog(typeof(MainService), typeof(MainModel),
        typeof(ClassRoomService), typeof(ClassRoomModel), typeof(AppConfig), typeof(EOBrowser)));
    private readonly EO.WebBrowser.WebView webView = new EO.WebBrowser.WebView();

    public MainServiceTests()
    {
        TestServer.Ensure();
    }

    [Fact]
    public void ClassRoomAndCloseClassGoBackToTheListAndItsHomePage()
    {
        var mainService = container.GetExportedValue<MainService>();
        var mainModel = container.GetExportedValue<MainModel>();
        var scripts = new List<string>();
        // Recording each script the service runs lets the close sequence be checked in order.
        mainService.Init(scripts.Add, webView);
        Assert.Equal("http://localhost:18080/", mainModel.HomePage);
        Assert.Equal("../classList/ClassListTitleBar.xaml", mainModel.TitleBarSource);

        mainService.GotoClassRoomPage("1-2班", "语文", "古诗", "01/01", 1, 2, 3, 4, "PROCESSING");
        Assert.Equal("../classRoom/ClassRoomTitleBar.xaml", mainModel.TitleBarSource);
        mainService.CloseClass();
        // Closing runs these two scripts in this order, then returns to the list title bar and
        // home page.
        Assert.Equal(new[] { "window._closeClass();", "window._closewindow();" }, scripts);
        Assert.Equal("../classList/ClassListTitleBar.xaml", mainModel.TitleBarSource);
        Assert.Equal(mainModel.HomePage, webView.Url);
    }

    [Fact]
    public void UploadLargeFileStoresTheFileUnderTheStsKeyOrTellsThePageItFailed()
    {
        var mainService = container.GetExportedValue<MainService>();
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "lesson video");
        string output = TestServer.WaitForConsole(() => mainService.uploadLargeFile(webView, file, "lesson.mp4", 1), "clientSuccessToast");
        // The key reported to the page is the storage key the server used.
        string key = Regex.Match(output, "closeUploadLargeFile\\(\"([^\"]+)\"\\)").Groups[1].Value;
        Assert.EndsWith("/lesson.mp4", key);
        // The test server stores uploads under temp/oss/questionbank-vod/key.
        Assert.Equal("lesson video", File.ReadAllText(Path.Combine(Path.GetTempPath(), "oss", "questionbank-vod", key)));

        // A missing source file still closes the dialog with an empty key and shows the failure
        // toast.
        output = TestServer.WaitForConsole(() => mainService.uploadLargeFile(webView, file + ".missing", "lesson.mp4", 1), "clientFailToast");
        Assert.Contains("window.closeUploadLargeFile(\"\");", output);
        Assert.Contains("window.clientFailToast();", output);

        // the STS server can't be reached: the page is told at once, and shows no progress
        System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
        // A proxy on port 1 makes every WebRequest fail to connect; DefaultWebProxy is
        // process-wide, so it is restored in finally.
        System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://localhost:1");
        try
        {
            output = TestServer.WaitForConsole(() => mainService.uploadLargeFile(webView, file, "lesson.mp4", 1), "clientFailToast");
        }
        finally
        {
            System.Net.WebRequest.DefaultWebProxy = proxy;
        }
        Assert.Contains("window.clientFailToast();", output);
        Assert.DoesNotContain("updateProgressPercentage", output);
    }
}

public class UpdateCheckServiceTests
{
    [Fact]
    public void TheServersVersionFileMatchesThisVersionSoNoUpdateStarts()
    {
        TestServer.Ensure();
        var container = new CompositionContainer(new TypeCatalog(typeof(UpdateCheckService), typeof(AppConfig)));
        var service = container.GetExportedValue<UpdateCheckService>();
        // GetVersionInfo is a private instance method, reached by reflection and invoked with no
        // arguments.
        var getVersionInfo = typeof(UpdateCheckService).GetMethod("GetVersionInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var versionInfo = (VersionInfo)getVersionInfo.Invoke(service, null);
        // The server's version file carries the same version as AppConfig, so no update is
        // started.
        Assert.Equal(new AppConfig().Version, versionInfo.Version);
        Assert.EndsWith(".exe", versionInfo.DownloadFile);
    }
}
