namespace Rainbow.Model
{
    /// <summary>
    /// The message a message answers: its id and its stamp (date as the server writes it).
    /// </summary>
    public class ReplyMessage
    {
        public string Id { get; set; }

        public string Stamp { get; set; }
    }
}
