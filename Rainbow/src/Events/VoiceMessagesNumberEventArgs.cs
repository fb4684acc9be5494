using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when the voice messages number changed
    /// </summary>

    public class VoiceMessagesNumberEventArgs : EventArgs
    {
        /// <summary>
        /// the new message number
        /// </summary>
        public int Nb { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nb">the new nb</param>
        public VoiceMessagesNumberEventArgs(int nb)
        {
            Nb = nb;
        }
    }
}
