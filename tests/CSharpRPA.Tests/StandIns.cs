using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CSharpRPA.Tests;

/// <summary>
/// The settings of the stand-ins that the run started, and what they delivered.
/// </summary>
internal static class StandIns
{
    public static JObject Settings { get; } = JObject.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("STANDINS_SETTINGS")));

    /// <summary>
    /// The body of the last message the service accepted that holds the text, or null.
    /// </summary>
    public static JToken Message(string service, string text) =>
        Entries(service).LastOrDefault(entry => entry["body"]?.ToString(Formatting.None).Contains(text) == true)?["body"];

    /// <summary>
    /// The last upload to the service of a file of that name (media_id, and file where it is stored).
    /// </summary>
    public static JObject Upload(string service, string fileName) =>
        Entries(service).LastOrDefault(entry => Path.GetFileName((string)entry["file"] ?? "") == fileName);

    public static IEnumerable<JObject> Entries(string service)
    {
        string path = Path.Combine(Environment.GetEnvironmentVariable("STANDINS_LOG"), "delivered.log");
        return File.Exists(path) ? File.ReadAllLines(path).Select(JObject.Parse).Where(entry => (string)entry["service"] == service) : Enumerable.Empty<JObject>();
    }
}
