/*
 * Splits an exam paper held in an open Word document into one set of .docx files per question,
 * converts the parts to HTML and uploads the files. cuttingWord empties a temp folder and loads
 * the whole source into Aspose.Words through its Word XML. For each top-level question it extracts
 * the question, answer and explanation bookmarks into separate _q, _a and _e files and joins them
 * into a _qa file, then reopens that file in a hidden Word instance to record bookmark positions.
 * convertToHtml and uploadFile find the files again by the same name pattern, so cuttingWord must
 * run first; uploadFile also expects the .html files that convertToHtml writes. Failures are
 * logged and rethrown as ConvertDocxToHtmlException.
 */
using Aspose.Pdf;
using Aspose.Words;
using Microsoft.Office.Interop.Word;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using import_questions_c.exception;
using import_questions_c.http;
using import_questions_c.question;
using import_questions_c.util;
using Microsoft.Office.Tools.Word;
using Document = Aspose.Pdf.Document;
using Range = Microsoft.Office.Interop.Word.Range;
using Shape = Aspose.Words.Drawing.Shape;

namespace import_questions_c.cutting
{
    /// <summary>
    /// Instance state is only the temp folder path; the logger, defaultDocument and the URL helpers
    /// are static and shared by every instance.
    /// </summary>
    public class CuttingWordDocument
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A blank document used only as the source of the default page colour and background
        /// shape, so each per-question file gets those instead of the source's.
        /// </summary>
        private static Aspose.Words.Document defaultDocument = new Aspose.Words.Document();

