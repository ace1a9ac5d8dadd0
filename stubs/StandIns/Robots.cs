/*
 * Each route finds its robot by the access token, key or path id of the request and refuses at the
 * first failed check; the send routes otherwise end in Deliver, which logs a copy of the body.
 * Refusals and acceptances alike come back as HTTP 200 JSON, and a body that is not JSON reads as
 * null and fails a later check.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIns;

/// <summary>
/// The three robot services, as WebhookService calls them. A message is accepted only from a
/// robot of the settings, with a valid and fresh signature where the robot has a secret, with the
/// robot's keyword in a text, and naming stored media where it shows a file or an image; anything
/// else gets a non-zero errcode and an errmsg.
/// </summary>
public static class Robots
{
    private const string DingTalk = "oapi.dingtalk.com";
    private const string WeCom = "qyapi.weixin.qq.com";
    private const string Feishu = "open.feishu.cn";

    public static void Map(WebApplication app, JsonNode settings, Deliveries deliveries)
    {
        // DingTalk access tokens given out by gettoken, with the app key they were given to.
        var tokens = new ConcurrentDictionary<string, string>();

        app.MapPost("/robot/send", async (HttpRequest request) =>
        {
            var query = request.Query;
            JsonNode? robot = Find(settings["dingtalk"], "token", (string?)query["access_token"]);
            if (robot == null) return Reply(300001, "access_token not exist");
            if (!SignatureHolds(robot, (string?)query["timestamp"], (string?)query["sign"])) return Reply(310000, "sign not match");
            JsonNode? body = await ReadJson(request);
            string? type = (string?)body?["msgtype"];
            string? text = type == "text" ? (string?)body?["text"]?["content"] : type == "markdown" ? (string?)body?["markdown"]?["text"] : null;
            if (text == null) return Reply(40035, "invalid message");
            if (type == "text" && !HasKeyword(robot, text)) return Reply(310000, "keywords not in content");
            // Every markdown image link must name uploaded media here, whereas DingTalk itself
            // also shows images given by a web address, which this check refuses.
            if (Regex.Matches(text, @"!\[[^\]]*\]\(([^)]*)\)").Any(image => !deliveries.IsStored(image.Groups[1].Value))) return Reply(40007, "invalid media_id");
            return Deliver(deliveries, "dingtalk", robot, "token", body!);
        }).RequireHost(DingTalk);

        app.MapGet("/gettoken", (HttpRequest request) =>
        {
            var query = request.Query;
            JsonNode? robot = Find(settings["dingtalk"], "appKey", (string?)query["appkey"]);
            if (robot == null || (string?)robot["appSecret"] != (string?)query["appsecret"]) return Reply(40089, "invalid appkey or appsecret");
            string token = Guid.NewGuid().ToString("N");
            // Tokens stay valid for the whole run here, whereas DingTalk's lapse after the
            // expires_in seconds.
            tokens[token] = (string)robot["appKey"]!;
            return Answer(new JsonObject { ["errcode"] = 0, ["errmsg"] = "ok", ["access_token"] = token, ["expires_in"] = 7200 });
        }).RequireHost(DingTalk);

        app.MapPost("/media/upload", async (HttpRequest request) =>
        {
            if (!tokens.TryGetValue((string?)request.Query["access_token"] ?? "", out string? appKey)) return Reply(40014, "invalid access_token");
            IFormFile? media = request.HasFormContentType ? (await request.ReadFormAsync()).Files["media"] : null;
            if (media == null) return Reply(40035, "missing media");
            using var content = new MemoryStream();
            await media.CopyToAsync(content);
            string mediaId = deliveries.Store("dingtalk", appKey, media.FileName, content.ToArray());
            return Answer(new JsonObject { ["errcode"] = 0, ["errmsg"] = "ok", ["type"] = "file", ["media_id"] = mediaId });
        }).RequireHost(DingTalk);

        app.MapPost("/cgi-bin/webhook/send", async (HttpRequest request) =>
        {
            JsonNode? robot = Find(settings["wecom"], "key", (string?)request.Query["key"]);
            if (robot == null) return Reply(93000, "invalid webhook url");
            JsonNode? body = await ReadJson(request);
            switch ((string?)body?["msgtype"])
            {
                case "text":
                    string? text = (string?)body?["text"]?["content"];
                    if (text == null) return Reply(40008, "invalid message");
                    if (!HasKeyword(robot, text)) return Reply(40008, "keywords not in content");
                    break;
                case "markdown":
                    if ((string?)body?["markdown"]?["content"] == null) return Reply(40008, "invalid message");
                    break;
                case "file":
                    if (!deliveries.IsStored((string?)body?["file"]?["media_id"])) return Reply(40007, "invalid media_id");
                    break;
                case "template_card":
                    JsonNode? card = body?["template_card"];
                    if ((string?)card?["main_title"]?["title"] == null || card?["quote_area"] is not JsonArray quotes) return Reply(40008, "invalid message");
                    if (quotes.Any(quote => !deliveries.IsStored((string?)quote?["quote_text"]))) return Reply(40007, "invalid media_id");
                    break;
                default:
                    return Reply(40008, "invalid message");
            }
            return Deliver(deliveries, "wecom", robot, "key", body!);
        }).RequireHost(WeCom);

        app.MapPost("/cgi-bin/webhook/upload_media", async (HttpRequest request) =>
        {
            var query = request.Query;
            JsonNode? robot = Find(settings["wecom"], "key", (string?)query["key"]);
            if (robot == null) return Reply(93000, "invalid webhook url");
            if ((string?)query["type"] != "file") return Reply(40004, "invalid media type");
            using var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var upload = ParseUpload(request.ContentType, body.ToArray());
            if (upload == null) return Reply(40005, "invalid upload body");
            string mediaId = deliveries.Store("wecom", (string)robot["key"]!, upload.Value.Name, upload.Value.Content);
            return Answer(new JsonObject { ["errcode"] = 0, ["errmsg"] = "ok", ["type"] = "file", ["media_id"] = mediaId });
        }).RequireHost(WeCom);

        app.MapPost("/open-apis/bot/v2/hook/{id}", async (string id, HttpRequest request) =>
        {
            JsonNode? robot = Find(settings["feishu"], "id", id);
            if (robot == null) return Reply(19001, "incoming webhook access token invalid");
            JsonNode? body = await ReadJson(request);
            // Feishu is checked by the DingTalk rule here, with the timestamp in milliseconds,
            // whereas Feishu itself signs a timestamp in seconds, using the timestamp and secret
            // as the HMAC key over an empty message.
            if (!SignatureHolds(robot, body?["timestamp"]?.ToString(), (string?)body?["sign"])) return Reply(19021, "sign match fail or timestamp is not within one hour from current time");
            string? text = (string?)body?["msg_type"] == "text" ? (string?)body?["content"]?["text"] : null;
            if (text == null) return Reply(9499, "invalid message");
            if (!HasKeyword(robot, text)) return Reply(19024, "keywords not in content");
            return Deliver(deliveries, "feishu", robot, "id", body!);
        }).RequireHost(Feishu);
    }

    private static JsonNode? Find(JsonNode? robots, string field, string? value) =>
        robots?.AsArray().FirstOrDefault(robot => value != null && (string?)robot?[field] == value);

    internal static async Task<JsonNode?> ReadJson(HttpRequest request)
    {
        try
        {
            return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Base64 of HMAC-SHA256 keyed with the secret over "&lt;timestamp&gt;\n&lt;secret&gt;", the
    /// timestamp in milliseconds and within an hour of now. A robot without a secret needs none.
    /// </summary>
    private static bool SignatureHolds(JsonNode robot, string? timestamp, string? sign)
    {
        string? secret = (string?)robot["secret"];
        if (string.IsNullOrEmpty(secret)) return true;
        if (!long.TryParse(timestamp, out long milliseconds) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - milliseconds) > 3_600_000) return false;
        byte[] hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(timestamp + "\n" + secret));
        return sign == Convert.ToBase64String(hash);
    }

    private static bool HasKeyword(JsonNode robot, string text) =>
        string.IsNullOrEmpty((string?)robot["keyword"]) || text.Contains((string)robot["keyword"]!);

    /// <summary>
    /// The upload body as WebhookService writes it by hand: the delimiter line, an empty line,
    /// the Content-Disposition line (name, filename, filelength) and the Content-Type line, an
    /// empty line, the file, then CRLF and the closing delimiter. Lines end in LF or CRLF.
    /// </summary>
    private static (string Name, byte[] Content)? ParseUpload(string? contentType, byte[] body)
    {
        string boundary = Regex.Match(contentType ?? "", @"boundary=(\S+)").Groups[1].Value;
        // Latin-1 maps each byte to one character, so positions in the text are byte offsets.
        string text = Encoding.Latin1.GetString(body);
        if (boundary.Length == 0 || !text.StartsWith("--" + boundary + "\n") && !text.StartsWith("--" + boundary + "\r\n")) return null;
        // Only this exact layout, with a filelength equal to the file's byte count, is accepted,
        // where a real multipart parser takes any well-formed body.
        Match header = Regex.Match(text, "Content-Disposition: form-data;\\s*name=\"media\";\\s*filename=\"([^\"]*)\";\\s*filelength=(\\d+)\r?\nContent-Type: [^\r\n]*\r?\n\r?\n");
        if (!header.Success) return null;
        int start = header.Index + header.Length;
        int end = text.LastIndexOf("\r\n--" + boundary + "--", StringComparison.Ordinal);
        if (end - start != int.Parse(header.Groups[2].Value)) return null;
        return (Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(header.Groups[1].Value)), body[start..end]);
    }

    private static IResult Deliver(Deliveries deliveries, string service, JsonNode robot, string idField, JsonNode body)
    {
        deliveries.Log(new JsonObject { ["service"] = service, ["robot"] = (string?)robot[idField], ["body"] = body.DeepClone() });
        return Reply(0, "ok");
    }

    private static IResult Reply(int code, string message) =>
        Answer(new JsonObject { ["errcode"] = code, ["errmsg"] = message });

    internal static IResult Answer(JsonObject answer) => Results.Content(answer.ToJsonString(), "application/json");
}
