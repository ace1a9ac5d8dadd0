/*
 * Drives UsbClient for several device types against the local service and the USB server. Port
 * state is read back through GetDeviceList, whose DeviecList pairs each port name with a
 * PortStatus. StandIns gives the hub's settings and the log of delivered events, which is used to
 * check the order of server calls. The "sxmh16mr" type reaches the hub through the USB server's
 * login and logout around a click, and the other types take the local route.
 */
using System.Linq;
using CSharpRPA.UsbServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CSharpRPA.Tests;

/// <summary>
/// UsbClient against the hub's stand-in: the local service on localhost:7001, which the code
/// names, and the USB server that the tests place at 127.0.0.1:7002.
/// </summary>
public class UsbClientTests
{
    private const string UsbServer = "127.0.0.1:7002";

    /// <summary>
    /// Every client gets the same server and the same "18000" and "80". Only the type and the retry
    /// count vary.
    /// </summary>
    private static UsbClient Client(string deviceType, int retryCount = 1) => new UsbClient(deviceType, false, UsbServer, "18000", "80", retryCount);

    /// <summary>
    /// A fresh sxmh16 client reads the list. The result is null when the port is not listed.
    /// </summary>
    private static PortStatus? StatusOf(string port) =>
        Client("sxmh16").GetDeviceList().DeviecList.SingleOrDefault(d => d.Port == port)?.Status;

    [Fact]
    public void ConnectPort_Sxmh16ConnectsAndChecksTheDeviceThenDisconnects()
    {
        UsbClient client = Client("sxmh16");
        // A client of another type leaves this one's URLs as they are.
        Client("sxmh52");

        UsbResponse connected = client.ConnectPort("B5-1-1");
        Assert.True(connected.IsSuccess, connected.Message);
        Assert.Equal(PortStatus.Available, StatusOf("B5-1-1"));

        UsbResponse disconnected = client.DisconnectPort("B5-1-1");
        Assert.True(disconnected.IsSuccess, disconnected.Message);
        Assert.NotEqual(PortStatus.Available, StatusOf("B5-1-1"));
    }

    [Fact]
    public void ConnectPort_Sxmh52SendsThePortBesideTheFixedHubPort()
    {
        UsbClient client = Client("sxmh52");

        // For this type the reply names the port beside the fixed hub port B3-1.
        Assert.Equal("connected B1-1-2 on B3-1", client.ConnectPort("B1-1-2").Message);
        Assert.Equal(PortStatus.Available, client.GetDeviceList().DeviecList.Single(d => d.Port == "B1-1-2").Status);
        Assert.Equal("disconnected B1-1-2 on B3-1", client.DisconnectPort("B1-1-2").Message);
    }

    [Fact]
    public void SetPower_TurnsAConnectedPortOffAndOnAgain()
    {
        UsbClient client = Client("sxmh24");
        Assert.True(client.ConnectPort("B7-1-1").IsSuccess);

        // Power off takes a connected port out of Available, and power on brings it back.
        Assert.True(client.SetPowerOff("B7-1-1").IsSuccess);
        Assert.NotEqual(PortStatus.Available, StatusOf("B7-1-1"));
        Assert.True(client.SetPowerOn("B7-1-1").IsSuccess);
        Assert.Equal(PortStatus.Available, StatusOf("B7-1-1"));
    }

    [Fact]
    public void GetDeviceList_ListsEveryPortOfTheHub()
    {
        UsbResponse list = Client("sxmh16").GetDeviceList();

        Assert.True(list.IsSuccess);
        // The listed port names must equal usbHub.ports in the settings, in the same order.
        Assert.Equal(StandIns.Settings["usbHub"]["ports"].ToObject<string[]>(), list.DeviecList.Select(d => d.Port));
    }

    [Fact]
    public void ConnectPort_UnknownPortIsTriedRetryCountTimes()
    {
        UsbResponse response = Client("sxmh16", 2).ConnectPort("Z9");

        Assert.False(response.IsSuccess);
        // The server's error is followed by a bracketed suffix that carries the retry count 2.
        Assert.Equal("unknown port Z9【重试次数：2】", response.Message);
    }

    [Fact]
    public void HammerClick_GoesToTheLocalServiceOrThroughTheUsbServersLogin()
    {
        UsbClient local = Client("sxmh16");
        UsbClient server = Client("sxmh16mr");
        Assert.Equal("clicked B2-1-1, 1 clicks", local.HammerClick("B2-1-1").Message);

        // Password is static on UsbServerBase, so it applies to every client from here on. That is
        // why a later failing case can change it.
        UsbServerBase.Password = (string)StandIns.Settings["usbHub"]["password"];
        UsbResponse click = server.HammerClick("3");
        Assert.True(click.IsSuccess, click.Message);
        Assert.Equal("clicked pwr_3, 1 clicks", click.Message);
        // The last three usbserver events must be login, click and logout, in that order.
        Assert.Equal(new[] { "login", "click", "logout" }, StandIns.Entries("usbserver").Select(e => (string)e["event"]).Reverse().Take(3).Reverse());

        UsbServerBase.Password = "wrong";
        Assert.False(Client("sxmh16mr").HammerClick("3").IsSuccess);
        JObject last = StandIns.Entries("usbserver").Last();
        Assert.Equal("login", (string)last["event"]);
        // With a wrong password the login is the last event, with status 5, so no click or logout
        // follows.
        Assert.Equal(5, (int)last["status"]);
    }
}