        private object objUnit = WdUnits.wdStory;
        /// <summary>
        /// Passed for the optional COM arguments of Close and Quit, so Word uses its own defaults
        /// for them.
        /// </summary>
        private object oMissing = System.Type.Missing;
        /// <summary>
        /// All generated files sit directly in this folder, named from question.getName() plus a
        /// suffix; cuttingWord empties it first.
        /// </summary>
        private string target = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "import_questions");

        /// <summary>
        /// The folder is created up front so that cleanFiles, which lists its entries, and the
        /// later Save calls have a directory to work in.
        /// </summary>
        public CuttingWordDocument()
        {
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
        }

        /// <summary>
        /// 切分Word文档
        /// </summary>
        /// <param name="root">试卷根节点</param>
        /// <param name="sourceDoc">源Word文档</param>
        public void cuttingWord(PaperQuestion root, Microsoft.Office.Tools.Word.Document sourceDoc)
        {
            logger.Info("切分Word开始");
            //删除临时文件夹文件
            cleanFiles(target);

            Microsoft.Office.Interop.Word.Document docSplit = null;
            object missingObj = System.Type.Missing;
            // The whole source is exported as a Word XML string and reloaded into Aspose.Words
            // from its UTF-8 bytes. saveAsDocument later looks bookmarks up by name in this copy,
            // so the names must survive the round trip.
            string docXML = sourceDoc.Range(ref missingObj, ref missingObj).get_XML(false);
            byte[] docXMLByte = Encoding.UTF8.GetBytes(docXML);
            MemoryStream ms = new MemoryStream(docXMLByte);
            Aspose.Words.Document doc = new Aspose.Words.Document(ms);
            // This builder is only read for PageSetup; a new builder is positioned at the start of
            // the document, so the settings come from the first section.
            DocumentBuilder builder = new DocumentBuilder(doc);
            ms.Close();

            // A separate, hidden Word instance is used for reading back the combined files; the
            // finally block quits it whether or not the loop fails.
            Microsoft.Office.Interop.Word.Application docSplitApp = new Microsoft.Office.Interop.Word.Application();
            docSplitApp.Visible = false;
            try
            {
                foreach (PaperQuestion question in root.children)
                {
                    // Cloning and then removing all children keeps the source's styles and lists
                    // but no content; EnsureMinimum adds back one section with an empty paragraph
                    // so the builder has a place to write.
                    var dstDoc = doc.Clone();
                    dstDoc.RemoveAllChildren();
                    dstDoc.EnsureMinimum();
                    dstDoc.PageColor = defaultDocument.PageColor;
                    dstDoc.BackgroundShape = defaultDocument.BackgroundShape;
                    DocumentBuilder dstBuilder = new DocumentBuilder(dstDoc);
                    var ps = builder.PageSetup;
                    dstBuilder.PageSetup.PaperSize = ps.PaperSize;
                    dstBuilder.PageSetup.PageWidth = ps.PageWidth;
                    dstBuilder.PageSetup.PageHeight = ps.PageHeight;
                    dstBuilder.PageSetup.Orientation = ps.Orientation;
                    dstBuilder.PageSetup.TopMargin = ps.TopMargin;
                    dstBuilder.PageSetup.BottomMargin = ps.BottomMargin;
                    dstBuilder.PageSetup.LeftMargin = ps.LeftMargin;
                    dstBuilder.PageSetup.RightMargin = ps.RightMargin;
                    dstBuilder.PageSetup.HeaderDistance = ps.HeaderDistance;
                    dstBuilder.PageSetup.FooterDistance = ps.FooterDistance;
                    dstDoc.UpdatePageLayout();

                    // emptyDoc is cloned after layout setup, so every extracted part starts with the
                    // same page size and margins as the combined file.
                    Aspose.Words.Document emptyDoc = dstDoc.Clone();  // 空文档, 只需要拥有颜色和样式
                    // For a question whose getName() returns "3", the files are 3_q.docx,
                    // 3_a.docx, 3_e.docx and this combined 3_qa.docx.
                    string tempFile = Path.Combine(target, question.getName() + "_qa.docx");
                    // Each part is written only if its bookmark exists; a missing part is simply
                    // left out of the combined file.
                    if (question.bookmarkExists())
                    {
                        Microsoft.Office.Tools.Word.Bookmark bookmark = question.getBookmark();
                        string questionFile = Path.Combine(target, question.getName() + "_q.docx");
                        // saveAsDocument saves the part file and returns the same document, which
                        // is then appended at the end of the combined file with its own formatting
                        // kept.
                        Aspose.Words.Document partDoc = saveAsDocument(questionFile, doc, emptyDoc, bookmark);
                        dstBuilder.MoveToDocumentEnd();
                        dstBuilder.InsertDocument(partDoc, ImportFormatMode.KeepSourceFormatting);
                    }

                    if (question.answer.bookmarkExists())
                    {
                        Microsoft.Office.Tools.Word.Bookmark bookmark = question.answer.getBookmark();
                        string answerFile = Path.Combine(target, question.getName() + "_a.docx");
                        Aspose.Words.Document partDoc = saveAsDocument(answerFile, doc, emptyDoc, bookmark);
                        dstBuilder.MoveToDocumentEnd();
                        dstBuilder.InsertDocument(partDoc, ImportFormatMode.KeepSourceFormatting);
                    }

                    if (question.explanations.bookmarkExists())
                    {
                        Microsoft.Office.Tools.Word.Bookmark bookmark = question.explanations.getBookmark();
                        string explanationsFile = Path.Combine(target, question.getName() + "_e.docx");
                        Aspose.Words.Document partDoc = saveAsDocument(explanationsFile, doc, emptyDoc, bookmark);
                        dstBuilder.MoveToDocumentEnd();
                        dstBuilder.InsertDocument(partDoc, ImportFormatMode.KeepSourceFormatting);
                    }

                    // Replaces any image that is still only a link before the combined file is
                    // saved and reopened.
                    dstDoc = downloadLinkImage(dstDoc);
                    dstDoc.Save(tempFile);

                    // The previous question's document is closed before the next one is opened.
                    if (docSplit != null)
                    {
                        docSplit.Close(ref oMissing, ref oMissing, ref oMissing);
                        docSplit = null;
                    }

                    object readOnly = true;
                    object isVisible = false;
                    object fileName = tempFile;
                    // The combined file is opened read-only and hidden; recordRange reads the
                    // bookmark positions from this file, so the recorded ranges are offsets into
                    // _qa.docx, not into the source document.
                    docSplit = docSplitApp.Documents.Open(ref fileName, ref missingObj, ref readOnly, ref missingObj,
                        ref missingObj, ref missingObj, ref missingObj, ref missingObj, ref missingObj,
                        ref missingObj, ref missingObj, ref isVisible, ref missingObj, ref missingObj,
                        ref missingObj, ref missingObj);
                    // Only the last opened document is left for the finally block to close.
                    recordRange(docSplit, question);
                }
            }
            catch (Exception ex)
            {
                // The original exception is only logged; the exception thrown carries no inner
                // exception, and the finally block still closes Word.
                logger.Info(ex);
                throw new ConvertDocxToHtmlException("cuttingWord exception");
            }
            finally
            {
                if (docSplit != null)
                {
                    docSplit.Close(ref oMissing, ref oMissing, ref oMissing);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(docSplit);
                    docSplit = null;
                }

                // Quit and ReleaseComObject run on every path, so no hidden Word process is left
                // running after an error.
                docSplitApp.Quit(ref oMissing, ref oMissing, ref oMissing);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(docSplitApp);
            }

            logger.Info("切分Word结束");
        }

        /// <summary>
        /// 删除所有生成的word导出的书签
        /// </summary>
        public void deleteWordBookmark()
        {
            // Any failure while reading, editing or saving a file ends the whole loop; files
            // already handled stay saved.
            try
            {
                DirectoryInfo folder = new DirectoryInfo(target);
                // Every non-hidden .docx in the temp folder is rewritten, whatever step created
                // it.
                FileInfo[] files = folder.GetFiles("*.docx")
                    .Where(file => (file.Attributes & FileAttributes.Hidden) == 0) //要是有隐藏的文件则去掉
                    .ToArray();
                foreach (var file in files)
                {
                    var doc = new Aspose.Words.Document(file.FullName);
                    BookmarkCollection bookmarkCollection = doc.Range.Bookmarks;
                    foreach (Aspose.Words.Bookmark bk in bookmarkCollection)
                    {
                        // Only bookmarks named q_, a_ or e_ followed by exactly 32 word characters
                        // are removed; a bookmark named "a_abc" or any other name is kept.
                        if (Regex.IsMatch(bk.Name, @"^(a|q|e)_\w{32}$"))
                        {
                            bk.Remove();
                        }
                    }
                    // The file is overwritten in place.
                    doc.Save(file.FullName);
                    doc = null;
                }
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                throw new ConvertDocxToHtmlException("deleteWordBookmark exception");
            }
        }

        /// <summary>
        /// 提取书签内容生成word文件
        /// </summary>
        private Aspose.Words.Document saveAsDocument(String fileName, Aspose.Words.Document doc, Aspose.Words.Document emptyDoc, Microsoft.Office.Tools.Word.Bookmark bookmark)
        {
            // The Word bookmark is matched to the Aspose copy by name only.
            Aspose.Words.Bookmark markStart = doc.Range.Bookmarks[bookmark.Name];

            // Collects the nodes between the bookmark's start and end in the full document;
            // GenerateDocument then places them in a copy based on emptyDoc so the part keeps the
            // page setup.
            ArrayList nodes = import_questions_c.util.AsposeWordsUtil.ExtractContent(markStart.BookmarkStart, markStart.BookmarkEnd, true);

            Aspose.Words.Document partDoc = import_questions_c.util.AsposeWordsUtil.GenerateDocument(doc, emptyDoc, nodes);


            //删除文件中标识图片的标记
            deleteAllTags(partDoc);

            //检查是否下载外链图片
            partDoc = downloadLinkImage(partDoc);

            // Saved under the _q, _a or _e path that convertToHtml and uploadFile rebuild from the
            // question name.
            partDoc.Save(fileName);
            return partDoc;
        }

        /// <summary>
        /// docx转html
        /// </summary>
        /// <param name="root">试卷根节点</param>
        public void convertToHtml(PaperQuestion root)
        {
            // One option set is built per call and passed to every conversion in the loop.
            var options = getOptions();
            //docx转html
            logger.Info("convertToHtml start");
            foreach (PaperQuestion question in root.children)
            {
                if (question.bookmarkExists())
                {
                    string questionFile = Path.Combine(target, question.getName() + "_q.docx");
                    // The options passed here are not read by convertFileToHtml; it builds its own
                    // Aspose.Words save options.
                    convertFileToHtml(questionFile, options);
                }

                if (question.answer.bookmarkExists())
                {
                    string answerFile = Path.Combine(target, question.getName() + "_a.docx");
                    convertFileToHtml(answerFile, options);
                }

                if (question.explanations.bookmarkExists())
                {
                    string explanationsFile = Path.Combine(target, question.getName() + "_e.docx");
                    convertFileToHtml(explanationsFile, options);
                }
            }
            logger.Info("convertToHtml end");
        }

        /// <summary>
        /// 上传文件，至文件服务器
        /// </summary>
        /// <param name="root"></param>
        public void uploadFile(PaperQuestion root)
        {
            // Only root.children are handled; each question's docUrl, htmlDocUrl and wholeDocUrl
            // fields are set from the server's reply.
            var options = getOptions();
            //docx转html, 上传文件，至文件服务器
            logger.Info("uploadFile start");
            foreach (PaperQuestion question in root.children)
            {
                if (question.bookmarkExists())
                {
                    string questionFile = Path.Combine(target, question.getName() + "_q.docx");
                    string questionHtmlFile = Path.Combine(target, question.getName() + "_q.html");
                    question.docUrl = uploadSingleFile(questionFile);
                    question.htmlDocUrl = uploadSingleFile(questionHtmlFile);
                }
                if (question.answer.bookmarkExists())
                {
                    string answerFile = Path.Combine(target, question.getName() + "_a.docx");
                    string answerHtmlFile = Path.Combine(target, question.getName() + "_a.html");
                    question.answer.docUrl = uploadSingleFile(answerFile);
                    question.answer.htmlDocUrl = uploadSingleFile(answerHtmlFile);
                }
                if (question.explanations.bookmarkExists())
                {
                    string explanationsFile = Path.Combine(target, question.getName() + "_e.docx");
                    string explanationsHtmlFile = Path.Combine(target, question.getName() + "_e.html");
                    question.explanations.docUrl = uploadSingleFile(explanationsFile);
                    question.explanations.htmlDocUrl = uploadSingleFile(explanationsHtmlFile);
                }

                string wholeFile = Path.Combine(target, question.getName() + "_qa.docx");
                // The combined file is uploaded for every question, since cuttingWord always saves
                // it even when no part bookmark exists.
                question.wholeDocUrl = uploadSingleFile(wholeFile);
            }
            logger.Info("uploadFile end");
        }

        /// <summary>
        /// docx转html, 并上传图片, 并且修改图片指向的地址
        /// </summary>
        /// <param name="tempFile"></param>
        /// <param name="options"></param>
        private string convertFileToHtml(string tempFile, HtmlSaveOptions options)
        {
            // 这个方法只把图片给上传了
            string htmlFileUrl = string.Empty;
            // The .html file sits next to the .docx: ".../3_q.docx" becomes ".../3_q.html".
            string htmlFile = tempFile.Replace(".docx", ".html");
            try
            {
                Aspose.Words.Document internalDocument = new Aspose.Words.Document(tempFile);

                Aspose.Words.Saving.HtmlSaveOptions htmlSaveOptions = new Aspose.Words.Saving.HtmlSaveOptions();
                // The handler is given the .docx path only to learn the folder in which Aspose
                // writes the image files beside the HTML.
                FileUploadHandler fileUploadHandler = new FileUploadHandler(tempFile);
                // A random eight-character hex prefix on the CSS class names gives the classes
                // from each converted file their own names.
                htmlSaveOptions.CssClassNamePrefix = "c_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                htmlSaveOptions.ImageSavingCallback = fileUploadHandler;
                // The order matters: Save writes the HTML and the image files and reports each
                // image name to the callback; UploadAllFiles then needs those files on disk, and
                // ChangeFileNameToUrl needs the URLs returned by the uploads.
                internalDocument.Save(htmlFile, htmlSaveOptions);
                fileUploadHandler.UploadAllFiles();
                fileUploadHandler.ChangeFileNameToUrl(htmlFile);
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                throw new ConvertDocxToHtmlException("convert docx to html exception");
            }
            return htmlFileUrl;
        }

        private string uploadSingleFile(string fileName)
        {
            string dfsUrl = string.Empty;
            try
            {
                //上传文件
                String url = UdpClientHelper.udpInfoVO.uploadFileUrl;

                // The reply is expected to be JSON with a "url" field; only that field is read,
                // and the raw server path is returned without a download domain.
                string result = UploadFile.uploadMultipart(url, fileName);
                var data = new
                {
                    url = ""
                };
                data = JsonHelper.DeserializeAnonymousType(result, data);

                dfsUrl = data.url;
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                throw new ConvertDocxToHtmlException("convert docx to html exception");
            }
            return dfsUrl;
        }

        /// <summary>
        /// Builds Aspose.Pdf HTML options: one HTML5 page, fonts as WOFF, raster images in PNG page
        /// backgrounds, CSS embedded, and every resource handed to customSaveOfFontsAndImages.
        /// </summary>
        private static HtmlSaveOptions getOptions()
        {
            return new HtmlSaveOptions
            {
                RasterImagesSavingMode = HtmlSaveOptions.RasterImagesSavingModes.AsEmbeddedPartsOfPngPageBackground,
                FontSavingMode = HtmlSaveOptions.FontSavingModes.AlwaysSaveAsWOFF,
                PartsEmbeddingMode = HtmlSaveOptions.PartsEmbeddingModes.EmbedCssOnly,
                LettersPositioningMethod = HtmlSaveOptions.LettersPositioningMethods.UseEmUnitsAndCompensationOfRoundingErrorsInCss,
                RemoveEmptyAreasOnTopAndBottom = true,
                CssClassNamesPrefix = "c_" + Guid.NewGuid().ToString("N").Substring(0, 8),
                SplitIntoPages = false,
                DocumentType = HtmlDocumentType.Html5,
                CustomResourceSavingStrategy = customSaveOfFontsAndImages,
            };
        }

        /// <summary>
        /// Uploads one font or image stream and returns the address the HTML should refer to: the
        /// download domain followed by the query that convertUrl builds.
        /// </summary>
        private static string customSaveOfFontsAndImages(SaveOptions.ResourceSavingInfo resourceSavingInfo)
        {
            string dfsUrl = string.Empty;
            try
            {
                //上传文件
                String url = UdpClientHelper.udpInfoVO.uploadFileUrl;
                string result = UploadFile.uploadMultipart(url, resourceSavingInfo.ContentStream, resourceSavingInfo.SupposedFileName);
                var data = new
                {
                    url = ""
                };
                data = JsonHelper.DeserializeAnonymousType(result, data);

                dfsUrl = data.url;
            }
            catch (Exception ex)
            {
                logger.Info(ex);
                throw new ConvertDocxToHtmlException("uploadFile exception");
            }
            return UdpClientHelper.udpInfoVO.ossDownloadDomain + convertUrl(dfsUrl);
        }

        /// <summary>
        /// Turns a three-part server path into query parameters: "app/day/x.png" becomes
        /// "?appname=app&amp;date=day&amp;filename=x.png". Any other number of parts gives an empty
        /// string, leaving the caller with only the domain.
        /// </summary>
        private static String convertUrl(string dfsUrl)
        {
            string url = String.Empty;
            String[] split = dfsUrl.Split(new char[] { '/' });
            if (split.Length == 3)
            {
                url = String.Format("?appname={0}&date={1}&filename={2}", split[0], split[1], split[2]);
            }
            return url;
        }

        /// <summary>
        /// 抹掉所有书签，比switch case if else 要快很多
        /// </summary>
        /// <param name="document"></param>
        private void deleteAllBookmarks(Microsoft.Office.Interop.Word._Document document)
        {
            // Uses the same name pattern as deleteWordBookmark, but deletes through Word interop
            // in an open document instead of through Aspose.Words.
            foreach (Microsoft.Office.Interop.Word.Bookmark bk in document.Bookmarks)
            {
                if (Regex.IsMatch(bk.Name, @"^(a|q|e)_\w{32}$"))
                {
                    bk.Delete();
                }
            }
        }

        /// <summary>
        /// 抹掉所有的标记元素
        /// </summary>
        /// <param name="document"></param>
        private void deleteAllTags(Aspose.Words.Document document)
        {
            NodeCollection shapes = document.GetChildNodes(NodeType.Shape, true);
            foreach (Shape shape in shapes)
            {
                // Alt text such as "stem_start_1.2.png" or "answer_end_3.png" matches; the pattern
                // is not anchored, so longer text that contains such a name matches too. Shapes
                // with no alt text are kept.
                if (shape.AlternativeText != null && Regex.IsMatch(shape.AlternativeText, @"(stem|answer|explanations)_(start|end)_(\d+\.)+png"))
                {
                    shape.Remove();
                }
            }
        }

        private void recordRange(Microsoft.Office.Interop.Word.Document document, PaperQuestion question)
        {
            foreach (Microsoft.Office.Interop.Word.Bookmark bk in document.Bookmarks)
            {
                // Only the question, answer and explanation bookmarks are read; all other
                // bookmarks in the file are skipped.
                if (!Regex.IsMatch(bk.Name, @"^(a|q|e)_\w{32}$"))
                {
                    continue;
                }

                Range range = bk.Range;
                string name = bk.Name;
                // A name such as "q_" plus 32 characters splits into the type letter and the
                // 32-character key passed to isCurrentQuestion.
                string[] splits = name.Split('_');
                PaperQuestion pq = question.isCurrentQuestion(splits[1]);
                // A bookmark that belongs to no question or subquestion is reported and skipped.
                if (pq == null)
                {
                    string msg = string.Format("试题{0} 无法正常处理。", question.name);
                    MessageBox.Show(msg, "错误");
                    continue;
                }
                switch (splits[0])
                {
                    case "q":
                        // Start and End are character positions in the reopened combined file.
                        pq.rangeStart = range.Start;
                        pq.rangeEnd = range.End;
                        break;
                    case "a":
                        pq.answer.rangeStart = range.Start;
                        pq.answer.rangeEnd = range.End;
                        break;
                    case "e":
                        pq.explanations.rangeStart = range.Start;
                        pq.explanations.rangeEnd = range.End;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 清除临时文件夹
        /// </summary>
        /// <param name="srcPath"></param>
        private void cleanFiles(string srcPath)
        {
            DirectoryInfo dir = new DirectoryInfo(srcPath);
            // Every file and subfolder is deleted. This runs outside cuttingWord's try block, so a
            // file that can't be deleted throws its own IO exception rather than
            // ConvertDocxToHtmlException.
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
            foreach (FileSystemInfo i in fileinfo)
            {
                if (i is DirectoryInfo)            //判断是否文件夹
                {
                    DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                    subdir.Delete(true);          //删除子目录和文件
                }
                else
                {
                    File.Delete(i.FullName);      //删除指定文件
                }
            }
        }

        /// <summary>
        /// 检测是否有不可下载的图片
        /// </summary>
        /// <param name="dstDoc"></param>
        /// <returns></returns>
        private Aspose.Words.Document downloadLinkImage(Aspose.Words.Document dstDoc)
        {
            var builder = new DocumentBuilder(dstDoc);
            var shapes = dstDoc.GetChildNodes(NodeType.Shape, true);
            bool linkFailed = false;
            foreach (Shape shape in shapes)
            {
                // Only images stored as links are handled; embedded images are left alone.
                if (shape.HasImage && shape.ImageData.IsLinkOnly)
                {
                    // The builder is moved to the shape so that InsertImage places the downloaded
                    // picture at the same spot before the linked shape is removed.
                    builder.MoveTo(shape);
                    var client = new WebClient();    //必须重建，否则无法下载第二个
                    try
                    {
                        // The image is fetched from the link's SourceFullName; on any failure the
                        // linked shape stays in place and is only flagged.
                        var downData = client.DownloadData(shape.ImageData.SourceFullName);
                        builder.InsertImage(downData);
                        shape.Remove();
                    }
                    catch (Exception)
                    {
                        linkFailed = true;
                    }
                }
            }

            if (linkFailed)
            {
                // One message is shown per call, however many links failed.
                MessageBox.Show("Word中含有的网络链接无法下载, 请删除无用链接.");
            }

            // Returns the same document it changed, so callers may keep or ignore the return
            // value.
            return dstDoc;
        }

        /// <summary>
        /// Records each image file name while Aspose saves the HTML, then uploads those images and
        /// rewrites their names in the HTML to the returned URLs.
        /// </summary>
        private class FileUploadHandler : Aspose.Words.Saving.IImageSavingCallback
        {
            string _parentPath = null;
            Dictionary<string, string> _fileNameUrlMapping = new Dictionary<string, string>();

            public FileUploadHandler(string docPath)
            {
                // Images are looked for in the .docx's folder, which is also where
                // convertFileToHtml writes the HTML.
                _parentPath = Directory.GetParent(docPath).FullName;
            }

            void Aspose.Words.Saving.IImageSavingCallback.ImageSaving(Aspose.Words.Saving.ImageSavingArgs args)
            {
                // Only the name is recorded, with an empty URL, and the image is saved where
                // Aspose places it; a repeated name would make Add throw.
                _fileNameUrlMapping.Add(args.ImageFileName, "");
            }

            public void UploadAllFiles()
            {
                // The keys are copied first because setting a value while enumerating the
                // dictionary's own Keys would invalidate that enumerator.
                List<string> keyList = new List<string>(_fileNameUrlMapping.Keys);
                foreach (var file in keyList)
                {
                    var path = Path.Combine(_parentPath, file);
                    // FileMode.Open needs the image file Aspose just wrote; the stream is closed
                    // after each upload.
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    {
                        var url = DoUploadFile(path, fs);
                        _fileNameUrlMapping[file] = url;
                    }
                }
            }

            private string DoUploadFile(String fileName, Stream stream)
            {
                string dfsUrl = string.Empty;
                try
                {
                    //上传文件
                    String url = UdpClientHelper.udpInfoVO.uploadFileUrl;
                    string result = UploadFile.uploadMultipart(url, stream, fileName);
                    var data = new
                    {
                        url = ""
                    };
                    data = JsonHelper.DeserializeAnonymousType(result, data);

                    dfsUrl = data.url;
                }
                catch (Exception ex)
                {
                    logger.Info(ex);
                    throw new ConvertDocxToHtmlException("uploadFile exception");
                }

                // Builds the same domain-plus-query address as customSaveOfFontsAndImages.
                return UdpClientHelper.udpInfoVO.ossDownloadDomain + CuttingWordDocument.convertUrl(dfsUrl);
            }

            public void ChangeFileNameToUrl(string htmlPath)
            {
                // With no images the HTML file is not read or rewritten.
                if (_fileNameUrlMapping.Count == 0)
                    return;
                string content = File.ReadAllText(htmlPath);
                foreach (var item in _fileNameUrlMapping)
                {
                    string origin = item.Key;
                    // This local target holds the URL and hides the outer folder field of the same
                    // name.
                    string target = item.Value;
                    // Each image file name is replaced everywhere it appears in the HTML text with
                    // its URL, for example "3_q.001.png" with the uploaded address.
                    content = content.Replace(origin, target);
                }
                File.WriteAllText(htmlPath, content);
            }
        }
    }
}
