/*
 * Writes a console line, prefixed with the local time unless skipPrefix is set or a process with
 * one specific name is running; each prefixed call scans every running process to decide.
 */
using System;

namespace CSharpRPA;

internal static class Helper
{
    internal static void WriteLine(string message, bool skipPrefix = false)
    {
        if (skipPrefix)
        {
            Console.WriteLine($"{message}");
        }
        else
        {
            string prefix = string.Empty;
            bool hasDebugProcessName = false;
            var ps = System.Diagnostics.Process.GetProcesses();
            foreach (var p in ps)
            {
                try
                {
                    if(p.ProcessName == "Encoo.Executor")
                    {
                        hasDebugProcessName=true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process ended after the list was taken, so it has no name to read.
                }

            }
            if (!hasDebugProcessName)
            {
                // The prefix has a fixed width of 26 characters: the date, the time to the
                // millisecond, and a dash between spaces.
                prefix = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - ";
            }
                
            Console.WriteLine($"{prefix}{message}");
        }
    }
}
