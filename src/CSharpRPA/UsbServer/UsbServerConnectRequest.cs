using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

/// <summary>
/// For sxmh52 the actual port travels in usb52_port, and usb_port_number holds a fixed value.
/// </summary>
public class UsbServer52ConnectRequest : UsbServerRequest
{
    [Newtonsoft.Json.JsonProperty("usb_port_connected")]
    public int UsbPortConnected { get; set; }

    [Newtonsoft.Json.JsonProperty("usb52_port")]
    public string Usb52Port { get; set; }
}

public class UsbServerNon52ConnectRequest : UsbServerRequest
{
    [Newtonsoft.Json.JsonProperty("usb_port_connected")]
    public int UsbPortConnected { get; set; }
}

public class UsbServerConnectRequest : UsbServerRequest
{
    [Newtonsoft.Json.JsonProperty("usb_port_connected")]
    public int UsbPortConnected { get; set; }
}
