using System;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Object produced and returned by Downloader API.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class FileAttachment
    {
        /// <summary>
        /// Rainbow Id of the file.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Mime-type of the file.
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Name of the file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Size of the binary data associated to the file.
        /// </summary>
        public long Size { get; set; }

        public override string ToString()
        {
            string separator = Util.LogElementSeparator();
            // The name goes through Util.LogDotString before it is logged, while Id and MimeType
            // are logged as they are.
            return $"{separator}Id:[{this.Id}]{separator}MimeType:[{this.MimeType}]{separator}Name:[{Util.LogDotString(this.Name)}]{separator}Size:[{this.Size}]";
        }

        /// <summary>
        /// Copies four fields from the descriptor. A null descriptor throws here, as there is no
        /// null check.
        /// </summary>
        internal static FileAttachment FromFileDescriptor(FileDescriptor fileDescriptor)
        {
            FileAttachment fileAttachment = new FileAttachment
            {
                Id = fileDescriptor.Id,
                MimeType = fileDescriptor.TypeMIME,
                Name = fileDescriptor.FileName,
                Size = fileDescriptor.Size
            };
            return fileAttachment;

        }
    }
}
