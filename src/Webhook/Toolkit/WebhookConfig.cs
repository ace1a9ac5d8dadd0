/*
 * Plain settings holder for a webhook: Url defaults to an empty string, and every other string
 * stays null until it is set.
 */
namespace Webhook.Toolkit
{
    public class WebhookConfig
    {
        public string Url { get; set; } = string.Empty;
        public string Keyword { get; set; }
        public string Mobile { get; set; }
        public string Sign { get; set; }
        public bool AtAll { get; set; }
        public string AppKey { get; set; }
        public string AppSecret { get; set; }
    }
}
