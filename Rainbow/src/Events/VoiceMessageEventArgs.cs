using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when voice message file id deleted
    /// </summary>

    public class VoiceMessageEventArgs : EventArgs
    {
        /// <summary>
        /// the voice message id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// the voice message file id deleted
        /// </summary>
        public string FileId { get; private set; }

        /// <summary>
        /// the action processed (destroy, update)
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The voice message id</param>
        /// <param name="fileId">The file id deleted</param>
        /// <param name="action">The action on file - VoiceMessages.DELETED : the file has been deleted, VoiceMessages.UPDATED : the file has been renamed</param>
        public VoiceMessageEventArgs(string id, string fileId, string action)
        {
            Id = id;
            FileId = fileId;
            Action = action;
        }
    }
}
