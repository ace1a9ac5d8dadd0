/*
 * Converts a text file whose fields are separated by ^, ' or ~ into a comma-separated file of the
 * same name with a .csv extension, with commas inside fields dropped, fields trimmed and lines
 * before startRow skipped, reading and writing with Encoding.Default.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace CSharpRPA.FileHelpers
{
	public class DltFileHelper
	{
		public static string ToCsv(string path, int startRow = 0)
		{
			Encoding gbk = Encoding.Default;
			var lines = File.ReadLines(path, gbk);
			if (startRow >= lines.Count())
			{
				return "";
			}
			StringBuilder stringBuilder = new StringBuilder();
			// For example ^a^ b ~c becomes a,b,c; a startRow at or past the line count returns an
			// empty string and writes no file.
			for (int i = startRow; i < lines.Count(); i++)
			{
				string line = lines.ElementAt(i);
				line = line.Replace(",", "");
				line = line.TrimStart('^');
				line = line.Replace('^', ',');
				line = line.Replace('\'', ',');
				line = line.Replace('~', ',');
				var values = from x in line.Split(',')
							 select x.Replace(",", "").Trim();
				line = string.Join(",", values);
				stringBuilder.AppendLine(line);
			}
			// The extension is changed in any case, so an EXPORT.DLT is never written over.
			string csvPath = Path.ChangeExtension(path, ".csv");
			File.WriteAllText(csvPath, stringBuilder.ToString(), gbk);
			return csvPath;
		}
	}
}
