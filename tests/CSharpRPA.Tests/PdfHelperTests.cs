/*
 * Tests PdfHelper on PDFs built with PdfPig's builder: one Helvetica line per page from Texts,
 * optionally a JPEG on page one, and optionally an unreferenced stream appended as an incremental
 * update. The outputs are reopened with PdfPig to compare page texts, images, sizes and bytes.
 * MakePdf writes into a fresh temp folder, so files the helpers create beside the PDF cannot
 * collide between tests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using CSharpRPA.FileHelpers;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace CSharpRPA.Tests;

public class PdfHelperTests
{
    /// <summary>
    /// Page n carries Texts[n-1], so comparing with this array checks both content and page order.
    /// </summary>
    private static readonly string[] Texts = { "First page alpha", "Second page beta", "Third page gamma" };

    /// <summary>
    /// Left 72, bottom 100, right 472, top 400, which gives width 400 and height 300. Compress must
    /// keep the photo at these bounds.
    /// </summary>
    private static readonly PdfRectangle PhotoPlace = new PdfRectangle(72, 100, 472, 400);

    /// <summary>
    /// Take stops at the three texts, so at most three pages are made. The photo goes on page one
    /// only.
    /// </summary>
    private static string MakePdf(string name, int pages, string unusedStream = null, byte[] photo = null)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (string text in Texts.Take(pages))
        {
            var page = builder.AddPage(PageSize.A4);
            page.AddText(text, 24, new PdfPoint(72, 700), font);
            if (photo != null && text == Texts[0])
            {
                page.AddJpeg(photo, PhotoPlace);
            }
        }
        string path = Path.Combine(TestFolder.Create(), name);
        File.WriteAllBytes(path, builder.Build());
        if (unusedStream != null)
        {
            AppendUnusedStream(path, unusedStream);
        }
        return path;
    }

    /// <summary>
    /// Adds a stream object that nothing refers to, as an incremental update.
    /// </summary>
    private static void AppendUnusedStream(string path, string payload)
    {
        string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(path));
        // Reads the last startxref offset, the Root reference and /Size. The new object takes
        // number size, the next free one.
        string prev = Regex.Match(pdf, @"startxref\s+(\d+)\s+%%EOF\s*$").Groups[1].Value;
        string root = Regex.Match(pdf, @"/Root (\d+ \d+ R)").Groups[1].Value;
        int size = int.Parse(Regex.Match(pdf, @"/Size (\d+)").Groups[1].Value);
        // The +1 skips the newline that opens the update, so the offset points at "N 0 obj". ASCII
        // keeps characters equal to bytes.
        int offset = pdf.Length + 1;
        string obj = $"{size} 0 obj\n<< /Length {payload.Length} >>\nstream\n{payload}\nendstream\nendobj\n";
        // A one-entry xref subsection for the new object, plus a trailer whose /Prev chains to the
        // earlier xref and whose /Size grows by one. For example, /Size 12 gives "12 0 obj",
        // subsection "12 1" and /Size 13. startxref points just past the object, at "xref".
        string update = $"\n{obj}xref\n{size} 1\n{offset:D10} 00000 n \ntrailer\n<< /Size {size + 1} /Root {root} /Prev {prev} >>\nstartxref\n{offset + obj.Length}\n%%EOF\n";
        File.AppendAllText(path, update, Encoding.ASCII);
    }

    /// <summary>
    /// A 1600x1200 photo-like picture (gradients with grain) as a quality-100 JPEG.
    /// </summary>
    private static byte[] Photo()
    {
        const int width = 1600, height = 1200;
        var random = new Random(1);
        var pixels = new byte[width * height * 3];
        for (int i = 0; i < pixels.Length; i++)
        {
            // Each group of three bytes is one pixel: x and y come from i/3. The first channel
            // ramps with x (0 to 228), the second with y (0 to 239), the third stays at 128, and
            // each gets noise from -24 to 23 before clamping to 0–255.
            int x = i / 3 % width, y = i / 3 / width;
            pixels[i] = (byte)Math.Max(0, Math.Min(255, (i % 3 == 0 ? x / 7 : i % 3 == 1 ? y / 5 : 128) + random.Next(-24, 24)));
        }
        using var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
        for (int y = 0; y < height; y++)
        {
            // Rows are copied one at a time because Stride, the row length in the bitmap, can
            // include padding.
            Marshal.Copy(pixels, y * width * 3, data.Scan0 + y * data.Stride, width * 3);
        }
        bitmap.UnlockBits(data);
        var jpeg = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
        // Quality 100 keeps the JPEG large, which leaves room for Compress to shrink it.
        var quality = new EncoderParameters(1) { Param = { [0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L) } };
        using var stream = new MemoryStream();
        bitmap.Save(stream, jpeg, quality);
        return stream.ToArray();
    }

    private static string[] PageTexts(string path)
    {
        using var document = PdfDocument.Open(path);
        // Words are joined with spaces, so each page comes back as one string, such as "First page
        // alpha".
        return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
    }

    [Fact]
    public void ConvertToImages_WritesOneJpegPerPageOfThatPage()
    {
        string pdf = MakePdf("report.pdf", 2);
        string target = Path.Combine(Path.GetDirectoryName(pdf), "images");

        var images = PdfHelper.ConvertToImages(pdf, target);

        // Two pages give the PDF's name with -1 and -2 suffixes, in the target folder given.
        Assert.Equal(new[] { Path.Combine(target, "report-1.jpg"), Path.Combine(target, "report-2.jpg") }, images);
        using var first = new Bitmap(images[0]);
        Assert.Equal(ImageFormat.Jpeg.Guid, first.RawFormat.Guid);
        // A4 at 300 dpi.
        Assert.InRange(first.Width, 2479, 2481);
        Assert.InRange(first.Height, 3507, 3509);
        // Different bytes show that each image comes from its own page.
        Assert.NotEqual(File.ReadAllBytes(images[0]), File.ReadAllBytes(images[1]));
    }

    [Fact]
    public void ConvertToImages_SinglePageGetsNoSuffixAndDefaultsBesideThePdf()
    {
        string pdf = MakePdf("single.pdf", 1);

        var images = PdfHelper.ConvertToImages(pdf);

        // With no target the image goes beside the PDF, and a single page gets no number suffix.
        Assert.Equal(new[] { Path.Combine(Path.GetDirectoryName(pdf), "single.jpg") }, images);
    }

    [Fact]
    public void ReadText_GivesEveryPageInOrder()
    {
        string text = PdfHelper.ReadText(MakePdf("text.pdf", 3));

        int alpha = text.IndexOf("alpha"), beta = text.IndexOf("beta"), gamma = text.IndexOf("gamma");
        // Increasing positions show that the pages are read in order. The whole text is the
        // failure message.
        Assert.True(alpha >= 0 && alpha < beta && beta < gamma, text);
    }

    [Fact]
    public void DrawRect_PutsTheImageOnPageOneAndSavesOverTheFile()
    {
        // The code names the image by a fixed Windows path; here it is a file of that name in the
        // working folder.
        string imagePath = @"C:\Users\sample\Downloads\rect.jpg";
        Directory.CreateDirectory(Path.GetDirectoryName(imagePath));
        // A blank 40x20 JPEG is written at that path for DrawRect to place.
        using (var bitmap = new Bitmap(40, 20))
        using (var stream = new MemoryStream())
        {
            bitmap.Save(stream, ImageFormat.Jpeg);
            File.WriteAllBytes(imagePath, stream.ToArray());
        }
        string pdf = MakePdf("draw.pdf", 2);

        PdfHelper.DrawRect(pdf);

        using var document = PdfDocument.Open(pdf);
        // Only page one gets an image, and both page texts are unchanged in the same file.
        Assert.Single(document.GetPage(1).GetImages());
        Assert.Empty(document.GetPage(2).GetImages());
        Assert.Equal(Texts.Take(2), PageTexts(pdf));
    }

    [Fact]
    public void SplitPages_WritesOneFilePerPageAndKeepsOneBackup()
    {
        string pdf = MakePdf("split.pdf", 3);

        var first = PdfHelper.SplitPages(pdf);
        var second = PdfHelper.SplitPages(pdf);
        // After the third run there are still three .bak files, one per page, each holding its own
        // page. A later split replaces the earlier backup rather than adding another.
        PdfHelper.SplitPages(pdf);

        string folder = Path.GetDirectoryName(pdf);
        Assert.Equal(Enumerable.Range(1, 3).Select(n => Path.Combine(folder, $"split_p{n}.pdf")), first);
        Assert.Equal(first, second);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(new[] { Texts[i] }, PageTexts(first[i]));
            Assert.Equal(new[] { Texts[i] }, PageTexts(first[i] + ".bak"));
        }
        Assert.Equal(3, Directory.GetFiles(folder, "*.bak").Length);
    }

    [Fact]
    public void Compress_ReencodesImagesDropsWhatNoPageUsesAndKeepsThePages()
    {
        // 20000 'x' characters in a stream no page uses. Compress must drop them.
        string unused = new string('x', 20000);
        string input = MakePdf("photo.pdf", 2, unused, Photo());
        string output = Path.Combine(Path.GetDirectoryName(input), "small.pdf");

        PdfHelper.Compress(input, output);

        // The output must be at most half the input. The quality-100 photo and the unused stream
        // make up much of the input.
        Assert.InRange(new FileInfo(output).Length, 0, new FileInfo(input).Length / 2);
        Assert.DoesNotContain(unused, Encoding.ASCII.GetString(File.ReadAllBytes(output)));
        Assert.Equal(PageTexts(input), PageTexts(output));
        using var document = PdfDocument.Open(output);
        var image = Assert.Single(document.GetPage(1).GetImages());
        // The rounded bounds must be 72, 100, 400 and 300, so re-encoding keeps the image where it
        // was.
        Assert.Equal((PhotoPlace.Left, PhotoPlace.Bottom, PhotoPlace.Width, PhotoPlace.Height), (Math.Round(image.Bounds.Left), Math.Round(image.Bounds.Bottom), Math.Round(image.Bounds.Width), Math.Round(image.Bounds.Height)));
        Assert.Empty(document.GetPage(2).GetImages());
    }
}
