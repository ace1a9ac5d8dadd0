namespace Webhook.Toolkit
{
    /// <summary>
    /// The kind of message a send builds: plain text, markdown, a file, or a card (RICH).
    /// </summary>
    public enum MessageType
    {
        TEXT,
        MARKDOWN,
        FILE,
        RICH
    }
}
