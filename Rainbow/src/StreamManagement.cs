/*
 * Keeps XMPP stream resume data for the application and relays the XMPP layer's resume outcomes.
 * When the connection is reported as disconnected, it reads the current resume id and stanza
 * counters from the Xmpp object, keeps them in its properties and saves them through the
 * application's ini file. IsResumePossible later checks that saved id. The constructor subscribes
 * to the Xmpp events and re-raises them through Util.RaiseEvent, so the application must already
 * supply its Xmpp instance.
 */
using Rainbow.Delegates;
using Microsoft.Extensions.Logging;

namespace Rainbow
{
    internal class StreamManagement
    {
        private readonly ILogger log;
        private Application application;
        private Private.Xmpp xmpp;

        internal event VoidDelegate StreamManagementFailed;
        internal event VoidDelegate StreamManagementResumed;

        internal string ResumeId { get; set; }
        internal uint LastStanzasReceivedHandled { get; set; }
        internal uint LastStanzasSentHandled { get; set; }

        internal StreamManagement(Application application)
        {
            log = LogFactory.CreateLogger<StreamManagement>(application.LoggerPrefix);
            this.application = application;
            xmpp = application.GetXmpp();
            xmpp.StreamManagementResumed += Xmpp_StreamManagementResumed;
            xmpp.StreamManagementFailed += Xmpp_StreamManagementFailed;
        }

        /// <summary>
        /// Only the saved resume id decides; the stanza counters read with it are ignored here.
        /// </summary>
        internal bool IsResumePossible()
        {
            application.GetResumeInfoFromIniFile(out string resumeId, out uint lastStanzasReceivedHandled, out uint lastStanzasSentHandled);
            return !string.IsNullOrEmpty(resumeId);
        }

        internal void SetConnectionStatus(string state)
        {
            // Other states are ignored. The properties are overwritten even when the id is empty,
            // but the file is written only when an id exists, so a previously saved id stays in
            // the file.
            if (state == "disconnected")
            {
                string resumeId;
                uint lastStanzasReceivedHandled;
                uint lastStanzasSentHandled;

                xmpp.GetResumeStreamInfo(out resumeId, out lastStanzasReceivedHandled, out lastStanzasSentHandled);

                ResumeId = resumeId;
                LastStanzasReceivedHandled = lastStanzasReceivedHandled;
                LastStanzasSentHandled = lastStanzasSentHandled;

                if (!string.IsNullOrEmpty(resumeId))
                {
                    application.SaveResumeInfoInIniFile(resumeId, lastStanzasReceivedHandled, lastStanzasSentHandled);
                }
            }
        }

        private void Xmpp_StreamManagementFailed()
        {
            log.LogWarning("[Xmpp_StreamManagementFailed] - Stream Management Failed");
            Util.RaiseEvent(() => StreamManagementFailed, application);
        }

        private void Xmpp_StreamManagementResumed()
        {
            log.LogInformation("[Xmpp_StreamManagementResumed] - Stream Managemet Resumed");
            Util.RaiseEvent(() => StreamManagementResumed, application);
        }
    }
}
