/*
 * Tests DirectoryHelper.RemoveFiles, DltFileHelper.ToCsv and FileMonitor.GetDownloadFilePath on
 * files written into fresh temp folders. The ToCsv tests write .dlt text and compare it with the
 * .csv written beside it. The FileMonitor tests set file times around the start time they give the
 * monitor, to see which file counts as new.
 */
using System;
using System.IO;
using System.Text;
using CSharpRPA.FileHelpers;
using Xunit;

namespace CSharpRPA.Tests;

public class FileHelperTests
{
    [Fact]
    public void RemoveFiles_DeletesMatchingFilesInTheTopFolderOnly()
    {
        string folder = TestFolder.Create();
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        foreach (string name in new[] { "a.tmp", "b.tmp", "keep.txt", Path.Combine("sub", "c.tmp") })
        {
            File.WriteAllText(Path.Combine(folder, name), "x");
        }

        DirectoryHelper.RemoveFiles(folder, "*.tmp");
        // A folder that does not exist must be skipped without throwing.
        DirectoryHelper.RemoveFiles(Path.Combine(folder, "missing"), "*");

        Assert.Equal(new[] { Path.Combine(folder, "keep.txt") }, Directory.GetFiles(folder));
        Assert.True(File.Exists(Path.Combine(folder, "sub", "c.tmp")));
    }

    [Fact]
    public void ToCsv_MapsTheSeparatorsFromTheStartRow()
    {
        string dlt = Path.Combine(TestFolder.Create(), "export.dlt");
        // Start row 1 skips the title line. The expected output shows that a leading ^ is dropped,
        // later ^, ~ and ' become commas, a comma in the data is removed ("a,1" gives "a1") and
        // trailing space is trimmed.
        File.WriteAllText(dlt, "title line\n^a,1^b~c\n^x'y \n", Encoding.Default);

        string csv = DltFileHelper.ToCsv(dlt, 1);

        Assert.Equal(Path.ChangeExtension(dlt, ".csv"), csv);
        Assert.Equal("a1,b,c" + Environment.NewLine + "x,y" + Environment.NewLine, File.ReadAllText(csv, Encoding.Default));

        string upper = Path.Combine(TestFolder.Create(), "EXPORT.DLT");
        File.WriteAllText(upper, "^a^b\n", Encoding.Default);
        // An upper-case .DLT name still gives a .csv path, and the source file keeps its text.
        Assert.Equal(Path.ChangeExtension(upper, ".csv"), DltFileHelper.ToCsv(upper));
        Assert.Equal("^a^b\n", File.ReadAllText(upper, Encoding.Default));
    }

    [Fact]
    public void ToCsv_PastTheLastLineGivesEmptyAndWritesNothing()
    {
        string dlt = Path.Combine(TestFolder.Create(), "short.dlt");
        File.WriteAllText(dlt, "^a^b\n");

        // The file has one line, so start row 1 is past the end: the result is an empty string and
        // no .csv is written.
        Assert.Equal("", DltFileHelper.ToCsv(dlt, 1));
        Assert.False(File.Exists(Path.ChangeExtension(dlt, ".csv")));
    }

    [Fact]
    public void GetDownloadFilePath_FindsANewFileWhoseExtensionContainsAListedOne()
    {
        string folder = TestFolder.Create();
        File.WriteAllText(Path.Combine(folder, "old.xlsx"), "x");
        File.SetLastWriteTime(Path.Combine(folder, "old.xlsx"), DateTime.Now.AddHours(-1));
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");
        File.WriteAllText(Path.Combine(folder, "report.xlsx"), "x");
        // old.xlsx is dated before the start time, an hour back against one minute, and notes.txt
        // matches no listed extension. report.xlsx is new, and its extension "xlsx" contains
        // "xls".
        var monitor = new FileMonitor(folder, DateTime.Now.AddMinutes(-1).ToString(), "csv,xls", 10);

        Assert.Equal(Path.Combine(folder, "report.xlsx"), monitor.GetDownloadFilePath());
    }

    [Fact]
    public void GetDownloadFilePath_ThrowsTimeoutWhenNothingNewArrives()
    {
        string folder = TestFolder.Create();
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");
        var monitor = new FileMonitor(folder, DateTime.Now.AddMinutes(-1).ToString(), "pdf", 1);

        // notes.txt is new but not a pdf, so the wait runs out.
        Assert.Throws<TimeoutException>(() => monitor.GetDownloadFilePath());
    }
}
