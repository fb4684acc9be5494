using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about the progress of an on going file upload transfer
    /// </summary>

    public class FileUploadEventArgs : EventArgs
    {
        /// <summary>
        /// The file descriptor that is being updated
        /// </summary>
        public FileDescriptor FileDescriptor { get; private set; }

        /// <summary>
        /// The quantity of the file uploaded, between 0 and file size
        /// </summary>
        public long SizeUploaded { get; private set; }

        /// <summary>
        /// Indicates if the file upload is still in progress
        /// </summary>
        public bool InProgress { get; private set; }

        /// <summary>
        /// Indicates if the file upload is complete
        /// </summary>
        public bool Completed { get; private set; }


        /// <summary>
        /// optional - conversation Id identifier (Conversation.Id) for "conversations" file upload context. null if provided for "file-storage" context
        /// </summary>
        public string PeerId { get; private set; }

        public string PeerType { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileDescriptor">The file descriptor being updated</param>
        /// <param name="sizeUploaded">The size of the file uploaded</param>
        public FileUploadEventArgs(ref FileDescriptor fileDescriptor, long sizeUploaded, string peerId, string peerType, bool inProgress, bool completed)
        {
            FileDescriptor = fileDescriptor;
            SizeUploaded = sizeUploaded;
            PeerId = peerId;
            PeerType = peerType;
            InProgress = inProgress;
            Completed = completed;
        }
    }
}
