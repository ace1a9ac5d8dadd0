/*
 * Static PDF utilities built on Aspose.Pdf that render, extract text from, annotate, split or
 * optimize a document given by path. Each method opens and disposes its own Document, so the
 * methods share no state and can be called in any order. Pages are addressed 1-based throughout.
 * Output files go next to the input unless a target is given. ConvertToImages and Compress
 * overwrite existing files, while SplitPages first moves them aside to a .bak copy.
 */
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using Aspose.Pdf.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CSharpRPA.FileHelpers
{
    public static class PdfHelper
    {
        /// <summary>
        /// Renders every page to a 300 DPI JPEG at quality 100 and returns the image paths in page
        /// order. Output goes to targetFolder when it is non-empty, otherwise to the PDF's own
        /// folder, which is created if it is missing.
        /// </summary>
        public static List<string> ConvertToImages(string pdfFilePath, string targetFolder = "")
        {
            List<string> imageFiles = new List<string>();

            string dir = Path.GetDirectoryName(Path.GetFullPath(pdfFilePath));

            if (!string.IsNullOrEmpty(targetFolder))
            {
                dir = targetFolder;
            }

            // Create folders
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // The {0} slot gets nothing for a one-page PDF and "-N" otherwise, so a 3-page
            // report.pdf yields report-1.jpg, report-2.jpg and report-3.jpg, while a single-page
            // one yields report.jpg.
            string nameTemplate = Path.GetFileNameWithoutExtension(pdfFilePath) + "{0}.jpg";

            using (Document doc = new Document(pdfFilePath))
            {
                for (int pageNumber = 1; pageNumber <= doc.Pages.Count; pageNumber++)
                {
                    string imagePath = string.Empty;

                    // Create Save file path
                    if (doc.Pages.Count == 1)
                    {
                        imagePath = Path.Combine(dir, string.Format(nameTemplate, ""));
                    }
                    else
                    {
                        imagePath = Path.Combine(dir, string.Format(nameTemplate, string.Format("-{0}", pageNumber)));
                    }

                    // FileMode.Create replaces any existing image with the same name.
                    using (FileStream fileStream = new FileStream(imagePath, FileMode.Create))
                    {
                        Page page = doc.Pages[pageNumber];
                        Resolution resolution = new Resolution(300);
                        JpegDevice jpegDevice = new JpegDevice(resolution, 100);
                        jpegDevice.Process(page, fileStream);
                    }

                    imageFiles.Add(imagePath);
                }
            }

            return imageFiles;
        }

        /// <summary>
        /// Appends each page's text followed by a newline, in page order; a document with no pages
        /// returns an empty string.
        /// </summary>
        public static string ReadText(string filePath)
        {
            using Document document = new Document(filePath);
            TextAbsorber textAbsorber = new TextAbsorber();
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var page in document.Pages)
            {
                textAbsorber.Visit(page);
                string pageText = textAbsorber.Text;
                stringBuilder.AppendLine(pageText);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adds an image loaded from a fixed path as a paragraph on the first page, then saves the
        /// document.
        /// </summary>
        public static void DrawRect(string filePath)
        {
            using Document doc = new Document(filePath);
            Page page = doc.Pages[1];
            Image image = new Image();
            image.File = @"C:\Users\sample\Downloads\rect.jpg";
            page.Paragraphs.Add(image);
            doc.Save();
        }

        /// <summary>
        /// 将一个PDF文件拆分成每一页，并返回文件的路径列表
        /// </summary>
        public static List<string> SplitPages(string filePath)
        {
            try
            {
                List<string> outList = new List<string>();
                using Document doc = new Document(filePath);
                for (int pageNumber = 1; pageNumber <= doc.Pages.Count; pageNumber++)
                {
                    if (doc.Pages[pageNumber] != null)
                    {
                        using Document pageDocument = new Document();
                        pageDocument.Pages.Add(doc.Pages[pageNumber]);
                        string savePath = Path.Combine(Path.GetDirectoryName(filePath), $"{Path.GetFileNameWithoutExtension(filePath)}_p{pageNumber}.pdf");
                        // An existing output is renamed to .bak instead of being overwritten. Any
                        // older .bak is deleted first because File.Move throws when the
                        // destination already exists.
                        if (File.Exists(savePath))
                        {
                            if (File.Exists(savePath + ".bak"))
                            {
                                File.Delete(savePath + ".bak");
                            }
                            File.Move(savePath, savePath + ".bak");
                        }
                        pageDocument.Save(savePath);
                        outList.Add(savePath);
                    }
                }
                return outList;
            }
            catch (Exception ex)
            {
                // The stack trace is printed and the exception is rethrown unchanged, so callers
                // still receive the original failure.
                Console.WriteLine(ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Shrinks a PDF by recompressing images at quality 80, linking duplicate streams and
        /// removing unused objects and streams. With no output path, the result overwrites the
        /// input file.
        /// </summary>
        public static void Compress(string input, string output = "")
        {
            if (string.IsNullOrEmpty(output))
            {
                output = input;
            }

            // Open PDF document
            using Document pdfDocument = new Document(input);
            // Apply different optimization options
            Document.OptimizationOptions options = new Document.OptimizationOptions();
            options.CompressImages = true;
            options.ImageQuality = 80;
            options.LinkDuplcateStreams = true;
            options.RemoveUnusedObjects = true;
            options.RemoveUnusedStreams = true;
            // Apply optimization to PDF document
            pdfDocument.OptimizeResources(options);

            // Save updated PDF
            pdfDocument.Save(output);
        }
    }
}
