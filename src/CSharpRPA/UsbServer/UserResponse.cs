/*
 * Login reply; IsSuccess means status 1, and Login fills Message for known failure statuses and
 * Cookie from the Set-Cookie header.
 */
using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UserResponse
{
    [JsonProperty("status")]
    public int Status { get; set; }

    public bool IsSuccess { get => Status == 1; }

    [JsonProperty("session_name")]
    public string SessionName { get; set; }

    [JsonProperty("sessid")]
    public string SessId { get; set; }

    [JsonProperty("token")]
    public string Token { get; set; }

    public string Message { get; set; }

    public string Cookie { get; set; }
}
