using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about the progress of an on going file download transfer
    /// </summary>

    public class FileDownloadEventArgs : EventArgs
    {
        /// <summary>
        /// The file Id that is being updated
        /// </summary>
        public string FileId { get; private set; }


        /// <summary>
        /// The count of byte being downloaded
        /// </summary>
        public long SizeDownloaded { get; private set; }

        /// <summary>
        /// The size of the file being downloaded
        /// </summary>
        public long FileSize { get; private set; }

        /// <summary>
        /// True if the file download is still in progress
        /// </summary>
        public bool InProgress { get; private set; }

        /// <summary>
        /// True when the file download is complete
        /// </summary>
        public bool Completed { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileId">The file id being downloaded</param>
        /// <param name="sizeDownloaded">The count of byte downloaded</param>
        /// <param name="fileSize">The size of the file being downloaded</param>
        public FileDownloadEventArgs(string fileId, long sizeDownloaded, long fileSize)
        {
            FileId = fileId;
            SizeDownloaded = sizeDownloaded;
            FileSize = fileSize;

            if (sizeDownloaded < fileSize)
            {
                InProgress = true;
                Completed = false;
            }
            else
            {
                InProgress = false;
                Completed = true;
            }
        }
    }
}
