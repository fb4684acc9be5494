/*
 * Converts a session description between SDP text and Jingle XML. The SDP object keeps the text as
 * Session (everything before the first m= line), Media (one string per m= section) and Raw (the
 * two joined), and every method that changes Session or Media rebuilds Raw afterwards. Text enters
 * through the constructor, can be trimmed with Mangle, RemoveSessionLines or RemoveMediaLines, and
 * is written into a Jingle element by toJingle, which calls TransportToJingle and RtcpFbToJingle
 * for each section. The reverse path is FromJingle, which writes a fixed header and the group
 * lines, then turns each content element into SDP text with Jingle2media, which uses
 * RtcpFbFromJingle for feedback lines. All line parsing and building goes through the SDPUtil
 * helper, which only the constructor creates, so FromJingle runs on an object that was first built
 * from a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rainbow.Model.Jingle;

namespace Rainbow.Model.Jingle
{
    internal class SDP
    {
        /// <summary>
        /// One entry per m= section, in input order, each starting with "m=". After the
        /// constructor, every entry except the last ends with "\r\n". The mediaindex parameters of
        /// the methods below index into this list.
        /// </summary>
        public List<string> Media;
        /// <summary>
        /// Session-level text from the start of the description up to the first m= section. The
        /// constructor always leaves it ending in "\r\n". FromJingle overwrites it with the
        /// generated header and group lines.
        /// </summary>
        public string Session;
        /// <summary>
        /// Session followed by all Media entries concatenated. Methods here recompute it after each
        /// change, but code that edits Session or Media directly leaves it stale until one of them
        /// runs again.
        /// </summary>
        public string Raw;
        /// <summary>
        /// Helper that parses and builds SDP lines, created with the logger prefix passed to the
        /// constructor. It is never reassigned.
        /// </summary>
        private SDPUtil SDPUtil;

        /// <summary>
        /// Splits raw SDP text into its session part and its m= sections. For example,
        /// "v=0\r\ns=-\r\nm=audio 9 X 0\r\na=x\r\nm=video 9 X 96" becomes Session "v=0\r\ns=-\r\n"
        /// and Media ["m=audio 9 X 0\r\na=x\r\n", "m=video 9 X 96"]. If the input has no "\r\nm=",
        /// the whole input becomes Session and Media ends up empty.
        /// </summary>
        public SDP(string sdp, string loggerPrefix)
        {
            SDPUtil = new SDPUtil(loggerPrefix);

            // Splitting on "\r\nm=" consumes both the line break and the "m=" marker. The loop
            // below puts them back, so that joining the pieces rebuilds the original text.
            Media = sdp.Split(new string[] { "\r\nm=" }, StringSplitOptions.None).ToList();
            for (int i = 1; i < Media.Count; i++)
            {
                Media[i] = "m=" + Media[i];
                // Only the last chunk is left as split. It keeps whatever ending the input had, so
                // an input that ends in "\r\n" keeps exactly one trailing line break there, not
                // two.
                if (i != Media.Count -1)
                {
                    Media[i] += "\r\n";
                }
            }
            // The first chunk, which holds the session-level lines, is shifted out of Media into
            // Session. The "\r\n" that the split removed from its end is added back.
            Session = SDPUtil.Shift(ref Media) + "\r\n";
            Raw = Session + string.Join("", Media);
        }

        /// <summary>
        /// Rewrites every audio m-line so that it lists only the payload ids whose a=rtpmap codec
        /// name is neither CN nor ISAC. The matching rtpmap lines are dropped, and all other
        /// attribute lines are kept in their order. Sections of other media types are left
        /// untouched.
        /// </summary>
        public void Mangle()
        {
            List<string> lines;
            for (int i = 0; i < Media.Count; i++)
            {
                lines = Media[i].Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
                SDPUtil.Pop(ref lines); // Remove trailing newline
                // The first line of the section is the m= line. The lines left after shifting it
                // out are the attribute lines that get rebuilt into rtpmap below.
                MLine mline = SDPUtil.ParseMline(SDPUtil.Shift(ref lines));
                if (mline.Media == "audio")
                {
                    string rtpmap = "";
                    // The format list is rebuilt from scratch, so it follows the order of the
                    // a=rtpmap lines, not the original m-line. For example, "m=audio 9 P 111 103
                    // 13", with rtpmap lines for 111 opus, 103 ISAC and 13 CN, ends up as format
                    // list [111]. Ids that have no rtpmap line disappear from the m-line.
                    mline.Fmt.Clear();
                    for (int j = 0; j < lines.Count; j++)
                    {
                        if (lines[j].StartsWith("a=rtpmap:"))
                        {
                            Rtpmap codec = SDPUtil.ParseRtpmap(lines[j]);
                            // Lines with a dropped codec are left out completely. Any a=fmtp or
                            // a=rtcp-fb lines for the same id are still copied unchanged by the
                            // else branch.
                            if (codec.Name != "CN" && codec.Name != "ISAC")
                            {
                                mline.Fmt.Add(codec.Id);
                                rtpmap += lines[j] + "\r\n";
                            }
                        }
                        else
                        {
                            rtpmap += lines[j] + "\r\n";
                        }
                    }
                    // The rebuilt m-line comes first, then the kept lines, each ending in "\r\n".
                    // This matches the layout the constructor produces for non-final sections.
                    Media[i] = SDPUtil.BuildMline(mline) + "\r\n";
                    Media[i] += rtpmap;
                }
            }
            Raw = Session + string.Join("", Media);
        }

        /// <summary>
        /// Removes every session-level line that starts with prefix and returns the removed lines,
        /// as SDPUtil.FindLines reported them. Raw is rebuilt afterwards.
        /// </summary>
        public List<string> RemoveSessionLines(string prefix)
        {
            List<string> lines = SDPUtil.FindLines(Session, prefix);
            foreach (string line in lines)
            {
                // Replace removes all occurrences at once, so a line that appears twice is gone
                // after the first pass and the second pass does nothing. Only text followed by
                // "\r\n" is matched.
                Session = Session.Replace(line + "\r\n", "");
            }
            Raw = Session + string.Join("", Media);
            return lines;
        }

        /// <summary>
        /// Same as RemoveSessionLines, but for one m= section. mediaindex must be a valid index
        /// into Media, or the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public List<string> RemoveMediaLines(int mediaindex, string prefix)
        {
            List<string> lines = SDPUtil.FindLines(Media[mediaindex], prefix);
            foreach (string line in lines)
            {
                Media[mediaindex] = Media[mediaindex].Replace(line + "\r\n", "");
            }
            Raw = Session + string.Join("", Media);
            return lines;
        }

        /// <summary>
        /// Appends the Jingle form of this description to elem, built in the document that owns
        /// elem, and returns elem. It adds the group elements first, then one content element per
        /// audio, video or application section, then an optional conference element when confId is
        /// non-empty. thecreator is copied into every content's creator attribute.
        /// </summary>
        public XmlElement toJingle(XmlElement elem, string thecreator, string confId)
        {
            int i, j, k;
            MLine mline;
            string simulcast;
            Rtpmap rtpmap;
            Crypto crypto;
            string line;
            List<string> lines, lines2;
            XmlDocument doc = elem.OwnerDocument;

            // Each session-level a=group line becomes a grouping element. For example,
            // "a=group:BUNDLE 0 1" yields semantics "BUNDLE" with content children named "0" and
            // "1".
            lines = SDPUtil.FindLines(Session, "a=group:");
            if (lines != null && lines.Count > 0)
            {
                for (i = 0; i < lines.Count; i++)
                {
                    lines2 = lines[i].Split(' ').ToList();
                    // The first space-separated token is "a=group:SEMANTICS". Substring(8) skips
                    // the 8 characters of "a=group:".
                    string semantics = SDPUtil.Shift(ref lines2).Substring(8);
                    XmlElement grouping = doc.CreateElement("group", "urn:xmpp:jingle:apps:grouping:0");
                    grouping.SetAttribute("semantics", semantics);
                    for (j = 0; j < lines2.Count; j++)
                    {
                        XmlElement content = doc.CreateElement("content");
                        content.SetAttribute("name", lines2[j]);
                        grouping.AppendChild(content);
                    }
                    elem.AppendChild(grouping);
                }
            }

            for (i = 0; i < Media.Count; i++)
            {
                // Only the first line of the section, the m= line, is parsed here. Sections whose
                // media type is not audio, video or application produce no content element at all.
                mline = SDPUtil.ParseMline(Media[i].Split(new string[] { "\r\n" }, StringSplitOptions.None)[0]);
                if (mline.Media == "audio" || mline.Media == "video" || mline.Media == "application")
                {
                    line = SDPUtil.FindLine(Media[i], "a=ssrc:");
                    string ssrc;
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Takes the SSRC of the first a=ssrc line. For example, "a=ssrc:1234
                        // cname:abc" gives "1234", because Substring(7) drops "a=ssrc:" and the
                        // value is cut at the first space.
                        ssrc = line.Substring(7).Split(' ')[0];
                    }
                    else
                    {
                        ssrc = null;
                    }
                    line = SDPUtil.FindLine(Media[i], "a=simulcast:");
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Substring(12) drops the 12 characters of "a=simulcast:". The rest,
                        // trimmed, is later copied unparsed into the rids attribute.
                        simulcast = line.Substring(12).Trim();
                    }
                    else
                    {
                        simulcast = null;
                    }

                    XmlElement content = doc.CreateElement("content");
                    content.SetAttribute("creator", thecreator);
                    // The content name defaults to the media type, and an a=mid line overrides it.
                    // The name matters because the group elements above refer to contents by these
                    // names.
                    content.SetAttribute("name", mline.Media);

                    line = SDPUtil.FindLine(Media[i], "a=mid:");
                    if (!string.IsNullOrEmpty(line))
                    {
                        string ContentName = SDPUtil.ParseMid(line);
                        content.SetAttribute("name", ContentName);
                    }
                    elem.AppendChild(content);
                    // A description element is written only when the section has at least one
                    // a=rtpmap line. A data-channel section without rtpmap therefore gets only a
                    // transport.
                    line = SDPUtil.FindLine(Media[i], "a=rtpmap:");
                    if (!string.IsNullOrEmpty(line))
                    {
                        XmlElement description = doc.CreateElement("description", "urn:xmpp:jingle:apps:rtp:1");
                        description.SetAttribute("media", mline.Media);
                        if (!string.IsNullOrEmpty(ssrc))
                        {
                            description.SetAttribute("ssrc", ssrc);
                        }
                        content.AppendChild(description);

                        // One payload-type per id on the m-line, in m-line order. Each id must
                        // have a matching a=rtpmap line, since the parsed rtpmap is used without a
                        // null check.
                        for (j = 0; j < mline.Fmt.Count; j++)
                        {
                            line = SDPUtil.FindLine(Media[i], "a=rtpmap:" + mline.Fmt[j]);
                            rtpmap = SDPUtil.ParseRtpmap(line);
                            XmlElement payload = doc.CreateElement("payload-type");
                            payload.SetAttribute("channels", rtpmap.Channels);
                            payload.SetAttribute("clockrate", rtpmap.Clockrate);
                            payload.SetAttribute("id", rtpmap.Id);
                            payload.SetAttribute("name", rtpmap.Name);
                            // Each fmtp parameter returned by SDPUtil.ParseFmtp becomes a
                            // parameter child with name and value.
                            line = SDPUtil.FindLine(Media[i], "a=fmtp:" + mline.Fmt[j]);
                            if (!string.IsNullOrEmpty(line))
                            {
                                List<Fmtp> fmtps = SDPUtil.ParseFmtp(line);
                                if (fmtps != null)
                                {
                                    for (k = 0; k < fmtps.Count; k++)
                                    {
                                        XmlElement parameter = doc.CreateElement("parameter");
                                        parameter.SetAttribute("name", fmtps[k].Name);
                                        parameter.SetAttribute("value", fmtps[k].Value);
                                        payload.AppendChild(parameter);
                                    }
                                }
                            }
                            // Feedback lines specific to this payload id (a=rtcp-fb:ID ...) are
                            // nested inside the payload-type element.
                            RtcpFbToJingle(i, payload, mline.Fmt[j]); // XEP-0293
                            description.AppendChild(payload);
                        }

                        // Session is passed as a further source to the lookup, as it is for the
                        // ICE, fingerprint, setup and direction lookups. Each crypto line becomes
                        // one crypto child.
                        lines = SDPUtil.FindLines(Media[i], "a=crypto:", Session);
                        if (lines != null && lines.Count > 0)
                        {
                            XmlElement encryption = doc.CreateElement("encryption");
                            // required is always "1" whenever any crypto line was found. There is
                            // no path that writes another value.
                            encryption.SetAttribute("required", "1");
                            foreach (string crypto_line in lines)
                            {
                                crypto = SDPUtil.ParseCrypto(crypto_line);
                                XmlElement cr = doc.CreateElement("crypto");
                                cr.SetAttribute("tag", crypto.Tag);
                                cr.SetAttribute("crypto-suite", crypto.CryptoSuite);
                                cr.SetAttribute("key-params", crypto.KeyParams);
                                cr.SetAttribute("session-params", crypto.SessionParams);
                                encryption.AppendChild(cr);
                            }
                            description.AppendChild(encryption);
                        }

                        // Sources are written only when the section has an a=ssrc line. The first
                        // SSRC gets a source element up front, and all later a=ssrc lines add
                        // parameters to the current source.
                        if (!string.IsNullOrEmpty(ssrc))
                        {
                            //First SSRC
                            XmlElement src = doc.CreateElement("source", "urn:xmpp:jingle:apps:rtp:ssma:0");
                            src.SetAttribute("ssrc", ssrc);
                            description.AppendChild(src);

                            lines = SDPUtil.FindLines(Media[i], "a=ssrc:");
                            if (lines != null && lines.Count > 0)
                            {
                                foreach (string ssrcline in lines)
                                {
                                    // Splits "a=ssrc:ID rest" at the first space. ID is compared
                                    // only with the previous SSRC, so a new source element starts
                                    // whenever the ID changes, and an ID that comes back after
                                    // another one gets a second source element.
                                    int p = ssrcline.IndexOf(' ');
                                    string thisSsrc = ssrcline.Substring(0, p).Substring(7);
                                    if (thisSsrc != ssrc)
                                    {
                                        ssrc = thisSsrc;
                                        src = doc.CreateElement("source", "urn:xmpp:jingle:apps:rtp:ssma:0");
                                        src.SetAttribute("ssrc", ssrc);
                                        description.AppendChild(src);
                                    }
                                    string ssrc_line = ssrcline.Substring(p + 1);
                                    XmlElement parameter = doc.CreateElement("parameter");
                                    // "cname:abc" becomes name "cname", value "abc". Only the
                                    // first colon splits, so "msid:s t" keeps "s t" as the value.
                                    // A bare attribute with no colon gets a name and no value.
                                    if (ssrc_line.IndexOf(":") == -1)
                                    {
                                        parameter.SetAttribute("name", ssrc_line);
                                    }
                                    else
                                    {
                                        parameter.SetAttribute("name", ssrc_line.Split(new char[] { ':' }, 2)[0]);
                                        parameter.SetAttribute("value", ssrc_line.Split(new char[] { ':' }, 2)[1]);
                                    }
                                    src.AppendChild(parameter);
                                }
                            }
                        }

                        // Simulcast
                        if (!string.IsNullOrEmpty(simulcast))
                        {
                            // The simulcast element carries the raw a=simulcast text and one rid
                            // child per a=rid line.
                            XmlElement sim = doc.CreateElement("simulcast", "urn:xmpp:jingle:apps:rtp:sim:0");
                            sim.SetAttribute("rids", simulcast);
                            lines = SDPUtil.FindLines(Media[i], "a=rid:");
                            foreach (string ridline in lines)
                            {
                                int p = ridline.IndexOf(' ');
                                // For "a=rid:h send", the text before the first space is
                                // "a=rid:h". Substring(6) drops "a=rid:", leaving rid "h".
                                string rid = ridline.Substring(0, p).Substring(6);
                                XmlElement rd = doc.CreateElement("rid", "urn:xmpp:jingle:apps:rtp:rid:0");
                                rd.SetAttribute("name", rid);
                                sim.AppendChild(rd);
                            }
                            description.AppendChild(sim);
                        }

                        lines = SDPUtil.FindLines(Media[i], "a=ssrc-group");
                        if (lines != null)
                        {
                            foreach (string ssrcgroupline in lines)
                            {
                                int p = ssrcgroupline.IndexOf(' ');
                                // For "a=ssrc-group:FID 111 222", the first token is
                                // "a=ssrc-group:FID". Substring(13) drops the 13 characters of
                                // "a=ssrc-group:", giving "FID". The loop below then emits sources
                                // 111 and 222.
                                string semantics = ssrcgroupline.Substring(0, p).Substring(13);
                                XmlElement ssrcgroup = doc.CreateElement("ssrc-group", "urn:xmpp:jingle:apps:rtp:ssma:0");
                                ssrcgroup.SetAttribute("semantics", semantics);
                                string ssrcs = ssrcgroupline.Substring(p + 1);
                                // Peels off one space-separated SSRC per pass. When no space
                                // follows a token, the whole remainder is the last SSRC and the
                                // loop ends.
                                while (ssrcs.Length > 0)
                                {
                                    p = ssrcs.IndexOf(' ');
                                    string theSsrc;
                                    if (p > 0)
                                    {
                                        theSsrc = ssrcs.Substring(0, p);
                                        ssrcs = ssrcs.Substring(p + 1);
                                    }
                                    else
                                    {
                                        theSsrc = ssrcs.Substring(0, ssrcs.Length);
                                        ssrcs = "";
                                    }
                                    XmlElement src = doc.CreateElement("source");
                                    src.SetAttribute("ssrc", theSsrc);
                                    ssrcgroup.AppendChild(src);
                                }
                                description.AppendChild(ssrcgroup);
                            }
                        }

                        // Optional: RTCP-MUX
                        line = SDPUtil.FindLine(Media[i], "a=rtcp-mux");
                        // A bare a=rtcp-mux line in the section adds an empty rtcp-mux child to
                        // the description.
                        if (!string.IsNullOrEmpty(line))
                        {
                            XmlElement rtcpMux = doc.CreateElement("rtcp-mux");
                            description.AppendChild(rtcpMux);
                        }

                        // XEP-0293
                        RtcpFbToJingle(i, description, "*");

                        // XEP-0294
                        lines = SDPUtil.FindLines(Media[i], "a=extmap:");
                        // Each a=extmap line becomes an rtp-hdrext element with the extension's
                        // URI and id. Lines without a direction get no senders attribute.
                        if (lines != null)
                        {
                            foreach (string extmapline in lines)
                            {
                                Extmap extmap = SDPUtil.ParseExtmap(extmapline);
                                XmlElement extmapElem = doc.CreateElement("rtp-hdrext", "urn:xmpp:jingle:apps:rtp:rtp-hdrext:0");
                                extmapElem.SetAttribute("uri", extmap.Uri);
                                extmapElem.SetAttribute("id", extmap.Value);
                                if (!string.IsNullOrEmpty(extmap.Direction))
                                {
                                    // SDP directions map to Jingle roles: sendonly to initiator,
                                    // recvonly to responder, sendrecv to both, inactive to none.
                                    // Any other direction text adds no senders attribute.
                                    switch (extmap.Direction)
                                    {
                                        case "sendonly":
                                            extmapElem.SetAttribute("senders", "initiator");
                                            break;
                                        case "recvonly":
                                            extmapElem.SetAttribute("senders", "responder");
                                            break;
                                        case "sendrecv":
                                            extmapElem.SetAttribute("senders", "both");
                                            break;
                                        case "inactive":
                                            extmapElem.SetAttribute("senders", "none");
                                            break;
                                    }
                                }
                                description.AppendChild(extmapElem);
                            }
                        }
                    }

                    // Candidates
                    TransportToJingle(i, content);

                    // Transport and candidates have already been appended by this point. The first
                    // direction found wins, checked in the order sendrecv, sendonly, recvonly,
                    // inactive, and if none is found the senders attribute is left unset.
                    if (!string.IsNullOrEmpty(SDPUtil.FindLine(Media[i], "a=sendrecv", Session)))
                    {
                        content.SetAttribute("senders", "both");
                    }
                    else if (!string.IsNullOrEmpty(SDPUtil.FindLine(Media[i], "a=sendonly", Session)))
                    {
                        content.SetAttribute("senders", "initiator");
                    }
                    else if (!string.IsNullOrEmpty(SDPUtil.FindLine(Media[i], "a=recvonly", Session)))
                    {
                        content.SetAttribute("senders", "responder");
                    }
                    else if (!string.IsNullOrEmpty(SDPUtil.FindLine(Media[i], "a=inactive", Session)))
                    {
                        content.SetAttribute("senders", "none");
                    }
                    // Port 0 without a=bundle-only marks the content as rejected, overriding any
                    // direction set just above. A bundled section that is only inactive on port 0
                    // keeps its direction.
                    if (mline.Port == "0" && string.IsNullOrEmpty(SDPUtil.FindLine(Media[i], "a=bundle-only", Session)))
                    {
                        content.SetAttribute("senders", "rejected");
                    }

                }
            }
            // The conference element is appended after all contents, so it is always the last
            // child added.
            if (!string.IsNullOrEmpty(confId))
            {
                XmlElement conf = doc.CreateElement("conference", "urn:xmpp:janus:1");
                conf.SetAttribute("id", confId);
                elem.AppendChild(conf);
            }
            return elem;    
        }

        /// <summary>
        /// Appends one transport element to elem. It holds the ICE credentials and candidates when
        /// SDPUtil.IceParams finds any, an sctpmap element for data channels, and one fingerprint
        /// element per a=fingerprint line.
        /// </summary>
        public void TransportToJingle(int mediaindex, XmlElement elem)
        {
            XmlDocument doc = elem.OwnerDocument;
            XmlElement tr;
            XmlElement r;
            IceParam ice;
            string line;
            string sctp;
            List<string> lines;

            // When ICE parameters are found, the transport gets the ice-udp namespace plus pwd and
            // ufrag. Otherwise a plain transport element with no namespace is used and no
            // candidates are written.
            ice = SDPUtil.IceParams(Media[mediaindex], Session);
            if (ice != null)
            {
                tr = doc.CreateElement("transport", "urn:xmpp:jingle:transports:ice-udp:1");
                tr.SetAttribute("pwd", ice.Pwd);
                tr.SetAttribute("ufrag", ice.Ufrag);

                lines = SDPUtil.FindLines(Media[mediaindex], "a=candidate:", Session);
                if (lines != null && lines.Count > 0)
                {
                    foreach (string candidateLine in lines)
                    {
                        r = doc.CreateElement("candidate");
                        // The ufrag is passed along with each candidate line. Every candidate
                        // field becomes an attribute only when it is non-empty, so absent fields
                        // are omitted instead of written as "".
                        IceCandidate candidate = IceCandidate.FromCandidateSDPString(candidateLine, ice.Ufrag);
                        if (!string.IsNullOrEmpty(candidate.Component))
                        {
                            r.SetAttribute("component", candidate.Component);
                        }
                        if (!string.IsNullOrEmpty(candidate.Foundation))
                        {
                            r.SetAttribute("foundation", candidate.Foundation);
                        }
                        if (!string.IsNullOrEmpty(candidate.Generation))
                        {
                            r.SetAttribute("generation", candidate.Generation);
                        }
                        if (!string.IsNullOrEmpty(candidate.Id))
                        {
                            r.SetAttribute("id", candidate.Id);
                        }
                        if (!string.IsNullOrEmpty(candidate.Ip))
                        {
                            r.SetAttribute("ip", candidate.Ip);
                        }
                        if (!string.IsNullOrEmpty(candidate.Port))
                        {
                            r.SetAttribute("port", candidate.Port);
                        }
                        if (!string.IsNullOrEmpty(candidate.Priority))
                        {
                            r.SetAttribute("priority", candidate.Priority);
                        }
                        if (!string.IsNullOrEmpty(candidate.Protocol))
                        {
                            r.SetAttribute("protocol", candidate.Protocol);
                        }
                        if (!string.IsNullOrEmpty(candidate.Type))
                        {
                            r.SetAttribute("type", candidate.Type);
                        }
                        if (!string.IsNullOrEmpty(candidate.RelAddr))
                        {
                            r.SetAttribute("rel-addr", candidate.RelAddr);
                        }
                        if (!string.IsNullOrEmpty(candidate.RelPort))
                        {
                            r.SetAttribute("rel-port", candidate.RelPort);
                        }
                        if (!string.IsNullOrEmpty(candidate.TcpType))
                        {
                            r.SetAttribute("tcptype", candidate.TcpType);
                        }
                        if (!string.IsNullOrEmpty(candidate.NetworkCost))
                        {
                            r.SetAttribute("cost", candidate.NetworkCost);
                        }
                        if (!string.IsNullOrEmpty(candidate.NetworkId))
                        {
                            r.SetAttribute("network", candidate.NetworkId);
                        }
                        tr.AppendChild(r);
                    }

                }
            }
            else
            {
                tr = doc.CreateElement("transport");
            }
            line = SDPUtil.FindLine(Media[mediaindex], "a=sctp-port:");
            sctp = SDPUtil.FindLine(Media[mediaindex], "a=sctpmap:");
            // a=sctp-port takes precedence over a=sctpmap when both are present. The check is
            // against null, so an empty result from FindLine would still take this branch.
            if (line != null)
            {
                string sctpport = SDPUtil.parseSCTPPort(line);
                r = doc.CreateElement("sctpmap", "urn:xmpp:jingle:transports:dtls-sctp:1");
                r.SetAttribute("number", sctpport);
                r.SetAttribute("protocol", "webrtc-datachannel");
                r.SetAttribute("streams", "0");
                var maxMessageSize = SDPUtil.FindLine(Media[mediaindex], "a=max-message-size:");
                // "a=max-message-size:" is 19 characters long, so a length above 19 means a value
                // follows it. Otherwise the value defaults to 65535. In this branch streams is
                // always "0".
                if (maxMessageSize?.Length > 19)
                {
                    r.SetAttribute("maxMessageSize", maxMessageSize.Substring(19));
                }
                else
                {
                    r.SetAttribute("maxMessageSize", "65535");
                }
                tr.AppendChild(r);
            }
            else if (sctp != null)
            {
                // Fields from the sctpmap line are used by position: [0] number, [1] protocol, [2]
                // max message size (default 65535) and [3] stream count (default 16).
                string[] sctpmap = SDPUtil.parseSCTPMap(sctp);
                r = doc.CreateElement("sctpmap", "urn:xmpp:jingle:transports:dtls-sctp:1");
                r.SetAttribute("number", sctpmap[0]);
                r.SetAttribute("protocol", sctpmap[1]);
                if (sctpmap.Length > 2)
                {
                    r.SetAttribute("maxMessageSize", sctpmap[2]);
                }
                else
                {
                    r.SetAttribute("maxMessageSize", "65535");
                }
                if (sctpmap.Length > 3)  /* Optional stream count attribute*/
                {
                    r.SetAttribute("streams", sctpmap[3]);
                }
                else
                {
                    r.SetAttribute("streams", "16");
                }
                tr.AppendChild(r);
            }
            lines = SDPUtil.FindLines(Media[mediaindex], "a=fingerprint:", Session);
            if (lines != null && lines.Count > 0)
            {
                foreach (string fingerprintLine in lines)
                {
                    Fingerprint fp = SDPUtil.ParseFingerprint(fingerprintLine);
                    r = doc.CreateElement("fingerprint", "urn:xmpp:jingle:apps:dtls:0");
                    r.InnerText = fp.FingerprintStr;
                    r.SetAttribute("hash", fp.Hash);
                    // The same a=setup value, taken from the first match, is attached to every
                    // fingerprint. Substring(8) drops the 8 characters of "a=setup:".
                    string setup = SDPUtil.FindLine(Media[mediaindex], "a=setup:", Session);
                    if (!string.IsNullOrEmpty(setup))
                    {
                        r.SetAttribute("setup", setup.Substring(8));
                    }
                    tr.AppendChild(r);
                }
            }
            // The transport is appended to elem only after it is complete, so it comes after any
            // description element added by toJingle.
            elem.AppendChild(tr);
        }

        /// <summary>
        /// Writes a=rtcp-fb lines for one payload type, or "*" for wildcard lines, as XEP-0293
        /// children of elem. For example, Type "nack" with Params ["pli"] gives rtcp-fb type="nack"
        /// subtype="pli", and Type "trr-int" gives an rtcp-fb-trr-int element whose value is the
        /// first parameter.
        /// </summary>
        public void RtcpFbToJingle(int mediaindex, XmlElement elem, string payloadtype)
        {
            XmlElement rtcpFbElem;
            XmlDocument doc = elem.OwnerDocument;
            List<string> lines = SDPUtil.FindLines(Media[mediaindex], "a=rtcp-fb:" + payloadtype);
            foreach (string line in lines)
            {
                Rtcpfb rtcpfb = SDPUtil.ParseRtcpfb(line);
                if (rtcpfb.Type == "trr-int")
                {
                    rtcpFbElem = doc.CreateElement("rtcp-fb-trr-int", "urn:xmpp:jingle:apps:rtp:rtcp-fb:0");
                    // trr-int reads Params[0] without checking it, so a trr-int line must carry a
                    // value.
                    rtcpFbElem.SetAttribute("value", rtcpfb.Params[0]);
                }
                else
                {
                    rtcpFbElem = doc.CreateElement("rtcp-fb", "urn:xmpp:jingle:apps:rtp:rtcp-fb:0");
                    rtcpFbElem.SetAttribute("type", rtcpfb.Type);
                    if(rtcpfb.Params != null && rtcpfb.Params.Count > 0)
                    {
                        rtcpFbElem.SetAttribute("subtype", rtcpfb.Params[0]);
                    }
                }
                elem.AppendChild(rtcpFbElem);
            }
        }

        /// <summary>
        /// Inverse of RtcpFbToJingle. It turns the feedback children of elem into SDP lines, each
        /// ending in "\r\n", all tagged with payloadtype. For example, type nack with subtype pli
        /// for payload 100 gives "a=rtcp-fb:100 nack pli\r\n". The result is "" when there are no
        /// such children.
        /// </summary>
        public string RtcpFbFromJingle(XmlElement elem, string payloadtype)
        {
            string ret = "";
            XmlElement rtcpFbElem;

            // Only the first trr-int element is used. It is written with the given payload type,
            // and its value defaults to 0.
            List<XmlNode> nodes = SDPUtil.SearchNodes(elem, "rtcp-fb-trr-int[urn:xmpp:jingle:apps:rtp:rtcp-fb:0]", true);
            if(nodes.Count > 0)
            {
                rtcpFbElem = nodes[0] as XmlElement;
                ret += "a=rtcp-fb:" + payloadtype + " " + "trr-int" + " ";
                if(!string.IsNullOrEmpty(rtcpFbElem.GetAttribute("value")))
                {
                    ret += rtcpFbElem.GetAttribute("value");
                }
                else
                {
                    ret += "0";
                }
                ret += "\r\n";
            }

            // Every rtcp-fb element gives one line. The subtype is appended only when it is
            // non-empty, so "a=rtcp-fb:100 nack" stays valid.
            nodes = SDPUtil.SearchNodes(elem, "rtcp-fb[urn:xmpp:jingle:apps:rtp:rtcp-fb:0]", true);
            if (nodes != null && nodes.Count > 0)
            {
                foreach(XmlNode node in nodes)
                {
                    rtcpFbElem = node as XmlElement;
                    ret += "a=rtcp-fb:" + payloadtype + " " + rtcpFbElem.GetAttribute("type");
                    if(!string.IsNullOrEmpty(rtcpFbElem.GetAttribute("subtype")))
                    {
                        ret += " "  + rtcpFbElem.GetAttribute("subtype");
                    }
                    ret += "\r\n";
                }
            }
            return ret;
        }



        /// <summary>
        /// Rebuilds this object from a Jingle element. It writes a fixed session header, then the
        /// group lines, copies that text into Session, appends one Media entry per content element
        /// via Jingle2media, and optionally adds an msid-semantic line. Raw is rebuilt at the end.
        /// </summary>
        public void FromJingle(XmlElement jingleElement)
        {
            // The v, o, s and t lines are fixed text, independent of the Jingle input.
            Raw = "v=0\r\n" +
                  "o=- 1923518516 2 IN IP4 0.0.0.0\r\n" +
                  "s=-\r\n" +
                  "t=0 0\r\n";

            // Groups in the grouping:0 namespace are tried first. Their semantics attribute is
            // used, and their type attribute only when semantics is empty. The RFC 5888 namespace
            // is consulted only when no grouping:0 group exists.
            List<XmlNode> groups = SDPUtil.SearchNodes(jingleElement, "group[urn:xmpp:jingle:apps:grouping:0]", true);
            if (groups != null && groups.Count > 0)
            {
                foreach(XmlNode node in groups)
                {
                    XmlElement gElem = node as XmlElement;
                    List<XmlNode> nodes = SDPUtil.SearchNodes(gElem, "content", true);
                    if (nodes != null && nodes.Count > 0)
                    {
                        List<string> gDefs = new List<string>();
                        foreach (XmlNode childNode in nodes)
                        {
                            gDefs.Add((childNode as XmlElement).GetAttribute("name"));
                        }
                        // For example, semantics "BUNDLE" with contents "audio" and "video" gives
                        // "a=group:BUNDLE audio video". A group with no content children writes no
                        // line.
                        Raw += "a=group:" + ((!string.IsNullOrEmpty(gElem.GetAttribute("semantics"))) ? gElem.GetAttribute("semantics") : gElem.GetAttribute("type")) + " " + string.Join(" ", gDefs) + "\r\n";
                    }
                }
            }
            else 
            { 
                groups = SDPUtil.SearchNodes(jingleElement, "group[urn:ietf:rfc:5888]", true);
                if (groups != null && groups.Count > 0)
                {
                    foreach (XmlNode node in groups)
                    {
                        XmlElement gElem = node as XmlElement;
                        List<XmlNode> nodes = SDPUtil.SearchNodes(gElem, "content", true);
                        if (nodes != null && nodes.Count > 0)
                        {
                            List<string> gDefs = new List<string>();
                            foreach (XmlNode childNode in nodes)
                            {
                                gDefs.Add((childNode as XmlElement).GetAttribute("name"));
                            }
                            Raw += "a=group:" + gElem.GetAttribute("type") + " " + string.Join(" ", gDefs) + "\r\n";
                        }
                    }
                }
                else
                {
                    // see XEP-0338
                    List<XmlNode> contentNodes = SDPUtil.SearchNodes(jingleElement, "content", true);
                    // Last resort when no group element exists: every content that has a bundle
                    // child is listed in a single a=group:BUNDLE line. Nothing is written if none
                    // have one.
                    if (contentNodes != null && contentNodes.Count > 0)
                    {
                        List<string> bundle = new List<string>();
                        foreach (XmlNode node in contentNodes)
                        {
                            XmlElement content = node as XmlElement;
                            List<XmlNode> nodes = SDPUtil.SearchNodes(content, "bundle", true);
                            if (nodes != null && nodes.Count > 0)
                            {

                                bundle.Add(content.GetAttribute("name"));
                            }
                        }
                        if (bundle.Count > 0)
                        {
                            Raw += "a=group:BUNDLE " + string.Join(" ", bundle) + "\r\n";
                        }
                    }
                }
            }

            // Session is frozen here, so it holds the header and group lines. The msid-semantic
            // line below is appended to it separately.
            Session = Raw;

            List<XmlNode> contents = SDPUtil.SearchNodes(jingleElement, "content", true);
            if (contents != null && contents.Count > 0)
            {
                // The constructor already creates Media, so new sections are appended after any
                // the object already held. With an empty constructor string, Split yields one
                // empty chunk that becomes Session, and Media starts empty.
                if(Media == null)
                {
                    Media = new List<string>();
                }
                foreach(XmlNode node in contents)
                {
                    Media.Add(Jingle2media(node as XmlElement));
                }
            }

            // A single "a=msid-semantic: WMS" line is added as soon as any section passes
            // SDPUtil.CheckMsidSemantic. The break keeps the line from being added twice.
            foreach(string media in Media)
            {
                if (SDPUtil.CheckMsidSemantic(media))
                {
                    Session += "a=msid-semantic: WMS\r\n";
                    break;
                }
            }
            // Session and Media are joined, then passed through SDPUtil.RemoveEmptyLines.
            // Jingle2media can emit bare "\r\n" lines, for example for source parameters it skips.
            Raw = SDPUtil.RemoveEmptyLines(Session + string.Join("", Media));
        }

        /// <summary>
        /// Builds the SDP text for one Jingle content element, each line ending in "\r\n". The
        /// order is: m= line, c= line, a=rtcp, ICE and fingerprints, simulcast, direction, mid,
        /// rtcp-mux, crypto, payload rtpmap/fmtp/rtcp-fb, wildcard rtcp-fb, extmap, sources,
        /// ssrc-groups, then msid-derived ssrc lines.
        /// </summary>
        public string Jingle2media(XmlElement content)
        {
            string ret = "";
            XmlElement transport;
            XmlElement element;
            List<XmlNode> nodes, subNodes;

            XmlElement description = null;
            // Only the first description and the first transport child are used. Either may be
            // absent and stay null.
            nodes = SDPUtil.SearchNodes(content, "description", false);
            if (nodes.Count > 0)
            {
                description = nodes[0] as XmlElement;
            }

            XmlElement tr = null;
            nodes = SDPUtil.SearchNodes(content, "transport", false);
            if (nodes.Count > 0)
            {
                tr = nodes[0] as XmlElement;
            }

            MLine mline = new MLine();
            mline.Media = (description != null) ? description.GetAttribute("media") : "";
            // Port 9 is the fixed placeholder for every m-line. A content whose senders attribute
            // is "rejected" gets port 0 instead, the value toJingle maps back to "rejected".
            mline.Port = "9";

            // we want to force rejected m-lines to port 0
            // see XEP-0167 ยง 6 Fallback (http://xmpp.org/extensions/xep-0167.html#fallback)
            if (content.GetAttribute("senders") == "rejected")
            {
                mline.Port = "0";
            }

            bool hasfingerprint = false;
            List<XmlNode> fingerprints = SDPUtil.SearchNodes(tr, "fingerprint", true);
            XmlNode sctp = null;
            if (tr != null)
            {
                sctp = SDPUtil.SearchNode(tr, "sctpmap", true);

                if (fingerprints.Count > 0)
                {
                    hasfingerprint = true;
                }
            }

            List<XmlNode> encryptionNodes = SDPUtil.SearchNodes(description, "encryption", false);
            // The protocol is chosen as follows. A DTLS-namespaced fingerprint gives UDP/DTLS/SCTP
            // when an sctpmap exists, or RTP/SAVPF otherwise. Any other fingerprint or an
            // encryption element also gives RTP/SAVPF. Anything else gives RTP/AVPF.
            if (hasfingerprint || encryptionNodes.Count > 0)
            {
                if (SDPUtil.SearchNodes(tr, "fingerprint[urn:xmpp:jingle:apps:dtls:0]", true).Count > 0)
                {
                    mline.Proto = (sctp != null) ? "UDP/DTLS/SCTP" : "RTP/SAVPF";
                }
                else
                {
                    mline.Proto = "RTP/SAVPF";
                }
            }
            else
            {
                mline.Proto = "RTP/AVPF";
            }

            // A content with an sctpmap always gets a fixed m=application data-channel line. The
            // protocol chosen above is ignored, and the port number comes from the sctpmap number
            // attribute.
            if (sctp != null)
            {
                ret += string.Format("m=application {0} UDP/DTLS/SCTP webrtc-datachannel\r\n", mline.Port);
                ret += string.Format("a=sctp-port:{0}\r\n", (sctp.Attributes["number"] != null) ? sctp.Attributes["number"].Value : "");
                ret += string.Format("a=max-message-size:{0}\r\n", (sctp.Attributes["maxMessageSize"] != null) ? sctp.Attributes["maxMessageSize"].Value : "65535");
            }
            else
            {
                // For RTP contents, the m-line format list is the payload-type ids in document
                // order.
                nodes = SDPUtil.SearchNodes(description, "payload-type", false);
                if (nodes != null && nodes.Count > 0)
                {
                    mline.Fmt = new List<string>();
                    foreach (XmlNode node in nodes)
                    {
                        mline.Fmt.Add((node as XmlElement)?.GetAttribute("id"));
                    }
                }
                ret += SDPUtil.BuildMline(mline) + "\r\n";
            }
            ret += "c=IN IP4 0.0.0.0\r\n";
            if (sctp == null)
            {
                ret += "a=rtcp:" + mline.Port + " IN IP4 0.0.0.0\r\n";
            }
            var transports = SDPUtil.SearchNodes(content, "transport[urn:xmpp:jingle:transports:ice-udp:1]", true);
            if (transports.Count > 0)
            {
                tr = transports[0] as XmlElement;
                // XmlElement.GetAttribute returns an empty string, not null, for a missing
                // attribute. So ufrag and pwd lines are written whenever an ice-udp transport
                // exists, even if empty.
                if (tr.GetAttribute("ufrag") != null)
                {
                    ret += SDPUtil.BuildIceufrag(tr.GetAttribute("ufrag")) + "\r\n";
                }
                if (tr.GetAttribute("pwd") != null)
                {
                    ret += SDPUtil.BuildIcepwd(tr.GetAttribute("pwd")) + "\r\n";
                }
                ret += "" + "a=ice-options:trickle\r\n";

                // Fingerprint and setup lines are written only inside this ice-udp branch. A
                // fingerprint under a transport in another namespace therefore affects only the
                // protocol chosen above.
                if (fingerprints != null && fingerprints.Count > 0)
                {
                    foreach (XmlNode node in fingerprints)
                    {
                        tr = node as XmlElement;
                        ret += "a=fingerprint:" + tr.GetAttribute("hash");
                        ret += " " + tr.InnerText;
                        ret += "\r\n";
                        // An a=setup line is emitted after each fingerprint that carries a setup value.
                        if (!string.IsNullOrEmpty(tr.GetAttribute("setup")))
                        {
                            ret += "a=setup:" + tr.GetAttribute("setup") + "\r\n";
                        }
                    }
                }
            }
            // Simulcast
            nodes = SDPUtil.SearchNodes(content, "description/simulcast[urn:xmpp:jingle:apps:rtp:sim:0]", false);
            // Only the first simulcast element is used. Each of its rid children is written as
            // "a=rid:NAME recv", whatever direction the original rid had.
            if (nodes.Count > 0)
            {
                element = nodes[0] as XmlElement;
                if (element.GetAttribute("rids") != null)
                {
                    ret += "" + "a=simulcast: " + element.GetAttribute("rids") + "\r\n";
                }

                nodes = SDPUtil.SearchNodes(element, "rid", true);
                if (nodes != null && nodes.Count > 0)
                {
                    foreach (XmlNode node in nodes)
                    {
                        element = node as XmlElement;
                        ret += "a=rid:" + element.GetAttribute("name") + " recv";
                        ret += "\r\n";
                    }
                }
            }


            // Maps Jingle roles back to SDP directions, the reverse of toJingle. "rejected", a
            // missing value or any other value writes no direction line.
            switch (content.GetAttribute("senders"))
            {
                case "initiator":
                    ret += "a=sendonly\r\n";
                    break;
                case "responder":
                    ret += "a=recvonly\r\n";
                    break;
                case "none":
                    ret += "a=inactive\r\n";
                    break;
                case "both":
                    ret += "a=sendrecv\r\n";
                    break;
            }
            // The mid is the content name, so group lines built from content names refer to these
            // mids.
            ret += "a=mid:" + content.GetAttribute("name") + "\r\n";

            // <description><rtcp-mux/></description>
            // see http://code.google.com/p/libjingle/issues/detail?id=309 -- no spec though
            // and http://mail.jabber.org/pipermail/jingle/2011-December/001761.html
            nodes = SDPUtil.SearchNodes(description, "rtcp-mux", false);
            if (nodes.Count > 0)
            {
                ret += "a=rtcp-mux\r\n";
            }

            // A crypto line is written as "a=crypto:TAG SUITE KEYPARAMS", followed by
            // session-params only when that attribute is non-empty.
            nodes = SDPUtil.SearchNodes(description, "encryption/crypto", false);
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    element = node as XmlElement;
                    ret += "a=crypto:" + element.GetAttribute("tag");
                    ret += " " + element.GetAttribute("crypto-suite");
                    ret += " " + element.GetAttribute("key-params");
                    if (!string.IsNullOrEmpty(element.GetAttribute("session-params")))
                    {
                        ret += " " + element.GetAttribute("session-params");
                    }
                    ret += "\r\n";
                }
            }
            nodes = SDPUtil.SearchNodes(description, "payload-type", false);
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    element = node as XmlElement;
                    ret += SDPUtil.BuildRtpmap(element) + "\r\n";
                    subNodes = SDPUtil.SearchNodes(element, "parameter", true);
                    if (subNodes != null && subNodes.Count > 0)
                    {
                        // Parameters are joined with ";". A named parameter gives "name=value" and
                        // an unnamed one gives its value alone. For example, minptime=10 and
                        // useinbandfec=1 for id 111 give "a=fmtp:111 minptime=10;useinbandfec=1".
                        ret += "a=fmtp:" + element.GetAttribute("id") + " ";

                        List<string> parameters = new List<string>();
                        foreach (XmlNode subNode in subNodes)
                        {
                            transport = subNode as XmlElement;
                            if (!string.IsNullOrEmpty(transport.GetAttribute("name")))
                            {
                                parameters.Add(transport.GetAttribute("name") + "=" + transport.GetAttribute("value"));
                            }
                            else
                            {
                                parameters.Add(transport.GetAttribute("value"));
                            }
                        }
                        if (parameters.Count > 0)
                        {
                            ret += string.Join(";", parameters);
                        }
                        ret += "\r\n";
                    }

                    // xep-0293
                    ret += RtcpFbFromJingle(element, element.GetAttribute("id"));
                }
            }
            // xep-0293
            ret += RtcpFbFromJingle(description, "*");

            // xep-0294
            nodes = SDPUtil.SearchNodes(description, "rtp-hdrext[urn:xmpp:jingle:apps:rtp:rtp-hdrext:0]", true);
            // Header extensions are written as "a=extmap:ID URI". Any senders attribute is not
            // turned back into a direction.
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    element = node as XmlElement;
                    ret += "a=extmap:" + element.GetAttribute("id") + " " + element.GetAttribute("uri") + "\r\n";
                }
            }

            //Source
            nodes = SDPUtil.SearchNodes(content, "description/source[urn:xmpp:jingle:apps:rtp:ssma:0]", false);
            // Each source parameter with both a name and a value becomes "a=ssrc:SSRC name:value".
            // A parameter lacking either still appends "\r\n", leaving an empty line for
            // FromJingle's RemoveEmptyLines pass.
            if (nodes != null && nodes.Count > 0)
            {
                string ssrc = "";
                foreach (XmlNode node in nodes)
                {
                    element = node as XmlElement;
                    ssrc = element.GetAttribute("ssrc");
                    subNodes = SDPUtil.SearchNodes(element, "parameter", true);
                    if (subNodes != null && subNodes.Count > 0)
                    {
                        foreach (XmlNode subNode in subNodes)
                        {
                            element = subNode as XmlElement;
                            if (!string.IsNullOrEmpty(element.GetAttribute("name")) && !string.IsNullOrEmpty(element.GetAttribute("value")))
                            {
                                ret += "a=ssrc:" + ssrc + " " + element.GetAttribute("name") + ":" + element.GetAttribute("value");
                            }
                            ret += "\r\n";
                        }
                    }
                }
            }

            //SSRC-Group
            nodes = SDPUtil.SearchNodes(content, "description/ssrc-group[urn:xmpp:jingle:apps:rtp:ssma:0]", false);
            // Each ssrc-group becomes "a=ssrc-group:SEMANTICS" followed by its source SSRCs,
            // separated by spaces. For example, FID with 111 and 222 gives "a=ssrc-group:FID 111
            // 222".
            if (nodes != null && nodes.Count > 0)
            {
                string semantics = "";
                foreach (XmlNode node in nodes)
                {
                    element = node as XmlElement;
                    semantics = element.GetAttribute("semantics");
                    ret += "a=ssrc-group:" + semantics;

                    subNodes = SDPUtil.SearchNodes(element, "source", true);
                    if (subNodes != null && subNodes.Count > 0)
                    {
                        foreach (XmlNode subNode in subNodes)
                        {
                            element = subNode as XmlElement;
                            ret += " " + element.GetAttribute("ssrc");
                        }
                    }
                    ret += "\r\n";

                }
            }



            // XEP-0339 handle ssrc-group attributes
            List<Dictionary<string, string>> parsedSsrcs = SDPUtil.ParseSsrc(content);
            // Tracks msid values already written, so each distinct msid produces at most one
            // a=msid line across all SSRCs of this content.
            List<string> linesForMsid = new List<string>();
            foreach (Dictionary<string, string> parsedSsrc in parsedSsrcs)
            {
                string msid = "";
                // Only SSRC entries with an mslabel not starting with "-" contribute. For each, an
                // a=msid line (when it is new) is followed by one a=ssrc line per key other than
                // "ssrc", in the dictionary's enumeration order.
                if (parsedSsrc.ContainsKey("mslabel") && !parsedSsrc["mslabel"].StartsWith("-"))
                {
                    if (parsedSsrc.ContainsKey("msid") && !linesForMsid.Contains(parsedSsrc["msid"]))
                    {
                        msid = "a=msid:" + parsedSsrc["msid"] + "\r\n";
                        linesForMsid.Add(parsedSsrc["msid"]);
                    }
                    foreach (string key in parsedSsrc.Keys)
                    {
                        if (key != "ssrc")
                        {
                            msid += "a=ssrc:" + parsedSsrc["ssrc"] + " " + key + ":" + parsedSsrc[key] + "\r\n";
                        }
                    }
                    ret += msid;
                }
            }
            // The returned text always ends in "\r\n" or is empty, so FromJingle can concatenate
            // the sections directly.
            return ret;
        }
    }

}
