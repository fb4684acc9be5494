/*
 * Signatures of the SDK's own events, as their raise sites call them.
 */
using Microsoft.Extensions.Logging;
using Rainbow.Model;
using System;
using System.Collections.Generic;

namespace Rainbow.Delegates
{
    /// <summary>
    /// Used for events that carry no payload, such as Comparers.ContactComparerUpdated, which is
    /// raised when the name order changes.
    /// </summary>
    public delegate void VoidDelegate();

    public delegate void BooleanDelegate(bool value);

    public delegate void JidDelegate(string jid);

    public delegate void SdkErrorDelegate(SdkError sdkError);

    public delegate void ConnectionStateDelegate(ConnectionState connectionState);

    public delegate void ContactDelegate(Contact contact);

    public delegate void PresenceDelegate(Presence presence);

    public delegate void ContactsListDelegate(List<Contact> contacts);

    public delegate void AvatarUpdatedDelegate(Peer peer, bool avatarAvailable);

    public delegate void BubbleAffiliationDelegate(BubbleAffiliation bubbleAffiliation);

    public delegate void SynchroProviderStatusDelegate(SynchroProviderStatus synchroProviderStatus);

    public delegate void HubDeviceDelegate(HubDevice hubDevice);

    public delegate void HubDevicesAvailableDelegate(Dictionary<string, HubDevice> available, Dictionary<string, HubDevice> added, Dictionary<string, HubDevice> removed);

    public delegate void HubCallForwardStatusListDelegate(List<HubCallForwardStatus> hubCallForwardStatusList);

    public delegate void TransferProgressDelegate(TransferProgress transferProgress);

    /// <summary>
    /// Matches the call in BasicLoggerProvider's logger: local time, logger category, level, the
    /// numeric Id of the EventId, and the formatted message with any serialized exception appended.
    /// </summary>
    public delegate void LogEntryDelegate(DateTime dateTime, string categoryName, LogLevel logLevel, int eventId, string message);
}
