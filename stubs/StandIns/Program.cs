// Stand-ins, for tests and tries, of services that cannot be reached from here: the chat-robot
// services (DingTalk, WeCom, Feishu) over HTTPS on 127.0.0.1:443, and the USB hub's local service
// (127.0.0.1:7001) and USB server (127.0.0.1:7002). They are written from the library's own calls,
// not from the services' documents. stubs/with-standins.sh starts them.
// Arguments: --settings <robots and accounts (standins.json)> --log <folder for what was
// delivered> --cert <server certificate PEM> --key <its key PEM>.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using StandIns;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
JsonNode settings = JsonNode.Parse(File.ReadAllText(builder.Configuration["settings"]!))!;
var deliveries = new Deliveries(builder.Configuration["log"]!);
var certificate = X509Certificate2.CreateFromPemFile(builder.Configuration["cert"]!, builder.Configuration["key"]!);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
    kestrel.Listen(IPAddress.Loopback, 7001);
    kestrel.Listen(IPAddress.Loopback, 7002);
});

var app = builder.Build();
Robots.Map(app, settings, deliveries);
UsbHub.Map(app, settings, deliveries);
app.Run();
