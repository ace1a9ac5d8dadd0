// Stand-in for Microsoft.Office.Interop.Excel: Excel is a host program reached through COM, and
// its interop assembly is not served. These are only the declarations that ExcelHelper compiles
// against; nothing implements them. Without COM (as under Mono) the CLSID lookup that creates
// Excel throws before any of them is used.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        bool EnableAutoComplete { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter,
            object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad);
    }

    public interface Workbook
    {
        Sheets Sheets { get; }
        string Password { get; set; }
        void Unprotect(object Password);
        void Save();
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    public interface Sheets : IEnumerable
    {
    }

    public interface Worksheet
    {
        void Unprotect(object Password);
    }

    public enum XlCorruptLoad
    {
        xlRepairFile = 1
    }

    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51,
        xlExcel8 = 56
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }
}
