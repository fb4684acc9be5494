using Rainbow.Delegates;
using Rainbow.Private;
using System.IO;

namespace Rainbow.Model
{
    /// <summary>
    /// This class extends a <see cref="MemoryStream"/> to report the "writing" progress. As it is called when some NET module wrote the stream, we can analyse the progress.
    /// The <see cref="MemoryStreamProgress.Progress"/> event is called when more than "sizeToInform" (default is 256Ko) has been consumed by the stream in its "write" function.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class MemoryStreamProgress : MemoryStream
    {
        /// <summary>
        /// Byte count at the last interval event. It only moves forward on interval events, never
        /// on the completion event.
        /// </summary>
        private long lastEventCurrentSize;
        /// <summary>
        /// One instance is reused and changed for every event, so handlers see later updates if
        /// they keep the reference.
        /// </summary>
        private readonly TransferProgress fileProgress;
        /// <summary>
        /// Notifier of progreess file transfer while writting the stream.
        /// </summary>
        public event TransferProgressDelegate Progress;

        /// <summary>
        /// Default buffer size. Size to consume to report progress.
        /// </summary>
        public const long SIZE_TO_INFORM = 0x40000;

        /// <summary>
        /// MemoryStreamProgress constructor.
        /// </summary>
        /// <param name="fileSize">Total size of the memory stream to report the progress information.</param>
        /// <param name="sizeToInform">Size to consume on memory stream to report the progress information. Default <see cref="SIZE_TO_INFORM"/>.</param>
        public MemoryStreamProgress(long fileSize, long sizeToInform = SIZE_TO_INFORM)
        {
            // SizeToInform is the gap in bytes between interval events. 0x40000 is 262144 bytes.
            SizeToInform = sizeToInform;
            FileSize = fileSize;
            fileProgress = new TransferProgress();
            // Starts at 0, so the first interval event fires once SizeToInform bytes have been
            // written.
            lastEventCurrentSize = 0;
        }

        /// <summary>
        /// Gets the size of data consumed by <see cref="MemoryStreamProgress.Progress"/> event. Default is <see cref="SIZE_TO_INFORM"/>
        /// </summary>
        public long SizeToInform { get; private set; }

        /// <summary>
        /// Gets the total size of the memory stream.
        /// </summary>
        public long FileSize { get; private set; }

        /// <inheritdoc/>
        public override void Write(byte[] array, int offset, int count)
        {
            // Writes to the buffer first, so handlers run after the bytes are already stored.
            base.Write(array, offset, count);
            {
                // Counts the requested byte count for every call, with no check against FileSize.
                fileProgress.SizeTransferred += count;
                // Completion fires only on an exact match. If the total jumps past FileSize in one
                // call, this branch is skipped and only the interval rule applies.
                if (fileProgress.SizeTransferred == FileSize)
                {
                    // Progress is set to exactly 1 here instead of being computed from the sizes.
                    fileProgress.Progress = 1;
                    Progress?.Invoke(fileProgress);
                }
                else if ((fileProgress.SizeTransferred - lastEventCurrentSize) >= SizeToInform)
                {
                    lastEventCurrentSize = fileProgress.SizeTransferred;
                    // Ratio of bytes written to FileSize at this event, e.g. 300000 / 1000000 =
                    // 0.3. Float division means a FileSize of 0 gives infinity, not an exception.
                    fileProgress.Progress = (float)lastEventCurrentSize / (float)FileSize;
                    // Runs on the writing thread, in the middle of Write.
                    Progress?.Invoke(fileProgress);
                }
            }
        }
    }
}
