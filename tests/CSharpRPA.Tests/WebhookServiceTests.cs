/*
 * Tests WebhookService against three chat webhook services configured from StandIns.Settings,
 * checking both the response code each send returns and the JSON bodies and uploads that StandIns
 * reports afterwards for a service and a search text. Each test builds a fresh WebhookConfig,
 * sends, then finds its message by the unique text it sent, so a lookup matches only that test's
 * send. Image files come from MakeImage, and uploads are looked up again by file name.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Webhook.Toolkit;
using Xunit;

namespace CSharpRPA.Tests;

public class WebhookServiceTests
{
    /// <summary>
    /// The first entry of each service's settings array, read once when the class is first used and
    /// shared by every test.
    /// </summary>
    private static readonly JToken Ding = StandIns.Settings["dingtalk"][0];
    private static readonly JToken WeCom = StandIns.Settings["wecom"][0];
    private static readonly JToken Feishu = StandIns.Settings["feishu"][0];

    private static WebhookConfig DingConfig() => new WebhookConfig
    {
        Url = $"https://oapi.dingtalk.com/robot/send?access_token={Ding["token"]}",
        Sign = (string)Ding["secret"],
        Keyword = (string)Ding["keyword"],
        AppKey = (string)Ding["appKey"],
        AppSecret = (string)Ding["appSecret"]
    };

    private static WebhookConfig WeComConfig() => new WebhookConfig { Url = $"https://qyapi.weixin.qq.com/cgi-bin/webhook/send?key={WeCom["key"]}" };

    private static WebhookConfig FeishuConfig() => new WebhookConfig
    {
        Url = $"https://open.feishu.cn/open-apis/bot/v2/hook/{Feishu["id"]}",
        Sign = (string)Feishu["secret"],
        Keyword = (string)Feishu["keyword"]
    };

    /// <summary>
    /// Format "N" gives 32 hex digits without hyphens, so each value can serve as a search key for
    /// one message.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N");

    private static string MakeImage(int width, int height)
    {
        // Saves a blank bitmap of the requested size as a PNG under a new name in the folder from
        // TestFolder.Create, and returns that path.
        string path = Path.Combine(TestFolder.Create(), Unique() + ".png");
        using var bitmap = new Bitmap(width, height);
        bitmap.Save(path, ImageFormat.Png);
        return path;
    }

    [Fact]
    public void SendText_ReachesEachServiceWithItsOptions()
    {
        string text = Unique();
        WebhookConfig ding = DingConfig(), wecom = WeComConfig();
        ding.Mobile = "13800000001,13800000002";
        ding.AtAll = true;
        wecom.Mobile = "13800000003";
        wecom.AtAll = true;

        // A Code of 0 is what these tests treat as a successful send.
        Assert.Equal(0, new WebhookService(ding).SendText(text).Code);
        // Each signed send has a new timestamp, so a new signature; in ten, one holding a '+' is near certain.
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(0, new WebhookService(DingConfig()).SendText(Unique()).Code);
        }
        Assert.Equal(0, new WebhookService(wecom).SendText(text).Code);
        Assert.Equal(0, new WebhookService(FeishuConfig()).SendText(text).Code);

        // The service puts the keyword and one space before the text.
        JToken dingBody = StandIns.Message("dingtalk", text);
        Assert.Equal($"{Ding["keyword"]} {text}", (string)dingBody["text"]["content"]);
        // The comma-separated Mobile value comes out as one array entry per number.
        Assert.Equal(new[] { "13800000001", "13800000002" }, dingBody["at"]["atMobiles"].ToObject<string[]>());
        Assert.True((bool)dingBody["at"]["isAtAll"]);
        // For this service, AtAll is sent as an extra "@all" entry after the listed mobiles, not
        // as a separate flag.
        Assert.Equal(new[] { "13800000003", "@all" }, StandIns.Message("wecom", text)["text"]["mentioned_mobile_list"].ToObject<string[]>());
        Assert.Equal($"{Feishu["keyword"]} {text}", (string)StandIns.Message("feishu", text)["content"]["text"]);
        // The signed timestamp is UTC milliseconds, also where daylight saving is in force.
        long signedAt = (long)StandIns.Message("feishu", text)["timestamp"];
        // The range from 0 to 60,000 ms accepts a timestamp up to one minute old and rejects one
        // in the future.
        Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - signedAt, 0, 60_000);
    }

    [Fact]
    public void SendMarkdown_GoesToDingTalkAndWeComButNotFeishu()
    {
        string text = Unique();

        Assert.Equal(0, new WebhookService(DingConfig()).SendMarkdown($"**{text}**", "Daily").Code);
        Assert.Equal(0, new WebhookService(WeComConfig()).SendMarkdown(text, "Daily").Code);
        // Markdown is refused with -1 for this service, and the null check below shows that no
        // message is recorded.
        Assert.Equal(-1, new WebhookService(FeishuConfig()).SendMarkdown(text, "Daily").Code);

        JToken ding = StandIns.Message("dingtalk", text)["markdown"];
        Assert.Equal($"{Ding["keyword"]} Daily", (string)ding["title"]);
        // The title is repeated before the body, joined by two spaces and a newline.
        Assert.Equal($"Daily  \n **{text}**", (string)ding["text"]);
        Assert.Equal("Daily" + Environment.NewLine + text, (string)StandIns.Message("wecom", text)["markdown"]["content"]);
        Assert.Null(StandIns.Message("feishu", text));
    }

    [Fact]
    public void SendFile_DingTalkShowsAnUploadedImageAndRefusesOtherFiles()
    {
        string image = MakeImage(200, 100);
        // The report shares the image's base name, so the uploads differ only by extension.
        string report = Path.ChangeExtension(image, ".txt");
        File.WriteAllText(report, "numbers");
        var service = new WebhookService(DingConfig());

        Assert.Equal(0, service.SendFile(image).Code);
        // A file that is not an image gives -1 here, and the later null check shows it is never
        // uploaded.
        Assert.Equal(-1, service.SendFile(report).Code);

        JObject upload = StandIns.Upload("dingtalk", Path.GetFileName(image));
        Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes((string)upload["file"]));
        // The uploaded image is shown in a markdown message that embeds its media_id, and the
        // title is the keyword plus the file name without its extension.
        JToken markdown = StandIns.Message("dingtalk", $"![]({upload["media_id"]})")["markdown"];
        Assert.Equal($"{Ding["keyword"]} {Path.GetFileNameWithoutExtension(image)}", (string)markdown["title"]);
        Assert.Null(StandIns.Upload("dingtalk", Path.GetFileName(report)));
    }

    [Fact]
    public void SendFile_WeComUploadsTheFileAndShrinksWideImages()
    {
        string wide = MakeImage(1600, 800);
        string report = Path.ChangeExtension(wide, ".txt");
        File.WriteAllText(report, "quarterly numbers");
        var service = new WebhookService(WeComConfig());

        Assert.Equal(0, service.SendFile(report).Code);
        Assert.Equal(0, service.SendFile(wide).Code);

        JObject upload = StandIns.Upload("wecom", Path.GetFileName(report));
        Assert.Equal("quarterly numbers", File.ReadAllText((string)upload["file"]));
        // A non-image file is sent as a "file" message that refers to its upload's media_id.
        Assert.Equal("file", (string)StandIns.Message("wecom", (string)upload["media_id"])["msgtype"]);
        using var shrunk = new Bitmap((string)StandIns.Upload("wecom", Path.GetFileName(wide))["file"]);
        // The 1600-pixel width is cut to 1500, a scale of 0.9375, so the height of 800 becomes 750
        // and the aspect ratio is kept.
        Assert.Equal(new Size(1500, 750), shrunk.Size);
    }

    [Fact]
    public void SendCard_WeComCardQuotesTheUploadedImage()
    {
        string image = MakeImage(300, 200);
        string title = Unique();

        Assert.Equal(0, new WebhookService(WeComConfig()).SendCard(title, "All done", image).Code);

        JToken card = StandIns.Message("wecom", title)["template_card"];
        Assert.Equal("All done", (string)card["main_title"]["desc"]);
        // The card's first quote holds the media_id of the uploaded image.
        Assert.Equal((string)StandIns.Upload("wecom", Path.GetFileName(image))["media_id"], (string)card["quote_area"][0]["quote_text"]);
    }

    [Fact]
    public void Send_UnknownTargetsGiveNullOrTheServicesError()
    {
        // A host that matches none of the services gives a null response instead of a send.
        Assert.Null(new WebhookService("https://chat.example.com/hook?key=1").SendText("hello"));

        // A known host with a key it does not accept returns a response carrying the service's
        // nonzero code and its message.
        WebhookResponse response = new WebhookService("https://qyapi.weixin.qq.com/cgi-bin/webhook/send?key=unknown").SendText("hello");

        Assert.NotEqual(0, response.Code);
        Assert.False(string.IsNullOrEmpty(response.Message));
    }

    [Fact]
    public void StreamHelpers_ReadAStringAndAppendOneStreamToAnother()
    {
        var service = new WebhookService("https://example.invalid/hook");

        Stream text = service.GetStreamFromString("world");
        var destination = new MemoryStream(Encoding.UTF8.GetBytes("hello "));
        // The text is appended after the existing bytes, which leaves the destination positioned
        // at its end.
        service.CopyInputStreamToOutput(text, ref destination);

        Assert.Equal("hello world", Encoding.UTF8.GetString(destination.ToArray()));
        Assert.Equal(destination.Length, destination.Position);
    }
}
