// Part of the Aspose.PDF stand-in (see Document.cs): reads a page's text with PdfPig.
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace Aspose.Pdf.Text
{
    public class TextAbsorber
    {
        /// <summary>
        /// The text of the page visited last.
        /// </summary>
        public string Text { get; private set; }

        public void Visit(Page page)
        {
            Text = ContentOrderTextExtractor.GetText(page.Source.GetPage(page.Number));
        }
    }
}
