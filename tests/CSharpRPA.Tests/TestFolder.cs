using System;
using System.IO;

namespace CSharpRPA.Tests;

/// <summary>
/// A fresh folder under the temp path for one test's files.
/// </summary>
internal static class TestFolder
{
    public static string Create()
    {
        string folder = Path.Combine(Path.GetTempPath(), "rpa-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }
}
