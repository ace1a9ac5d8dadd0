/*
 * JSON reply shape with a code, connection state and message as text, and a numeric plugged flag.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UsbServerRpaResponse
{
    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("usb_port_connected")]
    public string UsbPortConnected { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("usb_port_plugged")]
    public int UsbPortPlugged { get; set; }
}
