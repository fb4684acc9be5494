/*
 * Keeps a locked id-to-bubble cache that the lookups fill from the REST API and that the
 * event-pipe handlers read. A lookup by id or by jid checks the cache first. On a miss it sends a
 * GET for the room and stores the parsed bubble under its id. A failed request or an unparsable
 * body is logged and gives null. The S2S handlers turn the changes they are told of into the three
 * events; a member update first resolves the bubble and the contact, so its handler is async.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Rainbow.Events;
using Rainbow.Model;

namespace Rainbow
{
    /// <summary>
    /// The bubbles (chat rooms) the user knows: a cache by id filled from the server, and the
    /// events of invitations, members and affiliation that the event pipe reports.
    /// </summary>
    public class Bubbles
    {
        private readonly ILogger log;
        private readonly Application application;
        private readonly Dictionary<string, Bubble> bubblesById = new Dictionary<string, Bubble>();

        public event EventHandler<BubbleInvitationEventArgs> BubbleInvitationReceived;

        public event EventHandler<BubbleMemberEventArgs> BubbleMemberUpdated;

        public event EventHandler<BubbleAffiliationEventArgs> BubbleAffiliationChanged;

        internal Bubbles(Application application)
        {
            log = LogFactory.CreateLogger<Bubbles>(application.LoggerPrefix);
            this.application = application;
        }

        /// <summary>
        /// The bubble from the cache; null when unknown.
        /// </summary>
        public Bubble GetBubbleById(string bubbleId)
        {
            return Util.GetLockedValue(bubblesById, bubbleId);
        }

        /// <summary>
        /// The bubble from the cache, else from the server (waiting for it).
        /// </summary>
        public Bubble GetBubbleByIdSync(string bubbleId)
        {
            // The cache is checked here, so a hit never starts the async path. Only a miss blocks
            // the calling thread on the server lookup through AsyncHelper.RunSync.
            return GetBubbleById(bubbleId) ?? AsyncHelper.RunSync(async () => await GetBubbleByIdInCacheFirstAsync(bubbleId).ConfigureAwait(false));
        }

        public async Task<Bubble> GetBubbleByIdInCacheFirstAsync(string bubbleId)
        {
            // A null or empty id gives null without any request.
            if (string.IsNullOrEmpty(bubbleId))
                return null;
            return GetBubbleById(bubbleId) ?? await GetBubbleFromServerAsync("api/rainbow/enduser/v1.0/rooms/" + bubbleId);
        }

        public async Task<Bubble> GetBubbleByJidInCacheFirstAsync(string bubbleJid)
        {
            if (string.IsNullOrEmpty(bubbleJid))
                return null;
            // A linear scan by jid, under the same lock the writers take. The lock is left before
            // the await below, since C# does not allow await inside a lock body.
            lock (bubblesById)
                foreach (Bubble bubble in bubblesById.Values)
                    if (bubble.Jid == bubbleJid)
                        return bubble;
            return await GetBubbleFromServerAsync("api/rainbow/enduser/v1.0/rooms/jids/" + bubbleJid);
        }

        private async Task<Bubble> GetBubbleFromServerAsync(string url)
        {
            SdkResult<string> sdkResult = await Util.RestRequestAsync(application.HttpClient, url, "GET").ConfigureAwait(false);
            // A failed request and a response whose "data" does not parse into a Bubble are
            // treated alike: both log the warning below and return null.
            Bubble bubble = sdkResult.Success ? Bubble.FromJson(sdkResult.Data, "data") : null;
            if (bubble == null)
            {
                log.LogWarning("[GetBubbleFromServer] No bubble from:[{Url}] - [{Result}]", url, sdkResult.Result);
                return null;
            }
            lock (bubblesById)
                bubblesById[bubble.Id] = bubble;
            return bubble;
        }

        internal void AddS2SBubbleInvitation(Bubble bubble, Contact byContact)
        {
            // byContact may be null; the three inviter fields of the event are then null.
            Util.Raise(BubbleInvitationReceived, this, new BubbleInvitationEventArgs(bubble.Id, bubble.Jid, bubble.Name,
                byContact?.Peer.Id, byContact?.Peer.Jid, byContact?.Peer.DisplayName, bubble.Topic));
        }

        /// <summary>
        /// A member of the bubble (user id) changed status ("accepted", "invited", "deleted"...).
        /// </summary>
        internal async Task AddS2SBubbleMemberUpdateAsync(string bubbleId, string userId, string status)
        {
            Bubble bubble = await GetBubbleByIdInCacheFirstAsync(bubbleId);
            Contact contact = await application.GetContacts().GetContactByIdInCacheFirstAsync(userId);
            // Either lookup may give null (unknown id or failed request), and the event is still
            // raised, with a null bubble jid or contact jid. The last argument is always empty
            // here.
            Util.Raise(BubbleMemberUpdated, this, new BubbleMemberEventArgs(bubbleId, bubble?.Jid, contact?.Peer.Jid, status, ""));
        }

        internal void AddS2SBubbleAffiliation(Bubble bubble, bool hasJoined)
        {
            // Only the bubble's jid is passed, and the third argument is always true here.
            Util.Raise(BubbleAffiliationChanged, this, new BubbleAffiliationEventArgs(bubble.Jid, hasJoined, true));
        }
    }
}
