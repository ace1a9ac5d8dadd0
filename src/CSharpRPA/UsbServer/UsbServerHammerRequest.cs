/*
 * Body for a hammer press; USHammerRequest adds the token that login returns, used only for
 * sxmh16mr, where the port number takes the pwr_N form.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UsbServerHammerRequest
{
    [JsonProperty("usbserver_ip")]
    public string UsbServerIP { get; set; }

    [JsonProperty("usbweb_port")]
    public string UsbWebPort { get; set; }

    [JsonProperty("usb_port_number")]
    public string UsbPortNumber { get; set; }

    [JsonProperty("usbserver_port")]
    public string UsbServerPort { get; set; }
}

public class USHammerRequest : UsbServerHammerRequest
{
    [JsonProperty("token")]
    public string Token { get; set; }
}
