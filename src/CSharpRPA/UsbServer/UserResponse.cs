using Newtonsoft.Json;

namespace CSharpRPA.UsbServer;

public class UserResponse
{
    [Newtonsoft.Json.JsonProperty("status")]
    public int Status { get; set; }

    /// <summary>
    /// Login succeeds only for status 1; UsbClient treats 2 to 5 as final.
    /// </summary>
    public bool IsSuccess { get => Status == 1; }

    [Newtonsoft.Json.JsonProperty("session_name")]
    public string SessionName { get; set; }

    [Newtonsoft.Json.JsonProperty("sessid")]
    public string SessId { get; set; }

    [Newtonsoft.Json.JsonProperty("token")]
    public string Token { get; set; }

    /// <summary>
    /// Message and Cookie are filled in by UsbClient after the call.
    /// </summary>
    public string Message { get; set; }

    public string Cookie { get; set; }
}
