/*
 * Holds the state of one Jingle call session and converts between WebRTC SDP text and Jingle XML
 * elements. The constructor stores identifiers, and initiate fixes the initiator and responder
 * roles and the call state. CreateJingleSession or ContentUpdateOffer rewrite the local SDP, keep
 * it in localSDP and wrap it in a jingle element. SetRemoteDescription parses an incoming jingle
 * element into remoteSDP and returns adjusted SDP text. SendIceCandidate and addIceCandidate
 * translate ICE candidates in each direction and need localSDP (and, for addIceCandidate,
 * remoteSDP) to be set first. Local and remote media are each kept as a bit mask and as a type
 * string, which the setters keep in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Xml;
using Microsoft.Extensions.Logging;
using Rainbow.Enums;
using System.Xml.Linq;

namespace Rainbow.Model.Jingle
{
    /*
        JingleSession class
    */
    public class JingleSession
    {
        /// <summary>
        /// Created in the constructor from the application's logger prefix and used for every
        /// warning and SDP dump in this class.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger logWebRTC;
        private Application application;
        /// <summary>
        /// Set to true in the constructor; it is one of the four conditions hackOfferSDP checks
        /// before simulcast munging.
        /// </summary>
        private bool EnableSimulcasting;
        private bool IsMacOs;
        /// <summary>
        /// A non-empty value marks a conference. It changes the type strings for VIDEO and SHARING,
        /// enables AddContentDescriptions and selects the conference branch of the bandwidth step
        /// in SetRemoteDescription.
        /// </summary>
        private string conferenceId;
        private string publisherId;
        /// <summary>
        /// localType and remoteType pair with localMedias and remoteMedias. The media values are
        /// JingleMedias bit masks stored as int, and the setters update both halves of each pair
        /// together.
        /// </summary>
        private string localType;
        private string remoteType;
        private int remoteMedias;
        private int localMedias;

        private SDPUtil SDPUtil;
        /// <summary>
        /// Stays null until CreateJingleSession or ContentUpdateOffer runs; until then
        /// SendIceCandidate returns null and addIceCandidate can fail when a content is not found
        /// in remoteSDP.
        /// </summary>
        private SDP localSDP;
        private SDP remoteSDP;
        /// <summary>
        /// Chooses the creator attribute ("initiator" or "responder") on outgoing contents and the
        /// direction of the a=setup rewrite in SetRemoteDescription.
        /// </summary>
        private bool isInitiator = false;
        /// <summary>
        /// Full JID of whoever started the call, written into the initiator attribute of every
        /// jingle element built here; it holds "" until initiate runs.
        /// </summary>
        private string initiator = null;
        private string responder = null;
        internal string displayName = null;
        internal string subject = null;
        /// <summary>
        /// When non-empty, CreateJingleSession and ContentUpdateOffer add a
        /// mediapillar/callednumber child carrying this value.
        /// </summary>
        private string calledNumber = null;

        /*
         * Sessions Attributes
         */
        private bool DTX = false;
        /// <summary>
        /// Keys read by this class are sdpSemantics, enableDSCP, dtx and simulcast. The last three
        /// are cast to bool, so a present key with a non-bool value throws InvalidCastException.
        /// </summary>
        private Dictionary<string, object> ice_config;

        /// <summary>
        /// Either the bare JID alone or "bare/resource". SetRemoteDescription also scans it for
        /// device markers to decide isMobile.
        /// </summary>
        internal string peerFullJid;
        internal string meBareJid;
        internal string meResource;
        public string sid;
        public CallStatus state;
        public string peerBareJid;

        // Validate if SDP have valid lines terminators
        // Empty lines are removed by lib Sharp.Ws.Xmpp (XmlDocument.LoadXml())
        // Check If SDP ends with CRLF
        private string EnsureValidSDP(string sdp)
        {
            // Null or empty input returns null rather than "", so callers receive null for an
            // empty SDP. For example, "v=0" becomes "v=0\r\n", and text already ending in CRLF is
            // returned as is.
            if (String.IsNullOrEmpty(sdp))
            {
                return null;
            }
            if (!sdp.EndsWith("\r\n"))
            {
                return sdp + "\r\n";
            }
            return sdp;
        }

        /// <summary>
        /// Every string field starts as "" except publisherId, which starts as null. The
        /// IsNullOrEmpty checks used throughout treat both cases as "absent". Both media masks
        /// start at NONE.
        /// </summary>
        internal JingleSession(string meBareJid, string meResource, string sid, string conferenceId, Application application)
        {
            this.application = application;
            this.logWebRTC = LogFactory.CreateWebRTCLogger(application.LoggerPrefix);

            SDPUtil = new SDPUtil(application.LoggerPrefix);
            IsMacOs = false;

            EnableSimulcasting = true;

            this.meBareJid = meBareJid;
            this.meResource = meResource;
            this.sid = sid;
            this.DTX = false;
            state = CallStatus.UNKNOWN;
            this.conferenceId = conferenceId;
            publisherId = null;
            localType = "";
            remoteType = "";
            remoteMedias = (int)Enums.JingleMedias.NONE;
            localMedias = (int)Enums.JingleMedias.NONE;
            initiator = "";
            responder = "";
            peerBareJid = "";
            peerFullJid = "";
            calledNumber = "";
            ice_config = new Dictionary<string, object>();

        }

        // This function returns the value of "Medias" enum corresponding to the "type" string 
        private int getMediasUsingType(string type)
        {
            // Compares exact strings. "video" maps to AUDIO|VIDEO, the same as "audio+video", and
            // "sharing" includes AUDIO. "" gives NONE, while null or any unknown string logs a
            // warning and falls back to AUDIO.
            if (type == "audio")
            {
                return (int)Enums.JingleMedias.AUDIO;
            }
            else if (type == "audio+video" || type == "video")
            {
                return (int)Enums.JingleMedias.AUDIO | (int)Enums.JingleMedias.VIDEO;
            }
            else if (type == "videoOnly" || type == "video-only")
            {
                return (int)Enums.JingleMedias.VIDEO;
            }
            else if (type == "sharingOnly" || type == "sharing-only")
            {
                return (int)Enums.JingleMedias.SHARING;
            }
            else if (type == "sharing")
            {
                return (int)Enums.JingleMedias.AUDIO | (int)Enums.JingleMedias.SHARING;
            }
            else if (type == "sharing+video")
            {
                return (int)Enums.JingleMedias.AUDIO | (int)Enums.JingleMedias.SHARING | (int)Enums.JingleMedias.VIDEO;
            }
            else if (type == "application")
            {
                return (int)Enums.JingleMedias.APPLICATION;
            }
            else if (type == "")
            {
                return (int)Enums.JingleMedias.NONE;
            }
            else
            {
                logWebRTC.LogWarning("[getMediasUsingType] Invalid type:[{0}]", type);
                return (int)Enums.JingleMedias.AUDIO;
            }

        }

        // This function returns the "type" string corresponding to the "Medias" enum value 
        private string getTypeUsingMedias(int medias)
        {
            // This function returns the "type" string corresponding to the "Medias" enum value 
            if (medias == (int)Enums.JingleMedias.AUDIO)
            {
                // Tests exact equality, not single bits, so a mask such as VIDEO|SHARING with no
                // AUDIO matches no branch, logs a warning and becomes "audio". The mapping is not
                // a round trip: VIDEO in a conference gives "video", which getMediasUsingType
                // turns back into AUDIO|VIDEO.
                return "audio";
            }
            else if (medias == ((int)Enums.JingleMedias.AUDIO | (int)Enums.JingleMedias.VIDEO))
            {
                return "audio+video";
            }
            else if (medias == (int)Enums.JingleMedias.VIDEO  )
            {
                if (string.IsNullOrEmpty(conferenceId))
                    return "video-only";
                else
                    return "video";
            }
            else if (medias == (int)Enums.JingleMedias.SHARING)
            {
                if (string.IsNullOrEmpty(conferenceId))
                    return "sharing-only";
                else
                    return "sharing";
            }
            else if (medias == ((int)Enums.JingleMedias.AUDIO | (int)Enums.JingleMedias.SHARING))
            {
                return "sharing";
            }
            else if (medias == ((int)Enums.JingleMedias.AUDIO | (int)Enums.JingleMedias.SHARING | (int)Enums.JingleMedias.VIDEO))
            {
                return "sharing+video";
            }
            else if (medias == (int)Enums.JingleMedias.APPLICATION)
            {
                return "application";
            }
            else if (medias == (int)Enums.JingleMedias.NONE)
            {
                return "";
            }
            else
            {
                logWebRTC.LogWarning("[getMediasUsingType] Invalid medias:[{0}]", medias);
                return "audio";
            }
        }

        /*
         * This function is used to update remoteType and remoteMedias at the same time
         */
        internal void SetRemoteType(string type)
        {
            // remoteMedias is derived from the string, so an unknown type string ends up with the
            // AUDIO mask while remoteType keeps the original text.
            remoteType = type;
            remoteMedias = getMediasUsingType(type);
        }

        /*
         * This function is used to update localMedias and localType at the same time
         */
        internal void SetLocalMedias(int medias)
        {
            // localType is derived from the mask. hackOfferSDP reads it, and so do the localType
            // attributes on session and transport-info elements.
            localMedias = medias;
            localType = getTypeUsingMedias(medias);
        }

        /*
         * This function is used to get localMedias
         */
        public int GetLocalMedias()
        {
            return localMedias;
        }

        /*
         * This function is used to get displayName
         */
        public string GetDisplayName()
        {
            return displayName;
        }

        /*
         * This function is used to get subject
         */
        public string GetSubject()
        {
            return subject;
        }

        /*
         * This function is used to update remoteMedias and remoteType at the same time
         */
        internal void SetRemoteMedias(int medias)
        {
            // The reverse direction of SetRemoteType: here the mask is authoritative and
            // remoteType is rebuilt from it.
            remoteMedias = medias;
            remoteType = getTypeUsingMedias(medias);
        }

        /*
         * This function is used to get remoteMedias
         */
        public int GetRemoteMedias()
        {
            return remoteMedias;
        }

        /*
         * This function is used to update the callee information if there aren't available card information
         */
        internal void UpdateCalleeInfo(string peerBareJid, string peerResource)
        {
            // Only responder is overwritten. initiator, isInitiator and state keep whatever
            // initiate set.
            this.peerBareJid = peerBareJid;
            if (String.IsNullOrEmpty(peerResource))
            {
                peerFullJid = peerBareJid;
            }
            else
            {
                peerFullJid = peerBareJid + "/" + peerResource;
            }
            responder = peerFullJid;
        }

        /*
         * Remote peer connection fsm functions
         * fsm stands for finite state machine
         */
        internal void initiate(string peerBareJid, string peerResource, bool isInitiator)
        {
            // Example: meBareJid "a@x", meResource "r", peer "b@x" with resource "p" and
            // isInitiator true gives initiator "a@x/r" and responder "b@x/p". With false the two
            // swap.
            this.isInitiator = isInitiator;

            if (String.IsNullOrEmpty(peerResource))
            {
                peerFullJid = peerBareJid;
            }
            else
            {
                peerFullJid = peerBareJid + "/" + peerResource;
            }
            this.peerBareJid = peerBareJid;
            this.initiator = isInitiator ? (this.meBareJid + "/" + this.meResource) : this.peerFullJid;
            this.responder = !isInitiator ? (this.meBareJid + "/" + this.meResource) : this.peerFullJid;

            // An outgoing call starts in ESTABLISHING and an incoming one in RECEIVING.
            state = isInitiator ? CallStatus.ESTABLISHING : CallStatus.RECEIVING;
            // Overwrites any earlier value, so sdpSemantics is "unified-plan" after every call to
            // initiate.
            ice_config["sdpSemantics"] = "unified-plan";

            Dictionary<string, object> pcConstraints = new Dictionary<string, object>();
            if (ice_config.ContainsKey("enableDSCP") && (bool)ice_config["enableDSCP"])
            {
                pcConstraints["googDscp"] = true;
            }
            // DTX only ever switches on here. Once true, SetRemoteDescription appends usedtx=1
            // next to useinbandfec=1 in every remote SDP.
            if (ice_config.ContainsKey("dtx") && (bool)ice_config["dtx"])
            {
                DTX = true;
            }
        }

        /*
         * This function builds the XML list ot type remote-source and content-add to send the requested RTP media in a janus conference
         */
        internal void AddContentDescriptions(ref XmlElement jingleElement, int localMedias, string description)
        {
            // Outside a conference the element is left untouched.
            if (String.IsNullOrEmpty(conferenceId))
            {
                return;
            }

            string media;
            // Matches whole mask values only, so combined masks such as AUDIO|VIDEO take the
            // default and are described as "audio".
            switch (localMedias)
            {
                case (int)Enums.JingleMedias.SHARING:
                    media = "sharing";
                    break;
                case (int)Enums.JingleMedias.VIDEO:
                    media = "video";
                    break;
                case (int)Enums.JingleMedias.APPLICATION:
                    media = "datachannel";
                    break;
                case (int)Enums.JingleMedias.AUDIO:
                default:
                    media = "audio";
                    break;
            }
            // A null or empty description falls back to the media name, for example "video" for
            // the VIDEO mask.
            if (String.IsNullOrEmpty(description))
                description = media;

            // The wrapper carries its own namespace, while the content child is created with no
            // namespace and a fixed id of "dummyId".
            XmlElement embeddedMedias = jingleElement.OwnerDocument.CreateElement("x-rainbow-app", "urn:xmpp:jingle:rainbow:media:desc");
            XmlElement content = jingleElement.OwnerDocument.CreateElement("content");
            content.SetAttribute("id", "dummyId");
            content.SetAttribute("name", media);
            content.SetAttribute("description", description);
            embeddedMedias.AppendChild(content);
            // The jingle element is changed in place and the new block becomes its last child; the
            // ref parameter itself is never reassigned.
            jingleElement.AppendChild(embeddedMedias);
        }

        /*
         * This function builds the OFFER for the following operations :
         *     – Initiate a WebRTC session
         */
        internal XmlElement CreateJingleSession(ref string offerSDP, string actionName)
        {
            // force codec (only stands for VP8, VP9, H264)
            if (actionName == "session-initiate")
            {
                // Only session-initiate gets the codec and simulcast rewrite. Every action still
                // gets the ssrc line cleanup on the next line.
                offerSDP = hackOfferSDP(offerSDP);
            }
            offerSDP = hackMsLabelSDP(offerSDP);

            // Parsing the SDP and writing Raw back through the ref parameter means the caller's
            // variable ends up holding the text this session parsed, not the string it passed in.
            localSDP = new SDP(offerSDP, application.LoggerPrefix);
            offerSDP = localSDP.Raw;

            logWebRTC.LogInformation("[CreateJingleSession] SDP Created from original SDP:\r\n" + offerSDP);

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement jingleElement = xmlDoc.CreateElement("jingle", "urn:xmpp:jingle:1");
            jingleElement.SetAttribute("action", actionName);
            jingleElement.SetAttribute("initiator", initiator);
            jingleElement.SetAttribute("sid", sid);
            // Covers actions such as "session-initiate" and "session-accept". Other actions carry
            // no localType attribute.
            if (actionName.StartsWith("session"))
                jingleElement.SetAttribute("localType", localType);
            if (!String.IsNullOrEmpty(calledNumber))
            {
                XmlElement mediapillar = xmlDoc.CreateElement("mediapillar", "urn:xmpp:janus:1");
                jingleElement.AppendChild(mediapillar);
                XmlElement callednumber = xmlDoc.CreateElement("callednumber");
                callednumber.InnerText = calledNumber;
                mediapillar.AppendChild(callednumber);
            }

            // The SDP object writes its media contents into jingleElement, using this side's role
            // as creator and the conference id.
            localSDP.toJingle(jingleElement, isInitiator ? "initiator" : "responder", conferenceId);
            return jingleElement;
        }

        /*
         * This function builds the OFFER for the following operations :
         *     – webrtc media edition : content-serverUpdate, content-serverRemove-prepare, content-serverRemove-ack, content-localUpdate
         */
        internal XmlElement ContentUpdateOffer(ref string offerSDP, string actionName, string streamType, bool addLocaType=false)
        {
            // Unlike CreateJingleSession, no codec or simulcast rewrite is applied here, only the
            // ssrc line cleanup.
            offerSDP = hackMsLabelSDP(offerSDP);

            localSDP = new SDP(offerSDP, application.LoggerPrefix);
            offerSDP = localSDP.Raw;
            logWebRTC.LogInformation("[ContentUpdateOffer] SDP Created from original SDP:\r\n" + offerSDP);

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement jingleElement = xmlDoc.CreateElement("jingle", "urn:xmpp:jingle:1");
            jingleElement.SetAttribute("action", actionName);
            jingleElement.SetAttribute("initiator", initiator);
            jingleElement.SetAttribute("sid", sid);
            jingleElement.SetAttribute("mediaType", streamType);
            // The local variable shadows the localType field, so the field keeps its value.
            // "video" is sent as "audio+video", and an unknown streamType logs a warning and sends
            // an empty localType attribute.
            if (addLocaType)
            {
                string localType = ""; ;
                if (streamType == "audio")
                {
                    localType = "audio";
                }
                else if (streamType == "video")
                {
                    localType = "audio+video";
                }
                else if (streamType == "sharing")
                {
                    localType = "sharing";//        <jingle localType="sharing" mediaType="sharing">
                }
                else if (streamType == "sharing+video")
                {
                    localType = "sharing+video";
                }
                else
                {
                    logWebRTC.LogWarning("Cannot set localtype ... Unknown streamType value:[{0}]", streamType);
                }
                jingleElement.SetAttribute("localType", localType);
            }

            if (!String.IsNullOrEmpty(calledNumber))
            {
                XmlElement mediapillar = xmlDoc.CreateElement("mediapillar", "urn:xmpp:janus:1");
                jingleElement.AppendChild(mediapillar);
                XmlElement callednumber = xmlDoc.CreateElement("callednumber");
                callednumber.InnerText = calledNumber;
                mediapillar.AppendChild(callednumber);
            }

            localSDP.toJingle(jingleElement, isInitiator ? "initiator" : "responder", conferenceId);
            return jingleElement;
        }

        /*
         * This function builds the OFFER/ANSWER for the following operations :
         *     – local SDP offer processing (Initiate a WebRTC session, etc...)
         *     – remote SDP offer after answer setting
         */
        internal string SetRemoteDescription(XmlElement elem, string desctype)
        {
            // SDP is required by API but it's not necessary in Rainbow context, so an empty String is given
            remoteSDP = new SDP("", application.LoggerPrefix);
            // The SDP object is created from an empty string and filled only from the Jingle
            // element, so Raw reflects the received XML.
            remoteSDP.FromJingle(elem);

            /////////////////////////////////////////
            // no setup section in 'actpass' by webrtc. -> replace it by 'active' (expected specific client action) on the remote SDP
            /////////////////////////////////////////
            if (isInitiator)
            {
                remoteSDP.Raw = remoteSDP.Raw.Replace("a=setup:passive", "a=setup:active");
            }
            else
            {
                remoteSDP.Raw = remoteSDP.Raw.Replace("a=setup:active", "a=setup:passive");
            }

            // Should we really munge the SDP?
            if (IsMacOs)
            {
                remoteSDP.Raw = ForceCodecTo(remoteSDP.Raw, "H264/90000", "video");
            }

            // Set real media bandwitdth restriction
            if ((!string.IsNullOrEmpty(conferenceId)) || (!string.IsNullOrEmpty(publisherId)))
            {
                remoteSDP.Raw = UpdateBandwidthRestriction(remoteSDP.Raw, true);
            }
            else
            {
                bool isMobile = false;
                // isMobile is true when the peer's full JID contains "mobile_android",
                // "mobile_ios" or "deskphone"; an empty JID leaves it false.
                if (!string.IsNullOrEmpty(peerFullJid))
                {
                    isMobile = (peerFullJid.IndexOf("mobile_android") != -1) ||
                                (peerFullJid.IndexOf("mobile_ios") != -1) ||
                                (peerFullJid.IndexOf("deskphone") != -1);
                }
                remoteSDP.Raw = UpdateBandwidthRestriction(remoteSDP.Raw, false, isMobile);
            }

            // Add DTX for webrtc-part1
            if (DTX)
            {
                // Only Opus lines that already contain useinbandfec=1 are affected; an SDP without
                // that string is left unchanged.
                remoteSDP.Raw = remoteSDP.Raw.Replace("useinbandfec=1", "useinbandfec=1;usedtx=1");
            }

            // Because EnsureValidSDP maps empty text to null, an element that yields no SDP makes
            // this method return null.
            remoteSDP.Raw = EnsureValidSDP(remoteSDP.Raw);
            logWebRTC.LogInformation("SDP received (and updated) SDP:\r\n" + remoteSDP.Raw);

            return remoteSDP.Raw;
        }

        /*
         * This function builds the XML for transport-info IQ (transmet du média par petit paquet de données)
         */
        internal XmlElement SendIceCandidate(IceCandidate candidate)
        {
            // Candidates cannot be described before a local offer or answer exists, so null tells
            // the caller there is nothing to send.
            if (localSDP == null)
            {
                return null;
            }

            bool skip = false;

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement jingleElement = xmlDoc.CreateElement("jingle", "urn:xmpp:jingle:1");
            jingleElement.SetAttribute("action", "transport-info");
            jingleElement.SetAttribute("initiator", initiator);
            jingleElement.SetAttribute("sid", sid);
            jingleElement.SetAttribute("localType", localType);

            for (int i = 0; i < localSDP.Media.Count; i++)
            {
                string media = localSDP.Media[i];
                // SdpMLineIndex is compared as a string. For example, "1" matches only Media[1],
                // while null matches every m-line, producing one content per media section.
                if ((candidate.SdpMLineIndex == Convert.ToString(i)) || (candidate.SdpMLineIndex == null))
                {
                    skip = true;
                    // Only the first CRLF-separated line of the section, the m= line, is parsed,
                    // to get the media name used when SdpMid is empty.
                    MLine mLine = this.SDPUtil.ParseMline(media.Split(new string[] { "\r\n" }, StringSplitOptions.None)[0]);
                    IceParam iceParams = this.SDPUtil.IceParams(media, localSDP.Session);
                    XmlElement contentElement = xmlDoc.CreateElement("content");
                    contentElement.SetAttribute("creator", isInitiator ? "initiator" : "responder");
                    // The candidate's SdpMid takes precedence; the m-line media name is the
                    // fallback.
                    contentElement.SetAttribute("name", !String.IsNullOrEmpty(candidate.SdpMid) ? candidate.SdpMid : mLine.Media);
                    jingleElement.AppendChild(contentElement);

                    XmlElement transportElement = xmlDoc.CreateElement("transport", "urn:xmpp:jingle:transports:ice-udp:1");
                    transportElement.SetAttribute("pwd", iceParams.Pwd);
                    transportElement.SetAttribute("ufrag", iceParams.Ufrag);
                    contentElement.AppendChild(transportElement);

                    logWebRTC.LogDebug("[candidateToJingle] " + candidate.Candidate);
                    // The raw candidate string is parsed again with the section's ufrag so each
                    // field can be written as a separate XML attribute.
                    IceCandidate cand = IceCandidate.FromCandidateSDPString(candidate.Candidate, iceParams.Ufrag);

                    XmlElement candidateElement = xmlDoc.CreateElement("candidate");
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "foundation", cand.Foundation);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "component", cand.Component);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "protocol", cand.Protocol);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "priority", cand.Priority);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "ip", cand.Ip);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "port", cand.Port);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "type", cand.Type);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "generation", cand.Generation);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "rel-addr", cand.RelAddr);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "rel-port", cand.RelPort);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "generation", cand.Generation);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "tcptype", cand.TcpType);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "cost", cand.NetworkCost);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "network", cand.NetworkId);
                    SDPUtil.SetAttributeWithValueOnly(candidateElement, "id", cand.Id);

                    // The fingerprint is looked up in the media section and then in the session
                    // part. When found, it is always sent with setup "active".
                    var fingerprintString = this.SDPUtil.FindLine(media, "a=fingerprint", localSDP.Session);
                    if (!String.IsNullOrEmpty(fingerprintString))
                    {
                        var fingerprint = this.SDPUtil.ParseFingerprint(fingerprintString);
                        XmlElement fingerprintElement = xmlDoc.CreateElement("fingerprint", "urn:xmpp:jingle:apps:dtls:0");
                        SDPUtil.SetAttributeWithValueOnly(fingerprintElement, "hash", fingerprint.Hash);
                        SDPUtil.SetAttributeWithValueOnly(fingerprintElement, "setup", "active");
                        fingerprintElement.InnerText = fingerprint.FingerprintStr;
                        transportElement.AppendChild(fingerprintElement);
                    }

                    // The candidate is appended after any fingerprint, so within transport the
                    // fingerprint comes first.
                    transportElement.AppendChild(candidateElement);
                }
            }

            // Null means the index matched no m-line, for example "5" when the local SDP has two
            // sections.
            if (skip)
                return jingleElement;
            else
                return null;
        }

        /// <summary>
        /// Builds a session-info jingle element whose single child, in the RTP info namespace, is
        /// "hold" when hold is true and "unhold" otherwise. It needs only initiator and sid, not
        /// any SDP.
        /// </summary>
        internal XmlElement SendHold(bool hold)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement infoElement = xmlDoc.CreateElement("jingle", "urn:xmpp:jingle:1");
            infoElement.SetAttribute("action", "session-info");
            infoElement.SetAttribute("initiator", this.initiator);
            infoElement.SetAttribute("sid", this.sid);

            string node = hold ? "hold" : "unhold";
            XmlElement holdElement = xmlDoc.CreateElement(node, "urn:xmpp:jingle:apps:rtp:info:1");
            infoElement.AppendChild(holdElement);

            return infoElement;
        }

        /// <summary>
        /// The reason string becomes an element name inside reason, so it must be a valid XML name
        /// or CreateElement throws; null or empty gives "success". A non-empty text adds a text
        /// element after it.
        /// </summary>
        internal XmlElement SendTerminate(string reason, string text = null)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement jingleElement = xmlDoc.CreateElement("jingle", "urn:xmpp:jingle:1");
            jingleElement.SetAttribute("action", "session-terminate");
            jingleElement.SetAttribute("initiator", initiator);
            jingleElement.SetAttribute("sid", sid);

            XmlElement reasonElement = xmlDoc.CreateElement("reason");
            jingleElement.AppendChild(reasonElement);

            XmlElement reasonChildElement;
            if (String.IsNullOrEmpty(reason))
                reasonChildElement = xmlDoc.CreateElement("success");
            else
                reasonChildElement = xmlDoc.CreateElement(reason);
            reasonElement.AppendChild(reasonChildElement);
            if (!String.IsNullOrEmpty(text))
            {
                XmlElement textElement = xmlDoc.CreateElement("text");
                textElement.InnerText = text;
                reasonElement.AppendChild(textElement);
            }
            return jingleElement;
        }

        /// <summary>
        /// Converts each candidate in an incoming transport-info element into an IceCandidate
        /// carrying the content name as SdpMid, the transport ufrag, and the candidate line rebuilt
        /// from the XML.
        /// </summary>
        internal List<IceCandidate> addIceCandidate(XmlElement jingleElement)
        {
            List<IceCandidate> list = new List<IceCandidate>();

            IceCandidate candidate;
            int index = -1;
            string mline;
            string name;
            string ufrag;
            string pwd;
            string candidateSDP;
            foreach (XmlElement content in SDPUtil.SearchNodes(jingleElement, "content", true))
            {
                // Reset for every content so one content's match does not carry over to the next.
                index = -1;
                name = content.GetAttribute("name");
                // remoteSDP itself is dereferenced here, so SetRemoteDescription must have run
                // before this method.
                if ((remoteSDP.Media != null))
                {
                    for (int i = 0; i < remoteSDP.Media.Count; i++)
                    {
                        // A section matches if it has a line "a=mid:" plus the content name, or if
                        // it starts with "m=" plus the name. Example: name "audio" and Media[0]
                        // starting "m=audio" gives index 0.
                        if (!string.IsNullOrEmpty(this.SDPUtil.FindLine(remoteSDP.Media[i], "a=mid:" + name, null)) ||
                            (remoteSDP.Media[i].IndexOf("m=" + name) == 0))
                        {
                            index = i;
                            break;
                        }
                    }
                }
                // The local SDP is searched only when the remote one gave no match, and here
                // localSDP must be non-null.
                if (index == -1 && (localSDP.Media != null))
                {
                    for (int i = 0; i < localSDP.Media.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(this.SDPUtil.FindLine(localSDP.Media[i], "a=mid:" + name, null)) ||
                            (localSDP.Media[i].IndexOf("m=" + name) == 0))
                        {
                            index = i;
                            break;
                        }
                    }
                }

                XmlElement transport = (XmlElement)SDPUtil.SearchNode(content, "transport", true);
                if (transport != null)
                {
                    ufrag = transport.GetAttribute("ufrag");
                    pwd = transport.GetAttribute("pwd");

                    foreach (XmlElement candidateElement in SDPUtil.SearchNodes(transport, "candidate", true))
                    {
                        string type = candidateElement.GetAttribute("type");

                        candidateSDP = this.SDPUtil.CandidateFromJingle(candidateElement, ufrag, pwd);
                        candidate = new IceCandidate();
                        // When neither SDP matched, the index stays -1 and is sent as the string
                        // "-1".
                        candidate.SdpMLineIndex = Convert.ToString(index);
                        candidate.SdpMid = name;
                        candidate.UFrag = ufrag;
                        candidate.Candidate = candidateSDP;
                        list.Add(candidate);
                    }
                }
            }
            return list;
        }

        private string hackOfferSDP(string sdp)
        {
            if (IsMacOs)
            {
                // Cisco claims that implementing offer/answer exchange helps with acquiring the H264 codec during
                // cross-browser negotiations, but it still won't work on Safari and the implementation is non-trivial
                // so I am forcing it to use the h264 codec for the initiator.
                sdp = ForceCodecTo(sdp, "H264/90000", "video");
            }

            // Simulcast munging needs all four of these: a conference, localType exactly "video"
            // (the VIDEO mask alone inside a conference), EnableSimulcasting, and a bool true
            // under ice_config "simulcast".
            if ((!String.IsNullOrEmpty(conferenceId)) && (localType == "video") && (EnableSimulcasting))
            {
                if (ice_config.ContainsKey("simulcast") && ((bool)ice_config["simulcast"]))
                {
                    // Munge SDP for simulcasting
                    sdp = MungeSdpForSimulcasting(sdp);
                }
            }

            return sdp;
        }

        /// <summary>
        /// A null sdp throws on Split.
        /// </summary>
        private string hackMsLabelSDP(string sdp)
        {
            // Jingle Payload required by Rainbow API currently do not manage ssrc:x msid:y attributes
            // Remove these attributes from SDP
            List<string> lines = sdp.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                // Example: "a=ssrc:1234 cname:abc" splits after the first space into
                // ["cname","abc"] and is kept; "a=ssrc:1234 msid" gives ["msid"] and "a=ssrc:1234
                // foo:" gives ["foo",""], so both are removed. A line with no space keeps the
                // whole line as the split input and is kept.
                if (lines[i].StartsWith("a=ssrc:"))
                {
                    int k = lines[i].IndexOf(' ');
                    string[] parts = lines[i].Substring(k + 1).Split(new char[]{':'}, 2);
                    if (!string.IsNullOrEmpty(parts[0]))
                    {
                        if ((parts.Length == 1) || ((parts.Length == 2) && (parts[1] == "")))
                        {
                            lines.RemoveAt(i);
                            // Stepping back keeps the loop from skipping the line that moved into
                            // position i after the removal.
                            i--;
                        }
                    }
                }
            }
            // Splitting with StringSplitOptions.None keeps the trailing empty entry, so an SDP
            // that ended with CRLF still ends with CRLF after the join.
            sdp = string.Join("\r\n", lines);
            return sdp;
        }

        private string ForceCodecTo(string sdp, string codecToForce, string media)
        {
            return sdp;
        }

        private string MungeSdpForSimulcasting(string sdp)
        {
            return sdp;
        }

        private string UpdateBandwidthRestriction(string sdp, bool isConference, bool isMobile=false)
        {
            return sdp;
        }

    }
}
