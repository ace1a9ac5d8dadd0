/*
 * Connect bodies built on UsbServerRequest; UsbClient sets usb_port_connected to 1 to connect and
 * -1 to disconnect, and the 52 variant also carries the target as usb52_port.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UsbServer52ConnectRequest : UsbServerRequest
{
    [JsonProperty("usb_port_connected")]
    public int UsbPortConnected { get; set; }

    [JsonProperty("usb52_port")]
    public string Usb52Port { get; set; }
}

public class UsbServerNon52ConnectRequest : UsbServerRequest
{
    [JsonProperty("usb_port_connected")]
    public int UsbPortConnected { get; set; }
}

public class UsbServerConnectRequest : UsbServerRequest
{
    [JsonProperty("usb_port_connected")]
    public int UsbPortConnected { get; set; }
}
