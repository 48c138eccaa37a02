// Stand-in for Aspose.Words, which needs a paid licence key and is not used: the members the add-in
// calls, over DocumentFormat.OpenXml. A document is a .docx package held in memory; its nodes are the
// elements of its body (property elements such as w:pPr and w:sectPr are not nodes). Page layout is a
// renderer's work and is not rebuilt. Collections are copies, so nodes can be removed while one is walked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Aspose.Words.Drawing;
using Aspose.Words.Saving;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    /// <summary>
    /// Aspose.Words has a NodeType value for each kind of node (Document, Section, Paragraph, Run
    /// and more). This stub has only Any, Body and Shape, and the NodeType property gives Any for
    /// every element other than a body or a drawing.
    /// </summary>
    public enum NodeType { Any, Body, Shape }

    public enum ImportFormatMode { KeepSourceFormatting }

    public enum PaperSize { A4, Letter, Custom }

    public enum Orientation { Portrait, Landscape }

    public class Node
    {
        private static readonly ConditionalWeakTable<OpenXmlElement, Node> nodes = new ConditionalWeakTable<OpenXmlElement, Node>();
        internal Document owner;
        internal OpenXmlElement element;

        /// <summary>The one node of an element, so that nodes compare as the elements do.</summary>
        internal static Node Of(Document owner, OpenXmlElement element)
        {
            return element == null ? null : nodes.GetValue(element, e =>
            {
                // Only DrawingML w:drawing elements become Shape here, and paragraphs, runs and
                // tables become plain CompositeNode. Aspose.Words also reads VML pictures as Shape
                // and gives each node kind its own class.
                Node node = e is W.Drawing ? new Shape() : e is W.BookmarkStart ? new BookmarkStart() : e is W.BookmarkEnd ? new BookmarkEnd()
                    : e is W.Body ? new Body() : e is W.Document ? owner : e is OpenXmlCompositeElement ? new CompositeNode() : new Node();
                node.owner = owner;
                node.element = e;
                return node;
            });
        }

        internal static bool IsProperty(OpenXmlElement element)
        {
            return element.LocalName.EndsWith("Pr") || element.LocalName == "tblGrid";
        }

        internal static NodeType TypeOf(OpenXmlElement element)
        {
            return element is W.Body ? NodeType.Body : element is W.Drawing ? NodeType.Shape : NodeType.Any;
        }

        public NodeType NodeType { get { return TypeOf(element); } }

        public CompositeNode ParentNode { get { return (CompositeNode)Of(owner, element.Parent); } }

        public Node NextSibling
        {
            get
            {
                OpenXmlElement next = element.NextSibling();
                while (next != null && IsProperty(next))
                {
                    next = next.NextSibling();
                }
                return Of(owner, next);
            }
        }

        public Node Clone(bool isCloneChildren)
        {
            return Of(owner, element.CloneNode(isCloneChildren));
        }

        public void Remove()
        {
            element.Remove();
        }
    }

    public class CompositeNode : Node
    {
        public NodeCollection ChildNodes
        {
            get { return new NodeCollection(element.ChildElements.Where(e => !IsProperty(e)).Select(e => Of(owner, e))); }
        }

        public int IndexOf(Node child)
        {
            return ChildNodes.IndexOf(child);
        }

        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            IEnumerable<OpenXmlElement> elements = isDeep ? element.Descendants() : element.ChildElements;
            return new NodeCollection(elements.Where(e => !IsProperty(e) && (nodeType == NodeType.Any || TypeOf(e) == nodeType)).Select(e => Of(owner, e)));
        }

        /// <summary>Adds the node last; in a body, before the section's properties.</summary>
        public Node AppendChild(Node newChild)
        {
            if (element.LastChild is W.SectionProperties)
            {
                element.InsertBefore(newChild.element, element.LastChild);
            }
            else
            {
                element.AppendChild(newChild.element);
            }
            return newChild;
        }

        public void RemoveAllChildren()
        {
            foreach (Node child in ChildNodes)
            {
                child.Remove();
            }
        }
    }

    public class NodeCollection : IEnumerable
    {
        private readonly List<Node> nodes;

        internal NodeCollection(IEnumerable<Node> nodes)
        {
            this.nodes = nodes.ToList();
        }

        public int Count { get { return nodes.Count; } }

        public Node this[int index] { get { return nodes[index]; } }

        public int IndexOf(Node node)
        {
            return nodes.IndexOf(node);
        }

        public IEnumerator GetEnumerator()
        {
            return nodes.GetEnumerator();
        }
    }

    public class Body : CompositeNode
    {
    }

    public class Section
    {
        internal Section(Body body)
        {
            Body = body;
        }

        public Body Body { get; private set; }
    }

    public class BookmarkStart : Node
    {
    }

    public class BookmarkEnd : Node
    {
    }

    public class Document : CompositeNode
    {
        private const string Relationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private readonly WordprocessingDocument package;

        /// <summary>A blank document: one empty paragraph in one section.</summary>
        public Document() : this(WordprocessingDocument.Create(new MemoryStream(), WordprocessingDocumentType.Document))
        {
            package.AddMainDocumentPart().Document = new W.Document();
            element = Main.Document;
            Of(this, element);
            EnsureMinimum();
        }

        /// <summary>Loads a .docx, or Word XML (Flat OPC).</summary>
        public Document(Stream stream) : this(Load(stream))
        {
        }

        public Document(string fileName) : this(new MemoryStream(File.ReadAllBytes(fileName)))
        {
        }

        private Document(WordprocessingDocument package)
        {
            this.package = package;
            owner = this;
            if (package.MainDocumentPart != null)
            {
                element = Main.Document;
                Of(this, element);
            }
        }

        private static WordprocessingDocument Load(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            // Only Flat OPC XML (first byte '<') or a .docx package is read. Aspose.Words also
            // detects and loads .doc, RTF, HTML and other formats, which here fail in
            // WordprocessingDocument.Open.
            if (memory.Length > 0 && memory.GetBuffer()[0] == '<')
            {
                return WordprocessingDocument.FromFlatOpcString(Encoding.UTF8.GetString(memory.ToArray()));
            }
            return WordprocessingDocument.Open(memory, true);
        }

        internal MainDocumentPart Main { get { return package.MainDocumentPart; } }

        public Range Range { get { return new Range(this); } }

        public Section FirstSection { get { return new Section((Body)Of(this, Main.Document.Body)); } }

        public System.Drawing.Color PageColor
        {
            get
            {
                string color = Main.Document.DocumentBackground?.Color?.Value;
                return color == null || color == "auto" ? System.Drawing.Color.Empty : System.Drawing.ColorTranslator.FromHtml("#" + color);
            }
            set
            {
                if (value.IsEmpty)
                {
                    Main.Document.DocumentBackground = null;
                }
                else
                {
                    (Main.Document.DocumentBackground ?? (Main.Document.DocumentBackground = new W.DocumentBackground())).Color = value.R.ToString("X2") + value.G.ToString("X2") + value.B.ToString("X2");
                }
            }
        }

        public Shape BackgroundShape
        {
            get
            {
                OpenXmlElement shape = Main.Document.DocumentBackground?.FirstChild;
                return shape == null ? null : new Shape { owner = this, element = shape };
            }
            set
            {
                W.DocumentBackground background = Main.Document.DocumentBackground;
                background?.RemoveAllChildren();
                if (value != null)
                {
                    (background ?? (Main.Document.DocumentBackground = new W.DocumentBackground())).AppendChild(value.element.CloneNode(true));
                }
            }
        }

        public Document Clone()
        {
            Main.Document.Save();
            return new Document((WordprocessingDocument)package.Clone(new MemoryStream(), true));
        }

        public void EnsureMinimum()
        {
            W.Body body = Main.Document.Body ?? Main.Document.AppendChild(new W.Body());
            if (!body.Elements<W.Paragraph>().Any())
            {
                body.InsertAt(new W.Paragraph(), 0);
            }
            if (body.GetFirstChild<W.SectionProperties>() == null)
            {
                body.AppendChild(new W.SectionProperties());
            }
        }

        /// <summary>Page layout is a renderer's work: nothing to do here.</summary>
        public void UpdatePageLayout()
        {
        }

        /// <summary>A copy of a node of another document for this one; the parts and links it refers to are copied too.</summary>
        public Node ImportNode(Node srcNode, bool isImportChildren, ImportFormatMode importFormatMode)
        {
            // importFormatMode is ignored. Only the element and the parts and links its
            // relationship ids point to are copied, not the source styles that Aspose.Words brings
            // over under KeepSourceFormatting. A style id the destination lacks stays as it is.
            OpenXmlElement copy = srcNode.element.CloneNode(isImportChildren);
            if (srcNode.owner != this)
            {
                foreach (OpenXmlElement e in copy.Descendants().Prepend(copy).ToList())
                {
                    foreach (OpenXmlAttribute attribute in e.GetAttributes().Where(a => a.NamespaceUri == Relationships))
                    {
                        e.SetAttribute(new OpenXmlAttribute(attribute.Prefix, attribute.LocalName, attribute.NamespaceUri, CopyRelationship(srcNode.owner.Main, attribute.Value)));
                    }
                }
            }
            return Of(this, copy);
        }

        private string CopyRelationship(MainDocumentPart from, string id)
        {
            IdPartPair part = from.Parts.FirstOrDefault(p => p.RelationshipId == id);
            if (part != null)
            {
                return Main.GetIdOfPart(Main.AddPart(part.OpenXmlPart));
            }
            ReferenceRelationship link = from.ExternalRelationships.Cast<ReferenceRelationship>().Concat(from.HyperlinkRelationships).FirstOrDefault(r => r.Id == id);
            if (link is HyperlinkRelationship)
            {
                return Main.AddHyperlinkRelationship(link.Uri, link.IsExternal).Id;
            }
            return link == null ? id : Main.AddExternalRelationship(link.RelationshipType, link.Uri).Id;
        }

        /// <summary>Saves as .docx, without the pictures that nothing in the document shows any more.</summary>
        public void Save(string fileName)
        {
            // Always writes a .docx package whatever the extension, whereas Aspose.Words picks the
            // save format from the file name's extension.
            HashSet<string> used = new HashSet<string>(Main.Document.Descendants().SelectMany(e => e.GetAttributes()).Where(a => a.NamespaceUri == Relationships).Select(a => a.Value));
            foreach (IdPartPair pair in Main.Parts.Where(p => p.OpenXmlPart is ImagePart && !used.Contains(p.RelationshipId)).ToList())
            {
                Main.DeletePart(pair.OpenXmlPart);
            }
            Main.Document.Save();
            using (FileStream file = File.Create(fileName))
            {
                package.Clone(file).Dispose();
            }
        }

        /// <summary>Saves as HTML: paragraphs, tables and text, and each picture written beside the file under the name the callback is told.</summary>
        public void Save(string fileName, HtmlSaveOptions saveOptions)
        {
            // Writes only paragraphs (classed by style id), tables, rows, cells, text, tabs,
            // breaks and embedded pictures. It emits no CSS, run formatting, lists or linked
            // pictures, which Aspose.Words' HTML export does produce.
            StringBuilder html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\" /></head>\n<body>\n");
            int images = 0;
            WriteHtml(Main.Document.Body, html, saveOptions, fileName, ref images);
            File.WriteAllText(fileName, html.Append("</body>\n</html>\n").ToString());
        }

        private void WriteHtml(OpenXmlElement e, StringBuilder html, HtmlSaveOptions options, string fileName, ref int images)
        {
            if (e is W.Text)
            {
                html.Append(WebUtility.HtmlEncode(e.InnerText));
            }
            else if (e is W.TabChar || e is W.Break)
            {
                html.Append(e is W.TabChar ? "\t" : "<br />");
            }
            else if (e is W.Drawing)
            {
                Shape shape = (Shape)Of(this, e);
                A.Blip blip = shape.Blip;
                if (blip?.Embed == null)
                {
                    return;
                }
                OpenXmlPart part = Main.GetPartById(blip.Embed.Value);
                ImageSavingArgs args = new ImageSavingArgs { ImageFileName = Path.GetFileNameWithoutExtension(fileName) + "." + (++images).ToString("000") + Path.GetExtension(part.Uri.OriginalString) };
                options.ImageSavingCallback?.ImageSaving(args);
                using (Stream from = part.GetStream())
                using (FileStream to = File.Create(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), args.ImageFileName)))
                {
                    from.CopyTo(to);
                }
                html.Append("<img src=\"" + args.ImageFileName + "\" alt=\"" + WebUtility.HtmlEncode(shape.AlternativeText) + "\" />");
                return;
            }
            string tag = e is W.Paragraph ? "p" : e is W.Table ? "table" : e is W.TableRow ? "tr" : e is W.TableCell ? "td" : null;
            string cssClass = e is W.Paragraph ? ((W.Paragraph)e).ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? "Normal" : e is W.Table ? "Table" : null;
            if (tag != null)
            {
                html.Append("<" + tag + (cssClass == null ? "" : " class=\"" + options.CssClassNamePrefix + cssClass + "\"") + ">");
            }
            foreach (OpenXmlElement child in e.ChildElements)
            {
                WriteHtml(child, html, options, fileName, ref images);
            }
            if (tag != null)
            {
                html.Append("</" + tag + ">\n");
            }
        }
    }

    public class Range
    {
        private readonly Document document;

        internal Range(Document document)
        {
            this.document = document;
        }

        public BookmarkCollection Bookmarks { get { return new BookmarkCollection(document); } }
    }

    public class BookmarkCollection : IEnumerable
    {
        private readonly List<Bookmark> bookmarks;

        internal BookmarkCollection(Document document)
        {
            W.Body body = document.Main.Document.Body;
            bookmarks = body.Descendants<W.BookmarkStart>().Select(start => new Bookmark((BookmarkStart)Node.Of(document, start),
                (BookmarkEnd)Node.Of(document, body.Descendants<W.BookmarkEnd>().FirstOrDefault(end => end.Id.Value == start.Id.Value)))).ToList();
        }

        public Bookmark this[string name] { get { return bookmarks.FirstOrDefault(b => b.Name == name); } }

        public IEnumerator GetEnumerator()
        {
            return bookmarks.GetEnumerator();
        }
    }

    public class Bookmark
    {
        internal Bookmark(BookmarkStart start, BookmarkEnd end)
        {
            BookmarkStart = start;
            BookmarkEnd = end;
        }

        public string Name { get { return ((W.BookmarkStart)BookmarkStart.element).Name.Value; } }
        public BookmarkStart BookmarkStart { get; private set; }
        public BookmarkEnd BookmarkEnd { get; private set; }

        /// <summary>Removes the bookmark and keeps its content.</summary>
        public void Remove()
        {
            BookmarkStart.Remove();
            BookmarkEnd?.Remove();
        }
    }

    public class DocumentBuilder
    {
        private const string InlinePicture = "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">"
            + "<wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"><wp:extent cx=\"{0}\" cy=\"{1}\" /><wp:docPr id=\"{3}\" name=\"Picture {3}\" />"
            + "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
            + "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"Picture {3}\" /><pic:cNvPicPr /></pic:nvPicPr>"
            + "<pic:blipFill><a:blip r:embed=\"{2}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" /><a:stretch><a:fillRect /></a:stretch></pic:blipFill>"
            + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\" /><a:ext cx=\"{0}\" cy=\"{1}\" /></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst /></a:prstGeom></pic:spPr></pic:pic>"
            + "</a:graphicData></a:graphic></wp:inline></w:drawing>";

        private readonly Document document;
        private Node cursor;

        public DocumentBuilder(Document doc)
        {
            document = doc;
        }

        /// <summary>The page setup of the document's first section.</summary>
        public PageSetup PageSetup { get { return new PageSetup(document.Main.Document.Body.Descendants<W.SectionProperties>().First()); } }

        public void MoveToDocumentEnd()
        {
            cursor = null;
        }

        public void MoveTo(Node node)
        {
            cursor = node;
        }

        /// <summary>Inserts the other document's content at the document end, where MoveToDocumentEnd puts the cursor.</summary>
        public void InsertDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            // The cursor and importFormatMode are ignored, and the nodes are always appended to
            // the end of the first section's body. Aspose.Words inserts the document at the
            // builder's current position.
            foreach (Node node in srcDoc.FirstSection.Body.ChildNodes)
            {
                document.FirstSection.Body.AppendChild(document.ImportNode(node, true, importFormatMode));
            }
        }

        /// <summary>Inserts the picture inline at its own size, before the shape that MoveTo moved to.</summary>
        public Shape InsertImage(byte[] imageBytes)
        {
            ImagePart part = document.Main.AddImagePart(imageBytes[0] == 0x89 ? ImagePartType.Png : imageBytes[0] == 0xFF ? ImagePartType.Jpeg : imageBytes[0] == 'G' ? ImagePartType.Gif : ImagePartType.Bmp);
            part.FeedData(new MemoryStream(imageBytes));
            long width, height;
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(imageBytes)))
            {
                width = image.Width * 9525L;
                height = image.Height * 9525L;
            }
            uint id = document.Main.Document.Descendants<DW.DocProperties>().Select(d => d.Id.Value).DefaultIfEmpty(0u).Max() + 1;
            W.Drawing drawing = new W.Drawing(string.Format(InlinePicture, width, height, document.Main.GetIdOfPart(part), id));
            cursor.element.Ancestors<W.Run>().First().InsertBeforeSelf(new W.Run(drawing));
            return (Shape)Node.Of(document, drawing);
        }
    }

    /// <summary>The page size and margins of a section, in points.</summary>
    public class PageSetup
    {
        private const string WordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private readonly W.SectionProperties section;

        internal PageSetup(W.SectionProperties section)
        {
            this.section = section;
        }

        public PaperSize PaperSize
        {
            get { return PageWidth == 595.3 && PageHeight == 841.9 ? PaperSize.A4 : PageWidth == 612 && PageHeight == 792 ? PaperSize.Letter : PaperSize.Custom; }
            set
            {
                if (value != PaperSize.Custom)
                {
                    PageWidth = value == PaperSize.A4 ? 595.3 : 612;
                    PageHeight = value == PaperSize.A4 ? 841.9 : 792;
                }
            }
        }

        public double PageWidth { get { return Get<W.PageSize>("w", 12240); } set { Set<W.PageSize>("w", value); } }
        public double PageHeight { get { return Get<W.PageSize>("h", 15840); } set { Set<W.PageSize>("h", value); } }
        public double TopMargin { get { return Get<W.PageMargin>("top", 1440); } set { Set<W.PageMargin>("top", value); } }
        public double BottomMargin { get { return Get<W.PageMargin>("bottom", 1440); } set { Set<W.PageMargin>("bottom", value); } }
        public double LeftMargin { get { return Get<W.PageMargin>("left", 1440); } set { Set<W.PageMargin>("left", value); } }
        public double RightMargin { get { return Get<W.PageMargin>("right", 1440); } set { Set<W.PageMargin>("right", value); } }
        public double HeaderDistance { get { return Get<W.PageMargin>("header", 720); } set { Set<W.PageMargin>("header", value); } }
        public double FooterDistance { get { return Get<W.PageMargin>("footer", 720); } set { Set<W.PageMargin>("footer", value); } }

        public Orientation Orientation
        {
            get { return section.GetFirstChild<W.PageSize>()?.Orient?.Value == W.PageOrientationValues.Landscape ? Orientation.Landscape : Orientation.Portrait; }
            set { Part<W.PageSize>().Orient = value == Orientation.Landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait; }
        }

        private T Part<T>() where T : OpenXmlElement, new()
        {
            return section.GetFirstChild<T>() ?? section.AppendChild(new T());
        }

        private double Get<T>(string name, int twips) where T : OpenXmlElement, new()
        {
            string value = section.GetFirstChild<T>()?.GetAttributes().FirstOrDefault(a => a.LocalName == name).Value;
            return (string.IsNullOrEmpty(value) ? twips : double.Parse(value)) / 20;
        }

        private void Set<T>(string name, double points) where T : OpenXmlElement, new()
        {
            Part<T>().SetAttribute(new OpenXmlAttribute("w", name, WordNamespace, ((long)Math.Round(points * 20)).ToString()));
        }
    }
}

