// Stand-in for Spire.PDF, which NuGet does not serve here: only the members AlveTro calls.
// Loading and text extraction are handed on to PdfPig.
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Spire.Pdf
{
    public class PdfDocument : System.IDisposable
    {
        public PdfPageCollection Pages { get; private set; } = new PdfPageCollection(new List<PdfPageBase>());

        public void LoadFromFile(string fileName)
        {
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(fileName))
                Pages = new PdfPageCollection(document.GetPages().Select(p => new PdfPageBase(ContentOrderTextExtractor.GetText(p))).ToList());
        }

        /// <summary>
        /// Nothing stays open: the file is closed as soon as its text is read.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PdfPageCollection
    {
        private readonly List<PdfPageBase> pages;

        public PdfPageCollection(List<PdfPageBase> pages)
        {
            this.pages = pages;
        }

        public int Count => pages.Count;

        public PdfPageBase this[int index] => pages[index];
    }

    public class PdfPageBase
    {
        private readonly string text;

        public PdfPageBase(string text)
        {
            this.text = text;
        }

        public string ExtractText()
        {
            return text;
        }
    }
}
