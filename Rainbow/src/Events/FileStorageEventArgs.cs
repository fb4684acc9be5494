using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when a file has been deleted
    /// </summary>

    public class FileStorageEventArgs : EventArgs
    {
        /// <summary>
        /// The file Id that is being updated
        /// </summary>
        public string FileId { get; private set; }

        /// <summary>
        /// The action on file - Files.DELETED : the file has been deleted, Files.RENAMED : the file has been renamed
        /// </summary>
        public string Action { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileId">The file id deleted</param>
        /// <param name="action">The action on file - Files.DELETED : the file has been deleted, Files.RENAMED : the file has been renamed</param>
        public FileStorageEventArgs(string fileId, string action)
        {
            FileId = fileId;
            Action = action;
        }
    }
}
