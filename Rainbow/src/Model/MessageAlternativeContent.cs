namespace Rainbow.Model
{
    /// <summary>
    /// Another form of a message's content (XEP-0367), such as markdown: its mime type and text.
    /// </summary>
    public class MessageAlternativeContent
    {
        public string Type { get; set; }

        public string Content { get; set; }
    }
}
