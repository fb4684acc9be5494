using System;

namespace Sharp.Xmpp.Extensions
{
    // Notifications of the platform's services that this library raises from no stanza: the
    // events exist for their subscribers, their arguments carry nothing.

    public class ConversationManagementEventArgs : EventArgs { }

    public class FavoriteManagementEventArgs : EventArgs { }

    public class RoomManagementEventArgs : EventArgs { }

    public class RoomInvitationEventArgs : EventArgs { }

    public class FileManagementEventArgs : EventArgs { }

    public class ThumbnailEventArgs : EventArgs { }

    public class ChannelManagementEventArgs : EventArgs { }

    public class CallLogItemEventArgs : EventArgs { }

    public class CallLogResultEventArgs : EventArgs { }

    public class CallLogReadEventArgs : EventArgs { }

    public class CallLogItemDeletedEventArgs : EventArgs { }

    public class NomadicEventArgs : EventArgs { }

    public class CallForwardEventArgs : EventArgs { }

    public class PbxAgentInfoEventArgs : EventArgs { }

    public class VoiceMessagesEventArgs : EventArgs { }
}
