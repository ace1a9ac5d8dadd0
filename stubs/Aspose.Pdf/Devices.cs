// Part of the Aspose.PDF stand-in (see Document.cs): renders a page with poppler's pdftoppm.
using System.IO;
using UglyToad.PdfPig.Writer;

namespace Aspose.Pdf.Devices
{
    public class Resolution
    {
        internal int Value { get; }

        public Resolution(int value)
        {
            Value = value;
        }
    }

    public class JpegDevice
    {
        private readonly Resolution _resolution;
        private readonly int _quality;

        public JpegDevice(Resolution resolution, int quality)
        {
            _resolution = resolution;
            _quality = quality;
        }

        /// <summary>
        /// Writes the page alone to a temporary PDF, renders it as a JPEG at the resolution and
        /// quality given, and copies the picture into the stream.
        /// </summary>
        public void Process(Page page, Stream output)
        {
            Document.InTempFolder(folder =>
            {
                string pdfPath = Path.Combine(folder, "page.pdf");
                File.WriteAllBytes(pdfPath, Document.Write(new[] { page }, PdfWriterType.Default));
                Document.Run("pdftoppm", $"-jpeg -jpegopt quality={_quality} -r {_resolution.Value} -singlefile \"{pdfPath}\" \"{Path.Combine(folder, "page")}\"");
                using (FileStream picture = File.OpenRead(Path.Combine(folder, "page.jpg")))
                {
                    picture.CopyTo(output);
                }
                return output;
            });
        }
    }
}
