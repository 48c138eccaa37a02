// Stand-in for the VSTO runtime's Word host items (Microsoft.Office.Tools.Word), which is no package:
// a Document over a document of the Word stand-in, whose Controls hold one Bookmark for each of its bookmarks.
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Word
{
    public class Document
    {
        private readonly Microsoft.Office.Interop.Word.Document document;

        public Document(Microsoft.Office.Interop.Word.Document document)
        {
            this.document = document;
            foreach (Microsoft.Office.Interop.Word.Bookmark bookmark in document.Bookmarks)
            {
                Controls.Add(new Bookmark(bookmark));
            }
        }

        public List<object> Controls { get; } = new List<object>();

        public Microsoft.Office.Interop.Word.Range Range(ref object Start, ref object End)
        {
            return document.Range(ref Start, ref End);
        }
    }

    public class Bookmark
    {
        internal Bookmark(Microsoft.Office.Interop.Word.Bookmark bookmark)
        {
            Name = bookmark.Name;
            Start = bookmark.Range.Start;
            End = bookmark.Range.End;
        }

        public string Name { get; private set; }
        public int Start { get; private set; }
        public int End { get; private set; }
    }
}
