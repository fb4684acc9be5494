using System.Net.Http;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Specific class to mark DownloaderProgress as Rainbow specific object
    /// </summary>
    [RainbowJsonAvoidParser]
    public class FileDescriptorProgress : TransferProgress
    {
        /// <summary>
        /// Specific FileDescriptor object
        /// </summary>
        /// <remarks>
        /// Read Only as this object is embedded within s library.
        /// </remarks>
        public FileDescriptor FileDescriptor { get; private set; }

        /// <summary>
        /// Keeps the descriptor it is given. The setter is private, so the descriptor stays fixed
        /// after construction.
        /// </summary>
        internal FileDescriptorProgress(FileDescriptor fileDescriptor)
        {
            this.FileDescriptor = fileDescriptor;
        }
    }
}
