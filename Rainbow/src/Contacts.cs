/*
 * Keeps the in-memory view of the signed-in user's contacts, bots, TVs, presences, user settings
 * and calendar or presence synchronisation providers, and offers cache lookups, REST-backed
 * fetches and multi-source searches over it. Lists are kept in comparer order and indexed by basic
 * node JID. Fetches by id, JID, id list, JID list and roster page pass each contact through
 * AddContactToCache, which decides which added, updated or roster events to raise. Presences from
 * the XMPP connection or the S2S client go through CommonEvent_PresenceUpdated into
 * CheckPresenceUpdateAsync, which merges them per resource, computes one aggregated presence with
 * GetAggregatedPresenceFromDifferentResources, then caches and publishes it. Many methods read
 * currentContactId, currentContactJid or currentCompanyId, so the internal setters must run first,
 * and ResetCache empties the caches when a connection drops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Rainbow.Delegates;
using Rainbow.Enums;
using Rainbow.Model;
using Rainbow.Private;
using Rainbow.SimpleJSON;
using Sharp.Xmpp.Extensions;

namespace Rainbow
{
    /// <summary>
    /// One instance serves one Application. The constructor captures that application's XMPP, S2S,
    /// administration and comparer objects once and subscribes to their events, while S2S presences
    /// arrive through S2SPresenceUpdated.
    /// </summary>
    public class Contacts
    {
        /// <summary>
        /// Resource name for the synthetic offline or unavailable presence that stands in for a
        /// contact with no client resource. The code below writes it as a literal, and
        /// CheckPresenceUpdateAsync recognises it with StartsWith.
        /// </summary>
        public const string DEFAULT_RESOURCE = "_default_resource_";
        /// <summary>
        /// Resources that carry derived presence rather than a client session. Aggregation treats
        /// them separately, AddPresenceLevel never lets them displace the default entry, and a
        /// contact whose presences all come from this set still gets the synthetic default entry in
        /// GetPresencesList.
        /// </summary>
        public static readonly ReadOnlyCollection<string> SPECIFIC_PRESENCE_RESOURCES = new ReadOnlyCollection<string>(new string[4]
        {
            "calendar",
            "phone",
            "pcg2",
            "presence"
        });

        /// <summary>
        /// Guards botsListSorted and botsListByBotBasicJidNode together, so the sorted list and its
        /// JID index change in one step.
        /// </summary>
        private readonly object lockBot = new object();

        /// <summary>
        /// Guards tvsListSorted and tvsListByUserId together.
        /// </summary>
        private readonly object lockTV = new object();

        /// <summary>
        /// Guards contactsListSorted and contactsListByBasicNodeJid. GetContactById,
        /// GetContactByJid, the id and JID list helpers, AddContactToCache and the comparer re-sort
        /// all take it.
        /// </summary>
        private readonly object lockContact = new object();

        /// <summary>
        /// Taken by ResetCache while it clears the user settings, the provider statuses and both
        /// presence dictionaries.
        /// </summary>
        private readonly object lockDictionary = new object();

        /// <summary>
        /// Taken around reads and writes of aggregatedPresenceByBasicJidNode. The roster-removal
        /// paths also drop the per-resource entry while holding it, whereas the presence-event path
        /// locks presencesByBasicJidNode itself.
        /// </summary>
        private readonly object lockAggregatePresence = new object();

        private readonly ILogger log;

        /// <summary>
        /// Id of the signed-in user, set through SetCurrentContactId and empty until then. It
        /// builds the user's own REST paths, and it tells GetContactByIdInternalAsync when to
        /// refresh roles and capabilities.
        /// </summary>
        private string currentContactId = "";

        /// <summary>
        /// JID of the signed-in user, set through SetCurrentContactJid. Presence getters fall back
        /// to it when no peer is given, and presence constructors compare against it to mark the
        /// user's own presence.
        /// </summary>
        private string currentContactJid = "";

        /// <summary>
        /// Bots in BotComparer order, kept by InsertSorted. AddBotToCache removes any bot with the
        /// same id first, so each id appears at most once.
        /// </summary>
        private readonly List<Bot> botsListSorted;

        /// <summary>
        /// Maps a bot's basic node JID to its id. JID lookups go through this index and then search
        /// the sorted list by id.
        /// </summary>
        private readonly Dictionary<string, string> botsListByBotBasicJidNode;

        /// <summary>
        /// TVs in TvComparer order across every company fetched so far. Filtering by company
        /// happens only when the list is read.
        /// </summary>
        private readonly List<TV> tvsListSorted;

        /// <summary>
        /// Maps the user id of a TV to the TV id. Entries exist only for TVs that carry a user id.
        /// </summary>
        private readonly Dictionary<string, string> tvsListByUserId;

        /// <summary>
        /// Last aggregated presence per contact, keyed by basic node JID. Values are written and
        /// read as copies, so callers can't alter the cached value.
        /// </summary>
        private readonly Dictionary<string, Presence> aggregatedPresenceByBasicJidNode;

        /// <summary>
        /// Per-resource presences, keyed first by basic node JID and then by resource name. One
        /// inner dictionary can mix client resources, specific resources and the synthetic default
        /// entry.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Presence>> presencesByBasicJidNode;

        /// <summary>
        /// Maps a basic node JID to a contact id. GetContactByJid uses this index before it
        /// searches contactsListSorted.
        /// </summary>
        private readonly Dictionary<string, string> contactsListByBasicNodeJid;

        /// <summary>
        /// Every cached contact, whether in the roster or not, in ContactComparer order. InRoster
        /// tells the two kinds apart and drives the roster events.
        /// </summary>
        private readonly List<Contact> contactsListSorted;

        /// <summary>
        /// One entry per type and provider pair, created or flipped by SetSynchroProviderStatus.
        /// GetSynchroProviderStatusList hands out this same list.
        /// </summary>
        private readonly List<SynchroProviderStatus> synchroProviderStatusList;

        /// <summary>
        /// Holds a string for "presence" and a bool for each of the four flags that SetUserSetting
        /// handles. Names outside those five are never stored.
        /// </summary>
        private readonly Dictionary<string, object> userSettings;

        /// <summary>
        /// Company id of the signed-in user. GetCurrentCompanyInternalAsync refuses to run while it
        /// is empty.
        /// </summary>
        private string currentCompanyId = "";

        /// <summary>
        /// Full company record of the signed-in user. It is set only when GetCompanyInternalAsync
        /// fetches the company whose id equals currentCompanyId, and ResetCache sets it back to
        /// null.
        /// </summary>
        private Company currentCompany;

        /// <summary>
        /// Copy of the user's own presence, captured by SavePresenceForRollback and consumed by
        /// RollbackPresenceSavedAsync.
        /// </summary>
        private Presence presenceForRollback;

        /// <summary>
        /// Sends presence when the event mode is XMPP. It is also the source of the invitation,
        /// presence, contact, avatar, setting and provider events subscribed in the constructor.
        /// </summary>
        private readonly Xmpp xmpp;

        /// <summary>
        /// Sends presence when the event mode is neither NONE nor XMPP.
        /// </summary>
        private readonly S2SClient s2sClient;

        private readonly Application application;

        /// <summary>
        /// Server-side helper for presence lists, TV pages and directory contact operations.
        /// </summary>
        private readonly Administration administration;

        /// <summary>
        /// Supplies display-name formatting, initials and the sort order of every cached and
        /// searched list. Its three update events trigger a full re-sort of the matching cache.
        /// </summary>
        private readonly Comparers comparers;

        /// <summary>
        /// Raised by Xmpp_AvatarUpdated with the contact's peer. The bool is true when the fetched
        /// contact has no avatar date although the cached one had one, and false when the avatar
        /// date is new or later.
        /// </summary>
        public event AvatarUpdatedDelegate ContactAvatarUpdated;

        /// <summary>
        /// Raised by AddContactToCache when an already cached contact is replaced by a full-format
        /// copy of a summary one, or by a copy with a later update date.
        /// </summary>
        public event ContactDelegate ContactUpdated;

        /// <summary>
        /// Raised by AddContactToCache, through Util.RaiseStackableEvent, for a contact cached for
        /// the first time outside the roster.
        /// </summary>
        public event ContactsListDelegate ContactsAdded;

        /// <summary>
        /// Raised for a contact that enters the roster, whether new or moved in, but only while the
        /// application reports that it is connected.
        /// </summary>
        public event ContactsListDelegate RosterContactsAdded;

        /// <summary>
        /// Raised when a cached roster contact is re-added without the roster flag, after its
        /// presences were dropped.
        /// </summary>
        public event ContactsListDelegate RosterContactsRemoved;

        /// <summary>
        /// Raised for every per-resource presence that CheckPresenceUpdateAsync stores, that is,
        /// each one it does not discard as a duplicate.
        /// </summary>
        public event PresenceDelegate ContactPresenceUpdated;

        /// <summary>
        /// Raised through Util.RaiseUnstackableEvent keyed by basic node JID. This happens when
        /// CheckPresenceUpdateAsync decides the aggregate changed visibly, and when a contact
        /// leaves the roster.
        /// </summary>
        public event PresenceDelegate ContactAggregatedPresenceUpdated;

        /// <summary>
        /// Raised for each provider status that SetSynchroProviderStatus creates or changes, and
        /// for each entry disabled by a type-wide disable.
        /// </summary>
        public event SynchroProviderStatusDelegate SynchroProviderStatusUpdated;

        /// <summary>
        /// Raised at most once per SetUserSetting or SetUserSettings call, and only when a stored
        /// value changed.
        /// </summary>
        public event VoidDelegate UserSettingsUpdated;

        /// <summary>
        /// Builds a presence for this client's own resource, stamped with the current UTC time,
        /// without sending it. The contact is the shallow copy from GetCurrentContact, which is
        /// null while the user's own contact isn't cached.
        /// </summary>
        public Presence CreatePresence(string presenceLevel, string presenceDetails = null)
        {
            Presence presence = new Presence(createMyPresence: true, GetCurrentContact(), currentContactJid, application.GetResource(), apply: true, DateTime.UtcNow, presenceLevel, presenceDetails);
            return presence;
        }

        /// <summary>
        /// Compares only level and details; resource, date and until play no part. Two nulls count
        /// as equal, and a single null counts as different.
        /// </summary>
        public static bool PresencesAreEquals(Presence presence1, Presence presence2)
        {
            if (presence1 == null || presence2 == null)
            {
                return presence1 == presence2;
            }

            return presence1.PresenceLevel == presence2.PresenceLevel && presence1.PresenceDetails == presence2.PresenceDetails;
        }

        /// <summary>
        /// Validates the level and details, and skips the call when the user's own resource already
        /// shows the same level and details. Otherwise it sends through XMPP or the S2S client
        /// according to the event mode. Every outcome, including a thrown exception, comes back as
        /// an SdkResult.
        /// </summary>
        public async Task<SdkResult<bool>> SetPresenceLevelAsync(Presence presence, int priority = 5)
        {
            // With no event channel there is nothing to send the presence through.
            if (application.Restrictions.EventMode == SdkEventMode.NONE)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.EVENT_MODE_NOT_USED, "SetPresenceLevelAsync"));
            }

            // Priority is clamped into 0..5, so 9 becomes 5 and -2 becomes 0. Only the XMPP path
            // uses it.
            if (priority > 5)
            {
                priority = 5;
            }
            else if (priority < 0)
            {
                priority = 0;
            }

            string presenceLevel = presence.PresenceLevel;
            string presenceDetails = presence.PresenceDetails;
            // Only busy and dnd are checked. Busy needs audio, video or sharing, while dnd accepts
            // no details, presentation or teams. Any other level passes unchecked with whatever
            // details it carries.
            switch (presenceLevel)
            {
                case "busy":
                    if (!(presenceDetails == "audio") && !(presenceDetails == "video") && !(presenceDetails == "sharing"))
                    {
                        return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "presenceLevel - Busy + [Audio or Video or Sharing]", "SetPresenceLevelAsync"));
                    }

                    break;
                case "dnd":
                    if (!string.IsNullOrEmpty(presenceDetails) && !(presenceDetails == "presentation") && !(presenceDetails == "teams"))
                    {
                        return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "presenceLevel -  Dnd or Dnd + [Presentation or Teams]", "SetPresenceLevelAsync"));
                    }

                    break;
            }

            // GetPresence reads the cached presence of this client's resource. When that is
            // already equal, the method reports success without any network call.
            Presence previousPresence = GetPresence();
            if (PresencesAreEquals(previousPresence, presence))
            {
                log.LogInformation("[SetPresenceLevelAsync] Don't set presence level - it's equal to previous one:[{Presence}]", previousPresence);
                return new SdkResult<bool>(result: true);
            }

            try
            {
                // The XMPP client answers with a bool, turned here into success or
                // OPERATION_FAILED, while the S2S client's own result is returned unchanged. The
                // level goes out lower-cased.
                return application.Restrictions.EventMode switch
                {
                    SdkEventMode.XMPP => await xmpp.SetPresenceLevelAsync(presenceLevel.ToLower(), presenceDetails, priority) ? new SdkResult<bool>(result: true) : new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "Cannot set presence level", "SetPresenceLevelAsync")),
                    _ => await s2sClient.SetPresenceLevelAsync(presenceLevel.ToLower(), presenceDetails),
                };
            }
            catch (Exception e)
            {
                // An exception from either client becomes a failed result instead of propagating
                // to the caller.
                return new SdkResult<bool>(e);
            }
        }

        /// <summary>
        /// Chooses the busy details from the medias bit mask, as tested by Util. Sharing wins over
        /// video and video over audio, so a mask with both sharing and video reports sharing, and a
        /// mask with neither reports audio.
        /// </summary>
        public async Task<SdkResult<bool>> SetBusyPresenceAccordingMediasAsync(int medias)
        {
            string presenceDetails;
            if (Util.MediasWithSharing(medias))
            {
                presenceDetails = "sharing";
            }
            else if (Util.MediasWithVideo(medias))
            {
                presenceDetails = "video";
            }
            else
            {
                presenceDetails = "audio";
            }

            Presence presence = CreatePresence("busy", presenceDetails);
            // All three details pass the busy check in SetPresenceLevelAsync. The event-mode
            // check, the equality shortcut and the send itself still apply.
            return await SetPresenceLevelAsync(presence);
        }

        /// <summary>
        /// Re-applies the presence captured by SavePresenceForRollback through the normal
        /// validation and send path.
        /// </summary>
        public async Task<SdkResult<bool>> RollbackPresenceSavedAsync()
        {
            if (presenceForRollback != null)
            {
                SdkResult<bool> sdkResult = await SetPresenceLevelAsync(presenceForRollback);
                // The saved copy is cleared only on success, so a failed rollback can be retried
                // with the same presence.
                if (sdkResult.Success)
                {
                    log.LogDebug("[RollbackPresence] use rollback presence:[{Presence}]", Util.SerializePresence(presenceForRollback, "full"));
                    presenceForRollback = null;
                }

                return sdkResult;
            }

            // Also the result when SavePresenceForRollback found no own presence and stored null.
            return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "No presence previously saved", "SendMessage"));
        }

        public Presence GetPresenceSavedForRollback()
        {
            return presenceForRollback;
        }

        /// <summary>
        /// Captures a copy of this client's own presence, so later cache updates can't change it.
        /// It stores null when no own presence is cached, which makes a later rollback report
        /// failure.
        /// </summary>
        public void SavePresenceForRollback()
        {
            Presence presence = GetPresence();
            if (presence != null)
            {
                presenceForRollback = new Presence(presence);
            }
            else
            {
                presenceForRollback = null;
            }

            log.LogDebug("[SavePresenceForRollback] presence:[{Presence}]", Util.SerializePresence(presenceForRollback, "full"));
        }

        /// <summary>
        /// Drops every per-resource presence of the signed-in user; the aggregated entry stays in
        /// its own dictionary.
        /// </summary>
        internal void RemovePresencesFromCurrentContact()
        {
            lock (presencesByBasicJidNode)
            {
                string basicNodeJid = Util.GetBasicNodeJid(currentContactJid);
                presencesByBasicJidNode.Remove(basicNodeJid);
            }
        }

        /// <summary>
        /// Returns copies of the cached per-resource presences for a contact given by any JID form,
        /// skipping null entries. When nothing is cached, or every resource is a specific one, it
        /// adds the synthetic default presence. The result is never null, but it can be empty for
        /// an unknown contact. Example: a roster contact with only "calendar" cached yields
        /// "calendar" plus an offline "_default_resource_" entry.
        /// </summary>
        internal Dictionary<string, Presence> GetPresencesList(string contactJid)
        {
            Dictionary<string, Presence> dictionary = null;
            lock (presencesByBasicJidNode)
            {
                string basicNodeJid = Util.GetBasicNodeJid(contactJid);
                if (presencesByBasicJidNode.TryGetValue(basicNodeJid, out var value) && value != null)
                {
                    dictionary = new Dictionary<string, Presence>();
                    // Keys are copied to an array first, so the loop walks a fixed snapshot of the
                    // inner dictionary.
                    string[] array = value.Keys.ToArray();
                    foreach (string key in array)
                    {
                        Presence presence = value[key];
                        if (presence != null)
                        {
                            dictionary.Add(key, new Presence(presence));
                        }
                    }
                }
            }

            // PresencesWithOnlySpecificResources treats a null dictionary as true, so a contact
            // with no cache entry also takes this branch.
            if (PresencesWithOnlySpecificResources(dictionary))
            {
                if (dictionary == null)
                {
                    dictionary = new Dictionary<string, Presence>();
                }

                // Null when the contact is not cached. Nothing is added then, and an empty
                // dictionary is returned.
                Presence unavailableOrOfflinePresence = GetUnavailableOrOfflinePresence(contactJid);
                if (unavailableOrOfflinePresence != null)
                {
                    dictionary.Add("_default_resource_", unavailableOrOfflinePresence);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Without a peer, lists the signed-in user's presences; otherwise it lists the peer's
        /// presences, found by its JID.
        /// </summary>
        public Dictionary<string, Presence> GetPresencesList(Peer peer = null)
        {
            if (peer == null)
            {
                return GetPresencesList(currentContactJid);
            }

            return GetPresencesList(peer.Jid);
        }

        /// <summary>
        /// Asks the server instead of the cache. The user's own entry is requested as "me" rather
        /// than by id.
        /// </summary>
        public async Task<SdkResult<Dictionary<string, Presence>>> GetPresencesListAsync(Peer peer = null)
        {
            if (peer == null || peer.Jid == currentContactJid)
            {
                return await administration.GetPresencesFromUserAsync("me", currentContactJid);
            }

            return await administration.GetPresencesFromUserAsync(peer.Id, peer.Jid);
        }

        /// <summary>
        /// Takes the entry for this client's own resource from the user's presence list and returns
        /// a further copy. The result is null when that resource has no presence yet.
        /// </summary>
        public Presence GetPresence()
        {
            Dictionary<string, Presence> presencesList = GetPresencesList();
            if (presencesList != null && presencesList.Count > 0 && presencesList.TryGetValue(application.GetResource(), out var value) && value != null)
            {
                return new Presence(value);
            }

            return null;
        }

        /// <summary>
        /// Returns a copy of the cached aggregated presence, removing a cached null on the way.
        /// Without a usable entry it falls back to the synthetic offline or unavailable presence,
        /// which is null for a contact not in the cache.
        /// </summary>
        internal Presence GetAggregatedPresenceFromContactJid(string jid)
        {
            if (string.IsNullOrEmpty(jid))
            {
                return null;
            }

            Presence presence = null;
            lock (lockAggregatePresence)
            {
                string basicNodeJid = Util.GetBasicNodeJid(jid);
                if (aggregatedPresenceByBasicJidNode.TryGetValue(basicNodeJid, out presence))
                {
                    if (presence != null)
                    {
                        presence = new Presence(aggregatedPresenceByBasicJidNode[basicNodeJid]);
                    }
                    else
                    {
                        aggregatedPresenceByBasicJidNode.Remove(basicNodeJid);
                    }
                }
            }

            if (presence == null)
            {
                presence = GetUnavailableOrOfflinePresence(jid);
            }

            return presence;
        }

        internal Presence GetUnavailableOrOfflinePresence(Contact contact)
        {
            if (contact != null)
            {
                if (contact.InRoster)
                {
                    return new Presence(contact.Peer.Jid == currentContactJid, contact, contact.Peer.Jid, "_default_resource_", apply: true, DateTime.UtcNow.AddYears(-1), "offline", "");
                }

                return new Presence(contact.Peer.Jid == currentContactJid, contact, contact.Peer.Jid, "_default_resource_", apply: true, DateTime.UtcNow, "unavailable", "");
            }

            return null;
        }

        /// <summary>
        /// Resolves the contact from the cache only, so an unknown JID yields null.
        /// </summary>
        internal Presence GetUnavailableOrOfflinePresence(string jid)
        {
            return GetUnavailableOrOfflinePresence(GetContactByJid(jid));
        }

        /// <summary>
        /// Aggregated presence of the peer, or of the signed-in user when no peer is given.
        /// </summary>
        public Presence GetAggregatedPresence(Peer peer = null)
        {
            if (peer == null)
            {
                return GetAggregatedPresenceFromContactJid(currentContactJid);
            }

            return GetAggregatedPresenceFromContactJid(peer.Jid);
        }

        /// <summary>
        /// Runs the aggregation rules on a dictionary supplied by the caller, without touching any
        /// cache.
        /// </summary>
        public Presence GetAggregatedPresence(Dictionary<string, Presence> presences)
        {
            return GetAggregatedPresenceFromDifferentResources(presences);
        }

        /// <summary>
        /// Copies the dictionary but not the presences; the Presence objects inside are the cached
        /// copies.
        /// </summary>
        public Dictionary<string, Presence> GetAllAggregatedPresences()
        {
            return new Dictionary<string, Presence>(aggregatedPresenceByBasicJidNode);
        }

        /// <summary>
        /// Only the outer dictionary is copied. The inner per-resource dictionaries are the live
        /// cached ones.
        /// </summary>
        public Dictionary<string, Dictionary<string, Presence>> GetAllPresences()
        {
            return new Dictionary<string, Dictionary<string, Presence>>(presencesByBasicJidNode);
        }

        /// <summary>
        /// Shallow copy of the user's cached contact, or null before the user has been cached.
        /// </summary>
        public Contact GetCurrentContact()
        {
            return GetContactById(currentContactId)?.ShallowCopy();
        }

        internal string GetCurrentContactId()
        {
            return currentContactId;
        }

        internal string GetCurrentContactJid()
        {
            return currentContactJid;
        }

        /// <summary>
        /// Checks the capability and that the contact is the user's own, then sends it as JSON with
        /// PUT. It then fetches the user again through GetContactByIdAsync, so both the returned
        /// value and the cache reflect what the server stored. That re-fetch also refreshes roles
        /// and capabilities.
        /// </summary>
        public async Task<SdkResult<Contact>> UpdateCurrentContactAsync(Contact contact)
        {
            if (!application.IsCapabilityAvailable("UserNameUpdate"))
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.CAPABILITY_NOT_ALLOWED, "UserNameUpdate", "UpdateCurrentContactAsync"));
            }

            if (contact == null || contact.Peer == null)
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contact or contact.Peer is null", "UpdateCurrentContactAsync"));
            }

            // Only the signed-in user's own record may be updated here, matched by id.
            if (contact.Peer.Id != currentContactId)
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contact object is not related to the current contact", "UpdateCurrentContactAsync"));
            }

            string json = Contact.ToJson(contact);
            // Contact.ToJson returns null when it can't serialise the contact.
            if (json == null)
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_OBJECT_TO_JSON, "Contact", "UpdateCurrentContactAsync"));
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/" + currentContactId, "PUT", json);
            if (!sdkResult.Success)
            {
                // The REST failure is passed on as it is.
                return new SdkResult<Contact>(sdkResult.Result);
            }

            return await GetContactByIdAsync(currentContactId);
        }

        internal string GetCurrentCompanyId()
        {
            return currentCompanyId;
        }

        public Company GetCompany()
        {
            return currentCompany;
        }

        /// <summary>
        /// Fetches the user's own company again; on success currentCompany is replaced.
        /// </summary>
        public async Task<SdkResult<Company>> GetCompanyAsync()
        {
            return await GetCurrentCompanyInternalAsync(usedInInitializationProcess: false);
        }

        /// <summary>
        /// Fails with INVALID_PARAMETER until SetCurrentCompanyId has been called with a non-empty
        /// id.
        /// </summary>
        internal async Task<SdkResult<Company>> GetCurrentCompanyInternalAsync(bool usedInInitializationProcess)
        {
            if (!string.IsNullOrEmpty(currentCompanyId))
            {
                return await GetCompanyInternalAsync(usedInInitializationProcess, currentCompanyId);
            }

            return new SdkResult<Company>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "currentCompanyId", "GetCurrentCompanyInternal"));
        }

        /// <summary>
        /// Fetches one company in full format. During initialization the REST helper gets
        /// interruptIfNoConnexion false, and at any other time it gets true.
        /// </summary>
        internal async Task<SdkResult<Company>> GetCompanyInternalAsync(bool usedInInitializationProcess, string companyId)
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/companies/" + companyId, "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "format", "full" }
            }, interruptIfNoConnexion: !usedInInitializationProcess);
            if (!sdkResult.Success)
            {
                return new SdkResult<Company>(sdkResult.Result);
            }

            Company company = Company.FromJson(sdkResult.Data, "data");
            if (company == null)
            {
                return new SdkResult<Company>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CompanyData", "GetCompanyInternal"));
            }

            // Only the user's own company is cached and drives Restrictions.IsMonitorable.
            // Fetching any other company returns it without touching either.
            if (company.Id == currentCompanyId)
            {
                currentCompany = company;
                if (currentCompany.IsMonitorable)
                {
                    application.Restrictions.IsMonitorable = true;
                    log.LogInformation("The current user 'is Monitorable'");
                }
                else
                {
                    application.Restrictions.IsMonitorable = false;
                }
            }

            return new SdkResult<Company>(company);
        }

        /// <summary>
        /// Fetches any company by id. GetCompanyInternalAsync decides whether the cached company
        /// changes.
        /// </summary>
        public async Task<SdkResult<Company>> GetCompanyAsync(string companyId)
        {
            return await GetCompanyInternalAsync(usedInInitializationProcess: false, companyId);
        }

        /// <summary>
        /// Searches by tag with the standard user search only, so the phonebook, O365 and directory
        /// lists come back empty. The term needs at least 2 characters, and the result count is
        /// capped at 20, so 50 becomes 20.
        /// </summary>
        public async Task<SdkResult<SearchContactsResult>> SearchContactsByTagAsync(string value, int nbMaxResults, string companyId = "")
        {
            if (value == null || value.Length < 2)
            {
                return new SdkResult<SearchContactsResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "'value' parameter must contain at least 2 caracters", "SearchContactsByTagAsync"));
            }

            log.LogDebug("[SearchContactsByTag] - START");
            List<Contact> contacts = new List<Contact>();
            List<Phonebook> phonebooks = new List<Phonebook>();
            List<O365AdContact> o365AdContacts = new List<O365AdContact>();
            List<DirectoryContact> directoryContacts = new List<DirectoryContact>();
            if (nbMaxResults > 20)
            {
                nbMaxResults = 20;
            }

            Task[] tasks = new Task[1]
            {
                Task.Run(async delegate
                {
                    SdkResult<List<Contact>> sdkResult = await StandardSearchContactsByTagAsync(value, nbMaxResults, companyId);
                    // A failed search leaves the list empty instead of failing the call. Only an
                    // exception from the task makes the whole result fail.
                    if (sdkResult.Success)
                    {
                        contacts = sdkResult.Data;
                        log.LogDebug("[SearchContactsByTag] - Std search - nb Found:[{Count}]", contacts.Count);
                    }
                })
            };
            try
            {
                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                return new SdkResult<SearchContactsResult>(e);
            }

            log.LogDebug("[SearchContactsByTag] - END");
            return new SdkResult<SearchContactsResult>(new SearchContactsResult(contacts, phonebooks, o365AdContacts, directoryContacts));
        }

        /// <summary>
        /// Runs five tasks in parallel: users in the company, users outside it, phonebooks, O365
        /// and directory entries. Each task writes only its own list, and the lists are returned
        /// together. The term needs 2 characters, and the per-source limit is capped at 20.
        /// </summary>
        public async Task<SdkResult<SearchContactsResult>> SearchContactsByDisplayNameAsync(string value, int nbMaxResults, string companyId = "")
        {
            if (value == null || value.Length < 2)
            {
                return new SdkResult<SearchContactsResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "'value' parameter must contain at least 2 caracters", "SearchContactsByDisplayNameAsync"));
            }

            log.LogDebug("[SearchContactsByDisplayName] - START");
            List<Contact> contactsIncludeCompany = new List<Contact>();
            List<Contact> contactsExcludeCompany = new List<Contact>();
            List<Phonebook> phonebooks = new List<Phonebook>();
            List<O365AdContact> o365AdContacts = new List<O365AdContact>();
            List<DirectoryContact> directoryContacts = new List<DirectoryContact>();
            if (nbMaxResults > 20)
            {
                nbMaxResults = 20;
            }

            // Without an explicit company, the user's own company scopes the standard search.
            string userCompanyId = ((!string.IsNullOrWhiteSpace(companyId)) ? companyId : currentCompanyId);
            Task[] tasks = new Task[5]
            {
                Task.Run(async delegate
                {
                    SdkResult<List<Contact>> sdkResult = await StandardSearchContactsByDisplayNameAsync(value, nbMaxResults, userCompanyId, excludeCompany: false);
                    if (sdkResult.Success)
                    {
                        contactsIncludeCompany = sdkResult.Data;
                        log.LogDebug("[SearchContactsByDisplayName] - Std search - IncludeCompanyId:[{CompanyId}] - nb Found:[{Count}]", userCompanyId, contactsIncludeCompany.Count);
                    }
                }),
                Task.Run(async delegate
                {
                    // The outside-company search runs only when the caller gave no company.
                    // Example: with companyId empty and a limit of 20, up to 20 own-company users
                    // and up to 20 other users come back, so the merged list holds up to 40.
                    if (string.IsNullOrEmpty(companyId))
                    {
                        SdkResult<List<Contact>> sdkResult2 = await StandardSearchContactsByDisplayNameAsync(value, nbMaxResults, userCompanyId, excludeCompany: true);
                        if (sdkResult2.Success)
                        {
                            contactsExcludeCompany = sdkResult2.Data;
                            log.LogDebug("[SearchContactsByDisplayName] - Std search - ExcludeCompanyId:[{CompanyId}] - nb Found:[{Count}]", userCompanyId, contactsExcludeCompany.Count);
                        }
                    }
                }),
                Task.Run(async delegate
                {
                    SdkResult<List<Phonebook>> sdkResult3 = await PhonebookSearchContactsByDisplayNameAsync(value, nbMaxResults);
                    if (sdkResult3.Success)
                    {
                        phonebooks = sdkResult3.Data;
                        log.LogDebug("[SearchContactsByDisplayName] - Phonebook search - nb Found:[{Count}]", phonebooks.Count);
                    }
                }),
                Task.Run(async delegate
                {
                    // The O365 and directory searches receive the caller's companyId, not the
                    // defaulted one. With none given, they are sent without a company.
                    SdkResult<List<O365AdContact>> sdkResult4 = await Office365SearchContactsByDisplayNameAsync(value, nbMaxResults, companyId);
                    if (sdkResult4.Success)
                    {
                        o365AdContacts = sdkResult4.Data;
                        log.LogDebug("[SearchContactsByDisplayName] - O365 AD search - nb Found:[{Count}]", o365AdContacts.Count);
                    }
                }),
                Task.Run(async delegate
                {
                    SdkResult<List<DirectoryContact>> sdkResult5 = await DirectoySearchContactsByDisplayNameAsync(value, nbMaxResults, companyId);
                    if (sdkResult5.Success)
                    {
                        directoryContacts = sdkResult5.Data;
                        log.LogDebug("[SearchContactsByDisplayName] - Directory - nb Found:[{Count}]", directoryContacts.Count);
                    }
                })
            };
            try
            {
                // A failed search only leaves its own list empty, while an exception from any task
                // fails the whole result.
                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                return new SdkResult<SearchContactsResult>(e);
            }

            // Own-company users come first and the other users follow, each part keeping its own
            // sort order. The merged list is not sorted again.
            List<Contact> list = contactsIncludeCompany;
            if (contactsExcludeCompany?.Count > 0)
            {
                if (list == null)
                {
                    list = contactsExcludeCompany;
                }
                else
                {
                    list.AddRange(contactsExcludeCompany);
                }
            }

            return new SdkResult<SearchContactsResult>(new SearchContactsResult(list, phonebooks, o365AdContacts, directoryContacts));
        }

        /// <summary>
        /// Searches a phone number across the standard user search, phonebooks, O365 and directory
        /// in parallel. The number needs at least 3 characters, and no result cap is applied here.
        /// </summary>
        public async Task<SdkResult<SearchContactsResult>> SearchContactByPhoneNumberAsync(string value, string companyId = "")
        {
            if (value == null || value.Length < 3)
            {
                return new SdkResult<SearchContactsResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "'value' parameter must contain at least 3 caracters", "SearchContactByPhoneNumberAsync"));
            }

            log.LogDebug("[SearchContactByPhoneNumber] - START");
            List<Contact> contacts = new List<Contact>();
            List<Phonebook> phonebooks = new List<Phonebook>();
            List<O365AdContact> o365AdContacts = new List<O365AdContact>();
            List<DirectoryContact> directoryContacts = new List<DirectoryContact>();
            Task[] tasks = new Task[4]
            {
                Task.Run(async delegate
                {
                    SdkResult<Contact> sdkResult = await StandardSearchContactByPhoneNumberAsync(value);
                    if (sdkResult.Success)
                    {
                        Contact data = sdkResult.Data;
                        if (data != null)
                        {
                            // The standard search yields at most one user. A 404 comes back as a
                            // null contact and leaves the list empty.
                            contacts.Add(data);
                        }

                        log.LogDebug("[SearchContactByPhoneNumber] - Std search - nb Found:[{Count}]", contacts.Count);
                    }
                }),
                Task.Run(async delegate
                {
                    SdkResult<List<Phonebook>> sdkResult2 = await PhonebookSearchContactsByPhoneNumberAsync(value);
                    if (sdkResult2.Success)
                    {
                        phonebooks = sdkResult2.Data;
                        log.LogDebug("[SearchContactByPhoneNumber] - Phonebook search - nb Found:[{Count}]", phonebooks.Count);
                    }
                }),
                Task.Run(async delegate
                {
                    SdkResult<List<O365AdContact>> sdkResult3 = await Office365SearchContactsByPhoneNumberAsync(value, companyId);
                    if (sdkResult3.Success)
                    {
                        o365AdContacts = sdkResult3.Data;
                        log.LogDebug("[SearchContactByPhoneNumber] - O365 AD search - nb Found:[{Count}]", o365AdContacts.Count);
                    }
                }),
                Task.Run(async delegate
                {
                    SdkResult<List<DirectoryContact>> sdkResult4 = await DirectoySearchContactsByPhoneNumberAsync(value, companyId);
                    if (sdkResult4.Success)
                    {
                        directoryContacts = sdkResult4.Data;
                        log.LogDebug("[SearchContactByPhoneNumber] - Directory search - nb Found:[{Count}]", directoryContacts.Count);
                    }
                })
            };
            try
            {
                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                return new SdkResult<SearchContactsResult>(e);
            }

            return new SdkResult<SearchContactsResult>(new SearchContactsResult(contacts, phonebooks, o365AdContacts, directoryContacts));
        }

        /// <summary>
        /// Looks up between 1 and 1000 login emails with the standard search only; the other three
        /// lists stay empty.
        /// </summary>
        public async Task<SdkResult<SearchContactsResult>> SearchContactByEmailsAsync(List<string> emails)
        {
            if (emails == null || emails.Count == 0)
            {
                return new SdkResult<SearchContactsResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "emails", "SearchContactByEmailsAsync"));
            }

            if (emails != null && emails.Count > 1000)
            {
                return new SdkResult<SearchContactsResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "emails must contains a maximum of 1000 elements", "SearchContactByEmailsAsync"));
            }

            log.LogDebug("[SearchContactByEmails] - START");
            List<Contact> contacts = new List<Contact>();
            List<Phonebook> phonebooks = new List<Phonebook>();
            List<O365AdContact> o365AdContacts = new List<O365AdContact>();
            List<DirectoryContact> directoryContacts = new List<DirectoryContact>();
            Task[] tasks = new Task[1]
            {
                Task.Run(async delegate
                {
                    SdkResult<List<Contact>> sdkResult = await StandardSearchContactsByEmailsAsync(emails);
                    if (sdkResult.Success)
                    {
                        contacts = sdkResult.Data;
                        log.LogDebug("[SearchContactByEmails] - Std search - nb Found:[{Count}]", contacts.Count);
                    }
                })
            };
            try
            {
                await Task.WhenAll(tasks);
            }
            catch (Exception e)
            {
                return new SdkResult<SearchContactsResult>(e);
            }

            return new SdkResult<SearchContactsResult>(new SearchContactsResult(contacts, phonebooks, o365AdContacts, directoryContacts));
        }

        /// <summary>
        /// Returns a new list. It holds every cached contact when inRoster is null, and otherwise
        /// only those whose InRoster equals the given value.
        /// </summary>
        public List<Contact> GetAllContacts(bool? inRoster = default)
        {
            if (!inRoster.HasValue)
            {
                return contactsListSorted.ToList();
            }

            return contactsListSorted.Where((Contact contact) => contact.InRoster == inRoster).ToList();
        }

        public List<Contact> GetAllContactsInRoster()
        {
            return GetAllContacts(true);
        }

        /// <summary>
        /// Pages the roster from the server into the cache, then returns the cached roster
        /// contacts.
        /// </summary>
        public async Task<SdkResult<List<Contact>>> GetAllContactsInRosterAsync()
        {
            return await GetRosterContactsFromServerAsync(usedInInitializationProcess: false);
        }

        /// <summary>
        /// Deletes the contact from the user's network by id, clears its presences, and re-adds it
        /// to the cache without the roster flag. For a roster contact this flips InRoster to false,
        /// so AddContactToCache raises RosterContactsRemoved and publishes a synthetic unavailable
        /// aggregated presence.
        /// </summary>
        public async Task<SdkResult<bool>> RemoveContactFromRosterAsync(Peer peer)
        {
            if (peer == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contact", "RemoveFromRosterAsync"));
            }

            // The cached contact supplies the id, so a peer given only by JID still works. A peer
            // that isn't cached fails before any request is made.
            Contact internalContact = GetContactByJid(peer.Jid);
            if (internalContact == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.OPERATION_FAILED, "No contact found internally", "RemoveFromRosterAsync"));
            }

            SdkResult<bool> sdkResult = await Util.RestRequestAsBooleanAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/networks/" + internalContact.Peer.Id, "DELETE");
            if (sdkResult.Success)
            {
                lock (lockAggregatePresence)
                {
                    string basicNodeJid = Util.GetBasicNodeJid(internalContact.Peer.Jid);
                    aggregatedPresenceByBasicJidNode.Remove(basicNodeJid);
                    presencesByBasicJidNode.Remove(basicNodeJid);
                }

                AddContactToCache(internalContact);
            }

            return sdkResult;
        }

        /// <summary>
        /// Builds the name from the first, last and nick names through the comparers, so it follows
        /// the current display-name order. A null contact gives an empty string.
        /// </summary>
        public string GetContactDisplayName(Contact contact)
        {
            if (contact == null)
            {
                return string.Empty;
            }

            return comparers.GetDisplayName(contact.FirstName, contact.LastName, contact.NickName);
        }

        /// <summary>
        /// Builds initials from the same three fields; a null contact gives null.
        /// </summary>
        public string GetContactInitials(Contact contact)
        {
            if (contact == null)
            {
                return null;
            }

            return comparers.GetInitials(contact.FirstName, contact.LastName, contact.NickName);
        }

        /// <summary>
        /// For a user, returns the cached contact's computed name, found by id when present and by
        /// JID otherwise, or else the peer's own DisplayName unformatted. A bot gets the cached
        /// bot's name, and any other peer type gets its name through NameFormat. A null peer gives
        /// an empty string.
        /// </summary>
        public string GetPeerDisplayName(Peer peer)
        {
            if (peer != null)
            {
                if (peer.Type == "user")
                {
                    Contact contact = (!string.IsNullOrEmpty(peer.Id) ? GetContactById(peer.Id) : GetContactByJid(peer.Jid));
                    if (contact != null)
                    {
                        return GetContactDisplayName(contact);
                    }

                    return peer.DisplayName;
                }

                if (peer.Type == "bot")
                {
                    Bot bot = (!string.IsNullOrEmpty(peer.Id) ? GetBotByBotId(peer.Id) : GetBotByBotJid(peer.Jid));
                    if (bot != null)
                    {
                        return comparers.NameFormat(bot.Peer.DisplayName);
                    }
                }

                return comparers.NameFormat(peer.DisplayName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Only users get initials. With an id, the cached contact decides, so an uncached id gives
        /// null without trying the JID. With only a JID, the cached contact is used if found;
        /// otherwise initials are built from the peer's display name passed as the nickname.
        /// </summary>
        public string GetPeerInitials(Peer peer)
        {
            if (peer != null)
            {
                if (peer.Type != "user")
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(peer.Id))
                {
                    return GetContactInitials(GetContactById(peer.Id));
                }

                Contact contact = GetContactByJid(peer.Jid);
                if (contact != null)
                {
                    return GetContactInitials(contact);
                }

                return comparers.GetInitials("", "", peer.DisplayName);
            }

            return null;
        }

        /// <summary>
        /// Cache-only lookup, by id first and then by JID. It returns null for non-user peers or
        /// when neither lookup finds a contact.
        /// </summary>
        public Contact GetContact(Peer peer)
        {
            if (peer != null)
            {
                if (peer.Type != "user")
                {
                    return null;
                }

                Contact contactById = GetContactById(peer.Id);
                if (contactById != null)
                {
                    return contactById;
                }

                return GetContactByJid(peer.Jid);
            }

            return null;
        }

        /// <summary>
        /// Same order as GetContact, but each step may block the calling thread on a server fetch
        /// when the cache misses.
        /// </summary>
        public Contact GetContactSync(Peer peer)
        {
            if (peer != null)
            {
                if (peer.Type != "user")
                {
                    return null;
                }

                Contact contactByIdSync = GetContactByIdSync(peer.Id);
                if (contactByIdSync != null)
                {
                    return contactByIdSync;
                }

                return GetContactByJidSync(peer.Jid);
            }

            return null;
        }

        /// <summary>
        /// Linear search under lockContact. It returns the cached instance itself, so changes to it
        /// change the cache.
        /// </summary>
        public Contact GetContactById(string contactId)
        {
            if (contactId != null)
            {
                lock (lockContact)
                {
                    return contactsListSorted.Find((Contact c) => c.Peer.Id == contactId);
                }
            }

            return null;
        }

        public async Task<SdkResult<Contact>> GetContactByIdAsync(string contactId)
        {
            return await GetContactByIdInternalAsync(usedInInitializationProcess: false, contactId);
        }

        /// <summary>
        /// Tries the cache, then makes a blocking server fetch, which caches the contact outside
        /// the roster unless it is the user's own. ConfigureAwait(false) means the awaited
        /// continuation doesn't need the blocked caller's synchronisation context.
        /// </summary>
        public Contact GetContactByIdSync(string contactId)
        {
            if (string.IsNullOrEmpty(contactId))
            {
                return null;
            }

            Contact contact = GetContactById(contactId);
            if (contact == null)
            {
                SdkResult<Contact> sdkResult = AsyncHelper.RunSync(async () => await GetContactByIdAsync(contactId).ConfigureAwait(continueOnCapturedContext: false));
                if (sdkResult.Success)
                {
                    contact = sdkResult.Data;
                }
            }

            return contact;
        }

        /// <summary>
        /// Non-blocking form of GetContactByIdSync: the cached contact if any, else the fetched
        /// one, else null on failure.
        /// </summary>
        public async Task<Contact> GetContactByIdInCacheFirstAsync(string contactId)
        {
            if (string.IsNullOrEmpty(contactId))
            {
                return null;
            }

            Contact contact = GetContactById(contactId);
            if (contact == null)
            {
                SdkResult<Contact> sdkResult = await GetContactByIdAsync(contactId);
                if (sdkResult.Success)
                {
                    contact = sdkResult.Data;
                }
            }

            return contact;
        }

        /// <summary>
        /// Returns the cached contacts whose id is in the list, in cache sort order; ids that
        /// aren't cached are simply absent. A null or empty list gives an empty list.
        /// </summary>
        public List<Contact> GetContactsByIdList(List<string> contactIdList)
        {
            if (contactIdList?.Count > 0)
            {
                lock (lockContact)
                {
                    return contactsListSorted.Where((Contact c) => contactIdList.Contains(c.Peer.Id)).ToList();
                }
            }

            return new List<Contact>();
        }

        /// <summary>
        /// Returns the ids from the list that no cached contact has. Except also removes
        /// duplicates, so ["a","b","a"] with only "b" cached gives ["a"]. A null or empty list
        /// gives an empty list.
        /// </summary>
        public List<string> GetUnknownContactIdList(List<string> contactIdList)
        {
            List<string> list = null;
            if (contactIdList?.Count > 0)
            {
                lock (lockContact)
                {
                    return contactIdList.Except(contactsListSorted.Select((Contact contact) => contact.Peer.Id))?.ToList();
                }
            }

            return list ?? new List<string>();
        }

        /// <summary>
        /// JID form of GetUnknownContactIdList, compared against cached JIDs exactly as stored.
        /// Unlike that method, a null or empty input returns null.
        /// </summary>
        public List<string> GetUnknownContactJidList(List<string> contactJidList)
        {
            if (contactJidList?.Count > 0)
            {
                lock (lockContact)
                {
                    return contactJidList.Except(contactsListSorted.Select((Contact contact) => contact.Peer.Jid))?.ToList();
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches summary records for all the ids in one POST, caches each one and returns them
        /// sorted. Each goes through AddContactToCache with mustBeInRoster false, which sets
        /// InRoster to false even for a cached roster contact.
        /// </summary>
        public async Task<SdkResult<ContactsListData>> GetContactsByIdListAsync(List<string> contactIdList)
        {
            if (contactIdList == null || contactIdList.Count == 0)
            {
                return new SdkResult<ContactsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contactIdList", "GetContactsByIdListAsync"));
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/ids", "POST", UtilJson.ToJson(new Dictionary<string, object>
            {
                {
                    "id",
                    contactIdList
                }
            }));
            if (sdkResult.Success)
            {
                ContactsListData contactsListData = ContactsListData.FromJson(formatFull: false, sdkResult.Data);
                if (contactsListData != null)
                {
                    foreach (Contact datum in contactsListData.Data)
                    {
                        AddContactToCache(datum);
                    }

                    contactsListData.Data.Sort(comparers.ContactComparer);
                    return new SdkResult<ContactsListData>(contactsListData);
                }

                return new SdkResult<ContactsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactsListData", "GetContactsByIdListAsync"));
            }

            return new SdkResult<ContactsListData>(sdkResult.Result);
        }

        /// <summary>
        /// Same flow as GetContactsByIdListAsync, with the JIDs sent under "jid_im".
        /// </summary>
        public async Task<SdkResult<ContactsListData>> GetContactsByJidListAsync(List<string> contactJidList)
        {
            if (contactJidList == null || contactJidList.Count == 0)
            {
                return new SdkResult<ContactsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contactJidList", "GetContactsByJidListAsync"));
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/jids", "POST", UtilJson.ToJson(new Dictionary<string, object>
            {
                {
                    "jid_im",
                    contactJidList
                }
            }));
            if (sdkResult.Success)
            {
                ContactsListData contactsListData = ContactsListData.FromJson(formatFull: false, sdkResult.Data);
                if (contactsListData != null)
                {
                    foreach (Contact datum in contactsListData.Data)
                    {
                        AddContactToCache(datum);
                    }

                    contactsListData.Data.Sort(comparers.ContactComparer);
                    return new SdkResult<ContactsListData>(contactsListData);
                }

                return new SdkResult<ContactsListData>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactsListData", "GetContactsByJidListAsync"));
            }

            return new SdkResult<ContactsListData>(sdkResult.Result);
        }

        /// <summary>
        /// Reduces any JID form to its basic node JID, so a JID with a resource finds the same
        /// contact, then resolves it through the id index. Blank input gives null.
        /// </summary>
        public Contact GetContactByJid(string jid)
        {
            if (!string.IsNullOrWhiteSpace(jid))
            {
                string basicNodeJid = Util.GetBasicNodeJid(jid);
                lock (lockContact)
                {
                    if (contactsListByBasicNodeJid.TryGetValue(basicNodeJid, out var contactId))
                    {
                        return contactsListSorted.Find((Contact c) => c.Peer.Id == contactId);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Server fetch that caches the result outside the roster, except for the roster flag rules
        /// inside AddContactToCache.
        /// </summary>
        public async Task<SdkResult<Contact>> GetContactByJidAsync(string jid)
        {
            return await GetContactByJidInternalAsync(usedInInitializationProcess: false, jid, false);
        }

        /// <summary>
        /// Tries the cache, then makes a blocking fetch. It returns null on empty input or when the
        /// fetch fails.
        /// </summary>
        public Contact GetContactByJidSync(string contactJid)
        {
            if (string.IsNullOrEmpty(contactJid))
            {
                return null;
            }

            Contact contactByJid = GetContactByJid(contactJid);
            if (contactByJid != null)
            {
                return contactByJid;
            }

            SdkResult<Contact> sdkResult = AsyncHelper.RunSync(async () => await GetContactByJidAsync(contactJid).ConfigureAwait(continueOnCapturedContext: false));
            if (sdkResult.Success)
            {
                return sdkResult.Data;
            }

            return null;
        }

        /// <summary>
        /// Non-blocking form of GetContactByJidSync with the same cache-first order.
        /// </summary>
        public async Task<Contact> GetContactByJidInCacheFirstAsync(string contactJid)
        {
            if (string.IsNullOrEmpty(contactJid))
            {
                return null;
            }

            Contact contact = GetContactByJid(contactJid);
            if (contact != null)
            {
                return contact;
            }

            SdkResult<Contact> sdkResult = await GetContactByJidAsync(contactJid);
            if (sdkResult.Success)
            {
                return sdkResult.Data;
            }

            return null;
        }

        /// <summary>
        /// Copies one capability from the user record into the application, with defaultValue
        /// handed to UtilJson.AsString for that property.
        /// </summary>
        private void UpdateEndUserCapability(JSONNode dataNode, string jsonName, string capability, string defaultValue)
        {
            string value = UtilJson.AsString(dataNode, jsonName, defaultValue);
            application.SetUserCapability(capability, value);
        }

        /// <summary>
        /// Sends the user's custom data under "customData" with PUT. A null dictionary sends an
        /// empty object, which is how DeleteCustomDataAsync clears it. The call requires the
        /// "Bubble" capability.
        /// </summary>
        public async Task<SdkResult<bool>> UpdateCustomDataAsync(Dictionary<string, object> customData)
        {
            if (!application.IsCapabilityAvailable("Bubble"))
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.CAPABILITY_NOT_ALLOWED, "Bubble", "UpdateCustomDataAsync"));
            }

            string json = ((customData == null) ? "{\"customData\":{}}" : ("{\"customData\":" + UtilJson.ToJson(customData) + "}"));
            return await Util.RestRequestAsBooleanAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/" + currentContactId, "PUT", json);
        }

        public async Task<SdkResult<bool>> DeleteCustomDataAsync()
        {
            return await UpdateCustomDataAsync(null);
        }

        /// <summary>
        /// Uploads avatar bytes for the signed-in user; the format is passed to the REST helper as
        /// given.
        /// </summary>
        public async Task<SdkResult<bool>> UpdateAvatarAsync(byte[] data, string format)
        {
            return await Util.RestRequestPostAvatarAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/" + currentContactId + "/avatar", "UpdateAvatarFromCurrentContact", data, format);
        }

        public async Task<SdkResult<bool>> DeleteAvatarAsync()
        {
            return await Util.RestRequestDeleteAvatarAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/" + currentContactId + "/avatar");
        }

        /// <summary>
        /// Downloads the avatar of the peer, or of the user when no peer is given, at the requested
        /// size, which defaults to 80.
        /// </summary>
        public async Task<SdkResult<byte[]>> GetAvatarAsync(Peer peer = null, int size = 80)
        {
            string contactId ;
            if (peer == null)
            {
                contactId = currentContactId;
            }
            else
            {
                contactId = peer.Id;
            }

            return await Util.RestRequestGetAvatarAsync(application.HttpClient, "api/avatar/" + contactId, size);
        }

        /// <summary>
        /// Null when the name is unknown or its stored value isn't a bool, as with "presence".
        /// </summary>
        public bool? GetUserSettingBooleanValue(string name)
        {
            if (userSettings.TryGetValue(name, out var value))
            {
                return value as bool?;
            }

            return null;
        }

        /// <summary>
        /// Null when the name is unknown or its value isn't a string. The four flag settings are
        /// stored as bool and so read as null here.
        /// </summary>
        public string GetUserSettingStringValue(string name)
        {
            if (userSettings.TryGetValue(name, out var value))
            {
                return value as string;
            }

            return null;
        }

        /// <summary>
        /// Shallow copy, so callers can't add or remove cached settings.
        /// </summary>
        public Dictionary<string, object> GetUserSettings()
        {
            return new Dictionary<string, object>(userSettings);
        }

        /// <summary>
        /// Accepts only a bool or a string, for a setting already cached with that type, and
        /// returns success at once when the value is unchanged. Otherwise it sends the value with
        /// PUT. After success the cache is updated through SetUserSetting with value.ToString(), so
        /// a bool true becomes "True", which SetUserSetting matches case-insensitively against
        /// "true".
        /// </summary>
        public async Task<SdkResult<bool>> UpdateUserSettingAsync(string name, object value)
        {
            bool boolValue;
            if (value is bool)
            {
                boolValue = (bool)value;
                // A setting never loaded from the server, or one stored as a string, is reported
                // as unknown.
                bool? previousBoolValue = GetUserSettingBooleanValue(name);
                if (!previousBoolValue.HasValue)
                {
                    return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, name + " is unknown", "UpdateUserSettingAsync"));
                }

                // An unchanged value succeeds without any request.
                bool? flag = previousBoolValue;
                bool flag2 = boolValue;
                if (flag.GetValueOrDefault() == flag2 && flag.HasValue)
                {
                    return new SdkResult<bool>(result: true);
                }
            }
            else
            {
                // Any other type, including null, is rejected.
                if (!(value is string text))
                {
                    return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "value must be a String or a Boolean", "UpdateUserSettingAsync"));
                }

                // A flag setting stored as bool reads as null here, so passing a string for it is
                // reported as unknown.
                string userSettingStringValue = GetUserSettingStringValue(name);
                if (userSettingStringValue == null)
                {
                    return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, name + " is unknown", "UpdateUserSettingAsync"));
                }

                if (userSettingStringValue == text)
                {
                    return new SdkResult<bool>(result: true);
                }
            }

            string apiUrl = "api/rainbow/enduser/v1.0/users/" + currentContactId + "/settings";
            string method = "PUT";
            string json = UtilJson.ToJson(new Dictionary<string, object>
            {
                { name, value }
            });
            SdkResult<bool> sdkResult = await Util.RestRequestAsBooleanAsync(application.HttpClient, apiUrl, method, json);
            if (sdkResult.Success)
            {
                // UserSettingsUpdated is raised only when the cached value really changes.
                SetUserSetting(name, value.ToString(), raiseEvent: true);
            }

            return sdkResult;
        }

        /// <summary>
        /// Writes one setting from its string form and returns whether it changed, plus the stored
        /// value. "presence" keeps the string. The four flags become bool by a case-insensitive
        /// comparison with "true", so "TRUE" gives true and "yes" gives false. Any other name
        /// changes nothing and returns (false, null).
        /// </summary>
        private (bool, object) SetUserSetting(string name, string value, bool raiseEvent)
        {
            bool result = false;
            object obj = null;
            bool flag = value.Equals("true", StringComparison.OrdinalIgnoreCase);
            switch (name)
            {
                case "presence":
                    if (GetUserSettingStringValue(name) != value)
                    {
                        result = true;
                        userSettings[name] = value;
                        obj = value;
                    }

                    break;
                case "displayNameOrderFirstNameFirst":
                case "ringingOnDnd":
                case "applyCalendarPresence":
                case "applyMsTeamsPresence":
                    {
                        bool? userSettingBooleanValue = GetUserSettingBooleanValue(name);
                        bool flag2 = flag;
                        if (!(userSettingBooleanValue.GetValueOrDefault() == flag2 && userSettingBooleanValue.HasValue))
                        {
                            result = true;
                            userSettings[name] = flag;
                            obj = flag;
                            // Mirrors the new name order into the comparers.
                            if (name == "displayNameOrderFirstNameFirst")
                            {
                                comparers.DisplayNameOrderFirstNameFirst = flag;
                            }
                        }

                        break;
                    }
            }

            if (result && raiseEvent)
            {
                Util.RaiseEvent(() => UserSettingsUpdated, application);
            }

            return (result, obj);
        }

        /// <summary>
        /// Applies a batch of settings with their individual events suppressed, then raises
        /// UserSettingsUpdated once if any of them changed.
        /// </summary>
        private bool SetUserSettings(List<(string, string)> values, bool raiseEvent)
        {
            bool result = false;
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (var value5 in values)
            {
                var (name, value) = value5;
                var tuple = SetUserSetting(name, value, raiseEvent: false);
                var (flag, value2) = tuple;
                if (flag)
                {
                    result = true;
                    dictionary.Add(name, value2);
                }
            }

            if (result && raiseEvent)
            {
                Util.RaiseEvent(() => UserSettingsUpdated, application);
            }

            return result;
        }

        /// <summary>
        /// Reads all of the user's settings and feeds every key under "data", as text, through
        /// SetUserSettings, which ignores names it doesn't handle. It returns the live settings
        /// dictionary, not a copy.
        /// </summary>
        internal async Task<SdkResult<Dictionary<string, object>>> GetUserSettingsAsync(bool usedInInitializationProcess)
        {
            string apiUrl = "api/rainbow/enduser/v1.0/users/" + currentContactId + "/settings";
            string method = "GET";
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, null, null, "application/json", null, interruptIfNoConnexion: !usedInInitializationProcess);
            if (sdkResult.Success)
            {
                try
                {
                    JSONNode jSONNode = JSON.Parse(sdkResult.Data);
                    if (jSONNode != null)
                    {
                        JSONNode jSONNode2 = jSONNode["data"];
                        if (jSONNode2 != null)
                        {
                            List<(string, string)> list = new List<(string, string)>();
                            foreach (string key in jSONNode2.Keys)
                            {
                                // Every value is taken in its text form, which SetUserSetting
                                // parses case-insensitively for the flags.
                                list.Add((key, jSONNode2[key].Value));
                            }

                            SetUserSettings(list, raiseEvent: true);
                            return new SdkResult<Dictionary<string, object>>(userSettings);
                        }
                    }

                    return new SdkResult<Dictionary<string, object>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "JSON", "GetUserSettings"));
                }
                catch (Exception e)
                {
                    return new SdkResult<Dictionary<string, object>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "JObject", "GetUserSettings", Util.SerializeException(e)));
                }
            }

            return new SdkResult<Dictionary<string, object>>(sdkResult.Result);
        }

        /// <summary>
        /// Returns the cached list itself, so callers see later changes.
        /// </summary>
        public List<SynchroProviderStatus> GetSynchroProviderStatusList()
        {
            return synchroProviderStatusList;
        }

        /// <summary>
        /// Applies one provider status. An empty type is ignored. An empty provider can only
        /// disable: every entry of that type is set to false and announced, even if already false,
        /// while an enabling call with no provider does nothing. A known pair changes, and is
        /// announced, only when its flag differs. An unknown pair is added and announced. Disabling
        /// calendar provider "office365" also disables presence provider "teams".
        /// </summary>
        private void SetSynchroProviderStatus(string type, string provider, bool enabled)
        {
            bool flag = false;
            if (string.IsNullOrEmpty(type))
            {
                return;
            }

            if (string.IsNullOrEmpty(provider))
            {
                if (enabled)
                {
                    return;
                }

                // Iterates over an array copy because the cascading call can add a "teams" entry
                // to the list during the loop.
                SynchroProviderStatus[] array = synchroProviderStatusList.ToArray();
                foreach (SynchroProviderStatus synchroProviderStatus in array)
                {
                    if (synchroProviderStatus.Type == type)
                    {
                        synchroProviderStatus.Enabled = false;
                        Util.RaiseEvent(() => SynchroProviderStatusUpdated, application, synchroProviderStatus);
                        if (synchroProviderStatus.Type == "calendar" && synchroProviderStatus.Provider == "office365")
                        {
                            SetSynchroProviderStatus("presence", "teams", enabled: false);
                        }
                    }
                }

                return;
            }

            // Example: ("calendar", "office365", false) on an enabled entry flips it and raises
            // the event. It then recurses with ("presence", "teams", false), which adds that pair
            // as disabled if it was missing.
            SynchroProviderStatus synchroProviderStatus2 = synchroProviderStatusList.Find((SynchroProviderStatus x) => x.Type == type && x.Provider == provider);
            if (synchroProviderStatus2 != null)
            {
                if (enabled != synchroProviderStatus2.Enabled)
                {
                    synchroProviderStatus2.Enabled = enabled;
                    flag = true;
                }
            }
            else
            {
                synchroProviderStatusList.Add(new SynchroProviderStatus(type, provider, enabled));
                flag = true;
            }

            if (flag)
            {
                // The event carries a new object holding the requested values, not the stored
                // entry.
                Util.RaiseEvent(() => SynchroProviderStatusUpdated, application, new SynchroProviderStatus(type, provider, enabled));
                if (type == "calendar" && provider == "office365" && !enabled)
                {
                    SetSynchroProviderStatus("presence", "teams", enabled: false);
                }
            }
        }

        /// <summary>
        /// Reads the TeamsPresenceState of a contact, or of the user when none is given. For the
        /// user's own state it also records the "presence"/"teams" provider status, which can raise
        /// SynchroProviderStatusUpdated.
        /// </summary>
        public async Task<SdkResult<TeamsPresenceState>> GetTeamsPresenceStateAsync(Contact contact = null)
        {
            string userId;
            if (contact == null)
            {
                userId = currentContactId;
            }
            else
            {
                if (string.IsNullOrEmpty(contact.Peer.Id))
                {
                    return new SdkResult<TeamsPresenceState>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contact.Id", "GetTeamsPresenceStateAsync"));
                }

                userId = contact.Peer.Id;
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/msteamspresence/v1.0", "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "userid", userId }
            });
            if (sdkResult.Success)
            {
                TeamsPresenceState teamsPresenceState = TeamsPresenceState.FromJson(sdkResult.Data);
                if (teamsPresenceState != null)
                {
                    if (userId == currentContactId)
                    {
                        SetSynchroProviderStatus("presence", "teams", teamsPresenceState.IsEnabled);
                    }

                    return new SdkResult<TeamsPresenceState>(teamsPresenceState);
                }

                return new SdkResult<TeamsPresenceState>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "TeamsPresenceState", "GetTeamsPresenceState"));
            }

            return new SdkResult<TeamsPresenceState>(sdkResult.Result);
        }

        /// <summary>
        /// Collects distinct non-empty contact ids, posts them in one request, and parses the entry
        /// the response holds under each id. Ids with no entry, or with one that doesn't parse, are
        /// left out of the result.
        /// </summary>
        public async Task<SdkResult<TeamsPresenceStatesResult>> GetTeamsPresenceStatesAsync(List<Contact> contacts)
        {
            if (contacts == null || contacts.Count == 0)
            {
                return new SdkResult<TeamsPresenceStatesResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contacts", "GetTeamsPresenceStatesAsync"));
            }

            string apiUrl = "api/rainbow/calendar/v1.0/states";
            string method = "POST";
            List<string> contactsId = new List<string>();
            foreach (Contact contact in contacts)
            {
                if (!string.IsNullOrEmpty(contact.Peer.Id) && !contactsId.Contains(contact.Peer.Id))
                {
                    contactsId.Add(contact.Peer.Id);
                }
            }

            string json = UtilJson.ToJson(new Dictionary<string, object>
            {
                { "users", contactsId }
            });
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, json, null, "application/json");
            if (sdkResult.Success)
            {
                TeamsPresenceStatesResult teamsPresenceStatesResult = new TeamsPresenceStatesResult
                {
                    TeamsPresenceStates = new Dictionary<string, TeamsPresenceState>()
                };
                JSONNode jSONNode = JSON.Parse(sdkResult.Data);
                if (jSONNode != null)
                {
                    foreach (string presenceId in contactsId)
                    {
                        if (jSONNode[presenceId] != null)
                        {
                            TeamsPresenceState teamsPresenceState = TeamsPresenceState.FromJson(jSONNode[presenceId]);
                            if (teamsPresenceState != null)
                            {
                                teamsPresenceStatesResult.TeamsPresenceStates.Add(presenceId, teamsPresenceState);
                            }
                        }
                    }

                    return new SdkResult<TeamsPresenceStatesResult>(teamsPresenceStatesResult);
                }

                return new SdkResult<TeamsPresenceStatesResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "TeamsPresenceState", "GetTeamsPresenceStatesAsync"));
            }

            return new SdkResult<TeamsPresenceStatesResult>(sdkResult.Result);
        }

        /// <summary>
        /// Registers a calendar of the given type and returns the "url" the response carries.
        /// redirect goes out as the string "true" or "false".
        /// </summary>
        public async Task<SdkResult<string>> RegisterCalendarAsync(string type, bool redirect, string redirectUrl)
        {
            string apiUrl = "api/rainbow/calendar/v1.0/register";
            string method = "POST";
            string json = UtilJson.ToJson(new Dictionary<string, object>
            {
                { "type", type },
                { "redirect", redirect ? "true" : "false" },
                { "callback", redirectUrl }
            });
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, json);
            if (sdkResult.Success)
            {
                try
                {
                    JSONNode jSONNode = JSON.Parse(sdkResult.Data);
                    if (jSONNode != null && jSONNode["url"] != null)
                    {
                        return new SdkResult<string>(jSONNode["url"].Value);
                    }

                    return new SdkResult<string>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "url property not found", "RegisterCalendarAsync"));
                }
                catch (Exception result)
                {
                    return new SdkResult<string>(result);
                }
            }

            return new SdkResult<string>(sdkResult.Result);
        }

        public async Task<SdkResult<bool>> UnregisterCalendarAsync()
        {
            string apiUrl = "api/rainbow/calendar/v1.0";
            string method = "DELETE";
            return await Util.RestRequestAsBooleanAsync(application.HttpClient, apiUrl, method);
        }

        /// <summary>
        /// The server flag is inverted, so enable true sends disable "false".
        /// </summary>
        public async Task<SdkResult<bool>> EnableCalendarAsync(bool enable)
        {
            string apiUrl = "api/rainbow/calendar/v1.0/control";
            string method = "PUT";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "disable", enable ? "false" : "true" }
            };
            return await Util.RestRequestAsBooleanAsync(application.HttpClient, apiUrl, method, null, null, "application/json", parameters);
        }

        /// <summary>
        /// Reads the calendar state of a contact, or of the user when none is given. For the user
        /// it also feeds the provider and enabled flag into SetSynchroProviderStatus, so an empty
        /// provider in a disabled state disables every calendar entry.
        /// </summary>
        public async Task<SdkResult<CalendarState>> GetCalendarStateAsync(Contact contact = null)
        {
            string id;
            if (contact == null)
            {
                id = currentContactId;
            }
            else
            {
                id = contact.Peer.Id;
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                return new SdkResult<CalendarState>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contact.Id", "GetCalendarStateAsync"));
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/calendar/v1.0", "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "userid", id }
            });
            if (sdkResult.Success)
            {
                CalendarState calendarState = CalendarState.FromJson(sdkResult.Data);
                if (calendarState != null)
                {
                    if (id == currentContactId)
                    {
                        SetSynchroProviderStatus("calendar", calendarState.Provider, calendarState.IsEnabled);
                    }

                    return new SdkResult<CalendarState>(calendarState);
                }

                return new SdkResult<CalendarState>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CalendarState", "GetCalendarState"));
            }

            return new SdkResult<CalendarState>(sdkResult.Result);
        }

        /// <summary>
        /// Null contacts and blank or repeated ids are skipped, and the call fails if none remain.
        /// Every top-level key of the response becomes an entry under that key, except values that
        /// don't parse.
        /// </summary>
        public async Task<SdkResult<CalendarsStateResult>> GetCalendarStatesAsync(List<Contact> contacts)
        {
            if (contacts == null || contacts.Count == 0)
            {
                return new SdkResult<CalendarsStateResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contacts", "GetCalendarStatesAsync"));
            }

            List<string> list = new List<string>();
            foreach (Contact contact in contacts)
            {
                if (contact != null && !string.IsNullOrWhiteSpace(contact.Peer.Id) && !list.Contains(contact.Peer.Id))
                {
                    list.Add(contact.Peer.Id);
                }
            }

            if (list.Count == 0)
            {
                return new SdkResult<CalendarsStateResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contacts", "GetCalendarStatesAsync"));
            }

            string apiUrl = "api/rainbow/calendar/v1.0/states";
            string method = "POST";
            string json = UtilJson.ToJson(new Dictionary<string, object>
            {
                { "users", list }
            });
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, json, null, "application/json");
            if (sdkResult.Success)
            {
                JSONNode jSONNode = JSON.Parse(sdkResult.Data);
                if (jSONNode != null)
                {
                    CalendarsStateResult calendarsStateResult = new CalendarsStateResult
                    {
                        Calendars = new Dictionary<string, CalendarState>()
                    };
                    foreach (string key in jSONNode.Keys)
                    {
                        CalendarState calendarState = CalendarState.FromJson(jSONNode[key]);
                        if (calendarState != null)
                        {
                            calendarsStateResult.Calendars.Add(key, calendarState);
                        }
                    }

                    return new SdkResult<CalendarsStateResult>(calendarsStateResult);
                }

                return new SdkResult<CalendarsStateResult>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CalendarStateResult", "GetCalendarStatesAsync"));
            }

            return new SdkResult<CalendarsStateResult>(sdkResult.Result);
        }

        /// <summary>
        /// The userid query parameter is sent only when a contact is given.
        /// </summary>
        public async Task<SdkResult<CalendarOutOfOfficeState>> GetCalendarOutOfOfficeStateAsync(Contact contact = null)
        {
            string userId = null;
            if (contact != null)
            {
                if (string.IsNullOrEmpty(contact.Peer.Id))
                {
                    return new SdkResult<CalendarOutOfOfficeState>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "contact.Id", "GetCalendarOutOfOfficeStateAsync"));
                }

                userId = contact.Peer.Id;
            }

            Dictionary<string, object> queryParameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(userId))
            {
                queryParameters.Add("userid", userId);
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/calendar/v1.0/automatic_reply", "GET", null, null, "application/json", queryParameters);
            if (sdkResult.Success)
            {
                CalendarOutOfOfficeState calendarOutOfOfficeState = CalendarOutOfOfficeState.FromJson(sdkResult.Data);
                if (calendarOutOfOfficeState != null)
                {
                    return new SdkResult<CalendarOutOfOfficeState>(calendarOutOfOfficeState);
                }

                return new SdkResult<CalendarOutOfOfficeState>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "CalendarOutOfOfficeState", "GetCalendarOutOfOfficeStateAsync"));
            }

            return new SdkResult<CalendarOutOfOfficeState>(sdkResult.Result);
        }

        /// <summary>
        /// Returns the cached bot list itself, in BotComparer order.
        /// </summary>
        public List<Bot> GetAllBots()
        {
            return GetBotsCacheList();
        }

        /// <summary>
        /// Pages every bot from the server into the cache, then returns the cached list.
        /// </summary>
        public async Task<SdkResult<List<Bot>>> GetAllBotsAsync()
        {
            return await GetBotsFromServerAsync();
        }

        /// <summary>
        /// Fetches one bot and caches it, replacing any cached bot with the same id.
        /// </summary>
        public async Task<SdkResult<Bot>> GetBotFromBotIdAsync(string botId)
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/bots/" + botId, "GET");
            if (!sdkResult.Success)
            {
                return new SdkResult<Bot>(sdkResult.Result);
            }

            Bot bot = Bot.FromJson(sdkResult.Data, "data");
            if (bot == null)
            {
                return new SdkResult<Bot>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "Bot", "GetBotFromBotIdAsync"));
            }

            AddBotToCache(bot);
            return new SdkResult<Bot>(bot);
        }

        /// <summary>
        /// Cache-only lookup, by id first and then by JID; non-bot peers give null.
        /// </summary>
        public Bot GetBot(Peer peer)
        {
            if (peer == null || peer.Type != "bot")
            {
                return null;
            }

            Bot botByBotId = GetBotByBotId(peer?.Id);
            if (botByBotId != null)
            {
                return botByBotId;
            }

            return GetBotByBotJid(peer?.Jid);
        }

        public Bot GetBotByBotId(string botId)
        {
            if (string.IsNullOrEmpty(botId))
            {
                return null;
            }

            lock (lockBot)
            {
                return botsListSorted.Find((Bot b) => b.Peer.Id == botId);
            }
        }

        /// <summary>
        /// Resolves the JID to an id through the JID index, then looks that id up in the sorted
        /// list.
        /// </summary>
        public Bot GetBotByBotJid(string botJid)
        {
            if (string.IsNullOrEmpty(botJid))
            {
                return null;
            }

            string botId = null;
            lock (lockBot)
            {
                string basicNodeJid = Util.GetBasicNodeJid(botJid);
                if (!botsListByBotBasicJidNode.TryGetValue(basicNodeJid, out botId))
                {
                    return null;
                }
            }

            return GetBotByBotId(botId);
        }

        public bool IsBotId(string id)
        {
            lock (lockBot)
            {
                return botsListSorted.Exists((Bot b) => b.Peer.Id == id);
            }
        }

        /// <summary>
        /// Without a company this returns the cached list itself; with one it returns a new list of
        /// that company's TVs.
        /// </summary>
        public List<TV> GetTvs(Company company = null)
        {
            return GetTVsCacheList(company);
        }

        /// <summary>
        /// Fetches the TVs of the given company, or of the cached user company when none is given.
        /// That cached company is null until a fetch of the user's own company has stored it, and
        /// the fetch then runs with a null company id.
        /// </summary>
        public async Task<SdkResult<List<TV>>> GetTvsAsync(Company company = null)
        {
            if (company == null)
            {
                company = GetCompany();
            }
            else if (string.IsNullOrEmpty(company.Id))
            {
                return new SdkResult<List<TV>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "company.Id", "GetAllTvsAsync"));
            }

            return await GetTvsByCompanyAsync(company);
        }

        public TV GetTvFromTvId(string tvId)
        {
            lock (lockTV)
            {
                return tvsListSorted.Find((TV tv) => tv.Id == tvId);
            }
        }

        /// <summary>
        /// Maps the user id to a TV id, then finds that TV in the sorted list.
        /// </summary>
        public TV GetTvFromUserId(string userId)
        {
            string tvId = null;
            lock (lockTV)
            {
                if (!tvsListByUserId.TryGetValue(userId, out tvId))
                {
                    return null;
                }
            }

            return GetTvFromTvId(tvId);
        }

        public bool IsTvId(string id)
        {
            return tvsListSorted.Exists((TV tv) => tv.Id == id);
        }

        /// <summary>
        /// Clears CompanyId on the caller's own object before handing it to the administration
        /// helper.
        /// </summary>
        public async Task<SdkResult<DirectoryContact>> CreateDirectoryContactAsync(DirectoryContact directoryContact)
        {
            if (directoryContact != null)
            {
                directoryContact.CompanyId = null;
            }

            return await administration.CreateOrUpdateDirectoryContactAsync(create: true, directoryContact);
        }

        /// <summary>
        /// Clears CompanyId on the caller's object before the update, just as creation does.
        /// </summary>
        public async Task<SdkResult<DirectoryContact>> UpdateDirectoryContactAsync(DirectoryContact directoryContact)
        {
            if (directoryContact != null)
            {
                directoryContact.CompanyId = null;
            }

            return await administration.CreateOrUpdateDirectoryContactAsync(create: false, directoryContact);
        }

        /// <summary>
        /// Requires a non-null contact and deletes it by its Id.
        /// </summary>
        public async Task<SdkResult<bool>> DeleteDirectoryContactAsync(DirectoryContact directoryContact)
        {
            if (directoryContact == null)
            {
                return new SdkResult<bool>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "directoryContact is null", "DeleteDirectoryContactAsync"));
            }

            return await administration.DeleteDirectoryContactAsync(directoryContact.Id);
        }

        public async Task<SdkResult<DirectoryContact>> GetDirectoryContactAsync(string id)
        {
            return await administration.GetDirectoryContactAsync(id);
        }

        public async Task<SdkResult<DirectoryContactsListData>> GetDirectoryContactsListAsync(int limit, int offset, string view = "all")
        {
            return await administration.GetDirectoryContactsListAsync(limit, offset, view);
        }

        /// <summary>
        /// On a cancelled invitation, a cached contact loses its presences and is re-added without
        /// the roster flag. If it was in the roster, this raises RosterContactsRemoved. Unknown
        /// JIDs are ignored.
        /// </summary>
        private void Xmpp_InvitationCancelled(string jid)
        {
            Contact contactByJid = GetContactByJid(jid);
            if (contactByJid != null)
            {
                lock (lockAggregatePresence)
                {
                    string basicNodeJid = Util.GetBasicNodeJid(jid);
                    aggregatedPresenceByBasicJidNode.Remove(basicNodeJid);
                    presencesByBasicJidNode.Remove(basicNodeJid);
                }

                AddContactToCache(contactByJid);
            }
        }

        /// <summary>
        /// Starts a fetch that caches the contact with the roster flag. The task is not awaited, so
        /// the handler returns at once and the result is not inspected.
        /// </summary>
        private void Xmpp_InvitationApproved(string jid)
        {
            GetContactByJidInternalAsync(usedInInitializationProcess: false, jid, mustBeInRoster: true).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Shared entry point for XMPP and S2S presences. It attaches the contact, removes the
        /// resource on an unavailable presence, rebuilds the presence list from the cache, and
        /// hands over to CheckPresenceUpdateAsync.
        /// </summary>
        private async void CommonEvent_PresenceUpdated(Presence presence)
        {
            // Presences that don't name a contact are dropped.
            if (string.IsNullOrEmpty(presence.BasicNodeJid))
            {
                return;
            }

            presence = await CheckContactValidityInPresenceAsync(presence);
            bool flag = false;
            Dictionary<string, Presence> value;
            // An unavailable presence counts only if it removed a stored resource. One for a
            // resource never seen changes nothing and raises no event.
            if (presence.PresenceLevel == "unavailable")
            {
                lock (presencesByBasicJidNode)
                {
                    if (presencesByBasicJidNode.TryGetValue(presence.BasicNodeJid, out value))
                    {
                        if (value?.Remove(presence.Resource) == true)
                        {
                            presencesByBasicJidNode[presence.BasicNodeJid] = value;
                            flag = true;
                        }
                    }
                }
            }
            else
            {
                flag = true;
            }

            if (flag)
            {
                // The list is rebuilt from the cache as copies, plus the synthetic default when
                // only specific resources remain. Example: a contact with "web_1" and "mobile_2"
                // that gets unavailable for "mobile_2" continues with "web_1" only. Had "mobile_2"
                // been its last resource, the list would hold the default offline or unavailable
                // entry, provided the contact is cached.
                value = GetPresencesList(presence.BasicNodeJid);
                if (value == null)
                {
                    value = new Dictionary<string, Presence>();
                }

                log.LogDebug("[CommonEvent_PresenceUpdated] Presence:[{Presence}]", presence.ToLogString("medium"));
                await CheckPresenceUpdateAsync(presence.BasicNodeJid, presence, value);
            }
        }

        /// <summary>
        /// Merges one presence into the contact's resource dictionary, stores the dictionary, and
        /// decides whether to republish the aggregated presence. ContactPresenceUpdated is raised
        /// for every presence that reaches the store; the aggregated event fires only when the
        /// decision says so and an aggregate exists.
        /// </summary>
        private async Task CheckPresenceUpdateAsync(string jid, Presence newPresence, Dictionary<string, Presence> presences)
        {
            if (newPresence == null)
            {
                return;
            }

            // The same level, details and until on the same resource is a duplicate: nothing is
            // stored and no event is raised.
            if (presences.TryGetValue(newPresence.Resource, out var value) && value.PresenceLevel == newPresence.PresenceLevel && value.PresenceLevel == newPresence.PresenceLevel && value.PresenceDetails == newPresence.PresenceDetails && value.Until == newPresence.Until)
            {
                return;
            }

            // Unavailable presences aren't added, so after a removal the aggregate is computed
            // from whatever is left.
            AddPresenceLevel(ref presences, newPresence);
            bool flag = false;
            Presence aggregatedPresence = GetAggregatedPresence(presences);
            // The previous aggregate comes from the cache or the synthetic fallback. An
            // unavailable one is treated as no previous value, which leads to publishing.
            Presence aggregatedPresenceFromContactJid = GetAggregatedPresenceFromContactJid(jid);
            if (aggregatedPresenceFromContactJid?.PresenceLevel == "unavailable")
            {
                aggregatedPresenceFromContactJid = null;
            }

            // A change on a specific resource always republishes the aggregate.
            if (SPECIFIC_PRESENCE_RESOURCES.Contains(newPresence.Resource))
            {
                flag = true;
            }
            else if (aggregatedPresenceFromContactJid != null && aggregatedPresence != null)
            {
                log.LogDebug("[CheckPresenceUpdate]  Jid:[{Jid}]{CR}oldAggregatedPresence:[{OldAggregatedPresence}]{CR}newAggregatedPresence:[{NewAggregatedPresence}]", jid, Util.CR, aggregatedPresenceFromContactJid.ToLogString("medium"), Util.CR, aggregatedPresence.ToLogString("medium"));
                // Republishes when level or details differ. With the same level and details, it
                // still republishes when the aggregate moves off the synthetic default onto a real
                // resource, or from a resource starting with "mobile_" to one that doesn't.
                if (aggregatedPresenceFromContactJid.PresenceLevel != aggregatedPresence.PresenceLevel || aggregatedPresenceFromContactJid.PresenceDetails != aggregatedPresence.PresenceDetails)
                {
                    flag = true;
                }
                else if (aggregatedPresenceFromContactJid.Resource.StartsWith("_default_resource_") && !aggregatedPresence.Resource.StartsWith("_default_resource_"))
                {
                    flag = true;
                }
                else if (aggregatedPresenceFromContactJid.Resource.StartsWith("mobile_") && !aggregatedPresence.Resource.StartsWith("mobile_"))
                {
                    flag = true;
                }
            }
            else
            {
                // With no previous aggregate or no new one, the decision is to publish. The null
                // check below still skips a null aggregate.
                flag = true;
            }

            string basicNodeJid = Util.GetBasicNodeJid(jid);
            // The merged dictionary is stored even when the aggregate doesn't change.
            SetPresencesFromContactBasicNodeJid(basicNodeJid, presences);
            if (flag && aggregatedPresence != null)
            {
                // Attaches the cached or fetched contact to the aggregate before it is cached and
                // published.
                aggregatedPresence = await CheckContactValidityInPresenceAsync(aggregatedPresence);
                UpdateAggregatedPresenceFromContactJidToCache(basicNodeJid, aggregatedPresence);
                // Raised through Util.RaiseUnstackableEvent, keyed by the basic node JID, with
                // 400.
                Util.RaiseUnstackableEvent(() => ContactAggregatedPresenceUpdated, application, basicNodeJid, 400, aggregatedPresence);
            }

            log.LogDebug("[CheckPresenceUpdate] New Presence:[{Presence}]", newPresence.ToLogString("medium"));
            Util.RaiseEvent(() => ContactPresenceUpdated, application, newPresence);
        }

        /// <summary>
        /// Sets the contact on the given presence and returns that same instance. An unknown JID
        /// triggers a server fetch, which caches the contact outside the roster; a failed fetch
        /// sets the contact to null.
        /// </summary>
        private async Task<Presence> CheckContactValidityInPresenceAsync(Presence presence)
        {
            presence.Contact = await GetContactByJidInCacheFirstAsync(presence.BasicNodeJid);
            return presence;
        }

        /// <summary>
        /// Entry point for presences arriving from the S2S client.
        /// </summary>
        internal void S2SPresenceUpdated(Presence presence)
        {
            CommonEvent_PresenceUpdated(presence);
        }

        internal void Xmpp_PresenceUpdated(Presence presence)
        {
            CommonEvent_PresenceUpdated(presence);
        }

        /// <summary>
        /// Fetches the contact again, keeping its current roster flag, and compares avatar dates
        /// with the cached instance read before the fetch. That instance keeps its old values
        /// because the fetch caches a new object. Contacts not cached before are fetched and
        /// cached, but they raise no avatar event.
        /// </summary>
        private async void Xmpp_AvatarUpdated(string jid)
        {
            Contact contactStored = GetContactByJid(jid);
            SdkResult<Contact> sdkResult = await GetContactByJidInternalAsync(usedInInitializationProcess: false, jid, mustBeInRoster: contactStored?.InRoster == true);
            if (!sdkResult.Success)
            {
                return;
            }

            Contact data = sdkResult.Data;
            if (contactStored == null)
            {
                return;
            }

            // Example: a cached date that is set, with a fetched date of MinValue, raises the
            // event with true. A cached MinValue with a fetched date that is set, or a fetched
            // date later than the cached one, raises it with false. Equal dates raise nothing.
            if (data.LastAvatarUpdateDate == DateTime.MinValue)
            {
                if (contactStored.LastAvatarUpdateDate != DateTime.MinValue)
                {
                    Util.RaiseEvent(() => ContactAvatarUpdated, application, data.Peer, true);
                }
            }
            else if (contactStored.LastAvatarUpdateDate == DateTime.MinValue || data.LastAvatarUpdateDate > contactStored.LastAvatarUpdateDate)
            {
                Util.RaiseEvent(() => ContactAvatarUpdated, application, data.Peer, false);
            }
        }

        /// <summary>
        /// Fetches the changed contact again with the roster flag, without awaiting it.
        /// </summary>
        private void Xmpp_ContactUpdated(string jid)
        {
            GetContactByJidInternalAsync(usedInInitializationProcess: false, jid, mustBeInRoster: true).ConfigureAwait(continueOnCapturedContext: false);
        }

        private void Xmpp_SynchroProviderStatus(object sender, SynchroProviderStatusEventArgs e)
        {
            SetSynchroProviderStatus(e.Type, e.Provider, e.Enabled);
        }

        /// <summary>
        /// Settings pushed by the server go through the same parsing, and UserSettingsUpdated is
        /// raised when they change.
        /// </summary>
        private void Xmpp_UserSetting(object sender, UserSettingEventArgs e)
        {
            SetUserSetting(e.Name, e.Value, raiseEvent: true);
        }

        /// <summary>
        /// Creates every cache before subscribing, so no handler can run against a missing
        /// collection. The XMPP and comparers objects are subscribed to at once, so the application
        /// must already provide them.
        /// </summary>
        internal Contacts(Application application)
        {
            log = LogFactory.CreateLogger<Contacts>(application.LoggerPrefix);
            botsListSorted = new List<Bot>();
            botsListByBotBasicJidNode = new Dictionary<string, string>();
            tvsListSorted = new List<TV>();
            tvsListByUserId = new Dictionary<string, string>();
            aggregatedPresenceByBasicJidNode = new Dictionary<string, Presence>();
            presencesByBasicJidNode = new Dictionary<string, Dictionary<string, Presence>>();
            contactsListByBasicNodeJid = new Dictionary<string, string>();
            contactsListSorted = new List<Contact>();
            synchroProviderStatusList = new List<SynchroProviderStatus>();
            userSettings = new Dictionary<string, object>();
            this.application = application;
            xmpp = application.GetXmpp();
            s2sClient = application.GetS2SClient();
            administration = application.GetAdministration();
            comparers = application.GetComparers();
            xmpp.InvitationApproved += Xmpp_InvitationApproved;
            xmpp.InvitationCancelled += Xmpp_InvitationCancelled;
            xmpp.PresenceUpdated += Xmpp_PresenceUpdated;
            xmpp.ContactUpdated += Xmpp_ContactUpdated;
            xmpp.AvatarUpdated += Xmpp_AvatarUpdated;
            xmpp.SynchroProviderStatus += Xmpp_SynchroProviderStatus;
            xmpp.UserSetting += Xmpp_UserSetting;
            comparers.BotComparerUpdated += Comparers_BotComparerUpdated;
            comparers.ContactComparerUpdated += Comparers_ContactComparerUpdated;
            comparers.TvComparerUpdated += Comparers_TvComparerUpdated;
        }

        /// <summary>
        /// Rejects bots without an id, formats the display name, replaces any bot with the same id
        /// at its sorted position, and indexes its basic node JID. It returns whether the bot was
        /// cached.
        /// </summary>
        internal bool AddBotToCache(Bot bot)
        {
            if (bot == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(bot.Peer.Id))
            {
                return false;
            }

            lock (lockBot)
            {
                bot.Peer.DisplayName = comparers.NameFormat(bot.Peer.DisplayName);
                botsListSorted.RemoveAll((Bot b) => b.Peer.Id == bot.Peer.Id);
                botsListSorted.InsertSorted(bot, comparers.BotComparer);
                string basicNodeJid = Util.GetBasicNodeJid(bot.Peer.Jid);
                botsListByBotBasicJidNode[basicNodeJid] = bot.Peer.Id;
            }

            return true;
        }

        /// <summary>
        /// Returns the cached list itself.
        /// </summary>
        private List<Bot> GetBotsCacheList()
        {
            return botsListSorted;
        }

        /// <summary>
        /// Rebuilds the bot list under lockBot with the new comparer, applying NameFormat to each
        /// name again. The JID index stays as it is because the ids don't change.
        /// </summary>
        private void Comparers_BotComparerUpdated()
        {
            lock (lockBot)
            {
                List<Bot> list = botsListSorted.ToList();
                botsListSorted.Clear();
                foreach (Bot item in list)
                {
                    item.Peer.DisplayName = comparers.NameFormat(item.Peer.DisplayName);
                    botsListSorted.InsertSorted(item, comparers.BotComparer);
                }
            }
        }

        /// <summary>
        /// Recomputes each contact's display name and reinserts every contact, so a change of name
        /// order shows in both the names and the sort order.
        /// </summary>
        private void Comparers_ContactComparerUpdated()
        {
            lock (lockContact)
            {
                List<Contact> list = contactsListSorted.ToList();
                contactsListSorted.Clear();
                foreach (Contact item in list)
                {
                    item.Peer.DisplayName = comparers.GetDisplayName(item.FirstName, item.LastName, item.NickName);
                    contactsListSorted.InsertSorted(item, comparers.ContactComparer);
                }
            }
        }

        /// <summary>
        /// TV version of the re-sort: names are formatted again and the TVs are reinserted with the
        /// new comparer.
        /// </summary>
        private void Comparers_TvComparerUpdated()
        {
            lock (lockTV)
            {
                List<TV> list = tvsListSorted.ToList();
                tvsListSorted.Clear();
                foreach (TV item in list)
                {
                    item.Name = comparers.NameFormat(item.Name);
                    tvsListSorted.InsertSorted(item, comparers.TvComparer);
                }
            }
        }

        /// <summary>
        /// Pages bots 100 at a time. A full page means another request, and a shorter one ends the
        /// loop. Example: 250 bots come in pages of 100, 100 and 50 at offsets 0, 100 and 200,
        /// while exactly 200 need a third request that returns 0. A failed page returns its error,
        /// and earlier pages stay cached.
        /// </summary>
        internal async Task<SdkResult<List<Bot>>> GetBotsFromServerAsync()
        {
            int offset = 0;
            int nbTofind = 100;
            bool allFound = false;
            bool more;
            do
            {
                SdkResult<int> sdkResult = await GetBotsFromServerAsync(offset, nbTofind);
                if (sdkResult.Success)
                {
                    offset += sdkResult.Data;
                    more = sdkResult.Data == nbTofind;
                    if (!more)
                    {
                        allFound = true;
                    }

                    continue;
                }

                return new SdkResult<List<Bot>>(sdkResult.Result);
            } while (more);
            if (allFound)
            {
                return new SdkResult<List<Bot>>(GetAllBots());
            }

            return new SdkResult<List<Bot>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.TIMEOUT, "GetBotsFromServer"));
        }

        /// <summary>
        /// Fetches one page in full format, caches each bot, and returns how many bots the page
        /// held.
        /// </summary>
        private async Task<SdkResult<int>> GetBotsFromServerAsync(int offset, int nbToFind)
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/bots", "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "limit", nbToFind },
                { "offset", offset },
                { "format", "full" }
            });
            if (sdkResult.Success)
            {
                BotsListData botsListData = BotsListData.FromJson(sdkResult.Data);
                if (botsListData != null)
                {
                    List<Bot> data = botsListData.Data;
                    foreach (Bot item in data)
                    {
                        AddBotToCache(item);
                    }

                    return new SdkResult<int>(data.Count);
                }

                return new SdkResult<int>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "BotsResult", "GetBotsFromServer"));
            }

            return new SdkResult<int>(sdkResult.Result);
        }

        /// <summary>
        /// Same replace-and-insert as AddBotToCache. The user index is written only when the TV has
        /// a user id.
        /// </summary>
        internal bool AddTvToCache(TV tv)
        {
            if (tv == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(tv.Id))
            {
                return false;
            }

            lock (lockTV)
            {
                tv.Name = comparers.NameFormat(tv.Name);
                tvsListSorted.RemoveAll((TV t) => t.Id == tv.Id);
                tvsListSorted.InsertSorted(tv, comparers.TvComparer);
                if (!string.IsNullOrEmpty(tv.UserId))
                {
                    tvsListByUserId[tv.UserId] = tv.Id;
                }
            }

            return true;
        }

        private List<TV> GetTVsCacheList(Company company)
        {
            if (company == null)
            {
                return tvsListSorted;
            }

            return tvsListSorted.Where((TV tv) => tv.CompanyId == company.Id).ToList();
        }

        /// <summary>
        /// Pages one company's TVs through the administration helper, 100 at a time, with the same
        /// full-page rule as the bot loop, caching each TV. The result is the cache filtered to
        /// that company, or the whole TV cache when company is null.
        /// </summary>
        internal async Task<SdkResult<List<TV>>> GetTvsByCompanyAsync(Company company)
        {
            int offset = 0;
            int nbTofind = 100;
            bool allFound = false;
            string companyId = company?.Id;
            bool more;
            do
            {
                SdkResult<TVsListData> sdkResult = await administration.GetTvsAsync(companyId, offset, nbTofind);
                if (sdkResult.Success)
                {
                    List<TV> data = sdkResult.Data.Data;
                    foreach (TV item in data)
                    {
                        AddTvToCache(item);
                    }

                    offset += data.Count;
                    more = data.Count == nbTofind;
                    if (!more)
                    {
                        allFound = true;
                    }

                    continue;
                }

                log.LogError("[GetTvsFromServer] error:[{SdkError}]", sdkResult.Result);
                return new SdkResult<List<TV>>(sdkResult.Result);
            } while (more);
            if (allFound)
            {
                return new SdkResult<List<TV>>(GetTvs(company));
            }

            return new SdkResult<List<TV>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.TIMEOUT, "GetTvsFromServer"));
        }

        /// <summary>
        /// Pages the roster 2000 at a time into the cache with the roster flag, then returns the
        /// cached roster contacts. It only adds or refreshes entries, so a cached roster contact
        /// missing from the pages keeps its flag.
        /// </summary>
        internal async Task<SdkResult<List<Contact>>> GetRosterContactsFromServerAsync(bool usedInInitializationProcess)
        {
            int offset = 0;
            int nbTofind = 2000;
            bool allFound = false;
            bool more;
            do
            {
                SdkResult<int> sdkResult = await GetRosterContactsFromServerAsync(usedInInitializationProcess, offset, nbTofind);
                if (sdkResult.Success)
                {
                    offset += sdkResult.Data;
                    more = sdkResult.Data == nbTofind;
                    if (!more)
                    {
                        allFound = true;
                    }

                    continue;
                }

                return new SdkResult<List<Contact>>(sdkResult.Result);
            } while (more);
            if (allFound)
            {
                return new SdkResult<List<Contact>>(GetAllContactsInRoster());
            }

            return new SdkResult<List<Contact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.TIMEOUT, "GetRosterContactsFromServer"));
        }

        /// <summary>
        /// Fetches one roster page in full format. Each contact goes through AddContactToCache with
        /// the roster flag, which raises added, updated or roster events as it decides.
        /// </summary>
        private async Task<SdkResult<int>> GetRosterContactsFromServerAsync(bool usedInInitializationProcess, int offset, int nbToFind)
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/networks", "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "limit", nbToFind },
                { "offset", offset },
                { "format", "full" }
            }, interruptIfNoConnexion: !usedInInitializationProcess);
            if (sdkResult.Success)
            {
                ContactsListData contactsListData = ContactsListData.FromJson(formatFull: true, sdkResult.Data);
                if (contactsListData != null)
                {
                    List<Contact> data = contactsListData.Data;
                    foreach (Contact item in data)
                    {
                        AddContactToCache(item, mustBeInRoster: true);
                    }

                    return new SdkResult<int>(data.Count);
                }

                return new SdkResult<int>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactsResult", "GetRosterContactsFromServer"));
            }

            return new SdkResult<int>(sdkResult.Result);
        }

        /// <summary>
        /// A REST disconnect clears bots, TVs, provider statuses, settings, contacts and the
        /// company, and either kind of disconnect clears the per-resource and aggregated presences.
        /// The current user id, JID and company id are kept.
        /// </summary>
        internal void ResetCache(bool restDisconnected, bool eventPipeDisconnected)
        {
            if (restDisconnected)
            {
                lock (lockBot)
                {
                    botsListSorted.Clear();
                    botsListByBotBasicJidNode.Clear();
                }

                lock (lockTV)
                {
                    tvsListSorted.Clear();
                    tvsListByUserId.Clear();
                }

                lock (lockDictionary)
                {
                    synchroProviderStatusList.Clear();
                    userSettings.Clear();
                }

                lock (lockContact)
                {
                    contactsListByBasicNodeJid.Clear();
                    contactsListSorted.Clear();
                    currentCompany = null;
                }
            }

            if (restDisconnected || eventPipeDisconnected)
            {
                lock (lockDictionary)
                {
                    presencesByBasicJidNode.Clear();
                    aggregatedPresenceByBasicJidNode.Clear();
                }
            }

            log.LogDebug("[ResetCache]");
        }

        /// <summary>
        /// Fetches the signed-in user in full format, refreshes roles and end-user capabilities
        /// from the record, then caches the user with the roster flag. A fresh GUID goes in the
        /// "random" parameter, so every request URL differs.
        /// </summary>
        internal async Task<SdkResult<Contact>> GetCurrentContactInfoAsync()
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/" + currentContactId, "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "format", "full" },
                { "random", Util.GetGUID() }
            }, interruptIfNoConnexion: false);
            if (sdkResult.Success)
            {
                Contact contact = Contact.FromJson(formatFull: true, sdkResult.Data, "data");
                if (contact != null)
                {
                    try
                    {
                        JSONNode jSONNode = JSON.Parse(sdkResult.Data)["data"];
                        // Each line maps one record property to a capability with its default. The
                        // last three default to "disabled" and the others to "enabled".
                        application.Roles = UtilJson.AsStringList(jSONNode, "roles");
                        UpdateEndUserCapability(jSONNode, "userTitleNameCustomisation", "UserNameUpdate", "enabled");
                        UpdateEndUserCapability(jSONNode, "useRoomCustomisation", "Bubble", "enabled");
                        UpdateEndUserCapability(jSONNode, "phoneMeetingCustomisation", "PhoneMeeting", "enabled");
                        UpdateEndUserCapability(jSONNode, "instantMessagesCustomisation", "InstantMessaging", "enabled");
                        UpdateEndUserCapability(jSONNode, "useChannelCustomisation", "Channel", "enabled");
                        UpdateEndUserCapability(jSONNode, "useGifCustomisation", "UseGif", "enabled");
                        UpdateEndUserCapability(jSONNode, "readReceiptsCustomisation", "ReadReceipt", "enabled");
                        UpdateEndUserCapability(jSONNode, "recordingConversationCustomisation", "RecordingConversation", "enabled");
                        UpdateEndUserCapability(jSONNode, "useScreenSharingCustomisation", "WebRTCLocalSharing", "enabled");
                        UpdateEndUserCapability(jSONNode, "useWebRTCVideoCustomisation", "WebRTCVideo", "enabled");
                        UpdateEndUserCapability(jSONNode, "useWebRTCAudioCustomisation", "WebRTCAudio", "enabled");
                        UpdateEndUserCapability(jSONNode, "fileSharingCustomisation", "FileSharing", "disabled");
                        UpdateEndUserCapability(jSONNode, "fileStorageCustomisation", "FileStorage", "disabled");
                        UpdateEndUserCapability(jSONNode, "softphoneOnlyCustomisation", "SoftPhoneOnly", "disabled");
                        application.LogUserCapabilities();
                    }
                    catch (Exception e)
                    {
                        // A parse failure here returns an error before the contact is cached.
                        return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "JObject", "GetContactFromContactIdFromServerInternalAsync", Util.SerializeException(e)));
                    }

                    AddContactToCache(contact, mustBeInRoster: true);
                    return new SdkResult<Contact>(contact);
                }

                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "GetContactFromContactIdFromServerInternalAsync"));
            }

            return new SdkResult<Contact>(sdkResult.Result);
        }

        /// <summary>
        /// Fetches any user in full format. For the signed-in user it also refreshes roles and
        /// capabilities, and always caches that contact with the roster flag; other contacts follow
        /// mustBeInRoster.
        /// </summary>
        internal async Task<SdkResult<Contact>> GetContactByIdInternalAsync(bool usedInInitializationProcess, string contactId, bool mustBeInRoster = false)
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/" + contactId, "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "format", "full" },
                { "random", Util.GetGUID() }
            }, interruptIfNoConnexion: !usedInInitializationProcess);
            if (sdkResult.Success)
            {
                Contact contact = Contact.FromJson(formatFull: true, sdkResult.Data, "data");
                if (contact != null)
                {
                    if (contactId == currentContactId)
                    {
                        try
                        {
                            JSONNode jSONNode = JSON.Parse(sdkResult.Data);
                            if (jSONNode != null)
                            {
                                JSONNode jSONNode2 = jSONNode["data"];
                                if (jSONNode2 != null)
                                {
                                    application.Roles = UtilJson.AsStringList(jSONNode2, "roles");
                                    UpdateEndUserCapability(jSONNode2, "userTitleNameCustomisation", "UserNameUpdate", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "useRoomCustomisation", "Bubble", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "phoneMeetingCustomisation", "PhoneMeeting", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "instantMessagesCustomisation", "InstantMessaging", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "useChannelCustomisation", "Channel", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "useGifCustomisation", "UseGif", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "readReceiptsCustomisation", "ReadReceipt", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "recordingConversationCustomisation", "RecordingConversation", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "useScreenSharingCustomisation", "WebRTCLocalSharing", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "useWebRTCVideoCustomisation", "WebRTCVideo", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "useWebRTCAudioCustomisation", "WebRTCAudio", "enabled");
                                    UpdateEndUserCapability(jSONNode2, "fileSharingCustomisation", "FileSharing", "disabled");
                                    UpdateEndUserCapability(jSONNode2, "fileStorageCustomisation", "FileStorage", "disabled");
                                    UpdateEndUserCapability(jSONNode2, "softphoneOnlyCustomisation", "SoftPhoneOnly", "disabled");
                                    application.LogUserCapabilities();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "JObject", "GetContactFromContactIdFromServerInternalAsync", Util.SerializeException(e)));
                        }
                    }

                    AddContactToCache(contact, contactId == currentContactId || mustBeInRoster);
                    return new SdkResult<Contact>(contact);
                }

                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactData", "GetContactFromContactIdFromServerInternalAsync"));
            }

            return new SdkResult<Contact>(sdkResult.Result);
        }

        /// <summary>
        /// Requires the JID to contain '@', so "user" is rejected and "user@domain" is fetched. The
        /// contact is then cached with the given roster flag.
        /// </summary>
        internal async Task<SdkResult<Contact>> GetContactByJidInternalAsync(bool usedInInitializationProcess, string jid, bool mustBeInRoster)
        {
            if (string.IsNullOrEmpty(jid))
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "jid must not be null/empty", "GetContactByJidInternalAsync"));
            }

            if (!jid.Contains('@'))
            {
                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.INVALID_PARAMETER, "jid must contain a domain - jid:[" + jid + "]", "GetContactByJidInternalAsync"));
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/enduser/v1.0/users/jids/" + jid, "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "format", "full" },
                { "random", Util.GetGUID() }
            }, interruptIfNoConnexion: !usedInInitializationProcess);
            if (sdkResult.Success)
            {
                Contact contact = Contact.FromJson(formatFull: true, sdkResult.Data, "data");
                if (contact != null)
                {
                    AddContactToCache(contact, mustBeInRoster);
                    return new SdkResult<Contact>(contact);
                }

                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "Contact", "GetContactByJidInternalAsync"));
            }

            return new SdkResult<Contact>(sdkResult.Result);
        }

        /// <summary>
        /// Must be set before any method that builds the user's own URLs or recognises the user's
        /// contact.
        /// </summary>
        internal void SetCurrentContactId(string contactId)
        {
            currentContactId = contactId;
        }

        internal void SetCurrentContactJid(string contactJid)
        {
            currentContactJid = contactJid;
        }

        internal void SetCurrentCompanyId(string companyId)
        {
            currentCompanyId = companyId;
        }

        /// <summary>
        /// Single point where contacts enter the cache. InRoster is always overwritten with
        /// mustBeInRoster, and events are decided against the previously cached copy. A new contact
        /// raises RosterContactsAdded or ContactsAdded; a known one raises ContactUpdated when it
        /// is full over summary or newer, and a roster event when the flag flips. Events run after
        /// lockContact is released.
        /// </summary>
        internal void AddContactToCache(Contact contact, bool mustBeInRoster = false)
        {
            if (string.IsNullOrEmpty(contact?.Peer?.Id))
            {
                return;
            }

            bool raiseContactAddedEvent = false;
            bool raiseContactUpdatedEvent = false;
            bool raiseContactAddedInRosterEvent = false;
            bool raiseContactRemovedFromRosterEvent = false;
            // Looked up before taking the lock, since GetContactById takes lockContact on its own.
            Contact contactById = GetContactById(contact.Peer.Id);
            lock (lockContact)
            {
                string basicNodeJid = Util.GetBasicNodeJid(contact.Peer.Jid);
                _ = presencesByBasicJidNode.Keys.ToList();
                bool value;
                if (mustBeInRoster)
                {
                    value = true;
                }
                else
                {
                    value = false;
                }

                if (contactById != null)
                {
                    // Example: a summary copy replaced by a full one, or any copy with a later
                    // LastUpdateDate, counts as an update. An older or equal summary raises no
                    // ContactUpdated, yet it still replaces the cached one.
                    if ((contact.FormatFull && !contactById.FormatFull) || contact.LastUpdateDate > contactById.LastUpdateDate)
                    {
                        raiseContactUpdatedEvent = true;
                    }

                    if (contactById.InRoster != value)
                    {
                        if (value)
                        {
                            raiseContactAddedInRosterEvent = true;
                        }
                        else
                        {
                            raiseContactRemovedFromRosterEvent = true;
                        }
                    }
                }
                else if (value)
                {
                    raiseContactAddedInRosterEvent = true;
                }
                else
                {
                    raiseContactAddedEvent = true;
                }

                // The incoming object always replaces the cached entry, so a roster contact
                // re-added with mustBeInRoster false drops out of the roster.
                contact.InRoster = value;
                // The display name is recomputed so it follows the current name order.
                contact.Peer.DisplayName = comparers.GetDisplayName(contact.FirstName, contact.LastName, contact.NickName);
                contactsListSorted.RemoveAll((Contact c) => c.Peer.Id == contact.Peer.Id);
                contactsListSorted.InsertSorted(contact, comparers.ContactComparer);
                contactsListByBasicNodeJid[basicNodeJid] = contact.Peer.Id;
            }

            // A new contact never also raises ContactUpdated. The roster events below are decided
            // separately from these two.
            if (raiseContactAddedEvent)
            {
                Util.RaiseStackableEvent(() => ContactsAdded, application, 200, contact);
            }
            else if (raiseContactUpdatedEvent)
            {
                Util.RaiseEvent(() => ContactUpdated, application, contact);
            }

            // While the application isn't connected, a roster addition raises nothing.
            if (raiseContactAddedInRosterEvent && application.IsConnected())
            {
                Util.RaiseStackableEvent(() => RosterContactsAdded, application, 200, contact);
            }
            else
            {
                if (!raiseContactRemovedFromRosterEvent)
                {
                    return;
                }

                // Leaving the roster drops the contact's presences and publishes a synthetic
                // aggregate, which is "unavailable" because InRoster is now false.
                string basicNodeJid2 = Util.GetBasicNodeJid(contact.Peer.Jid);
                lock (lockAggregatePresence)
                {
                    aggregatedPresenceByBasicJidNode.Remove(basicNodeJid2);
                    presencesByBasicJidNode.Remove(basicNodeJid2);
                }

                Presence unavailableOrOfflinePresence = GetUnavailableOrOfflinePresence(contact);
                Util.RaiseUnstackableEvent(() => ContactAggregatedPresenceUpdated, application, basicNodeJid2, 400, unavailableOrOfflinePresence);
                Util.RaiseStackableEvent(() => RosterContactsRemoved, application, 200, contact);
            }
        }

        /// <summary>
        /// True for null or empty input, or when every key is one of the specific resources. For
        /// example, {"calendar","phone"} gives true and {"calendar","web_1"} gives false.
        /// </summary>
        internal static bool PresencesWithOnlySpecificResources(Dictionary<string, Presence> presences)
        {
            if (presences == null)
            {
                return true;
            }

            foreach (string key in presences.Keys)
            {
                if (!SPECIFIC_PRESENCE_RESOURCES.Contains(key))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stores a presence that isn't unavailable under its resource, replacing any earlier one.
        /// A client resource also removes the synthetic default entry, while a specific resource
        /// leaves it in place.
        /// </summary>
        internal static void AddPresenceLevel(ref Dictionary<string, Presence> presences, Presence newPresence)
        {
            if (presences != null && newPresence != null && !string.IsNullOrEmpty(newPresence.Resource) && newPresence.PresenceLevel != "unavailable")
            {
                if (!SPECIFIC_PRESENCE_RESOURCES.Contains(newPresence.Resource))
                {
                    presences.Remove("_default_resource_");
                }

                presences[newPresence.Resource] = newPresence;
            }
        }

        /// <summary>
        /// Stores a copy. An empty JID or a null presence is ignored.
        /// </summary>
        private void UpdateAggregatedPresenceFromContactJidToCache(string basicNodeJid, Presence presence)
        {
            lock (lockAggregatePresence)
            {
                if (string.IsNullOrEmpty(basicNodeJid))
                {
                    return;
                }

                if (presence == null)
                {
                    return;
                }

                log.LogDebug("[AddAggregatedPresenceFromContactJidToCache] Presence:[{Presence}]", Util.SerializePresence(presence, "full"));
                aggregatedPresenceByBasicJidNode[basicNodeJid] = new Presence(presence);
            }
        }

        /// <summary>
        /// Picks one presence by fixed priority and returns the first match as a new object: a
        /// non-online "pcg2" as busy/phone; a non-online "phone"; the newest client xa, plain away
        /// or plain dnd; a live calendar busy as dnd/appointment; an applied "presence" dnd as
        /// dnd/teams; any dnd/presentation; a client busy with details; the newest online client,
        /// preferring non-mobile; the newest away; the newest client at any level; otherwise null.
        /// </summary>
        private Presence GetAggregatedPresenceFromDifferentResources(Dictionary<string, Presence> presences)
        {
            if (presences == null)
            {
                return null;
            }

            Presence presence = null;
            Presence presence2 = null;
            DateTime minValue = DateTime.MinValue;
            // Example: "pcg2" at busy, alongside "web_1" online, gives busy/phone whatever the
            // other resources say.
            if (presences.TryGetValue("pcg2", out var value) && value != null && value.PresenceLevel != "online")
            {
                Contact contactByJid = GetContactByJid(value.BasicNodeJid);
                return new Presence(contactByJid?.Peer.Jid == currentContactJid, contactByJid, value.BasicNodeJid, value.Resource, apply: true, value.Date, "busy", "phone");
            }

            if (presences.TryGetValue("phone", out value) && value != null && value.PresenceLevel != "online")
            {
                return new Presence(value);
            }

            foreach (Presence value2 in presences.Values)
            {
                if (SPECIFIC_PRESENCE_RESOURCES.Contains(value2.Resource))
                {
                    continue;
                }

                // Only away and dnd without details count here; away or dnd with details falls to
                // later steps.
                if (value2.PresenceLevel == "xa" || (value2.PresenceLevel == "away" && string.IsNullOrEmpty(value2.PresenceDetails)) || (value2.PresenceLevel == "dnd" && string.IsNullOrEmpty(value2.PresenceDetails)))
                {
                    // The latest date wins. An entry dated exactly DateTime.MinValue is never
                    // picked in this pass.
                    if (value2.Date > minValue)
                    {
                        minValue = value2.Date;
                        presence = value2;
                    }
                }
            }

            if (presence != null)
            {
                return new Presence(presence);
            }

            // Only an applied busy calendar entry whose until time is still in the future counts,
            // and its until time is carried into the dnd/appointment result.
            if (presences.TryGetValue("calendar", out value) && value?.Apply == true && value.PresenceLevel == "busy" && value.Until > DateTime.UtcNow)
            {
                Contact contactByJid2 = GetContactByJid(value.BasicNodeJid);
                return new Presence(contactByJid2?.Peer.Jid == currentContactJid, contactByJid2, value.BasicNodeJid, value.Resource, apply: true, value.Date, "dnd", "appointment", value.Until);
            }

            if (presences.TryGetValue("presence", out value) && value?.Apply == true && value.PresenceLevel == "dnd")
            {
                return new Presence(value)
                {
                    PresenceDetails = "teams"
                };
            }

            // Unlike the neighbouring passes, this one also looks at specific resources.
            foreach (Presence value3 in presences.Values)
            {
                if (value3 != null && value3.PresenceLevel == "dnd" && value3.PresenceDetails == "presentation")
                {
                    return new Presence(value3);
                }
            }

            foreach (Presence value4 in presences.Values)
            {
                if (value4 != null && !SPECIFIC_PRESENCE_RESOURCES.Contains(value4.Resource) && value4.PresenceLevel == "busy" && !string.IsNullOrEmpty(value4.PresenceDetails))
                {
                    return new Presence(value4);
                }
            }

            foreach (Presence value5 in presences.Values)
            {
                if (SPECIFIC_PRESENCE_RESOURCES.Contains(value5.Resource) || value5.PresenceLevel != "online")
                {
                    continue;
                }

                // Resources starting with "mobile" are kept apart. Example: "web_1" online at
                // 10:00 and "mobile_2" online at 10:05 give "web_1"; a mobile resource wins only
                // when no other online client exists.
                if (value5.Resource.StartsWith("mobile"))
                {
                    if (presence2 == null || presence2.Date < value5.Date)
                    {
                        presence2 = value5;
                    }
                }
                else if (presence == null || presence.Date < value5.Date)
                {
                    presence = value5;
                }
            }

            if (presence != null)
            {
                return new Presence(presence);
            }

            if (presence2 != null)
            {
                return new Presence(presence2);
            }

            // No online client was found, so presence is still null here. This pass picks the
            // newest away, which by this point has details.
            foreach (Presence value6 in presences.Values)
            {
                if (!SPECIFIC_PRESENCE_RESOURCES.Contains(value6.Resource) && value6.PresenceLevel == "away" && (presence == null || presence.Date < value6.Date))
                {
                    presence = value6;
                }
            }

            if (presence != null)
            {
                return new Presence(presence);
            }

            // Last resort over client resources at any level, such as the synthetic offline
            // default. With only specific resources the result is null.
            foreach (Presence value7 in presences.Values)
            {
                if (!SPECIFIC_PRESENCE_RESOURCES.Contains(value7.Resource) && (presence == null || presence.Date < value7.Date))
                {
                    presence = value7;
                }
            }

            if (presence != null)
            {
                return new Presence(presence);
            }

            return null;
        }

        /// <summary>
        /// Stores the dictionary object itself, so later changes to it change the cache. A null
        /// dictionary removes the entry, and blank JIDs are ignored.
        /// </summary>
        private void SetPresencesFromContactBasicNodeJid(string basicNodeJid, Dictionary<string, Presence> presences)
        {
            lock (presencesByBasicJidNode)
            {
                if (!string.IsNullOrWhiteSpace(basicNodeJid))
                {
                    if (presences != null)
                    {
                        presencesByBasicJidNode[basicNodeJid] = presences;
                    }
                    else
                    {
                        presencesByBasicJidNode.Remove(basicNodeJid);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the emails with a limit of 1000 and returns the users sorted; the results are not
        /// cached.
        /// </summary>
        private async Task<SdkResult<List<Contact>>> StandardSearchContactsByEmailsAsync(List<string> emails)
        {
            string apiUrl = "api/rainbow/enduser/v1.0/users/loginemails";
            string method = "POST";
            string json = UtilJson.ToJson(new Dictionary<string, object>
            {
                { "loginEmail", emails }
            });
            Dictionary<string, object> queryParameters = new Dictionary<string, object>
            {
                { "limit", 1000 }
            };
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, json, null, "application/json", queryParameters);
            if (sdkResult.Success)
            {
                ContactsListData contactsListData = ContactsListData.FromJson(formatFull: false, sdkResult.Data);
                if (contactsListData != null)
                {
                    contactsListData.Data.Sort(comparers.ContactComparer);
                    return new SdkResult<List<Contact>>(contactsListData.Data);
                }

                return new SdkResult<List<Contact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactsListData", "StandardSearchContactsByEmailsAsync"));
            }

            return new SdkResult<List<Contact>>(sdkResult.Result);
        }

        /// <summary>
        /// Tag search over users, scoped to a company when one is given. Results are sorted and not
        /// cached.
        /// </summary>
        private async Task<SdkResult<List<Contact>>> StandardSearchContactsByTagAsync(string value, int nbMaxResults, string companyId = "")
        {
            string apiUrl = "api/rainbow/search/v1.0/users";
            string method = "GET";
            string json = UtilJson.ToJson(new Dictionary<string, object>
            {
                { "companyId", companyId }
            });
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                { "search", value },
                { "limit", nbMaxResults }
            };
            if (!string.IsNullOrEmpty(companyId))
            {
                dictionary.Add("companyId", companyId);
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, json, null, "application/json", dictionary);
            if (sdkResult.Success)
            {
                ContactsListData contactsListData = ContactsListData.FromJson(formatFull: false, sdkResult.Data);
                if (contactsListData != null)
                {
                    contactsListData.Data.Sort(comparers.ContactComparer);
                    return new SdkResult<List<Contact>>(contactsListData.Data);
                }

                return new SdkResult<List<Contact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactsListData", "StandardSearchContactsByTagAsync"));
            }

            return new SdkResult<List<Contact>>(sdkResult.Result);
        }

        /// <summary>
        /// excludeCompany chooses between excludeCompanyId and companyId for the same id. With no
        /// id, the search is sent without a company.
        /// </summary>
        private async Task<SdkResult<List<Contact>>> StandardSearchContactsByDisplayNameAsync(string value, int nbMaxResults, string companyId, bool excludeCompany)
        {
            string apiUrl = "api/rainbow/search/v1.0/users";
            string method = "GET";
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                { "limit", nbMaxResults },
                { "search", value }
            };
            if (!string.IsNullOrEmpty(companyId))
            {
                if (excludeCompany)
                {
                    dictionary.Add("excludeCompanyId", companyId);
                }
                else
                {
                    dictionary.Add("companyId", companyId);
                }
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, null, null, "application/json", dictionary);
            if (sdkResult.Success)
            {
                ContactsListData contactsListData = ContactsListData.FromJson(formatFull: false, sdkResult.Data);
                if (contactsListData != null)
                {
                    contactsListData.Data.Sort(comparers.ContactComparer);
                    return new SdkResult<List<Contact>>(contactsListData.Data);
                }

                return new SdkResult<List<Contact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "ContactsListData", "StandardSearchContactsByDisplayNameAsync"));
            }

            return new SdkResult<List<Contact>>(sdkResult.Result);
        }

        /// <summary>
        /// When the phonebook feature is off this returns an empty list as success, so the combined
        /// search still succeeds.
        /// </summary>
        private async Task<SdkResult<List<Phonebook>>> PhonebookSearchContactsByDisplayNameAsync(string value, int nbMaxResults)
        {
            if (!application.IsFeatureEnabled("TELEPHONY_PHONE_BOOK"))
            {
                log.LogDebug("[PhonebookSearchContactsByDisplayName] TELEPHONY_PHONE_BOOK is NOT allowed");
                return new SdkResult<List<Phonebook>>(new List<Phonebook>());
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/search/v1.0/phonebooks", "GET", null, null, "application/json", new Dictionary<string, object>
            {
                { "limit", nbMaxResults },
                { "name", value }
            });
            if (sdkResult.Success)
            {
                PhonebooksListData phonebooksListData = PhonebooksListData.FromJson(sdkResult.Data);
                if (phonebooksListData != null)
                {
                    phonebooksListData.PhoneBooks.Sort(comparers.PhonebookComparer);
                    return new SdkResult<List<Phonebook>>(phonebooksListData.PhoneBooks);
                }

                return new SdkResult<List<Phonebook>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "PhonebooksListData", "PhonebookSearchContactsByDisplayNameAsync"));
            }

            return new SdkResult<List<Phonebook>>(sdkResult.Result);
        }

        /// <summary>
        /// Gated by a feature like the phonebook search, with the same empty success when it is
        /// off. The company id goes into the body only when given, and the limit goes into the
        /// query.
        /// </summary>
        private async Task<SdkResult<List<O365AdContact>>> Office365SearchContactsByDisplayNameAsync(string value, int nbMaxResults, string companyId = "")
        {
            if (!application.IsFeatureEnabled("MSO365_DIRECTORY_SEARCH"))
            {
                log.LogDebug("[PhonebookSearchContactsByDisplayName] MSO365_DIRECTORY_SEARCH is NOT allowed");
                return new SdkResult<List<O365AdContact>>(new List<O365AdContact>());
            }

            string content;
            if (string.IsNullOrEmpty(companyId))
            {
                content = UtilJson.ToJson(new Dictionary<string, object>
                {
                    { "name", value },
                    { "includeContacts", true }
                });
            }
            else
            {
                content = UtilJson.ToJson(new Dictionary<string, object>
                {
                    { "name", value },
                    { "companyId", companyId },
                    { "includeContacts", true }
                });
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, "api/rainbow/office365/v1.0/users/search", "POST", content, null, "application/json", new Dictionary<string, object>
            {
                { "limit", nbMaxResults }
            });
            if (sdkResult.Success)
            {
                O365AdContactsListData o365AdContactsListData = O365AdContactsListData.FromJson(sdkResult.Data);
                if (o365AdContactsListData != null)
                {
                    o365AdContactsListData.Data.Sort(comparers.O365AdContactComparer);
                    return new SdkResult<List<O365AdContact>>(o365AdContactsListData.Data);
                }

                return new SdkResult<List<O365AdContact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "O365AdContactsListData", "Office365SearchContactsByDisplayNameAsync"));
            }

            return new SdkResult<List<O365AdContact>>(sdkResult.Result);
        }

        /// <summary>
        /// Searches directory entries by name in full format, optionally scoped to a company, and
        /// sorts them with the directory comparer.
        /// </summary>
        private async Task<SdkResult<List<DirectoryContact>>> DirectoySearchContactsByDisplayNameAsync(string value, int nbMaxResults, string companyId = "")
        {
            string apiUrl = "api/rainbow/directory/v1.0/entries";
            string method = "GET";
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                { "name", value },
                { "limit", nbMaxResults },
                { "format", "full" }
            };
            if (!string.IsNullOrEmpty(companyId))
            {
                dictionary.Add("companyId", companyId);
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, null, null, "application/json", dictionary);
            if (sdkResult.Success)
            {
                DirectoryContactsListData directoryContactsListData = DirectoryContactsListData.FromJson(sdkResult.Data);
                if (directoryContactsListData != null)
                {
                    directoryContactsListData.Data.Sort(comparers.DirectoryContactComparer);
                    return new SdkResult<List<DirectoryContact>>(directoryContactsListData.Data);
                }

                return new SdkResult<List<DirectoryContact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "DirectoryContactsListData", "DirectoySearchContactsByDisplayNameAsync"));
            }

            return new SdkResult<List<DirectoryContact>>(sdkResult.Result);
        }

        /// <summary>
        /// The number goes into the URL path. A successful result with HTTP status 404 means no
        /// user was found and yields a null contact.
        /// </summary>
        private async Task<SdkResult<Contact>> StandardSearchContactByPhoneNumberAsync(string value)
        {
            string apiUrl = "api/rainbow/search/v1.0/phone-numbers/" + value + "/users";
            string method = "GET";
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, null, null, "application/json", null, interruptIfNoConnexion: true, null, null, 404);
            if (sdkResult.Success)
            {
                if (sdkResult.Result.HttpStatusCode == 404)
                {
                    return new SdkResult<Contact>((Contact)null);
                }

                Contact contact = Contact.FromJson(formatFull: false, sdkResult.Data, "data");
                if (contact != null)
                {
                    return new SdkResult<Contact>(contact);
                }

                return new SdkResult<Contact>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "Contact", "StandardSearchContactByPhoneNumberAsync"));
            }

            return new SdkResult<Contact>(sdkResult.Result);
        }

        /// <summary>
        /// Phonebook search by number, gated by a feature like the search by name.
        /// </summary>
        private async Task<SdkResult<List<Phonebook>>> PhonebookSearchContactsByPhoneNumberAsync(string value)
        {
            if (!application.IsFeatureEnabled("TELEPHONY_PHONE_BOOK"))
            {
                log.LogDebug("[PhonebookSearchContactsByDisplayName] TELEPHONY_PHONE_BOOK is NOT allowed");
                return new SdkResult<List<Phonebook>>(new List<Phonebook>());
            }

            string apiUrl = "api/rainbow/search/v1.0/phonebooks";
            string method = "GET";
            Dictionary<string, object> queryParameters = new Dictionary<string, object>
            {
                { "number", value }
            };
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, null, null, "application/json", queryParameters);
            if (sdkResult.Success)
            {
                PhonebooksListData phonebooksListData = PhonebooksListData.FromJson(sdkResult.Data);
                if (phonebooksListData != null)
                {
                    phonebooksListData.PhoneBooks.Sort(comparers.PhonebookComparer);
                    return new SdkResult<List<Phonebook>>(phonebooksListData.PhoneBooks);
                }

                return new SdkResult<List<Phonebook>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "PhonebooksListData", "PhonebookSearchContactsByPhoneNumberAsync"));
            }

            return new SdkResult<List<Phonebook>>(sdkResult.Result);
        }

        /// <summary>
        /// The value is sent as "numberE164" exactly as given; no formatting happens here.
        /// </summary>
        private async Task<SdkResult<List<O365AdContact>>> Office365SearchContactsByPhoneNumberAsync(string value, string companyId = "")
        {
            if (!application.IsFeatureEnabled("MSO365_DIRECTORY_SEARCH"))
            {
                log.LogDebug("[Office365SearchContactsByPhoneNumber] MSO365_DIRECTORY_SEARCH is NOT allowed");
                return new SdkResult<List<O365AdContact>>(new List<O365AdContact>());
            }

            string apiUrl = "api/rainbow/office365/v1.0/users/search";
            string method = "POST";
            string content;
            if (string.IsNullOrEmpty(companyId))
            {
                content = UtilJson.ToJson(new Dictionary<string, object>
                {
                    { "numberE164", value }
                });
            }
            else
            {
                content = UtilJson.ToJson(new Dictionary<string, object>
                {
                    { "numberE164", value },
                    { "companyId", companyId }
                });
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, content, null, "application/json");
            if (sdkResult.Success)
            {
                O365AdContactsListData o365AdContactsListData = O365AdContactsListData.FromJson(sdkResult.Data);
                if (o365AdContactsListData != null)
                {
                    o365AdContactsListData.Data.Sort(comparers.O365AdContactComparer);
                    return new SdkResult<List<O365AdContact>>(o365AdContactsListData.Data);
                }

                return new SdkResult<List<O365AdContact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "O365AdContactsListData", "Office365SearchContactsByPhoneNumberAsync"));
            }

            return new SdkResult<List<O365AdContact>>(sdkResult.Result);
        }

        /// <summary>
        /// Directory search by phone number, optionally scoped to a company; no limit is sent.
        /// </summary>
        private async Task<SdkResult<List<DirectoryContact>>> DirectoySearchContactsByPhoneNumberAsync(string value, string companyId = "")
        {
            string apiUrl = "api/rainbow/directory/v1.0/entries";
            string method = "GET";
            Dictionary<string, object> dictionary = new Dictionary<string, object>
            {
                { "phoneNumbers", value }
            };
            if (!string.IsNullOrEmpty(companyId))
            {
                dictionary.Add("companyId", companyId);
            }

            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, apiUrl, method, null, null, "application/json", dictionary);
            if (sdkResult.Success)
            {
                DirectoryContactsListData directoryContactsListData = DirectoryContactsListData.FromJson(sdkResult.Data);
                if (directoryContactsListData != null)
                {
                    directoryContactsListData.Data.Sort(comparers.DirectoryContactComparer);
                    return new SdkResult<List<DirectoryContact>>(directoryContactsListData.Data);
                }

                return new SdkResult<List<DirectoryContact>>(SdkInternalError.FromInternalError(SdkInternalErrorEnum.PARSING_JSON_TO_OBJECT, "DirectoryContactsListData", "DirectoySearchContactsByPhoneNumberAsync"));
            }

            return new SdkResult<List<DirectoryContact>>(sdkResult.Result);
        }
    }
}
