/*
 * Deletes the files directly in one folder that match a search pattern, skipping silently any that
 * cannot be deleted and doing nothing when the folder is missing.
 */
using System;
using System.IO;

namespace CSharpRPA.FileHelpers
{
	public static class DirectoryHelper
	{
		public static void RemoveFiles(string directory, string searchPattern)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			Helper.WriteLine("将要删除路径【" + directory + "】下匹配【" + searchPattern + "】的文件");
			string[] files = Directory.GetFiles(directory, searchPattern);
			Helper.WriteLine($"匹配{files.Length}个文件");
			foreach (string file in files)
			{
				try
				{
					File.Delete(file);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
