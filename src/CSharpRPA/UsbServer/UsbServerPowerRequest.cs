using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

/// <summary>
/// Body for power requests; it sends no server port.
/// </summary>
public class UsbServerPowerRequest
{
    [Newtonsoft.Json.JsonProperty("usbserver_ip")]
    public string UsbServerIP { get; set; }

    [Newtonsoft.Json.JsonProperty("usbweb_port")]
    public string UsbWebPort { get; set; }

    [Newtonsoft.Json.JsonProperty("usb_port_number")]
    public string UsbPortNumber { get; set; }

    /// <summary>
    /// 1 powers on and -1 powers off.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("power")]
    public int Power { get; set; }
}
