/*
 * Makes Chrome, Edge and the 360 browser treat their last exit as normal by setting
 * profile.exit_type to "Normal" in each one's Preferences JSON file, and reads the 360 browser's
 * saved maximized flag. Chrome and Edge files are found under %LocalAppData% by profile folder,
 * while the 360 file is found under an install folder derived from a registry command line. Each
 * browser is handled in its own try block, so a failure for one does not stop the next, and
 * neither method throws to its caller.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace CSharpRPA.FileHelpers
{
    public static class ChromeHelper
    {
        /// <summary>
        /// 禁用恢复弹框
        /// </summary>
        public static void DisablePrompt(string profile = "Default")
        {
            //修改Chrome
            try
            {
                // profile is taken as a folder name under User Data; if no Preferences file exists
                // there, Chrome is skipped without any message.
                string path = Environment.ExpandEnvironmentVariables("%LocalAppData%\\Google\\Chrome\\User Data\\" + profile + "\\Preferences");
                if (File.Exists(path))
                {
                    JObject jsonObj = JObject.Parse(File.ReadAllText(path));
                    // A file with no "profile" object makes this indexer chain throw, which the
                    // catch below swallows; a missing exit_type only yields null, which differs
                    // from "Normal", so the assignment below adds the property.
                    JToken val = jsonObj["profile"]["exit_type"];
                    if ((string)val != "Normal")
                    {
                        jsonObj["profile"]["exit_type"] = "Normal";
                        // The file is rewritten compact and then marked read-only, so ordinary
                        // writes to it are refused afterwards. A later call that finds another
                        // exit type fails to write the read-only file, and that is ignored.
                        File.WriteAllText(path, jsonObj.ToString(Formatting.None));
                        FileInfo fileInfo = new FileInfo(path);
                        fileInfo.Attributes |= FileAttributes.ReadOnly;
                        Helper.WriteLine("Chrome 浏览器恢复弹框禁止成功");
                    }
                }
            }
            catch (Exception)
            {
            }
            //修改Edge
            try
            {
                // Edge gets the same read, compare, rewrite and read-only steps as Chrome, under
                // its own User Data folder.
                string path = Environment.ExpandEnvironmentVariables("%LocalAppData%\\Microsoft\\Edge\\User Data\\" + profile + "\\Preferences");
                if (File.Exists(path))
                {
                    JObject jsonObj = JObject.Parse(File.ReadAllText(path));
                    JToken val = jsonObj["profile"]["exit_type"];
                    if ((string)val != "Normal")
                    {
                        jsonObj["profile"]["exit_type"] = "Normal";
                        File.WriteAllText(path, jsonObj.ToString(Formatting.None));
                        FileInfo fileInfo = new FileInfo(path);
                        fileInfo.Attributes |= FileAttributes.ReadOnly;
                        Helper.WriteLine("Edge 浏览器恢复弹框禁止成功");
                    }
                }
            }
            catch (Exception)
            {
            }
            //修改360
            try
            {
                // The default value of this key is a command line; a missing key or value, or a
                // path that does not parse, ends the 360 section through the catch below.
                string exePath = Registry.GetValue(@"HKEY_CLASSES_ROOT\360SeSES\shell\open\command", "", "").ToString();
                // The text before the first double quote, trimmed, is taken as the executable, and
                // the install folder is two levels above it: for D:\b\Application\se.exe it is
                // D:\b.
                string exeFile = exePath.Split('\"')[0].Trim();
                string installPath = Directory.GetParent(exeFile).Parent.FullName;
                string path = Path.Combine(installPath, "User Data", "Default", "Preferences.default");
                string path2 = Path.Combine(installPath, "User Data", "Default", "Preferences");
                // Preferences.default is edited when it exists and Preferences only otherwise,
                // both in the Default folder whatever profile is passed.
                if (File.Exists(path))
                {
                    JObject jsonObj = JObject.Parse(File.ReadAllText(path));
                    JToken val = jsonObj["profile"]["exit_type"];
                    if ((string)val != "Normal")
                    {
                        jsonObj["profile"]["exit_type"] = "Normal";
                        File.WriteAllText(path, jsonObj.ToString(Formatting.None));
                        FileInfo fileInfo = new FileInfo(path);
                        fileInfo.Attributes |= FileAttributes.ReadOnly;
                        Helper.WriteLine("360 浏览器恢复弹框禁止成功");
                    }
                }
                else if (File.Exists(path2))
                {
                    JObject jsonObj = JObject.Parse(File.ReadAllText(path2));
                    JToken val = jsonObj["profile"]["exit_type"];
                    if ((string)val != "Normal")
                    {
                        jsonObj["profile"]["exit_type"] = "Normal";
                        File.WriteAllText(path2, jsonObj.ToString(Formatting.None));
                        FileInfo fileInfo = new FileInfo(path2);
                        fileInfo.Attributes |= FileAttributes.ReadOnly;
                        Helper.WriteLine("360 浏览器恢复弹框禁止成功");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 读取360浏览器是否最大化
        /// </summary>
        public static bool Read360Maximized(string profile = "Default")
        {
            // Any failure, like a missing Preferences file, gives false, so false cannot tell a
            // window that is not maximized from a read error.
            try
            {
                string exePath = Registry.GetValue(@"HKEY_CLASSES_ROOT\360SeSES\shell\open\command", "", "").ToString();
                string exeFile = exePath.Split('\"')[0].Trim();
                string installPath = Directory.GetParent(exeFile).Parent.FullName;
                string path = Path.Combine(installPath, "User Data", profile, "Preferences");
                if (File.Exists(path))
                {
                    JObject jsonObj = JObject.Parse(File.ReadAllText(path));
                    JToken val = jsonObj["browser"]["window_placement"]["maximized"];
                    // The JSON value is turned into text and parsed back; a missing
                    // window_placement or a value such as the string "yes" throws and so also
                    // yields false.
                    return bool.Parse(val.ToString());
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
