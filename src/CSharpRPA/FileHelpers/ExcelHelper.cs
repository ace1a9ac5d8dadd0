/*
 * Edits .xls workbooks in place with NPOI's HSSF classes and, through Excel COM automation,
 * converts between .xls and .xlsx or removes password protection. Before each NPOI edit, and
 * before removing protection, every running Excel process is ended; the NPOI methods load the
 * whole file, change one sheet and write the workbook back over the same path, the two
 * cell-writing methods recalculating formula cells on that sheet first. The COM methods start
 * their own Excel instance with alerts off, open with repair, and close and release it in finally.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CSharpRPA.FileHelpers
{
	public static class ExcelHelper
	{
		/// <summary>
		/// tableData is a JSON array of row arrays whose items each carry a type and a text value;
		/// startRow and startCol are 1-based and made 0-based below, so the defaults put the first
		/// value in A2.
		/// </summary>
		public static void WriteData(string filePath, string tableData, int sheetIndex = 0, int startRow = 2, int startCol = 1)
		{
			startRow--;
			startCol--;
			// Running Excel instances are ended first, and the pause gives them time to exit
			// before the file is opened.
			KillExcel();
			Thread.Sleep(200);
			using FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
			HSSFWorkbook hssfWorkbook = new HSSFWorkbook(file);
			ISheet sheet = hssfWorkbook.GetSheetAt(sheetIndex);
			JArray rows = JArray.Parse(tableData);
			for (int i = 0; i < rows.Count; i++)
			{
				JArray cells = rows[i] as JArray;
				for (int j = 0; j < cells.Count; j++)
				{
					TableCell tableCell = cells[j].ToObject<TableCell>();
					IRow row = sheet.GetRow(startRow + i);
					if (row == null)
					{
						row = sheet.CreateRow(startRow + i);
					}
					ICell cell = row.GetCell(startCol + j);
					if (cell == null)
					{
						cell = row.CreateCell(startCol + j);
					}
					// An unknown type prints a message and returns before saving, so the file
					// stays as it was even though earlier cells were set in memory; text that does
					// not parse as a number or date throws, also before saving.
					switch (tableCell.Type)
					{
						case "string":
							cell.SetCellValue(tableCell.Val);
							break;
						case "numeric":
							{
								double value = double.Parse(tableCell.Val);
								cell.SetCellValue(value);
								break;
							}
						case "date":
							cell.SetCellValue(DateTime.Parse(tableCell.Val));
							break;
						default:
							Console.WriteLine("Value of type [" + tableCell.Type + "] is NOT supported");
							return;
					}
				}
			}
			HSSFFormulaEvaluator hSSFFormulaEvaluator = new HSSFFormulaEvaluator(hssfWorkbook);
			// Formula cells keep their formulas, with results evaluated anew and kept as their own
			// type: number, text, boolean or error.
			foreach (IRow sheetRow in sheet)
			{
				foreach (ICell sheetCell in sheetRow)
				{
					if (sheetCell.CellType == CellType.Formula)
					{
						hSSFFormulaEvaluator.EvaluateFormulaCell(sheetCell);
					}
				}
			}
			using FileStream stream = new FileStream(filePath, FileMode.Create);
			hssfWorkbook.Write(stream);
		}

		public static void UpdateCellValue(string filePath, string cellName, object value, int sheetIndex = 0, string sheetName = "", string cellType = "string")
		{
			Console.WriteLine($"{cellType} - {value}");
			KillExcel();
			Thread.Sleep(200);
			using FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
			HSSFWorkbook hssfWorkbook = new HSSFWorkbook(file);
			ISheet sheet;
			// A non-empty sheetName picks the sheet by name; otherwise sheetIndex is used.
			if (string.IsNullOrEmpty(sheetName))
			{
				sheet = hssfWorkbook.GetSheetAt(sheetIndex);
			}
			else
			{
				sheet = hssfWorkbook.GetSheet(sheetName);
			}
			// cellName is an A1-style reference, so "B3" gives row 2 and column 1; the row must
			// already exist, as only a missing cell is created.
			CellReference cellReference = new CellReference(cellName);
			ICell cell = sheet.GetRow(cellReference.Row).GetCell(cellReference.Col);
			if (cell == null)
			{
				cell = sheet.GetRow(cellReference.Row).CreateCell(cellReference.Col);
			}
			switch (cellType)
			{
				case "string":
					cell.SetCellValue(value.ToString());
					break;
				case "numeric":
					{
						double value2 = double.Parse(value.ToString());
						cell.SetCellValue(value2);
						break;
					}
				case "date":
					cell.SetCellValue(DateTime.Parse(value.ToString()));
					break;
				default:
					Console.WriteLine("Value of type [" + cellType + "] is NOT supported");
					return;
			}
			HSSFFormulaEvaluator hSSFFormulaEvaluator = new HSSFFormulaEvaluator(hssfWorkbook);
			foreach (IRow row in sheet)
			{
				foreach (ICell sheetCell in row)
				{
					if (sheetCell.CellType == CellType.Formula)
					{
						hSSFFormulaEvaluator.EvaluateFormulaCell(sheetCell);
					}
				}
			}
			using FileStream stream = new FileStream(filePath, FileMode.Create);
			hssfWorkbook.Write(stream);
		}

		public static void RemoveRows(string filePath, int sheetIndex = 0, int startRow = 1, int count = 1)
		{
			startRow--;
			KillExcel();
			Thread.Sleep(200);
			using FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
			HSSFWorkbook hssfWorkbook = new HSSFWorkbook(file);
			ISheet sheet = hssfWorkbook.GetSheetAt(sheetIndex);
			// Each pass clears the row at startRow and shifts every row below it up by one, so the
			// next pass finds the following row there; with startRow 3 and count 2, rows 3 and 4
			// go and row 5 becomes row 3.
			for (int i = 0; i < count; i++)
			{
				IRow row = sheet.GetRow(startRow);
				if (row != null)
				{
					sheet.RemoveRow(row);
				}
				int lastRowNum = sheet.LastRowNum;
				// When the cleared row is at or past the last row there is nothing below to shift.
				if (startRow >= 0 && startRow < lastRowNum)
				{
					sheet.ShiftRows(startRow + 1, lastRowNum, -1);
				}
			}
			using FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
			hssfWorkbook.Write(stream);
		}

		public static string SaveAsXls(string inputFilePath, string outputFilePath = "")
		{
			if (string.IsNullOrEmpty(outputFilePath))
			{
				// Every occurrence of the text .xlsx in the path becomes .xls, so the output lands
				// beside the input.
				outputFilePath = inputFilePath.Replace(".xlsx", ".xls");
			}
			ConvertXlsFormat(inputFilePath, outputFilePath);
			Console.WriteLine("文件已成功修复并保存为 .xls 格式。");
			return outputFilePath;
		}

		public static string SaveAsXlsx(string inputFilePath, string outputFilePath = "")
		{
			if (string.IsNullOrEmpty(outputFilePath))
			{
				outputFilePath = inputFilePath.Replace(".xls", ".xlsx");
			}
			ConvertXlsFormat(inputFilePath, outputFilePath);
			return outputFilePath;
		}

		public static void RemoveReadOnly(string inputFile)
		{
			if (!File.Exists(inputFile))
			{
				return;
			}
			FileAttributes fileAttributes = File.GetAttributes(inputFile);
			if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				File.SetAttributes(inputFile, fileAttributes & ~FileAttributes.ReadOnly);
				Console.WriteLine("文件只读属性已移除 - " + Path.GetFileName(inputFile));
			}
		}

		/// <summary>
		/// The password opens the workbook and unprotects it and each sheet; clearing Password then
		/// drops the open password when the file is saved in place. Failures are printed, not
		/// thrown.
		/// </summary>
		public static void RemoveProtection(string inputFile, string password = "1")
		{
			if (!File.Exists(inputFile))
			{
				return;
			}
			KillExcel();
			Application application = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
			Workbook workbook = null;
			application.EnableAutoComplete = true;
			try
			{
				application.DisplayAlerts = false;
				workbook = application.Workbooks.Open(inputFile, Type.Missing, Type.Missing, Type.Missing, password, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlCorruptLoad.xlRepairFile);
				workbook.Unprotect(password);
				foreach (Worksheet sheet in workbook.Sheets)
				{
					sheet.Unprotect(password);
				}
				workbook.Password = string.Empty;
				workbook.Save();
			}
			catch (Exception ex)
			{
				Console.WriteLine("操作失败: " + ex.Message);
			}
			finally
			{
				if (workbook != null)
				{
					workbook.Close(false, Type.Missing, Type.Missing);
					Marshal.ReleaseComObject(workbook);
				}
				application.Quit();
				Marshal.ReleaseComObject(application);
			}
		}

		private static void ConvertXlsFormat(string inputFile, string outputFile)
		{
			RemoveReadOnly(inputFile);
			Application application = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
			Workbook workbook = null;
			try
			{
				// With alerts off Excel asks nothing, so an existing output file is replaced
				// without a prompt.
				application.DisplayAlerts = false;
				workbook = application.Workbooks.Open(inputFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlCorruptLoad.xlRepairFile);
				// The format follows the output's extension alone, ignoring case: .xls gives the
				// Excel 97-2003 format and anything else the .xlsx format.
				if (outputFile.ToUpper().EndsWith(".XLS"))
				{
					workbook.SaveAs(outputFile, XlFileFormat.xlExcel8, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
				else
				{
					workbook.SaveAs(outputFile, XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// The workbook is closed unsaved and Excel quits and is released even when opening
				// or saving failed, so the started instance does not stay open.
				if (workbook != null)
				{
					workbook.Close(false, Type.Missing, Type.Missing);
					Marshal.ReleaseComObject(workbook);
				}
				application.Quit();
				Marshal.ReleaseComObject(application);
			}
		}

		/// <summary>
		/// Ends every process named excel, including windows the user has open, whose unsaved
		/// changes are lost; one that cannot be ended is reported and skipped.
		/// </summary>
		public static void KillExcel()
		{
			Process[] processes = Process.GetProcessesByName("excel");
			for (int i = 0; i < processes.Length; i++)
			{
				Process process = processes[i];
				try
				{
					process.Kill();
					Console.WriteLine($"已结束Excel进程，进程ID：{process.Id}");
				}
				catch (Exception ex)
				{
					Console.WriteLine("无法结束Excel进程，错误消息：" + ex.Message);
				}
			}
		}
	}
}
