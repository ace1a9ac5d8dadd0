/*
 * Base webhook reply that maps JSON errcode and errmsg onto Code and Message, constructible empty
 * or with both values.
 */
using Newtonsoft.Json;

namespace Webhook.Toolkit
{
    public class WebhookResponse
    {
        [JsonProperty("errcode")]
        public int Code { get; set; }
        [JsonProperty("errmsg")]
        public string Message { get; set; }

        public WebhookResponse() { }

        public WebhookResponse(int code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
