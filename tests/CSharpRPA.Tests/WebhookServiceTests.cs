using System.IO;
using System.Text;
using Webhook.Toolkit;
using Xunit;

namespace CSharpRPA.Tests;

public class WebhookServiceTests
{
    [Fact]
    public void StreamHelpers_ReadAStringAndAppendOneStreamToAnother()
    {
        var service = new WebhookService("https://example.invalid/hook");

        Stream text = service.GetStreamFromString("world");
        var destination = new MemoryStream(Encoding.UTF8.GetBytes("hello "));
        service.CopyInputStreamToOutput(text, ref destination);

        Assert.Equal("hello world", Encoding.UTF8.GetString(destination.ToArray()));
        Assert.Equal(destination.Length, destination.Position);
    }
}
