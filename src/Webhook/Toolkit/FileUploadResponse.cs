/*
 * Webhook reply to a file upload that adds the returned media_id to the inherited error code and
 * message.
 */
using Newtonsoft.Json;

namespace Webhook.Toolkit
{
    /// <summary>
    /// 文件上传响应
    /// </summary>
    public class FileUploadResponse : WebhookResponse
    {
        [JsonProperty("media_id")]
        public string MediaId { get; set; }

        public FileUploadResponse() { }
    }
}
