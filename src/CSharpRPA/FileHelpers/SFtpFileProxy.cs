/*
 * Uploads one local file over SFTP with SSH.NET, signing in through keyboard-interactive prompts
 * answered with Password, and accepting the server only if its SHA-256 host key fingerprint equals
 * HostKeyFingerprint. Missing remote folders are created one level at a time before the upload,
 * and the result is whether the file exists afterwards; errors are written out and give false.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CSharpRPA.FileHelpers
{
	public class SFtpFileProxy
	{
		public string ServerIp { get; set; }

		public int ServerPort { get; set; } = 22;

		public string UserId { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// The server's host key as `ssh-keygen -lf` prints it, such as "SHA256:" and 43 Base64
		/// characters. A server showing any other key, or any key while this is unset, is refused
		/// before the password is sent.
		/// </summary>
		public string HostKeyFingerprint { get; set; }

		public SFtpFileProxy(string userId, string password, string server, int port = 22)
		{
			UserId = userId;
			Password = password;
			ServerIp = server;
			ServerPort = port;
		}

		public bool UploadFile(string localFilePath, string remotePath)
		{
			if (!remotePath.StartsWith("/"))
			{
				remotePath = "/" + remotePath;
			}
			string directoryName = Path.GetDirectoryName(remotePath).Replace("\\", "/");
			KeyboardInteractiveAuthenticationMethod keyboardInteractiveAuthenticationMethod = new KeyboardInteractiveAuthenticationMethod(UserId);
			keyboardInteractiveAuthenticationMethod.AuthenticationPrompt += HandleKeyEvent;
			ConnectionInfo connectionInfo = new ConnectionInfo(ServerIp, ServerPort, UserId, keyboardInteractiveAuthenticationMethod);
			try
			{
				using (SftpClient sftpClient = new SftpClient(connectionInfo))
				{
					// The handler is attached before Connect because the host key is checked while
					// connecting, before authentication.
					sftpClient.HostKeyReceived += HandleHostKey;
					sftpClient.Connect();
					// Each prefix of the folder path is built in turn: /a/b/c splits into an empty
					// first segment, a, b and c, giving /a, /a/b and /a/b/c.
					string[] pathSegments = directoryName.Split('/');
					List<string> list = new List<string>();
					for (int i = 1; i < pathSegments.Length; i++)
					{
						list.Add(string.Join("/", pathSegments.Take(i + 1)));
					}
					foreach (string item in list)
					{
						if (!sftpClient.Exists(item))
						{
							sftpClient.CreateDirectory(item);
						}
					}
					using (FileStream fileStream = File.OpenRead(localFilePath))
					{
						sftpClient.UploadFile(fileStream, remotePath);
						if (sftpClient.Exists(remotePath))
						{
							Helper.WriteLine("文件上传成功 - " + remotePath);
							return true;
						}
						Helper.WriteLine("文件上传成功，但是检测不存在 - " + remotePath);
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				Helper.WriteLine("FTP上传失败：");
				Helper.WriteLine(ex.Message);
				Console.WriteLine(ex);
				return false;
			}
		}

		private void HandleHostKey(object sender, HostKeyEventArgs e)
		{
			// The prefix is concatenated before the comparison, so the property must include it.
			e.CanTrust = "SHA256:" + e.FingerPrintSHA256 == HostKeyFingerprint;
			if (!e.CanTrust)
			{
				Helper.WriteLine("主机密钥不受信任 - SHA256:" + e.FingerPrintSHA256);
			}
		}

		private void HandleKeyEvent(object sender, AuthenticationPromptEventArgs e)
		{
			foreach (AuthenticationPrompt prompt in e.Prompts)
			{
				// Only prompts whose text contains Password:, in any case, get an answer; any
				// other prompt is left unanswered.
				if (prompt.Request.IndexOf("Password:", StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					prompt.Response = Password;
				}
			}
		}
	}
}
