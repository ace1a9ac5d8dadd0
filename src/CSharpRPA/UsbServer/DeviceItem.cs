using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

/// <summary>
/// One device from the device-list reply; property names follow the server's JSON keys.
/// </summary>
public class DeviceItem
{

    [Newtonsoft.Json.JsonProperty("VID_PID")]
    public string VidPid { get; set; }

    [Newtonsoft.Json.JsonProperty("busdevice")]
    public string Busdevice { get; set; }

    [Newtonsoft.Json.JsonProperty("claim_port")]
    public string ClaimPort { get; set; }

    [Newtonsoft.Json.JsonProperty("descrip")]
    public string Descrip { get; set; }

    [Newtonsoft.Json.JsonProperty("name")]
    public string Name { get; set; }

    [Newtonsoft.Json.JsonProperty("port")]
    public string Port { get; set; }

    [Newtonsoft.Json.JsonProperty("state")]
    public string State { get; set; }

    /// <summary>
    /// State is parsed on every read: null throws ArgumentNullException, non-numeric text throws
    /// FormatException, and the number is cast unchecked.
    /// </summary>
    public PortStatus Status { get => (PortStatus)int.Parse(State); }

    [Newtonsoft.Json.JsonProperty("ip")]
    public string[] IP { get; set; }
}