namespace Aspose.Words.Drawing
{
    public class Shape : CompositeNode
    {
        internal A.Blip Blip { get { return element.Descendants<A.Blip>().FirstOrDefault(); } }

        public string AlternativeText { get { return element.Descendants<DW.DocProperties>().FirstOrDefault()?.Description?.Value; } }

        public bool HasImage { get { return Blip != null; } }

        public ImageData ImageData { get { return new ImageData(this); } }
    }

    public class ImageData
    {
        private readonly Shape shape;

        internal ImageData(Shape shape)
        {
            this.shape = shape;
        }

        public bool IsLinkOnly { get { return shape.Blip?.Link != null && shape.Blip.Embed == null; } }

        /// <summary>Where a linked picture comes from.</summary>
        public string SourceFullName
        {
            get { return shape.Blip?.Link == null ? "" : shape.owner.Main.ExternalRelationships.First(r => r.Id == shape.Blip.Link.Value).Uri.OriginalString; }
        }
    }
}

namespace Aspose.Words.Saving
{
    public class HtmlSaveOptions
    {
        public string CssClassNamePrefix { get; set; } = "";
        public IImageSavingCallback ImageSavingCallback { get; set; }
    }

    public interface IImageSavingCallback
    {
        void ImageSaving(ImageSavingArgs args);
    }

    public class ImageSavingArgs
    {
        public string ImageFileName { get; set; }
    }
}
