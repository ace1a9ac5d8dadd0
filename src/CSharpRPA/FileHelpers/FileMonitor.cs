/*
 * Waits for a new file in a folder, by default the user's Downloads folder, polling once a second
 * until a file written at or after LastModifiedTime turns up, optionally filtered by extension, or
 * throwing TimeoutException once TimeoutSeconds have passed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace CSharpRPA.FileHelpers
{
	public class FileMonitor
	{
		public string DownloadFolder { get; set; }

		public string Extensions { get; set; }

		public int TimeoutSeconds { get; set; }

        public DateTime? LastModifiedTime { get; set; } = DateTime.Now;

		/// <summary>
		/// Set when the object is built, so the timeout counts from construction and a later
		/// GetDownloadFilePath call gets only the time left.
		/// </summary>
		public DateTime EntryTime { get; set; } = DateTime.Now;

		public FileMonitor(string folder, string lastModifiedTime, string extentions, int timeoutSeconds = 60)
		{
			if (string.IsNullOrEmpty(folder))
			{
				folder = Environment.ExpandEnvironmentVariables("%UserProfile%\\Downloads");
			}
			DownloadFolder = folder;
			LastModifiedTime = DateTime.Parse(lastModifiedTime);
			Extensions = extentions;
			TimeoutSeconds = timeoutSeconds;
		}

		public string GetDownloadFilePath()
		{
			string downloadFilePath = string.Empty;
			while ((DateTime.Now - EntryTime).TotalSeconds < TimeoutSeconds && string.IsNullOrEmpty(downloadFilePath))
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(DownloadFolder);
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo item in files)
				{
					if (item.LastWriteTime < LastModifiedTime)
					{
						continue;
					}
                    if (!string.IsNullOrEmpty(Extensions))
                    {
                        // Each comma-separated entry is matched as a substring of the lower-cased
                        // extension with its dot, so "xls" also matches .xlsx and entries must be
                        // lower-case without spaces.
                        if (Extensions.Split(',').Any(ext => item.Extension.ToLower().Contains(ext)))
                        {
                            downloadFilePath = Path.Combine(DownloadFolder, item.Name);
                            Helper.WriteLine("下载文件：" + downloadFilePath);
                            break;
                        }
                    }
					else
					{
						downloadFilePath = Path.Combine(DownloadFolder, item.Name);
						break;
					}
				}
				// The pause runs even after a match, so a found path is returned about a second
				// later.
				Thread.Sleep(1000);
			}
			if (string.IsNullOrEmpty(downloadFilePath))
			{
				throw new TimeoutException($"超时:未发现新文件在目录{DownloadFolder}下");
			}
			return downloadFilePath;
		}
	}
}
