/*
 * Writes a download to a new file while counting bytes written and raising Progress so listeners
 * can compare CurrentSize with FileSize. An event fires when the written total equals the expected
 * size, or when at least 102400 bytes have accumulated since the previous throttled event.
 */
using System;
using System.IO;

namespace Rainbow.Private
{
    internal class DownloadFileStream : FileStream
    {
        private static readonly long SIZE_TO_INFORM = 102400;
        public event EventHandler Progress;

        private long LastEventCurrentSize { get; set; }

        /// <summary>
        /// FileMode.Create overwrites any existing file at path, and FileShare.None keeps other
        /// handles from opening it while this stream is open.
        /// </summary>
        public DownloadFileStream(string path, long fileSize) : base(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None)
        {
            FileSize               = fileSize;
            CurrentSize            = 0;
            LastEventCurrentSize   = 0;
        }
        public long FileSize   { get; private set; }
        public long CurrentSize { get; private set; }

        public override void Write(byte[] array, int offset, int count)
        {
            base.Write(array, offset, count);
            CurrentSize += count;

            bool raiseEventProgress = false;

            // send the progress event if the end of the file is reached or more than SIZE_TO_INFORM has been downloaded since the last event
            if (CurrentSize == FileSize)
            {
                raiseEventProgress = true;
            }
            else
            {
                // With 40000-byte writes the third write gives 120000 - 0 >= 102400, so an event
                // fires and the mark becomes 120000; the next fires at 240000.
                if ((CurrentSize - LastEventCurrentSize) >= SIZE_TO_INFORM)
                {
                    LastEventCurrentSize = CurrentSize;
                    raiseEventProgress = true;
                }
            }

            if (raiseEventProgress == true && Progress != null)
                Progress(this, EventArgs.Empty);
        }
    }
}
