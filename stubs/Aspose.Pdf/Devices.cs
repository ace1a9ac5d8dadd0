// Part of the Aspose.PDF stand-in (see Document.cs): renders a page with poppler's pdftoppm.
using System;
using System.Diagnostics;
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
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string pdfPath = Path.Combine(folder, "page.pdf");
                File.WriteAllBytes(pdfPath, Document.Write(new[] { page }, PdfWriterType.Default));
                var startInfo = new ProcessStartInfo("pdftoppm", $"-jpeg -jpegopt quality={_quality} -r {_resolution.Value} -singlefile \"{pdfPath}\" \"{Path.Combine(folder, "page")}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                using (var process = System.Diagnostics.Process.Start(startInfo))
                {
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException("pdftoppm failed: " + error);
                    }
                }
                using (FileStream picture = File.OpenRead(Path.Combine(folder, "page.jpg")))
                {
                    picture.CopyTo(output);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
