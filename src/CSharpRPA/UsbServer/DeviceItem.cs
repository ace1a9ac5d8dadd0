/*
 * One entry of the device list the local API returns, mapped from its JSON field names.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class DeviceItem
{

    [JsonProperty("VID_PID")]
    public string VidPid { get; set; }

    [JsonProperty("busdevice")]
    public string Busdevice { get; set; }

    [JsonProperty("claim_port")]
    public string ClaimPort { get; set; }

    [JsonProperty("descrip")]
    public string Descrip { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("port")]
    public string Port { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }

    /// <summary>
    /// State holds a number as text, and Status casts it to PortStatus; int.Parse throws when State
    /// is null or not numeric.
    /// </summary>
    public PortStatus Status { get => (PortStatus)int.Parse(State); }

    [JsonProperty("ip")]
    public string[] IP { get; set; }
}
