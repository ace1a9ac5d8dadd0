/*
 * Tests IESettings and ChromeHelper against the current user's registry and browser preference
 * files. The registry tests create the keys, call the helper and read the values back through
 * Microsoft.Win32. The browser tests write Preferences JSON under a LocalAppData pointed at a
 * fresh folder. They also write under an install folder that Install360 registers through a shell
 * open command value in HKEY_CLASSES_ROOT.
 */
using System;
using System.IO;
using CSharpRPA.FileHelpers;
using CSharpRPA.RegisterHelpers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CSharpRPA.Tests;

/// <summary>
/// Registry and browser settings; the run points HOME and MONO_REGISTRY_PATH at its own folders.
/// </summary>
public class RegistryTests
{
    private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
    private const string Domains = InternetSettings + @"\ZoneMap\Domains";

    [Fact]
    public void SetSecureProtocols_StoresTheValueThatReadSecureProtocolsGives()
    {
        // The key must exist before the helper writes into it.
        Registry.CurrentUser.CreateSubKey(InternetSettings).Close();

        IESettings.SetSecureProtocols(2688);

        // The reader returns the value as a string, and the stored kind must be DWORD.
        Assert.Equal("2688", IESettings.ReadSecureProtocols());
        Assert.Equal(RegistryValueKind.DWord, Registry.CurrentUser.OpenSubKey(InternetSettings).GetValueKind("SecureProtocols"));
    }

    [Fact]
    public void AddTrustSites_AddsEachSiteOnceAndNeedsTheDomainsKey()
    {
        Registry.CurrentUser.DeleteSubKeyTree(Domains, false);
        // With the Domains key missing the call throws NullReferenceException, so the key is
        // created before the real calls.
        Assert.Throws<NullReferenceException>(() => IESettings.AddTrustSites());

        Registry.CurrentUser.CreateSubKey(Domains).Close();
        IESettings.AddTrustSites();
        int count = Registry.CurrentUser.OpenSubKey(Domains).SubKeyCount;
        // The count taken after the first call must hold after the second, so repeating the call
        // adds nothing.
        IESettings.AddTrustSites();

        using RegistryKey domains = Registry.CurrentUser.OpenSubKey(Domains);
        Assert.Equal(count, domains.SubKeyCount);
        // The four checked sites sit under two top-level keys, with two of them nested under
        // another of the four.
        Assert.Equal(2, count);
        foreach (string site in new[] { @"portal.example\www", @"portal.example\open", "portal.example", "cfca.com.cn" })
        {
            using RegistryKey key = domains.OpenSubKey(site);
            // Each site stores "https" as the DWORD 2.
            Assert.Equal(2, key.GetValue("https"));
            Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("https"));
        }
    }

    private static string WritePreferences(string path, string json)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, json);
        return path;
    }

    private static string ExitType(string path) => (string)JObject.Parse(File.ReadAllText(path))["profile"]["exit_type"];

    private static string Install360(string folder)
    {
        string install = Path.Combine(folder, "360se6");
        // The default value of the open command holds the path to the browser's exe under
        // Application. The returned "User Data" folder beside it is where the tests put profiles.
        Registry.SetValue(@"HKEY_CLASSES_ROOT\360SeSES\shell\open\command", "", Path.Combine(install, "Application", "360se.exe"));
        return Path.Combine(install, "User Data");
    }

    [Fact]
    public void DisablePrompt_MarksEachBrowsersExitNormalAndReadOnly()
    {
        string folder = TestFolder.Create();
        Environment.SetEnvironmentVariable("LocalAppData", folder);
        string crashed = "{\"profile\":{\"exit_type\":\"Crashed\"}}";
        string chrome = WritePreferences(Environment.ExpandEnvironmentVariables("%LocalAppData%\\Google\\Chrome\\User Data\\Work\\Preferences"), crashed);
        string edge = WritePreferences(Environment.ExpandEnvironmentVariables("%LocalAppData%\\Microsoft\\Edge\\User Data\\Work\\Preferences"), crashed);
        string userData = Install360(folder);
        // For this browser the call for "Work" changes Default's Preferences.default, while the
        // plain Preferences file beside it must stay as written.
        string browser360 = WritePreferences(Path.Combine(userData, "Default", "Preferences.default"), crashed);
        string untouched360 = WritePreferences(Path.Combine(userData, "Default", "Preferences"), crashed);
        string noProfile = WritePreferences(Environment.ExpandEnvironmentVariables("%LocalAppData%\\Google\\Chrome\\User Data\\Other\\Preferences"), "{\"browser\":{}}");

        ChromeHelper.DisablePrompt("Work");
        // A profile whose JSON has no "profile" object must keep its file text exactly.
        ChromeHelper.DisablePrompt("Other");

        foreach (string path in new[] { chrome, edge, browser360 })
        {
            Assert.Equal("Normal", ExitType(path));
            // Each changed file must also be read-only.
            Assert.Equal(FileAttributes.ReadOnly, File.GetAttributes(path) & FileAttributes.ReadOnly);
        }
        Assert.Equal("Crashed", ExitType(untouched360));
        Assert.Equal("{\"browser\":{}}", File.ReadAllText(noProfile));
    }

    [Fact]
    public void Read360Maximized_ReadsTheProfilesWindowPlacement()
    {
        string userData = Install360(TestFolder.Create());
        WritePreferences(Path.Combine(userData, "Default", "Preferences"), "{\"browser\":{\"window_placement\":{\"maximized\":true}}}");
        WritePreferences(Path.Combine(userData, "Small", "Preferences"), "{\"browser\":{\"window_placement\":{\"maximized\":false}}}");

        // With no argument the Default profile is read. A missing profile gives false rather than
        // throwing.
        Assert.True(ChromeHelper.Read360Maximized());
        Assert.False(ChromeHelper.Read360Maximized("Small"));
        Assert.False(ChromeHelper.Read360Maximized("Missing"));
    }
}
