/*
 * Body posted to the device list endpoint, naming the USB server and its web port.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class GetDeviceListRequest
{
    [JsonProperty("usbserver_ip")]
    public string UsbServerIP { get; set; }

    [JsonProperty("usbweb_port")]
    public string UsbWebPort { get; set; }
}
