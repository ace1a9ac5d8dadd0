/*
 * Logs accepted requests under one lock and remembers stored media ids, so later messages naming
 * unknown media are refused.
 */
using System.Text.Json.Nodes;

namespace StandIns;

/// <summary>
/// What the stand-ins accepted: one JSON line each in delivered.log, and uploaded files under
/// media/&lt;media_id&gt;/ in the run's log folder.
/// </summary>
public class Deliveries(string folder)
{
    private readonly object _lock = new();
    private readonly HashSet<string> _media = new();

    public void Log(JsonObject entry)
    {
        lock (_lock)
        {
            File.AppendAllText(Path.Combine(folder, "delivered.log"), entry.ToJsonString() + "\n");
        }
    }

    public string Store(string service, string robot, string fileName, byte[] content)
    {
        string mediaId = Guid.NewGuid().ToString("N");
        string path = Path.Combine(folder, "media", mediaId, Path.GetFileName(fileName));
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, content);
        lock (_lock)
        {
            _media.Add(mediaId);
        }
        Log(new JsonObject { ["service"] = service, ["robot"] = robot, ["media_id"] = mediaId, ["file"] = path });
        return mediaId;
    }

    public bool IsStored(string? mediaId)
    {
        lock (_lock)
        {
            return mediaId != null && _media.Contains(mediaId);
        }
    }
}
