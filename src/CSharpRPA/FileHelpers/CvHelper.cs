/*
 * Produces a copy of an image scaled to fit the primary screen less 400 pixels of width or 300 of
 * height, or by a given factor, saved in the image's own format in a new folder under %temp%\rpa.
 * The factor passed by ref picks the mode: 1.0 means fit the screen and return the source path
 * when the image already fits, any other value is applied as is, and the ratio used is written
 * back.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace CSharpRPA.FileHelpers
{
	public static class CvHelper
	{
		private static string CompressImageSize(string sourcePath, ref double factor)
		{
			string fileName = null;
			byte[] imagedata = File.ReadAllBytes(sourcePath);
			MemoryStream stream = new MemoryStream(imagedata);
			using (Image img = Image.FromStream(stream))
			{
				Screen screen = Screen.PrimaryScreen;
				int screenWidth = screen.Bounds.Width;
				int screenHeight = screen.Bounds.Height;
				if (img.Width > img.Height && img.Width < screenWidth - 400 && factor == 1.0)
				{
					return sourcePath;
				}
				if (img.Height > img.Width && img.Height < screenHeight - 300 && factor == 1.0)
				{
					return sourcePath;
				}
				double maxRatio = factor;
				if (maxRatio == 1.0)
				{
					// Orientation picks the limiting side; a square image matches neither check
					// above, so it is always scaled here, by height. For 3000x1000 on a 1920x1080
					// screen the ratio is 1520/3000, giving 1520x506.
					if (img.Width > img.Height)
					{
						maxRatio = (double)(screenWidth - 400) / img.Width;
					}
					else
					{
						maxRatio = (double)(screenHeight - 300) / img.Height;
					}
				}
				string tempPath = "%temp%\\rpa\\" + Guid.NewGuid().ToString("N") + "\\" + Path.GetFileName(sourcePath);
				fileName = Environment.ExpandEnvironmentVariables(tempPath);
				string directory = Path.GetDirectoryName(fileName);
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				int newWidth = (int)(img.Width * maxRatio);
				int newHeight = (int)(img.Height * maxRatio);
				using Bitmap bm = new Bitmap(newWidth, newHeight);
				using Graphics g = Graphics.FromImage(bm);
				g.CompositingQuality = CompositingQuality.HighQuality;
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				Rectangle rectangle = new Rectangle(0, 0, newWidth, newHeight);
				g.DrawImage(img, rectangle);
				bm.Save(fileName, img.RawFormat);
				factor = maxRatio;
			}
			return fileName;
		}
	}
}
