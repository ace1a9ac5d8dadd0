/*
 * The port routes change or read the Port named in their JSON body under a lock on that Port, and
 * an unknown name answers code "1". The connect routes ending in 52 take the port from usb52_port.
 * The device list reports the same fixed VID_PID, bus and description for every port. The port
 * 7002 click route needs the login's cookie and token together, and keeps its own counts apart
 * from those of port 7001.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using CSharpRPA.UsbServer;

namespace StandIns;

/// <summary>
/// The USB hub is a device: this is a plain stand-in for its local service (port 7001) and its
/// USB server (port 7002), written from UsbClient and the request and response classes. Each port
/// of the settings keeps its state from the requests: it starts powered and disconnected, and only
/// a connected, powered port reports PortStatus.Available. Clicks are counted. The USB server's
/// logins, clicks and logouts are appended to delivered.log as service "usbserver".
/// </summary>
public static class UsbHub
{
    private class Port
    {
        public bool Connected;
        public bool Powered = true;
        public int Clicks;
    }

    public static void Map(WebApplication app, JsonNode settings, Deliveries deliveries)
    {
        JsonNode hub = settings["usbHub"]!;
        var ports = hub["ports"]!.AsArray().ToDictionary(port => (string)port!, _ => new Port());
        // Live sessions of the USB server: session id to token.
        var sessions = new ConcurrentDictionary<string, string>();

        IResult WithPort(string? name, Func<Port, string> change)
        {
            if (name == null || !ports.TryGetValue(name, out Port? port)) return Answer("1", $"unknown port {name}");
            lock (port) return Answer("0", change(port));
        }

        foreach (string path in new[] { "/usbapi/sync/connect", "/usbapi/hammer/connect", "/usbapi/connect52", "/usbapi/hammer/connect52" })
        {
            app.MapPost(path, async (HttpRequest request) =>
            {
                JsonNode? body = await Robots.ReadJson(request);
                bool is52 = path.EndsWith("52");
                string? name = (string?)body?[is52 ? "usb52_port" : "usb_port_number"];
                bool connect = (int?)body?["usb_port_connected"] == 1;
                return WithPort(name, port =>
                {
                    port.Connected = connect;
                    return $"{(connect ? "connected" : "disconnected")} {name}" + (is52 ? $" on {body?["usb_port_number"]}" : "");
                });
            }).RequireHost("*:7001");
        }

        app.MapPost("/usbapi/usbpower", async (HttpRequest request) =>
        {
            JsonNode? body = await Robots.ReadJson(request);
            bool on = (int?)body?["power"] == 1;
            return WithPort((string?)body?["usb_port_number"], port =>
            {
                port.Powered = on;
                return $"power {(on ? "on" : "off")} {body?["usb_port_number"]}";
            });
        }).RequireHost("*:7001");

        app.MapPost("/usbapi/hammer/click", async (HttpRequest request) =>
        {
            string? name = (string?)(await Robots.ReadJson(request))?["usb_port_number"];
            return WithPort(name, port => $"clicked {name}, {++port.Clicks} clicks");
        }).RequireHost("*:7001");

        foreach (string path in new[] { "/usbapi/getDeviceList", "/usbapi/start_check" })
        {
            app.MapPost(path, () =>
            {
                var list = new JsonArray();
                foreach (var (name, port) in ports)
                {
                    bool available;
                    lock (port) available = port.Connected && port.Powered;
                    list.Add(new JsonObject
                    {
                        ["VID_PID"] = "1a86:7523",
                        ["busdevice"] = "1-1",
                        ["claim_port"] = "",
                        ["descrip"] = "stand-in device",
                        ["name"] = "device " + name,
                        ["port"] = name,
                        ["state"] = (available ? (int)PortStatus.Available : 0).ToString(),
                        ["ip"] = new JsonArray("127.0.0.1")
                    });
                }
                return Robots.Answer(new JsonObject { ["code"] = "0", ["message"] = "ok", ["deviecList"] = list });
            }).RequireHost("*:7001");
        }

        app.MapPost("/user_authorize/login", async (HttpRequest request, HttpResponse response) =>
        {
            JsonNode? body = await Robots.ReadJson(request);
            int status = (string?)body?["username"] != (string?)hub["username"] ? 3 : (string?)body?["password"] != (string?)hub["password"] ? 5 : 1;
            var answer = new JsonObject { ["status"] = status };
            if (status == 1)
            {
                string sessionId = Guid.NewGuid().ToString("N"), token = Guid.NewGuid().ToString("N");
                sessions[sessionId] = token;
                answer["token"] = token;
                answer["sessid"] = sessionId;
                answer["session_name"] = "USBSESSION";
                response.Headers.SetCookie = $"USBSESSION={sessionId}; path=/; HttpOnly";
            }
            deliveries.Log(new JsonObject { ["service"] = "usbserver", ["event"] = "login", ["status"] = status });
            return Robots.Answer(answer);
        }).RequireHost("*:7002");

        app.MapPost("/user_authorize/logout", (HttpRequest request) =>
        {
            string? sessionId = request.Cookies["USBSESSION"];
            if (sessionId == null || !sessions.TryRemove(sessionId, out _)) return Results.Unauthorized();
            deliveries.Log(new JsonObject { ["service"] = "usbserver", ["event"] = "logout" });
            return Robots.Answer(new JsonObject { ["status"] = 1 });
        }).RequireHost("*:7002");

        var serverClicks = new ConcurrentDictionary<string, int>();
        app.MapPost("/usbapi/hammer/click", async (HttpRequest request) =>
        {
            JsonNode? body = await Robots.ReadJson(request);
            string? sessionId = request.Cookies["USBSESSION"];
            if (sessionId == null || !sessions.TryGetValue(sessionId, out string? token) || token != (string?)body?["token"])
            {
                return Results.Content(new JsonObject { ["code"] = "401", ["message"] = "not logged in" }.ToJsonString(), "application/json", statusCode: 401);
            }
            string name = (string?)body?["usb_port_number"] ?? "";
            int clicks = serverClicks.AddOrUpdate(name, 1, (_, count) => count + 1);
            deliveries.Log(new JsonObject { ["service"] = "usbserver", ["event"] = "click", ["port"] = name });
            return Answer("0", $"clicked {name}, {clicks} clicks");
        }).RequireHost("*:7002");
    }

    private static IResult Answer(string code, string message) =>
        Robots.Answer(new JsonObject { ["code"] = code, ["message"] = message });
}
