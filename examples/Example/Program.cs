using System;
using System.IO;
using CSharpRPA.FileHelpers;
using NPOI.HSSF.UserModel;
using Webhook.Toolkit;

// A small flow: a report arrives in a download folder as a DLT export, is turned into CSV, its
// rows are written into an Excel sheet, the download folder is cleaned up, and a chat robot
// (the webhook URL given as the first argument) is told.
string downloads = Path.Combine(Path.GetTempPath(), "rpa-example-" + Guid.NewGuid().ToString("N"));
Directory.CreateDirectory(downloads);
DateTime started = DateTime.Now.AddSeconds(-1);
File.WriteAllText(Path.Combine(downloads, "orders.dlt"), "Orders export\n^1001^Apples~12\n^1002^Pears~7\n");

string dlt = new FileMonitor(downloads, started.ToString(), "dlt", 10).GetDownloadFilePath();
Console.WriteLine("Found download: " + dlt);

string csv = DltFileHelper.ToCsv(dlt, 1);
Console.WriteLine("Converted to CSV: " + csv);
Console.Write(File.ReadAllText(csv));

string book = Path.Combine(downloads, "orders.xls");
var workbook = new HSSFWorkbook();
workbook.CreateSheet("Orders").CreateRow(0).CreateCell(0).SetCellValue("Order");
using (var stream = File.Create(book))
{
    workbook.Write(stream);
}
ExcelHelper.WriteData(book, "[[{\"val\":\"1001\"},{\"val\":\"12\",\"type\":\"numeric\"}],[{\"val\":\"1002\"},{\"val\":\"7\",\"type\":\"numeric\"}]]");
Console.WriteLine("Wrote 2 rows into " + book);

DirectoryHelper.RemoveFiles(downloads, "*.dlt");
Console.WriteLine("Left in the download folder: " + string.Join(", ", Array.ConvertAll(Directory.GetFiles(downloads), Path.GetFileName)));

if (args.Length > 0)
{
    WebhookResponse response = new WebhookService(args[0]).SendText("Orders processed: 2");
    Console.WriteLine($"Told the chat robot: errcode {response.Code}, {response.Message}");
}
