/*
 * Uploads a file or stream to the Rainbow file server for an existing file descriptor, reporting
 * progress and outcome only through FileUploadUpdated. Either UploadFile overload stores the
 * source, peer and size in fields and calls StartUpload, whose background task sends one PUT for
 * sizes up to the smaller chunk limit, or numbered parts followed by a closing "parts/end"
 * request. The fields hold a single upload's state and must stay unchanged until its final event.
 */
using Microsoft.Extensions.Logging;
using Rainbow.Events;
using Rainbow.Model;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Rainbow.Private
{
    internal class FileUpload
    {
        public event EventHandler<FileUploadEventArgs> FileUploadUpdated;

        /// <summary>
        /// Each UploadFile overload sets exactly one of fileStream and filePath and nulls the
        /// other; the upload methods choose their source by testing fileStream.
        /// </summary>
        private Stream fileStream;
        private string filePath;
        private string peerId;
        private string peerType;
        private FileDescriptor fileDescriptor;
        private long fileSize;

        readonly ILogger log;
        private readonly Application application;

        public FileUpload(Application application)
        {
            log = LogFactory.CreateLogger<FileUpload>(application.LoggerPrefix);
            this.application = application;
        }

        public void UploadFile(Stream fileStream, string peerId, string peerType, FileDescriptor fileDescriptor)
        {
            this.fileStream = fileStream;
            this.filePath = null;
            this.peerId = peerId;
            this.peerType = peerType;
            this.fileDescriptor = fileDescriptor;

            // Length needs a seekable stream, so a non-seekable one throws here, before any upload
            // starts.
            fileSize = fileStream.Length;

            StartUpload();
        }

        public void UploadFile(String filePath, string peerId, string peerType, FileDescriptor fileDescriptor)
        {
            this.fileStream = null;
            this.filePath = filePath;
            this.peerId = peerId;
            this.peerType = peerType;
            this.fileDescriptor = fileDescriptor;

            // FileInfo.Length throws for a missing file, so a bad path fails on the caller's
            // thread rather than inside the task.
            FileInfo fileInfo = new(filePath);
            fileSize = fileInfo.Length;

            StartUpload();
        }

        internal void StartUpload()
        {

            // Example: ChunkSizeUpload 1000000 and MaxChunkSizeUpload 500000 give a limit of
            // 500000, so a 300000-byte file takes one PUT and a 1200000-byte file goes in parts;
            // an empty file takes the single PUT.
            Task uploadTask = new(() =>
            {
                // determine is it is a small file (enough to make an one shot query) :
                if (fileSize <= Math.Min(application.Restrictions.ChunkSizeUpload, application.Restrictions.MaxChunkSizeUpload))
                    UploadSmallFile();
                else
                    UploadBigFile();
            });

            // UploadFile returns before any bytes are sent; because UploadBigFile is async void,
            // this task also completes at its first await.
            uploadTask.Start();
        }

        private void UploadSmallFile()
        {
            // Transform the file into byte array :
            byte[] data;
            if (fileStream == null)
                data = File.ReadAllBytes(filePath);
            else
            {
                // The stream is rewound first, so the whole content is sent whatever position the
                // caller left it at.
                using (MemoryStream memoryStream = new())
                {
                    // go to the begin of the stream (all the data)
                    fileStream.Position = 0;
                    // copy from the current position which is at the end by default after the file has been read (like to a queue).
                    fileStream.CopyTo(memoryStream);
                    data = memoryStream.ToArray();
                }
            }

            // PUT Url call to the Rainbow .net server
            string resource = $"api/rainbow/fileserver/v1.0/files/{fileDescriptor.Id}";
            string method = "PUT";

            // Success raises the final event with the descriptor's Size and flags false, true;
            // failure logs the response and raises it with false, false.
            Util.RestRequestAsString(application.HttpClient, resource, method,
                (callbackOnSuccess) =>
                {
                    // Inform the caller that the upload is a success
                    Util.Raise(FileUploadUpdated, this, new FileUploadEventArgs(ref fileDescriptor, fileDescriptor.Size, peerId, peerType, false, true));
                }, (callbackOnError) =>
                {
                    log.LogWarning("[UploadSmallFile] - response.content:[{0}]", callbackOnError.Data);

                    // Inform the caller that the upload fails
                    Util.Raise(FileUploadUpdated, this, new FileUploadEventArgs(ref fileDescriptor, fileDescriptor.Size, peerId, peerType, false, false));
                }, null, data, "application/json", null, true, null, "application/json", 200);
        }

        /// <summary>
        /// Sends parts numbered from 1, each awaited before the next is read, then a closing
        /// request; each accepted part raises an event with the running byte count and first flag
        /// true.
        /// </summary>
        private async void UploadBigFile()
        {
            int BytesToRead = 0;
            long uploadSize = 0;
            int partNumber = 0;

            bool reachEndOfFile = false;
            bool noError = true;

            try
            {
                // Same limit as StartUpload, so any file reaching here exceeds one chunk and needs
                // at least two parts.
                int CHUNK_SIZE_UPLOAD = (int)Math.Min(application.Restrictions.ChunkSizeUpload, application.Restrictions.MaxChunkSizeUpload);

                // Disposing this reader also closes the wrapped stream, including one passed in by
                // the caller; with a caller stream, reading starts at its current position.
                BinaryReader binaryReader = fileStream == null
                    ? new BinaryReader(File.OpenRead(filePath))
                    : new BinaryReader(fileStream);

                do
                {
                    // Example: 2500000 bytes with a 1000000 limit reads 1000000, 1000000, then the
                    // remaining 500000 as parts 1 to 3.
                    if ((uploadSize + CHUNK_SIZE_UPLOAD) <= fileSize)
                        BytesToRead = CHUNK_SIZE_UPLOAD;
                    else
                        BytesToRead = (int)(fileSize - uploadSize);

                    // Set before the read, so it is true only for the part that brings uploadSize
                    // to fileSize, part 3 above.
                    reachEndOfFile = ((BytesToRead + uploadSize) == fileSize);

                    try
                    {
                        // here we can just read one part in memory
                        byte[] data = binaryReader.ReadBytes(BytesToRead);

                        partNumber++;
                        // Counted before the response is known, so a failure event includes the
                        // bytes of the part that failed.
                        uploadSize += BytesToRead;

                        // PUT Url call to the Rainbow .net server
                        string resource = $"api/rainbow/fileserver/v1.0/files/{fileDescriptor.Id}/parts/{partNumber}";
                        string method = "PUT";
                        SdkResult<string> _response = await Util.RestRequestAsync(application.HttpClient, resource, method, null, data, "application/octet-stream", null, true, null, "application/json", 200);

                        if (_response.Result.Success)
                            Util.Raise(FileUploadUpdated, this, new FileUploadEventArgs(ref fileDescriptor, uploadSize, peerId, peerType, true, false));
                        else
                        {
                            log.LogWarning("[UploadBigFile] - error: response.content:[{0}]", _response.Data);
                            noError = false;
                        }
                    }
                    catch (Exception e)
                    {
                        noError = false;
                        log.LogWarning("[UploadBigFile] - Exception:[{0}]", Util.SerializeException(e));
                    }

                } while (!reachEndOfFile & noError);

                // If we reach the end of the file, we need to close it by making a special query

                try
                {
                    // Runs whatever the loop's outcome, releasing the file handle or caller's
                    // stream before the end request; errors here are ignored.
                    binaryReader.Close();

                    binaryReader.Dispose();

                    binaryReader = null;
                }
                catch
                {
                    // ignored
                }

                // Only this request, sent after the last part with no failure, leads to the
                // success event.
                if (reachEndOfFile & noError)
                {
                    // PUT Url call to the Rainbow .net server
                    string resource = "api/rainbow/fileserver/v1.0/files/" + fileDescriptor.Id + "/parts/end";
                    string method = "PUT";
                    SdkResult<string> result = await Util.RestRequestAsync(application.HttpClient, resource, method, null, null, "application/json", null, true, null, null, 200);

                    if (result.Result.Success)
                    {
                        log.LogDebug("[UploadBigFile] - END PART - response.content:[{0}]", result.Data);
                        // Inform the caller that the upload is a success
                        Util.Raise(FileUploadUpdated, this, new FileUploadEventArgs(ref fileDescriptor, fileDescriptor.Size, peerId, peerType, false, true));
                    }
                    else
                        noError = false;
                }

                // A failed part or a failed end request both report the bytes counted as sent.
                if (!noError)
                {
                    // Inform the caller that the upload fails
                    Util.Raise(FileUploadUpdated, this, new FileUploadEventArgs(ref fileDescriptor, uploadSize, peerId, peerType, false, false));
                }
            }
            catch (Exception e)
            {
                log.LogWarning("[UploadBigFile] - Exception:[{0}]", Util.SerializeException(e));

                // Failures outside the part loop, such as File.OpenRead throwing, report zero
                // bytes.
                Util.Raise(FileUploadUpdated, this, new FileUploadEventArgs(ref fileDescriptor, 0, peerId, peerType, false, false));
            }

        }
    }
}
