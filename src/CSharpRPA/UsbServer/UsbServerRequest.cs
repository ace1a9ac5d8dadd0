using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

/// <summary>
/// Base body for connect requests; both passwords are sent as empty strings unless set.
/// </summary>
public class UsbServerRequest
{
    [Newtonsoft.Json.JsonProperty("usbserver_ip")]
    public string UsbServerIP { get; set; }

    [Newtonsoft.Json.JsonProperty("usbserver_port")]
    public string UsbServerPort { get; set; }

    [Newtonsoft.Json.JsonProperty("usbweb_port")]
    public string UsbWebPort { get; set; }

    [Newtonsoft.Json.JsonProperty("usb_port_number")]
    public string UsbPortNumber { get; set; }

    [Newtonsoft.Json.JsonProperty("usb_server_password")]
    public string UsbServerPassword { get; set; } = "";

    [Newtonsoft.Json.JsonProperty("usb_port_password")]
    public string UsbPortPassword { get; set; } = "";
}
