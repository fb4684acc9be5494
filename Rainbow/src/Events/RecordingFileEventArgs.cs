/*
 * Carries a status string, a Peer and a list of file descriptors to event handlers; the
 * constructor only stores the three values it is given.
 */
using Rainbow.Model;
using System;
using System.Collections.Generic;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about recording files related to a peer
    /// </summary>

    public class RecordingFileEventArgs : EventArgs
    {
        public string Status { get; private set; }
        public Peer Peer { get; private set; }
        public List<FileDescriptor> FilesDescriptor { get; private set; }

        public RecordingFileEventArgs(string status, Peer peer, List<FileDescriptor> files)
        {
            this.Status = status;
            this.Peer = peer;
            // The caller's list is kept, not copied, so later changes to it show through
            // FilesDescriptor.
            this.FilesDescriptor = files;
        }
    }
}
