// Stand-in for Aspose.PDF, which needs a paid licence key and is not used: only the HTML save options,
// their enums, SaveOptions.ResourceSavingInfo and Document that the add-in names. Nothing saves a PDF.
using System.IO;

namespace Aspose.Pdf
{
    public class Document
    {
    }

    public enum HtmlDocumentType { Html5 }

    public class SaveOptions
    {
        public delegate string ResourceSavingStrategy(ResourceSavingInfo resourceSavingInfo);

        public class ResourceSavingInfo
        {
            public Stream ContentStream { get; set; }
            public string SupposedFileName { get; set; }
        }
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public enum RasterImagesSavingModes { AsEmbeddedPartsOfPngPageBackground }
        public enum FontSavingModes { AlwaysSaveAsWOFF }
        public enum PartsEmbeddingModes { EmbedCssOnly }
        public enum LettersPositioningMethods { UseEmUnitsAndCompensationOfRoundingErrorsInCss }

        public RasterImagesSavingModes RasterImagesSavingMode { get; set; }
        public FontSavingModes FontSavingMode { get; set; }
        public PartsEmbeddingModes PartsEmbeddingMode { get; set; }
        public LettersPositioningMethods LettersPositioningMethod { get; set; }
        public bool RemoveEmptyAreasOnTopAndBottom { get; set; }
        public string CssClassNamesPrefix { get; set; }
        public bool SplitIntoPages { get; set; }
        public HtmlDocumentType DocumentType { get; set; }
        public ResourceSavingStrategy CustomResourceSavingStrategy { get; set; }
    }
}
