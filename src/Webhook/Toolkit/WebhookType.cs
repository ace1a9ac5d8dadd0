namespace Webhook.Toolkit
{
    /// <summary>
    /// The robot service a webhook URL points at; UnKnown when the URL names none of them.
    /// </summary>
    public enum WebhookType
    {
        UnKnown,
        DingDing,
        WXWork,
        Feishu
    }
}
