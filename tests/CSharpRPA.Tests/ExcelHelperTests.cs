/*
 * Tests ExcelHelper on small .xls workbooks that MakeWorkbook builds with NPOI in a fresh temp
 * folder. ReadSheet reopens the saved file after each call, so every assertion checks what reached
 * disk. Each workbook test writes a workbook, calls one helper that changes the file in place,
 * then reads the file back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CSharpRPA.FileHelpers;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace CSharpRPA.Tests;

public class ExcelHelperTests
{
    /// <summary>
    /// Row i gets one text cell in column A. The optional formula goes into D1, so firstColumn
    /// needs at least one entry when a formula is passed, or GetRow(0) gives null.
    /// </summary>
    private static string MakeWorkbook(string[] firstColumn, string formulaInD1 = null)
    {
        var workbook = new HSSFWorkbook();
        ISheet sheet = workbook.CreateSheet("Data");
        for (int i = 0; i < firstColumn.Length; i++)
        {
            sheet.CreateRow(i).CreateCell(0).SetCellValue(firstColumn[i]);
        }
        if (formulaInD1 != null)
        {
            sheet.GetRow(0).CreateCell(3).SetCellFormula(formulaInD1);
        }
        string path = Path.Combine(TestFolder.Create(), "book.xls");
        using var stream = File.Create(path);
        workbook.Write(stream);
        return path;
    }

    private static ISheet ReadSheet(string path)
    {
        using var stream = File.OpenRead(path);
        return new HSSFWorkbook(stream).GetSheetAt(0);
    }

    [Fact]
    public void WriteData_WritesTypedCellsAndKeepsFormulaValues()
    {
        string path = MakeWorkbook(new[] { "header" }, "B2*2");

        // The JSON is a list of rows, each a list of cells with "val" and an optional "type". The
        // assertions below expect this row at index 1, under the existing header.
        ExcelHelper.WriteData(path, "[[{\"val\":\"name\"},{\"val\":\"2.5\",\"type\":\"numeric\"},{\"val\":\"2024-01-02\",\"type\":\"date\"}]]");

        IRow row = ReadSheet(path).GetRow(1);
        Assert.Equal("name", row.GetCell(0).StringCellValue);
        Assert.Equal(2.5, row.GetCell(1).NumericCellValue);
        Assert.Equal(new DateTime(2024, 1, 2), row.GetCell(2).DateCellValue);
        // D1 holds B2*2 and B2 is written as 2.5, so reading 5 shows that the saved file carries
        // the formula's value worked out from the new data.
        Assert.Equal(5, ReadSheet(path).GetRow(0).GetCell(3).NumericCellValue);
    }

    [Fact]
    public void WriteData_UnsupportedTypeLeavesTheFileAsItWas()
    {
        string path = MakeWorkbook(new[] { "header" });
        byte[] before = File.ReadAllBytes(path);

        // "bool" is not a type the helper writes, so the whole call must leave the file byte for
        // byte as it was.
        ExcelHelper.WriteData(path, "[[{\"val\":\"a\"},{\"val\":\"1\",\"type\":\"bool\"}]]");

        Assert.Equal(before, File.ReadAllBytes(path));
    }

    [Fact]
    public void UpdateCellValue_SetsTheNamedCellOfTheNamedSheetAndKeepsTextFormulas()
    {
        string path = MakeWorkbook(new[] { "a", "b" }, "A1&\"!\"");

        // Index 5 does not exist in this one-sheet workbook, so the result shows that the name
        // "Data" picks the sheet. C2 is row index 1, column index 2.
        ExcelHelper.UpdateCellValue(path, "C2", 42, sheetIndex: 5, sheetName: "Data", cellType: "numeric");

        Assert.Equal(42, ReadSheet(path).GetRow(1).GetCell(2).NumericCellValue);
        ICell formula = ReadSheet(path).GetRow(0).GetCell(3);
        Assert.Equal("A1&\"!\"", formula.CellFormula);
        // D1 joins A1 with "!", so "a!" shows that the text result of a formula survives the save
        // along with the formula.
        Assert.Equal("a!", formula.StringCellValue);
    }

    [Fact]
    public void RemoveRows_RemovesConsecutiveRowsAndShiftsTheRestUp()
    {
        string path = MakeWorkbook(new[] { "r1", "r2", "r3", "r4", "r5" });

        ExcelHelper.RemoveRows(path, 0, 2, 2);

        ISheet sheet = ReadSheet(path);
        // The expected r1, r4, r5 means r2 and r3 are gone and the later rows moved up two places,
        // so indices 3 and 4 must be empty.
        Assert.Equal(new[] { "r1", "r4", "r5" }, new[] { 0, 1, 2 }.Select(i => sheet.GetRow(i).GetCell(0).StringCellValue));
        Assert.Null(sheet.GetRow(3)?.GetCell(0));
        Assert.Null(sheet.GetRow(4)?.GetCell(0));
    }

    [Fact]
    public void RemoveReadOnly_ClearsTheAttribute()
    {
        string path = MakeWorkbook(new[] { "a" });
        File.SetAttributes(path, FileAttributes.ReadOnly);
        Assert.Equal(FileAttributes.ReadOnly, File.GetAttributes(path) & FileAttributes.ReadOnly);

        ExcelHelper.RemoveReadOnly(path);

        Assert.Equal(0, (int)(File.GetAttributes(path) & FileAttributes.ReadOnly));
        // A path that does not exist must not throw.
        ExcelHelper.RemoveReadOnly(path + ".missing");
    }

    [Fact]
    public void RemoveProtection_ReturnsOnAMissingFileBeforeReachingExcel()
    {
        // No assertion is needed: the test fails only if the call throws.
        ExcelHelper.RemoveProtection(Path.Combine(TestFolder.Create(), "missing.xls"));
    }

    [Fact]
    public void KillExcel_EndsProcessesNamedExcel()
    {
        string excel = Path.Combine(TestFolder.Create(), "excel");
        // Copies /bin/sleep under the name "excel" so that a process of that name is running, and
        // 60 keeps it alive well past the wait below.
        File.Copy("/bin/sleep", excel);
        using var process = Process.Start(excel, "60");

        ExcelHelper.KillExcel();

        Assert.True(process.WaitForExit(5000));
    }
}
