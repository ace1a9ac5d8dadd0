/*
 * Uploads one local file to an FTP server with FluentFTP, creating the target folder and replacing
 * any file already there, then returns whether the file can be found afterwards; errors inside the
 * try are written out and give false.
 */
using FluentFTP;
using System;
using System.IO;
using System.Text;

namespace CSharpRPA.FileHelpers
{
	public class FtpFileProxy
	{
		public string ServerIp { get; set; }

		public int ServerPort { get; set; } = 21;

		public string UserId { get; set; }

		public string Password { get; set; }

		public FtpFileProxy(string userId, string password, string server, int port = 21)
		{
			UserId = userId;
			Password = password;
			ServerIp = server;
			ServerPort = port;
		}

		public bool UploadFile(string localFilePath, string ftpTargetPath)
		{
			if (!ftpTargetPath.StartsWith("/"))
			{
				ftpTargetPath = "/" + ftpTargetPath;
			}
			using FtpClient ftpClient = new FtpClient(ServerIp, UserId, Password, ServerPort);
			try
			{
				ftpClient.Encoding = Encoding.Default;
				ftpClient.Connect();
				// Path.GetDirectoryName returns backslashes on Windows, so "data/a.txt" becomes
				// "/data/a.txt", then \data, then /data.
				string directoryName = Path.GetDirectoryName(ftpTargetPath).Replace("\\", "/");
				if (!ftpClient.DirectoryExists(directoryName))
				{
					ftpClient.CreateDirectory(directoryName);
				}
				ftpClient.UploadFile(localFilePath, ftpTargetPath, FtpRemoteExists.Overwrite, true);
				if (ftpClient.FileExists(ftpTargetPath))
				{
					Helper.WriteLine("文件上传成功 - " + ftpTargetPath);
					return true;
				}
				Helper.WriteLine("文件上传成功，但是检测不存在 - " + ftpTargetPath);
				return false;
			}
			catch (Exception ex)
			{
				Helper.WriteLine("FTP上传失败：");
				Helper.WriteLine(ex.Message);
				Console.WriteLine(ex);
				return false;
			}
			finally
			{
				// Disconnect runs after every outcome, including the returns above.
				ftpClient.Disconnect();
			}
		}
	}
}
