/*
 * Fields common to the connect bodies. The two passwords default to empty strings, so they are
 * sent as "" rather than null unless set.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UsbServerRequest
{
    [JsonProperty("usbserver_ip")]
    public string UsbServerIP { get; set; }

    [JsonProperty("usbserver_port")]
    public string UsbServerPort { get; set; }

    [JsonProperty("usbweb_port")]
    public string UsbWebPort { get; set; }

    [JsonProperty("usb_port_number")]
    public string UsbPortNumber { get; set; }

    [JsonProperty("usb_server_password")]
    public string UsbServerPassword { get; set; } = "";

    [JsonProperty("usb_port_password")]
    public string UsbPortPassword { get; set; } = "";
}
