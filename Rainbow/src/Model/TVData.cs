using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// This classs hides the value field of the json
    /// </summary>
    [RainbowJsonAvoidParserAttribute]
    internal class TVData
    {
        /// <summary>
        /// Json data value field
        /// </summary>
        public TV Data { get; set; }
    }
}
