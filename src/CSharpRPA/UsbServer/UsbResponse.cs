/*
 * Reply from the USB API; IsSuccess is true only for code "0", and StackMessage starts empty for
 * the client to add the URL and body.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CSharpRPA.UsbServer;

public class UsbResponse
{
    [JsonProperty("code")]
    public string Code { get; set; }

    public bool IsSuccess { get => Code == "0"; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("deviecList")]
    public List<DeviceItem> DeviecList { get; set; }

    public List<string> StackMessage { get; set; } = new List<string>();
}
