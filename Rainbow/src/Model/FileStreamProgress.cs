/*
 * A file stream that always creates or truncates the target file and raises Progress events while
 * data is written to it. Each Write adds the written byte count to a running total and then
 * decides whether to report.
 */
#nullable enable
using System;
using System.IO;
using Rainbow.Delegates;
using Rainbow.Private;

namespace Rainbow.Model
{
    [RainbowJsonAvoidParser]
    public class FileStreamProgress : FileStream
    {
        private long lastEventCurrentSize;
        private readonly TransferProgress fileProgress;

        public const long SIZE_TO_INFORM = 256 * 1024L; // 256k

        public event TransferProgressDelegate? Progress;

        /// <summary>
        /// FileShare.None keeps other handles from opening the file while this stream is open.
        /// </summary>
        public FileStreamProgress(string filePath, long fileSize, long sizeToInform = SIZE_TO_INFORM) : base(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None)
        {
            SizeToInform = sizeToInform;
            FileSize = fileSize;
            fileProgress = new TransferProgress();
            lastEventCurrentSize = 0;
        }

        public long SizeToInform { get; private set; }
        public long FileSize { get; private set; }

        public override void Write(byte[] array, int offset, int count)
        {
            base.Write(array, offset, count);

            fileProgress.SizeTransferred += count;
            // Equality is exact, so the Progress 1 event fires only when the running total lands
            // precisely on FileSize.
            if (fileProgress.SizeTransferred == FileSize)
            {
                fileProgress.Progress = 1f;
                Progress?.Invoke(fileProgress);
            }
            else if ((fileProgress.SizeTransferred - lastEventCurrentSize) >= SizeToInform)
            {
                // Events fire each time another SizeToInform bytes have accumulated since the last
                // report; with 65536-byte writes and the 262144 default, the fourth write reports
                // 262144 / FileSize.
                lastEventCurrentSize = fileProgress.SizeTransferred;
                fileProgress.Progress = (float)lastEventCurrentSize / (float)FileSize;
                Progress?.Invoke(fileProgress);
            }
        }
    }
}
