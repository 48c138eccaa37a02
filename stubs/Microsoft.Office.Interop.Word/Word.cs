// Stand-in for Word's object model (Microsoft.Office.Interop.Word). Word is the host program and is not
// rebuilt: a document is a .docx read through DocumentFormat.OpenXml, and its bookmarks' ranges count
// characters as Word does (each character of text, one for each paragraph end, one for each inline picture).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public enum WdUnits { wdStory = 6 }

    public class Application
    {
        public bool Visible { get; set; }
        public Documents Documents { get; } = new Documents();
        public Document ActiveDocument { get { return Documents.Active; } }

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class Documents
    {
        internal Document Active;

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return Active = new Document((string)FileName);
        }
    }

    public interface _Document
    {
        Bookmarks Bookmarks { get; }
    }

    public class Document : _Document
    {
        private readonly WordprocessingDocument package;
        private int position;
        private readonly Dictionary<string, int> starts = new Dictionary<string, int>();
        private readonly Dictionary<string, int> ends = new Dictionary<string, int>();

        internal Document(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            MemoryStream memory = new MemoryStream();
            memory.Write(bytes, 0, bytes.Length);
            package = WordprocessingDocument.Open(memory, true);
            Count(package.MainDocumentPart.Document.Body);
            Bookmarks = new Bookmarks();
            foreach (W.BookmarkStart start in package.MainDocumentPart.Document.Body.Descendants<W.BookmarkStart>())
            {
                int end;
                ends.TryGetValue(start.Id.Value, out end);
                Bookmarks.Add(new Bookmark(this, start, new Range(this, starts[start.Id.Value], end)));
            }
        }

        public Bookmarks Bookmarks { get; private set; }

        /// <summary>The whole document (a range of part of it is not needed).</summary>
        public Range Range(ref object Start, ref object End)
        {
            return new Range(this, 0, position);
        }

        /// <summary>
        /// SaveChanges is ignored and nothing is written back to the file, since the package was
        /// opened on a copy held in memory.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            package.Dispose();
        }

        internal string ToXml()
        {
            package.MainDocumentPart.Document.Save();
            return package.ToFlatOpcString();
        }

        private void Count(OpenXmlElement element)
        {
            if (element is W.BookmarkStart)
            {
                starts[((W.BookmarkStart)element).Id.Value] = position;
            }
            else if (element is W.BookmarkEnd)
            {
                ends[((W.BookmarkEnd)element).Id.Value] = position;
            }
            else if (element is W.Text)
            {
                position += element.InnerText.Length;
            }
            else if (element is W.TabChar || element is W.Break || element is W.Drawing)
            {
                position++;
                return;
            }
            foreach (OpenXmlElement child in element.ChildElements)
            {
                Count(child);
            }
            if (element is W.Paragraph)
            {
                position++;
            }
        }
    }

    /// <summary>The document's bookmarks; a bookmark can be deleted while they are walked.</summary>
    public class Bookmarks : IEnumerable
    {
        private readonly List<Bookmark> bookmarks = new List<Bookmark>();

        internal void Add(Bookmark bookmark)
        {
            bookmarks.Add(bookmark);
        }

        internal void Remove(Bookmark bookmark)
        {
            bookmarks.Remove(bookmark);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Bookmark>(bookmarks).GetEnumerator();
        }
    }

    public class Bookmark
    {
        private readonly Document document;
        private readonly W.BookmarkStart start;

        internal Bookmark(Document document, W.BookmarkStart start, Range range)
        {
            this.document = document;
            this.start = start;
            Range = range;
        }

        public string Name { get { return start.Name.Value; } }
        /// <summary>
        /// Fixed when the document is opened. It does not follow later edits, as a Word range does.
        /// </summary>
        public Range Range { get; private set; }

        public void Delete()
        {
            foreach (W.BookmarkEnd end in start.Ancestors<W.Body>().First().Descendants<W.BookmarkEnd>().Where(end => end.Id.Value == start.Id.Value).ToList())
            {
                end.Remove();
            }
            start.Remove();
            document.Bookmarks.Remove(this);
        }
    }

    public class Range
    {
        private readonly Document document;

        internal Range(Document document, int start, int end)
        {
            this.document = document;
            Start = start;
            End = end;
        }

        public int Start { get; private set; }
        public int End { get; private set; }

        /// <summary>The document as Word XML (Flat OPC).</summary>
        public string get_XML(bool DataOnly)
        {
            // DataOnly and the range's bounds are ignored and the whole document is given, whereas
            // Word gives only this range's content.
            return document.ToXml();
        }
    }
}
