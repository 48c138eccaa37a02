using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using import_questions_c.cutting;
using import_questions_c.question;
using import_questions_c.util;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using W = DocumentFormat.OpenXml.Wordprocessing;

public class CuttingWordDocumentTests
{
    /// <summary>
    /// The folder the cut's .docx and .html files are read back from. The GetFiles checks count
    /// every matching file in it.
    /// </summary>
    public static readonly string Target = Path.Combine(Path.GetTempPath(), "import_questions");
    public static readonly string Paper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "paper.docx");
    private readonly CuttingWordDocument cutting = new CuttingWordDocument();
    private readonly PaperQuestion root;

    public CuttingWordDocumentTests()
    {
        TestServer.Ensure();
        // Both addresses use port 18080, the port the URLs asserted in the HTML test are built on.
        UdpClientHelper.udpInfoVO.uploadFileUrl = "http://localhost:18080/questionbankquestion/upload";
        UdpClientHelper.udpInfoVO.ossDownloadDomain = "http://localhost:18080/questionbankquestions/download";
        var document = new Microsoft.Office.Tools.Word.Document(Open(Paper));
        root = PaperQuestion.build(document);
        // Mono has no COM: the release of Word's objects at the end of the cut throws (NOTES).
        Assert.Throws<ArgumentException>(() => cutting.cuttingWord(root, document));
    }

    public static Microsoft.Office.Interop.Word.Document Open(string path)
    {
        object file = path, m = Type.Missing;
        return new Microsoft.Office.Interop.Word.Application().Documents.Open(ref file, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m, ref m);
    }

    /// <summary>
    /// Joins the text of the body's top-level paragraphs with "|". An empty paragraph therefore
    /// shows as an empty field, which gives the leading "|" expected for 1_qa.docx.
    /// </summary>
    public static string Text(string name)
    {
        using (var document = WordprocessingDocument.Open(Path.Combine(Target, name), false))
        {
            return string.Join("|", document.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Select(p => p.InnerText));
        }
    }

    [Fact]
    public void CutWritesEachPartAndTheWholeQuestionAndRecordsTheirRanges()
    {
        Assert.Equal(new[] { "1", "2" }, root.children.Select(q => q.getName()));
        Assert.Equal("2.1", root.children[1].children.Single().name);
        Assert.Equal(new[] { "1_a.docx", "1_e.docx", "1_q.docx", "1_qa.docx", "2_q.docx", "2_qa.docx" },
            Directory.GetFiles(Target, "*.docx").Select(Path.GetFileName).OrderBy(f => f));
        Assert.Equal("1. 下列哪个是质数？|A. 4  B. 7", Text("1_q.docx"));
        Assert.Equal("|1. 下列哪个是质数？|A. 4  B. 7|答案: B|解析: 7 只能被 1 和 7 整除。", Text("1_qa.docx"));
        using (var q1 = WordprocessingDocument.Open(Path.Combine(Target, "1_q.docx"), false))
        {
            // the marker picture is dropped, the figure stays
            Assert.Single(q1.MainDocumentPart.Document.Body.Descendants<W.Drawing>());
        }
        using (var q2 = WordprocessingDocument.Open(Path.Combine(Target, "2_q.docx"), false))
        {
            A.Blip blip = q2.MainDocumentPart.Document.Body.Descendants<A.Blip>().Single();
            Assert.Null(blip.Link);
            using (var image = q2.MainDocumentPart.GetPartById(blip.Embed).GetStream())
            using (var bytes = new MemoryStream())
            {
                image.CopyTo(bytes);
                Assert.Equal(File.ReadAllBytes(TestServer.LinkedPicture), bytes.ToArray());
            }
        }
        PaperQuestion first = root.children[0], second = root.children[1];
        Assert.Equal(new[] { 1, 24, 25, 30, 31, 50 }, new[] { first.rangeStart, first.rangeEnd, first.answer.rangeStart, first.answer.rangeEnd, first.explanations.rangeStart, first.explanations.rangeEnd });
        // Question 2 spans 1 to 20, and its single sub-question 2.1 spans 11 to 20, ending where
        // its parent ends.
        Assert.Equal(new[] { 1, 20, 11, 20 }, new[] { second.rangeStart, second.rangeEnd, second.children[0].rangeStart, second.children[0].rangeEnd });
    }

    [Fact]
    public void CleanRemovesOnlyTheSplittersBookmarks()
    {
        // Runs on the files the constructor's cut wrote. Only "keep_me" is expected to remain, and
        // only in question 1's two files; every other file must have no bookmark left.
        cutting.deleteWordBookmark();
        foreach (string file in Directory.GetFiles(Target, "*.docx"))
        {
            using (var document = WordprocessingDocument.Open(file, false))
            {
                var names = document.MainDocumentPart.Document.Body.Descendants<W.BookmarkStart>().Select(b => b.Name.Value).ToList();
                Assert.Equal(file.EndsWith("1_q.docx") || file.EndsWith("1_qa.docx") ? new[] { "keep_me" } : new string[0], names);
            }
        }
    }

    [Fact]
    public void ConvertWritesHtmlWithEachPictureUploadedAndLinked()
    {
        cutting.convertToHtml(root);
        Assert.Equal(new[] { "1_a.html", "1_e.html", "1_q.html", "2_q.html" }, Directory.GetFiles(Target, "*.html").Select(Path.GetFileName).OrderBy(f => f));
        string html = File.ReadAllText(Path.Combine(Target, "1_q.html"));
        Assert.Contains("A. 4  B. 7", html);
        // The picture link is the download address with appname "questionbank", today's date as
        // yyyyMMdd and the picture's file name. The server joins these into
        // storage/questionbank/date/filename, the folder where uploads are stored.
        string url = "http://localhost:18080/questionbankquestions/download?appname=questionbank&date=" + DateTime.Now.ToString("yyyyMMdd") + "&filename=1_q.001.png";
        Assert.Contains("<img src=\"" + url + "\"", html);
        // Fetching the linked address must give back exactly the bytes of the picture written
        // beside the HTML.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Target, "1_q.001.png")), new System.Net.WebClient().DownloadData(url));
    }

    [Fact]
    public void UploadSendsEachFileAndKeepsItsUrl()
    {
        // Conversion comes first because the HTML files are among the files uploaded.
        cutting.convertToHtml(root);
        cutting.uploadFile(root);
        string date = DateTime.Now.ToString("yyyyMMdd");
        PaperQuestion first = root.children[0];
        Assert.Equal(new[] { "1_q.docx", "1_q.html", "1_a.docx", "1_a.html", "1_e.docx", "1_e.html", "1_qa.docx", "2_q.docx", "2_qa.docx" }.Select(f => "questionbank/" + date + "/" + f),
            new[] { first.docUrl, first.htmlDocUrl, first.answer.docUrl, first.answer.htmlDocUrl, first.explanations.docUrl, first.explanations.htmlDocUrl, first.wholeDocUrl, root.children[1].docUrl, root.children[1].wholeDocUrl });
        // Question 2 has no answer file, so its answer gets no URL.
        Assert.Null(root.children[1].answer.docUrl);
        // Uploads land in storage/questionbank/date on the server, so the stored copy must match
        // the local file byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Target, "1_qa.docx")), File.ReadAllBytes(Path.Combine(TestServer.Storage, "questionbank", date, "1_qa.docx")));
    }
}
