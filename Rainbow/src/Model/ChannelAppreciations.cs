using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Represent appreciations of a channel
    /// </summary>
    [RainbowJsonAvoidParser]
    public class ChannelAppreciations
    {
        ///<summary> Gets/Sets the number of applause of a channel</summary>
        public int Applause { get; set; }

        ///<summary> Gets/Sets the number of doubt of a channel</summary>
        public int Doubt { get; set; }

        ///<summary> Gets/Sets the number of fantastic of a channel</summary>
        public int Fantastic { get; set; }

        ///<summary> Gets/Sets the number of happy of a channel</summary>
        public int Happy { get; set; }

        ///<summary> Gets/Sets the number of like of a channel</summary>
        public int Like { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // The output starts with a separator, so it is meant to be appended after other text
            // rather than shown alone.
            string separator = Util.LogElementSeparator();
            return $"{separator}Applause:[{Applause}]{separator}Doubt:[{Doubt}]{separator}Fantastic:[{Fantastic}]{separator}Happy:[{Happy}]{separator}Like:[{Like}]";
        }
    }
}
