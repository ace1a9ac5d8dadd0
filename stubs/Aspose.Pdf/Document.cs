// Stand-in for Aspose.PDF, which the package registry does not serve. It holds only the members
// that PdfHelper calls, written from PdfHelper, and hands the work on: PdfPig reads text, copies
// pages, places images and writes files; poppler's pdftoppm renders pages (Devices.JpegDevice).
// Every save writes the document anew from its pages, so objects and streams that no page uses
// are never carried over. After OptimizeResources with CompressImages, saves go on through
// ghostscript's pdfwrite, which writes every image again as a JPEG of ImageQuality.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        private readonly string _fileName;
        private readonly PdfDocument _source;
        private PdfWriterType _writerType = PdfWriterType.Default;
        // The JPEG quality of the images that saves write; 0 copies images as they are.
        private int _imageQuality;

        public PageCollection Pages { get; } = new PageCollection();

        public Document()
        {
        }

        public Document(string filename)
        {
            _fileName = filename;
            _source = PdfDocument.Open(File.ReadAllBytes(filename));
            for (int number = 1; number <= _source.NumberOfPages; number++)
            {
                Pages.Add(new Page(_source, number));
            }
        }

        public void OptimizeResources(OptimizationOptions options)
        {
            // Unused objects and streams are dropped by every save; duplicates are linked by the
            // de-duplicating writer.
            if (options.LinkDuplcateStreams)
            {
                _writerType = PdfWriterType.ObjectInMemoryDedup;
            }
            if (options.CompressImages)
            {
                _imageQuality = options.ImageQuality;
            }
        }

        public void Save()
        {
            Save(_fileName);
        }

        public void Save(string outputFileName)
        {
            byte[] pdf = Write(Pages, _writerType);
            File.WriteAllBytes(outputFileName, _imageQuality > 0 ? CompressImages(pdf, _imageQuality) : pdf);
        }

        /// <summary>
        /// Rewrites the file with ghostscript, every colour and grey image (JPEGs too) encoded
        /// anew as a JPEG of that quality, at its size and place.
        /// </summary>
        private static byte[] CompressImages(byte[] pdf, int quality)
        {
            // pdfwrite scales the base JPEG tables by QFactor, as libjpeg scales them for a quality.
            string qFactor = (quality >= 50 ? (200 - 2 * quality) / 100.0 : 50.0 / quality).ToString(CultureInfo.InvariantCulture);
            string dict = $"<< /QFactor {qFactor} /Blend 1 /HSamples [2 1 1 2] /VSamples [2 1 1 2] >>";
            return InTempFolder(folder =>
            {
                string input = Path.Combine(folder, "in.pdf"), output = Path.Combine(folder, "out.pdf");
                File.WriteAllBytes(input, pdf);
                Run("gs", "-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=pdfwrite -dPassThroughJPEGImages=false -dPassThroughJPXImages=false " +
                    "-dAutoFilterColorImages=false -dAutoFilterGrayImages=false -dColorImageFilter=/DCTEncode -dGrayImageFilter=/DCTEncode " +
                    $"-dDownsampleColorImages=false -dDownsampleGrayImages=false -dDownsampleMonoImages=false -o \"{output}\" " +
                    $"-c \"<< /ColorImageDict {dict} /GrayImageDict {dict} >> setdistillerparams\" -f \"{input}\"");
                return File.ReadAllBytes(output);
            });
        }

        internal static T InTempFolder<T>(Func<string, T> work)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                return work(folder);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        internal static void Run(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " failed: " + error);
                }
            }
        }

        internal static byte[] Write(IEnumerable<Page> pages, PdfWriterType writerType)
        {
            using (var stream = new MemoryStream())
            {
                using (var builder = new PdfDocumentBuilder(stream, false, writerType))
                {
                    foreach (Page page in pages)
                    {
                        PdfPageBuilder pageBuilder = builder.AddPage(page.Source, page.Number);
                        foreach (Image image in page.Paragraphs.Items)
                        {
                            image.Draw(pageBuilder);
                        }
                    }
                    builder.Build();
                }
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            _source?.Dispose();
        }

        public class OptimizationOptions
        {
            public bool CompressImages { get; set; }
            public int ImageQuality { get; set; }
            public bool LinkDuplcateStreams { get; set; }
            public bool RemoveUnusedObjects { get; set; }
            public bool RemoveUnusedStreams { get; set; }
        }
    }

    /// <summary>
    /// Pages counted from 1, as the callers index them.
    /// </summary>
    public class PageCollection : IEnumerable<Page>
    {
        private readonly List<Page> _pages = new List<Page>();

        public int Count => _pages.Count;

        public Page this[int index] => _pages[index - 1];

        public void Add(Page page)
        {
            _pages.Add(page);
        }

        public IEnumerator<Page> GetEnumerator() => _pages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A page of an opened file, with what was added to it since.
    /// </summary>
    public class Page
    {
        internal PdfDocument Source { get; }
        internal int Number { get; }

        public Paragraphs Paragraphs { get; } = new Paragraphs();

        internal Page(PdfDocument source, int number)
        {
            Source = source;
            Number = number;
        }
    }

    public class Paragraphs
    {
        internal List<Image> Items { get; } = new List<Image>();

        public void Add(Image paragraph)
        {
            Items.Add(paragraph);
        }
    }

    public class Image
    {
        public string File { get; set; }

        /// <summary>
        /// Places the picture at the top left inside a one-inch margin, one pixel to a point,
        /// shrunk to fit when larger.
        /// </summary>
        internal void Draw(PdfPageBuilder page)
        {
            const double margin = 72;
            byte[] bytes = System.IO.File.ReadAllBytes(File);
            int width, height;
            using (var picture = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
            {
                width = picture.Width;
                height = picture.Height;
            }
            PdfRectangle size = page.PageSize;
            double scale = Math.Min(1, Math.Min((size.Width - 2 * margin) / width, (size.Height - 2 * margin) / height));
            var placement = new PdfRectangle(margin, size.Top - margin - height * scale, margin + width * scale, size.Top - margin);
            bool isPng = bytes.Length > 4 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
            if (isPng)
            {
                page.AddPng(bytes, placement);
            }
            else
            {
                page.AddJpeg(bytes, placement);
            }
        }
    }
}
