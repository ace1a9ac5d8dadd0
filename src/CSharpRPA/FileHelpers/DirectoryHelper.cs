using System;
using System.IO;

namespace CSharpRPA.FileHelpers
{
	public static class DirectoryHelper
	{
		/// <summary>
		/// Deletes matching files in the top folder only. A missing folder is a no-op, and files
		/// that fail to delete are skipped.
		/// </summary>
		public static void RemoveFiles(string directory, string searchPattern)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			Helper.WriteLine("将要删除路径【" + directory + "】下匹配【" + searchPattern + "】的文件");
			string[] array = Directory.GetFiles(directory, searchPattern);
			Helper.WriteLine($"匹配{array.Length}个文件");
			string[] array2 = array;
			foreach (string file in array2)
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
