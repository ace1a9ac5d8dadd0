/*
 * Power body: power 1 switches the port on and -1 off, and unlike the connect bodies it has no
 * server port field.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UsbServerPowerRequest
{
    [JsonProperty("usbserver_ip")]
    public string UsbServerIP { get; set; }

    [JsonProperty("usbweb_port")]
    public string UsbWebPort { get; set; }

    [JsonProperty("usb_port_number")]
    public string UsbPortNumber { get; set; }

    [JsonProperty("power")]
    public int Power { get; set; }
}
