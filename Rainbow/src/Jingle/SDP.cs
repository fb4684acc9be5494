/*
 * Converts a WebRTC-style SDP text to and from Jingle XML, and edits it in between. The
 * constructor cuts the text into a session block and one block per m= section. Mangle and the two
 * Remove methods edit those blocks, and each of them rebuilds Raw from Session plus the joined
 * Media list. toJingle walks each audio or video block and emits content, description and payload
 * elements, calling TransportToJingle and RtcpFbToJingle for the transport and feedback parts.
 * FromJingle goes the other way: it writes a fixed session header plus group lines, turns each
 * content into a media block through Jingle2media and RtcpFbFromJingle, and then recomposes Raw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Rainbow.Jingle
{
    /// <summary>
    /// Holds one SDP in split form. Raw is kept current only by the methods here, so direct edits
    /// to Media or Session leave Raw stale until one of them runs.
    /// </summary>
    internal class SDP
    {
        /// <summary>
        /// One entry per m= section, each starting with "m=" and ending in "\r\n", except possibly
        /// the last, which keeps whatever tail the input text had.
        /// </summary>
        public List<string> Media;
        /// <summary>
        /// Everything before the first m= line; after the constructor it always ends in "\r\n".
        /// </summary>
        public string Session;
        /// <summary>
        /// Full text, rebuilt as Session followed by all Media entries in order.
        /// </summary>
        public string Raw;

        public SDP(string sdp)
        {
            // Splitting on "\r\nm=" consumes the line break and the "m=" of every media line. For
            // example, "v=0\r\ns=-\r\nm=audio 9 X\r\na=y\r\nm=video 9 X" gives ["v=0\r\ns=-",
            // "audio 9 X\r\na=y", "video 9 X"]. An "m=" at the very start of the text is not split
            // off, since no "\r\n" precedes it.
            Media = sdp.Split(new[] { "\r\nm=" }, StringSplitOptions.None).ToList();
            for (int i = 1; i < Media.Count; i++)
            {
                // Restores the consumed "m=" prefix and, for every chunk but the last, the
                // consumed line break, so each entry is a complete block and concatenation
                // reproduces the input.
                Media[i] = "m=" + Media[i];
                if (i != Media.Count - 1) Media[i] += "\r\n";
            }
            // The leading chunk is taken as the session part. Its line break was eaten by the
            // split, hence the appended "\r\n".
            Session = SDPUtil.Shift(ref Media) + "\r\n";
            // For input laid out as in the example above, this reproduces the original text
            // exactly.
            Raw = Session + string.Join("", Media);
        }

        // remove iSAC and CN from SDP
        public void Mangle()
        {
            for (int i = 0; i < Media.Count; i++)
            {
                // A block ending in "\r\n" splits into a trailing empty element, and SDPUtil.Pop
                // is applied on the next line before the m= line is parsed. The rebuilt block
                // below gives every kept line its own "\r\n".
                List<string> lines = Media[i].Split(new[] { "\r\n" }, StringSplitOptions.None).ToList();
                SDPUtil.Pop(ref lines);
                // The first remaining line is taken as the m= line; its parsed form is rebuilt
                // later with a new format list.
                MLine mline = SDPUtil.parse_mline(SDPUtil.Shift(ref lines));
                // Only audio sections are rewritten; video and other blocks keep their text
                // untouched.
                if (mline.Media == "audio")
                {
                    string rtpmaplines = "";
                    // The format list is rebuilt from scratch. Afterwards the m= line lists
                    // exactly the ids of the kept a=rtpmap lines, in the order those lines appear,
                    // and payload ids with no a=rtpmap line drop out of it.
                    mline.Fmt.Clear();
                    for (int j = 0; j < lines.Count; j++)
                    {
                        if (lines[j].StartsWith("a=rtpmap:"))
                        {
                            Rtpmap rtpmap = SDPUtil.parse_rtpmap(lines[j]);
                            // Names are compared case-sensitively, so only "CN" and "ISAC" in that
                            // exact spelling are removed. For example, "a=rtpmap:13 CN/8000" is
                            // dropped and id 13 leaves the m= line.
                            if (rtpmap.Name != "CN" &&
                                rtpmap.Name != "ISAC")
                            {
                                mline.Fmt.Add(rtpmap.Id);
                                rtpmaplines += lines[j] + "\r\n";
                            }
                        }
                        else
                        {
                            // Every line that is not an rtpmap line, fmtp and rtcp-fb lines
                            // included, is kept as is.
                            rtpmaplines += lines[j] + "\r\n";
                        }
                    }
                    // Replaces the block with the rebuilt m= line followed by the kept lines, each
                    // terminated with "\r\n".
                    Media[i] = SDPUtil.build_mline(mline) + "\r\n";
                    Media[i] += rtpmaplines;
                }
            }
            // Refreshes Raw so it matches the edited blocks.
            Raw = Session + string.Join("", Media);
        }


        /// <summary>
        /// Removes every session-level line found with the given prefix and returns those lines.
        /// Each removal matches the line text plus "\r\n". Because Replace drops every identical
        /// copy at once, duplicates all go on the first pass and later passes for them do nothing.
        /// </summary>
        public List<string> RemoveSessionLines(string prefix)
        {
            List<string> lines = SDPUtil.find_lines(Session, prefix);
            foreach (string l in lines)
            {
                Session = Session.Replace(l + "\r\n", "");
            }
            Raw = Session + string.Join("", Media);
            return lines;
        }

        /// <summary>
        /// Same as RemoveSessionLines, but for one media block; mediaindex must be a valid index
        /// into Media. A line in the last block is removed only when "\r\n" follows it, which is
        /// not the case for a final line with no trailing break.
        /// </summary>
        public List<string> RemoveMediaLines(int mediaindex, string prefix)
        {
            List<string> lines = SDPUtil.find_lines(Media[mediaindex], prefix);
            foreach (string l in lines)
            {
                Media[mediaindex] = Media[mediaindex].Replace(l + "\r\n", "");
            }
            Raw = Session + string.Join("", Media);
            return lines;
        }


        /// <summary>
        /// Appends Jingle children to elem and returns that same elem: group elements, one content
        /// per audio or video section, and an optional conference. thecreator becomes each
        /// content's creator attribute. confId, when non-empty, is written last as a conference
        /// element carrying that id.
        /// </summary>
        public XmlElement toJingle(XmlElement elem, string thecreator, string confId)
        {
            XmlDocument doc = elem.OwnerDocument;
            List<string> bundlelines = SDPUtil.find_lines(Session, "a=group:");
            if (bundlelines != null && bundlelines.Count > 0)
            {
                for (int i = 0; i < bundlelines.Count; i++)
                {
                    List<string> l = bundlelines[i].Split(' ').ToList();
                    // For "a=group:BUNDLE audio video", the space split gives ["a=group:BUNDLE",
                    // "audio", "video"]. The first token minus its 8-character prefix is the
                    // semantics "BUNDLE", and the remaining tokens become content children named
                    // audio and video.
                    string semantics = SDPUtil.Shift(ref l).Substring(8);// strip a=group:
                    XmlElement bundleel = doc.CreateElement("group", "urn:xmpp:jingle:apps:grouping:0");
                    bundleel.SetAttribute("semantics", semantics);
                    for (int j = 0; j < l.Count; j++)
                    {
                        XmlElement bundlsubel = doc.CreateElement("content");
                        bundlsubel.SetAttribute("name", l[j]);
                        bundleel.AppendChild(bundlsubel);
                    }
                    elem.AppendChild(bundleel);
                }
            }

            for (int i = 0; i < Media.Count; i++)
            {
                // Only the first line of the block is parsed here. Sections whose media is neither
                // audio nor video are skipped entirely, so they produce no content element and no
                // transport.
                MLine mLine = SDPUtil.parse_mline(Media[i].Split(new[] { "\r\n" }, StringSplitOptions.None)[0]);
                if (mLine.Media != "audio" && mLine.Media != "video")
                {
                    continue;
                }
                string ssrcs = SDPUtil.find_line(Media[i], "a=ssrc:");
                List<string> lines;
                string ssrc;
                // The first a=ssrc line gives the primary source. For example, "a=ssrc:1234
                // cname:x" minus its 7-character prefix, cut at the first space, yields "1234";
                // with no such line, ssrc is null.
                if (!string.IsNullOrEmpty(ssrcs))
                    ssrc = ssrcs.Substring(7).Split(' ')[0];
                else
                    ssrc = null;
                string simulcast = "";
                ssrcs = SDPUtil.find_line(Media[i], "a=simulcast:");
                // Takes the text after the 12-character "a=simulcast:" prefix, trimmed. It is null
                // when no such line exists, which later skips the simulcast element.
                if (!string.IsNullOrEmpty(ssrcs))
                    simulcast = ssrcs.Substring(12).Trim();
                else
                    simulcast = null;
                XmlElement elem_content = doc.CreateElement("content");
                elem_content.SetAttribute("creator", thecreator);
                // The media type is the default name. A mid value overrides it just below, so the
                // name matches the entries in the group lines written above.
                elem_content.SetAttribute("name", mLine.Media);

                ssrcs = SDPUtil.find_line(Media[i], "a=mid:");
                if (!string.IsNullOrEmpty(ssrcs))
                {
                    string mid = SDPUtil.parse_mid(ssrcs);
                    elem_content.SetAttribute("name", mid);
                }

                // The content is attached before its children are built. A transport is added to
                // it further down whether or not a description follows.
                elem.AppendChild(elem_content);

                ssrcs = SDPUtil.find_line(Media[i], "a=rtpmap:");
                // A description is emitted only when the block has at least one a=rtpmap line.
                if (!string.IsNullOrEmpty(ssrcs))
                {
                    XmlElement description = doc.CreateElement("description", "urn:xmpp:jingle:apps:rtp:1");
                    description.SetAttribute("media", mLine.Media);
                    if (!string.IsNullOrEmpty(ssrc))
                    {
                        description.SetAttribute("ssrc", ssrc);
                    }
                    elem_content.AppendChild(description);
                    // Emits one payload-type per format id of the m= line, in m= order. Each one
                    // looks up its rtpmap line and optional fmtp line by that id.
                    for (int j = 0; j < mLine.Fmt.Count; j++)
                    {
                        ssrcs = SDPUtil.find_line(Media[i], "a=rtpmap:" + mLine.Fmt[j]);
                        Rtpmap rtpmap = SDPUtil.parse_rtpmap(ssrcs);
                        XmlElement payload = doc.CreateElement("payload-type");
                        payload.SetAttribute("channels", rtpmap.Channels);
                        payload.SetAttribute("clockrate", rtpmap.Clockrate);
                        payload.SetAttribute("id", rtpmap.Id);
                        payload.SetAttribute("name", rtpmap.Name);
                        ssrcs = SDPUtil.find_line(Media[i], "a=fmtp:" + mLine.Fmt[j]);
                        if (!string.IsNullOrEmpty(ssrcs))
                        {
                            List<Fmtp> fmtp = SDPUtil.parse_fmtp(ssrcs);
                            if (fmtp != null)
                            {
                                for (int t = 0; t < fmtp.Count; t++)
                                {
                                    XmlElement param = doc.CreateElement("parameter");
                                    param.SetAttribute("name", fmtp[t].Name);
                                    param.SetAttribute("value", fmtp[t].Value);
                                    payload.AppendChild(param);
                                }
                            }
                        }
                        // Feedback lines specific to this payload id go inside the payload-type
                        // element.
                        RtcpFbToJingle(i, payload, mLine.Fmt[j]); // XEP-0293
                        description.AppendChild(payload);
                    }


                    // Session is passed as well, so crypto lines are looked for beyond this media
                    // block. Any line found yields an encryption element marked required, with one
                    // crypto child per line.
                    lines = SDPUtil.find_lines(Media[i], "a=crypto:", Session);
                    if (lines != null && lines.Count > 0)
                    {
                        XmlElement cryptoel = doc.CreateElement("encryption");
                        cryptoel.SetAttribute("required", "1");
                        foreach (string crypto_line in lines)
                        {
                            Crypto crypto = SDPUtil.parse_crypto(crypto_line);
                            XmlElement cryptoelsub = doc.CreateElement("crypto");
                            cryptoelsub.SetAttribute("tag", crypto.Tag);
                            cryptoelsub.SetAttribute("crypto-suite", crypto.CryptoSuite);
                            cryptoelsub.SetAttribute("key-params", crypto.KeyParams);
                            cryptoelsub.SetAttribute("session-params", crypto.SessionParams);
                            cryptoel.AppendChild(cryptoelsub);
                        }
                        description.AppendChild(cryptoel);
                    }

                    // The primary ssrc appears both on the description and as the first source
                    // element. Further source elements are started whenever the ssrc changes from
                    // one a=ssrc line to the next.
                    if (!string.IsNullOrEmpty(ssrc))
                    {
                        // XEP-0339
                        XmlElement sourceel = doc.CreateElement("source", "urn:xmpp:jingle:apps:rtp:ssma:0");
                        sourceel.SetAttribute("ssrc", ssrc);
                        description.AppendChild(sourceel);

                        // a=ssrc lines are about the media streams, which is why they're attached to <description> in the XML
                        lines = SDPUtil.find_lines(Media[i], "a=ssrc:");
                        if (lines != null && lines.Count > 0)
                        {
                            foreach (string ssrctag in lines)
                            {
                                int ind = ssrctag.IndexOf(' ');
                                // For example, "a=ssrc:1234 msid:s t" gives newssrc "1234". A new
                                // source element starts only when this differs from the previous
                                // line's ssrc, so lines for one ssrc share an element only when
                                // they are adjacent.
                                string newssrc = ssrctag.Substring(0, ind).Substring(7);
                                if (newssrc != ssrc)
                                {
                                    ssrc = newssrc;
                                    sourceel = doc.CreateElement("source", "urn:xmpp:jingle:apps:rtp:ssma:0");
                                    sourceel.SetAttribute("ssrc", ssrc);
                                    description.AppendChild(sourceel);
                                }
                                // Everything after the first space is the attribute. It is split
                                // at its first colon only, so "msid:s t" becomes name "msid" and
                                // value "s t", while a bare "foo" becomes a name with no value
                                // attribute.
                                string stag = ssrctag.Substring(ind + 1);
                                XmlElement param = doc.CreateElement("parameter");
                                if (stag.IndexOf(":") == -1)
                                {
                                    param.SetAttribute("name", stag);
                                }
                                else
                                {
                                    param.SetAttribute("name", stag.Split(new char[] { ':' }, 2)[0]);
                                    param.SetAttribute("value", stag.Split(new char[] { ':' }, 2)[1]);
                                }
                                sourceel.AppendChild(param);
                            }
                        }

                    }
                    // Each a=rid line adds a rid child named by the text between the 6-character
                    // "a=rid:" prefix and the first space; for example, "a=rid:hi send" gives
                    // "hi".
                    if (!string.IsNullOrEmpty(simulcast))
                    {
                        XmlElement simulcastEl = doc.CreateElement("simulcast", "urn:xmpp:jingle:apps:rtp:sim:0");
                        simulcastEl.SetAttribute("rids", simulcast);
                        lines = SDPUtil.find_lines(Media[i], "a=rid:");
                        foreach (string ssrctag in lines)
                        {
                            int ind = ssrctag.IndexOf(' ');
                            string rid = ssrctag.Substring(0, ind).Substring(6);
                            XmlElement newridel = doc.CreateElement("rid", "urn:xmpp:jingle:apps:rtp:rid:0");
                            newridel.SetAttribute("name", rid);
                            simulcastEl.AppendChild(newridel);
                        }
                        description.AppendChild(simulcastEl);
                    }
                    // XEP-0339 handle ssrc-group attributes
                    lines = SDPUtil.find_lines(Media[i], "a=ssrc-group");
                    // The search prefix has no colon, but the 13-character skip below assumes
                    // "a=ssrc-group:" precedes the semantics. For "a=ssrc-group:FID 111 222", the
                    // semantics is "FID" and the loop emits sources 111 and 222.
                    if (lines != null)
                    {
                        foreach (string ssrcgroup in lines)
                        {
                            int ind = ssrcgroup.IndexOf(' ');
                            string semantics = ssrcgroup.Substring(0, ind).Substring(13);
                            XmlElement ssrcgroupel = doc.CreateElement("ssrc-group", "urn:xmpp:jingle:apps:rtp:ssma:0");
                            ssrcgroupel.SetAttribute("semantics", semantics);
                            string stag = ssrcgroup.Substring(ind + 1);
                            // Each pass peels off one space-separated id. When no space remains,
                            // or one sits at index 0, the whole remainder becomes a single id and
                            // the loop ends.
                            while (stag.Length > 0)
                            {
                                ind = stag.IndexOf(' ');
                                string ssrc_id;
                                if (ind > 0)
                                {
                                    ssrc_id = stag.Substring(0, ind);
                                    stag = stag.Substring(ind + 1);
                                }
                                else
                                {
                                    ssrc_id = stag.Substring(0, stag.Length); // remainder
                                    stag = "";
                                }
                                XmlElement param = doc.CreateElement("source");
                                param.SetAttribute("ssrc", ssrc_id);
                                ssrcgroupel.AppendChild(param);
                            }
                            description.AppendChild(ssrcgroupel);
                        }
                    }
                    // A bare a=rtcp-mux line becomes an empty rtcp-mux element.
                    ssrcs = SDPUtil.find_line(Media[i], "a=rtcp-mux");
                    if (!string.IsNullOrEmpty(ssrcs))
                    {
                        XmlElement rtcpmuxel = doc.CreateElement("rtcp-mux");
                        description.AppendChild(rtcpmuxel);
                    }

                    // Wildcard feedback lines ("a=rtcp-fb:*") go on the description itself rather
                    // than on a payload.
                    RtcpFbToJingle(i, description, "*"); // XEP-0293


                    lines = SDPUtil.find_lines(Media[i], "a=extmap:");
                    if (lines != null)
                    {
                        foreach (string ssrcgroup in lines)
                        {
                            Extmap extmap = SDPUtil.parse_extmap(ssrcgroup);
                            XmlElement rtphdrel = doc.CreateElement("rtp-hdrext", "urn:xmpp:jingle:apps:rtp:rtp-hdrext:0");
                            rtphdrel.SetAttribute("uri", extmap.Uri);
                            rtphdrel.SetAttribute("id", extmap.Value);
                            if (!string.IsNullOrEmpty(extmap.Direction))
                            {
                                // The extmap direction maps to senders as follows: sendonly to
                                // responder, recvonly to initiator, sendrecv to both and inactive
                                // to none. Any other value leaves senders unset.
                                switch (extmap.Direction)
                                {
                                    case "sendonly":
                                        rtphdrel.SetAttribute("senders", "responder");
                                        break;
                                    case "recvonly":
                                        rtphdrel.SetAttribute("senders", "initiator");
                                        break;
                                    case "sendrecv":
                                        rtphdrel.SetAttribute("senders", "both");
                                        break;
                                    case "inactive":
                                        rtphdrel.SetAttribute("senders", "none");
                                        break;
                                }
                            }
                            description.AppendChild(rtphdrel);
                        }
                    }
                }
                // Runs for every audio or video section, with or without a description.
                TransportToJingle(i, elem_content);

                // Direction lines are checked in a fixed order (sendrecv, sendonly, recvonly,
                // inactive), with Session also passed, and the first one found wins. With none
                // found, senders stays unset. Here sendonly maps to initiator, the opposite of the
                // extmap mapping above.
                if (!string.IsNullOrEmpty(SDPUtil.find_line(Media[i], "a=sendrecv", Session)))
                {
                    elem_content.SetAttribute("senders", "both");
                }
                else if (!string.IsNullOrEmpty(SDPUtil.find_line(Media[i], "a=sendonly", Session)))
                {
                    elem_content.SetAttribute("senders", "initiator");
                }
                else if (!string.IsNullOrEmpty(SDPUtil.find_line(Media[i], "a=recvonly", Session)))
                {
                    elem_content.SetAttribute("senders", "responder");
                }
                else if (!string.IsNullOrEmpty(SDPUtil.find_line(Media[i], "a=inactive", Session)))
                {
                    elem_content.SetAttribute("senders", "none");
                }
                // Port 0 marks a rejected section unless a=bundle-only is present, and this
                // overrides any senders value set just above.
                if (mLine.Port == "0" && string.IsNullOrEmpty(SDPUtil.find_line(Media[i], "a=bundle-only", Session)))
                {
                    elem_content.SetAttribute("senders", "rejected");
                }
            }
            if (!string.IsNullOrEmpty(confId))
            {
                XmlElement el = doc.CreateElement("conference", "urn:xmpp:janus:1");
                el.SetAttribute("id", confId);
                elem.AppendChild(el);
            }
            return elem;
        }

        // translate raw SDP transport into xmpp ICEUDP
        public void TransportToJingle(int mediaindex, XmlElement elem)
        {
            XmlDocument doc = elem.OwnerDocument;
            XmlElement transportel;

            // When ICE parameters are found, the transport carries the ice-udp namespace, pwd,
            // ufrag and candidates. Otherwise a transport with no namespace is created, so
            // fingerprints still have a parent.
            IceParam ice = SDPUtil.iceparams(Media[mediaindex], Session);
            if (ice != null)
            {
                transportel = doc.CreateElement("transport", "urn:xmpp:jingle:transports:ice-udp:1");
                transportel.SetAttribute("pwd", ice.Pwd);
                transportel.SetAttribute("ufrag", ice.Ufrag);
                // Session is passed along with the media block, so session-level candidate lines
                // can be picked up too.
                List<string> candidates = SDPUtil.find_lines(Media[mediaindex], "a=candidate:", Session);
                if (candidates != null && candidates.Count > 0)
                {
                    XmlElement icecanelm;
                    foreach (string candidate in candidates)
                    {
                        icecanelm = doc.CreateElement("candidate");
                        // https://xmpp.org/extensions/xep-0176.html

                        IceCandidate ic = SDPUtil.candidateToJingle(candidate);
                        // Each candidate field is copied only when non-empty, so absent fields
                        // produce no attribute. NetworkCost and NetworkId are written under the
                        // names cost and network.
                        if (!string.IsNullOrEmpty(ic.Component))
                            icecanelm.SetAttribute("component", ic.Component);
                        if (!string.IsNullOrEmpty(ic.Foundation))
                            icecanelm.SetAttribute("foundation", ic.Foundation);
                        if (!string.IsNullOrEmpty(ic.Generation))
                            icecanelm.SetAttribute("generation", ic.Generation);
                        if (!string.IsNullOrEmpty(ic.Id))
                            icecanelm.SetAttribute("id", ic.Id);
                        if (!string.IsNullOrEmpty(ic.Ip))
                            icecanelm.SetAttribute("ip", ic.Ip);
                        if (!string.IsNullOrEmpty(ic.Port))
                            icecanelm.SetAttribute("port", ic.Port);
                        if (!string.IsNullOrEmpty(ic.Priority))
                            icecanelm.SetAttribute("priority", ic.Priority);
                        if (!string.IsNullOrEmpty(ic.Protocol))
                            icecanelm.SetAttribute("protocol", ic.Protocol);
                        if (!string.IsNullOrEmpty(ic.Type))
                            icecanelm.SetAttribute("type", ic.Type);
                        if (!string.IsNullOrEmpty(ic.RelAddr))
                            icecanelm.SetAttribute("rel-addr", ic.RelAddr);
                        if (!string.IsNullOrEmpty(ic.RelPort))
                            icecanelm.SetAttribute("rel-port", ic.RelPort);
                        if (!string.IsNullOrEmpty(ic.TcpType))
                            icecanelm.SetAttribute("tcptype", ic.TcpType);
                        if (!string.IsNullOrEmpty(ic.NetworkCost))
                            icecanelm.SetAttribute("cost", ic.NetworkCost);
                        if (!string.IsNullOrEmpty(ic.NetworkId))
                            icecanelm.SetAttribute("network", ic.NetworkId);
                        transportel.AppendChild(icecanelm);
                    }

                }

            }
            else { transportel = doc.CreateElement("transport"); }

            // XEP-0262: DTLS-SRTP
            List<string> fingerprints = SDPUtil.find_lines(Media[mediaindex], "a=fingerprint:", Session);
            if (fingerprints != null && fingerprints.Count > 0)
            {
                foreach (string finger in fingerprints)
                {
                    Fingerprint finger_s = SDPUtil.parse_fingerprint(finger);
                    XmlElement icecanelm = doc.CreateElement("fingerprint", "urn:xmpp:jingle:apps:dtls:0");
                    icecanelm.InnerText = finger_s.FingerprintStr;
                    icecanelm.SetAttribute("hash", finger_s.Hash);
                    // The setup value is looked up again for each fingerprint and attached to
                    // every one of them. It is the text after the 8-character "a=setup:" prefix,
                    // so "a=setup:actpass" gives "actpass".
                    string setup = SDPUtil.find_line(Media[mediaindex], "a=setup:", Session);
                    if (!string.IsNullOrEmpty(setup))
                    {
                        icecanelm.SetAttribute("setup", setup.Substring(8));
                    }
                    transportel.AppendChild(icecanelm);
                }
            }
            // The transport is appended to the content in every case, even when it ends up with no
            // children.
            elem.AppendChild(transportel);
        }

        /// <summary>
        /// Appends one element per a=rtcp-fb line for the given payload id, or for "*" when called
        /// with the wildcard. A trr-int line becomes rtcp-fb-trr-int with its first parameter as
        /// value, so "a=rtcp-fb:96 trr-int 100" gives value 100. Any other type becomes rtcp-fb
        /// with that type and, when present, the first parameter as subtype.
        /// </summary>
        public void RtcpFbToJingle(int mediaindex, XmlElement elem, string payloadtype)
        { // XEP-0293
            XmlElement rtcpfbel;
            XmlDocument doc = elem.OwnerDocument;
            foreach (string line in SDPUtil.find_lines(Media[mediaindex], "a=rtcp-fb:" + payloadtype))
            {
                Rtcpfb rtcpfb = SDPUtil.parse_rtcpfb(line);
                if (rtcpfb.Type == "trr-int")
                {
                    rtcpfbel = doc.CreateElement("rtcp-fb-trr-int", "urn:xmpp:jingle:apps:rtp:rtcp-fb:0");
                    rtcpfbel.SetAttribute("value", rtcpfb.Params[0]);
                }
                else
                {
                    rtcpfbel = doc.CreateElement("rtcp-fb", "urn:xmpp:jingle:apps:rtp:rtcp-fb:0");
                    rtcpfbel.SetAttribute("type", rtcpfb.Type);
                    if (rtcpfb.Params != null && rtcpfb.Params.Count > 0)
                    {
                        rtcpfbel.SetAttribute("subtype", rtcpfb.Params[0]);
                    }
                }
                elem.AppendChild(rtcpfbel);
            }

        }

        /// <summary>
        /// Inverse of RtcpFbToJingle for one element: it returns zero or more "a=rtcp-fb:" lines,
        /// each ending in "\r\n", for the given payload id. An empty string means no feedback
        /// children were found.
        /// </summary>
        public string RtcpFbFromJingle(XmlElement elem, string payloadtype)
        { // XEP-0293
            string line = "";
            XmlElement rtcpfbel;
            // Only the first trr-int child is used, and its value is written as 0 when empty; this
            // line always comes before the plain feedback lines.
            List<XmlNode> fbs = SDPUtil.SearchNodes(elem, "rtcp-fb-trr-int[urn:xmpp:jingle:apps:rtp:rtcp-fb:0]");
            if (fbs.Count > 0)
            {
                rtcpfbel = fbs[0] as XmlElement;
                line += "a=rtcp-fb:";
                line += payloadtype + " trr-int ";
                if (!string.IsNullOrEmpty(rtcpfbel.GetAttribute("value")))
                {
                    line += rtcpfbel.GetAttribute("value");
                }
                else
                {
                    line += "0";
                }
                line += "\r\n";
            }


            fbs = SDPUtil.SearchNodes(elem, "rtcp-fb[urn:xmpp:jingle:apps:rtp:rtcp-fb:0]");
            if (fbs != null && fbs.Count > 0)
            {
                foreach (XmlNode fb in fbs)
                {
                    rtcpfbel = fb as XmlElement;
                    // For example, type nack with subtype pli on payload 96 gives "a=rtcp-fb:96
                    // nack pli"; with no subtype the line ends after the type.
                    line = line + "a=rtcp-fb:" + payloadtype + " " + rtcpfbel.GetAttribute("type");
                    if (!string.IsNullOrEmpty(rtcpfbel.GetAttribute("subtype")))
                    {
                        line = line + " " + rtcpfbel.GetAttribute("subtype");
                    }
                    line += "\r\n";
                }
            }
            return line;
        }

        /// <summary>
        /// Rebuilds this object from a Jingle element. Raw starts as a fixed session header, gains
        /// a=group lines and then becomes Session; after that, each content is appended to Media as
        /// a media block. Media is added to, not cleared, so any existing blocks stay in front of
        /// the new ones.
        /// </summary>
        public void FromJingle(XmlElement jingleElement)
        {
            Raw = "v=0\r\no=- 1923518516 2 IN IP4 0.0.0.0\r\ns=-\r\nt=0 0\r\n";
            // according to spec BUNDLE can be under 'group' element with semantics e.g:
            // <group xmlns='urn:xmpp:jingle:apps:grouping:0'  semantics='BUNDLE audio video'/>
            List<XmlNode> bundle = SDPUtil.SearchNodes(jingleElement, "group[urn:xmpp:jingle:apps:grouping:0]");
            SDPUtil.SearchNodes(jingleElement, "group[urn:xmpp:jingle:apps:grouping:0]", false);
            SDPUtil.SearchNodes(jingleElement, "group/content", false);
            SDPUtil.SearchNodes(jingleElement, "description");
            SDPUtil.SearchNodes(jingleElement, "description", false);
            // Groups are read in three ways and the first that matches wins: grouping:0 group
            // elements, then RFC 5888 group elements, then a BUNDLE computed from contents that
            // carry a bundle child.
            bundle = SDPUtil.SearchNodes(jingleElement, "group[urn:xmpp:jingle:apps:grouping:0]");
            if (bundle != null && bundle.Count > 0)
            {
                foreach (XmlNode elem in bundle)
                {
                    XmlElement rootElem = elem as XmlElement;
                    List<XmlNode> items = SDPUtil.SearchNodes(rootElem, "content");
                    // A group with no content children adds no line. Names follow document order,
                    // so contents audio and video with semantics BUNDLE give "a=group:BUNDLE audio
                    // video".
                    if (items != null && items.Count > 0)
                    {
                        List<string> names = new List<string>();
                        foreach (XmlNode item in items)
                        {
                            names.Add((item as XmlElement).GetAttribute("name"));
                        }
                        // firefox used 'type' and not type semantics :/
                        Raw += "a=group:" + ((!string.IsNullOrEmpty(rootElem.GetAttribute("semantics"))) ? rootElem.GetAttribute("semantics") : rootElem.GetAttribute("type")) + " " + string.Join(" ", names) + "\r\n";
                    }
                }
            }
            else
            {
                bundle = SDPUtil.SearchNodes(jingleElement, "group[urn:ietf:rfc:5888]");
                if (bundle != null && bundle.Count > 0)
                {
                    foreach (XmlNode elem in bundle)
                    {
                        XmlElement rootElem = elem as XmlElement;
                        List<XmlNode> items = SDPUtil.SearchNodes(rootElem, "content", true);
                        if (items != null && items.Count > 0)
                        {
                            List<string> names = new List<string>();
                            foreach (XmlNode item in items)
                            {
                                names.Add((item as XmlElement).GetAttribute("name"));
                            }
                            // In this branch the semantics always comes from the type attribute.
                            Raw += "a=group:" + rootElem.GetAttribute("type") + " " + string.Join(" ", names) + "\r\n";
                        }
                    }
                }
                else
                {
                    // calculate BUNDLE from the contents
                    bundle = SDPUtil.SearchNodes(jingleElement, "content");
                    if (bundle != null && bundle.Count > 0)
                    {
                        List<string> result = new List<string>();
                        foreach (XmlNode item in bundle)
                        {
                            XmlElement elems = item as XmlElement;
                            // A content joins the computed BUNDLE only if it has a bundle child;
                            // if none do, no group line is written.
                            List<XmlNode> bundles = SDPUtil.SearchNodes(elems, "bundle", true);
                            if (bundles != null && bundles.Count > 0)
                                result.Add(elems.GetAttribute("name"));
                        }

                        if (result.Count > 0)
                        {
                            Raw += "a=group:BUNDLE " + string.Join(" ", result) + "\r\n";
                        }
                    }
                }
            }
            // Session is fixed here, before the media blocks are added, so it holds only the
            // header and the group lines.
            Session = Raw;

            // Get all contents
            List<XmlNode> contents = SDPUtil.SearchNodes(jingleElement, "content");
            if (contents != null && contents.Count > 0)
            {
                if (Media == null) Media = new List<string>();
                foreach (XmlNode content in contents)
                {
                    // Jingle2media returns an empty string for a content without a description, so
                    // that entry adds nothing to the final text.
                    Media.Add(Jingle2media(content as XmlElement));
                }
            }

            // Add WMS semantics if necessary
            foreach (string m in Media)
            {
                // At most one msid-semantic line is added: the loop stops as soon as any media
                // block passes SDPUtil.CheckMsidSemantic.
                if (SDPUtil.CheckMsidSemantic(m))
                {
                    Session += "a=msid-semantic: WMS\r\n";
                    break;
                }
            }

            // Compose raw SDP
            Raw = SDPUtil.RemoveEmptyLines(Session + string.Join("", Media));
        }

        /// <summary>
        /// Builds one SDP media block from a Jingle content, with every line ending in "\r\n". The
        /// order is: m=, c=, a=rtcp, ICE and fingerprint lines, simulcast, direction, mid,
        /// rtcp-mux, crypto, rtpmap/fmtp/rtcp-fb per payload, wildcard rtcp-fb, extmap, then ssrc
        /// and ssrc-group lines.
        /// </summary>
        public string Jingle2media(XmlElement content)
        {
            XmlElement el;
            List<XmlNode> items = SDPUtil.SearchNodes(content, "description", false);
            // No description means no media block at all.
            if (items.Count == 0) return "";
            XmlNode descNode = items[0];
            string media = "";
            XmlElement desc = descNode as XmlElement;
            string ssrc = desc.GetAttribute("ssrc");

            MLine mline = new MLine();
            mline.Media = desc.GetAttribute("media");
            // The port and the addresses written below are placeholders. Port 1 marks an active
            // section and 0 a rejected one, matching the senders="rejected" rule in toJingle.
            mline.Port = "1";

            // add rejected port 0
            if (content.GetAttribute("senders") == "rejected")
                mline.Port = "0";

            // Check Encryption
            items = SDPUtil.SearchNodes(content, "transport/fingerprint");
            List<XmlNode> encryption = SDPUtil.SearchNodes(desc, "encryption", false);
            // Either a DTLS fingerprint in the transport or an encryption element in the
            // description selects the RTP/SAVPF profile.
            if ((items != null && items.Count > 0) || (encryption != null && encryption.Count > 0))
                mline.Proto = "RTP/SAVPF";
            else
                mline.Proto = "RTP/AVPF";

            items = SDPUtil.SearchNodes(desc, "payload-type", false);
            if (items != null && items.Count > 0)
            {
                mline.Fmt = new List<string>();
                foreach (XmlNode item in items)
                {
                    // Format ids follow payload-type document order, the same order in which the
                    // rtpmap lines are written below.
                    mline.Fmt.Add((item as XmlElement)?.GetAttribute("id"));
                }
            }

            media += SDPUtil.build_mline(mline) + "\r\n";
            media += "c=IN IP4 0.0.0.0\r\n";
            media += "a=rtcp:1 IN IP4 0.0.0.0\r\n";

            // Transport
            items = SDPUtil.SearchNodes(content, "transport[urn:xmpp:jingle:transports:ice-udp:1]");
            if (items.Count > 0)
            {
                descNode = items[0];
                el = descNode as XmlElement;

                if (el.GetAttribute("ufrag") != null)
                {
                    media += SDPUtil.build_iceufrag(el.GetAttribute("ufrag")) + "\r\n";
                }
                if (el.GetAttribute("pwd") != null)
                {
                    media += SDPUtil.build_icepwd(el.GetAttribute("pwd")) + "\r\n";
                }

                // Trickle is always advertised when an ice-udp transport is present.
                media += "a=ice-options:trickle\r\n";

                items = SDPUtil.SearchNodes(el, "fingerprint");
                if (items != null && items.Count > 0)
                {
                    foreach (XmlNode finger in items)
                    {
                        el = finger as XmlElement;
                        // Each fingerprint becomes "a=fingerprint:<hash> <text>", followed by its
                        // own setup line when it has one.
                        media += "a=fingerprint:" + el.GetAttribute("hash") + " " + el.InnerText + "\r\n";
                        if (!string.IsNullOrEmpty(el.GetAttribute("setup")))
                        {
                            media += "a=setup:" + el.GetAttribute("setup") + "\r\n";
                        }
                    }
                }
            }

            items = SDPUtil.SearchNodes(content, "description/simulcast[urn:xmpp:jingle:apps:rtp:sim:0]", false);
            if (items.Count > 0)
            {
                descNode = items[0];
                el = descNode as XmlElement;
                if (el.GetAttribute("rids") != null)
                {
                    // Written with a space after the colon; toJingle trims it off again when
                    // reading the line.
                    media += "a=simulcast: " + el.GetAttribute("rids") + "\r\n";
                }
                items = SDPUtil.SearchNodes(el, "rid");
                if (items != null && items.Count > 0)
                {
                    foreach (XmlNode finger in items)
                    {
                        el = finger as XmlElement;
                        // Every rid is written with direction recv, whatever direction it had
                        // before.
                        media += "a=rid:" + el.GetAttribute("name") + " recv";
                        media += "\r\n";
                    }
                }
            }

            // Inverse of the direction mapping in toJingle: initiator gives sendonly and responder
            // gives recvonly. Rejected or missing senders add no direction line.
            switch (content.GetAttribute("senders"))
            {
                case "initiator":
                    media += "a=sendonly\r\n";
                    break;
                case "responder":
                    media += "a=recvonly\r\n";
                    break;
                case "none":
                    media += "a=inactive\r\n";
                    break;
                case "both":
                    media += "a=sendrecv\r\n";
                    break;
            }

            // The content name becomes the mid, which is the name the group lines refer to.
            media += "a=mid:" + content.GetAttribute("name") + "\r\n";

            items = SDPUtil.SearchNodes(desc, "rtcp-mux", false);
            if (items.Count > 0)
            {
                media += "a=rtcp-mux\r\n";
            }

            items = SDPUtil.SearchNodes(desc, "encryption/crypto", false);
            if (items != null && items.Count > 0)
            {
                foreach (XmlNode crypto in items)
                {
                    el = crypto as XmlElement;
                    media += "a=crypto:" + el.GetAttribute("tag");
                    media += " " + el.GetAttribute("crypto-suite");
                    media += " " + el.GetAttribute("key-params");
                    // session-params is optional and is left out when empty.
                    if (!string.IsNullOrEmpty(el.GetAttribute("session-params")))
                    {
                        media += " " + el.GetAttribute("session-params");
                    }
                    media += "\r\n";
                }
            }

            items = SDPUtil.SearchNodes(desc, "payload-type", false);
            if (items != null && items.Count > 0)
            {
                foreach (XmlNode payload in items)
                {
                    el = payload as XmlElement;
                    // One rtpmap line per payload, followed by an fmtp line only if the payload
                    // has parameter children.
                    media += SDPUtil.build_rtpmap(el) + "\r\n";
                    encryption = SDPUtil.SearchNodes(el, "parameter", true);
                    if (encryption != null && encryption.Count > 0)
                    {
                        media += "a=fmtp:" + el.GetAttribute("id") + " ";
                        List<string> paramList = new List<string>();
                        foreach (XmlNode param in encryption)
                        {
                            XmlElement paramEle = param as XmlElement;
                            // Named parameters become name=value and unnamed ones just their
                            // value, joined by semicolons. For example, minptime=10 and
                            // useinbandfec=1 on payload 111 give "a=fmtp:111
                            // minptime=10;useinbandfec=1".
                            if (!string.IsNullOrEmpty(paramEle.GetAttribute("name")))
                            {
                                paramList.Add(paramEle.GetAttribute("name") + "=" + paramEle.GetAttribute("value"));
                            }
                            else
                            {
                                paramList.Add(paramEle.GetAttribute("value"));
                            }
                        }
                        if (paramList.Count > 0)
                        {
                            media += string.Join(";", paramList);
                        }
                        media += "\r\n";
                    }

                    // xep-0293
                    media += RtcpFbFromJingle(el, el.GetAttribute("id"));
                }
            }
            // xep-0293
            media += RtcpFbFromJingle(desc, "*");

            items = SDPUtil.SearchNodes(desc, "rtp-hdrext[urn:xmpp:jingle:apps:rtp:rtp-hdrext:0]");
            if (items != null && items.Count > 0)
            {
                foreach (XmlNode hdr in items)
                {
                    el = hdr as XmlElement;
                    // Only id and uri are written back; the senders value that toJingle derived
                    // from the extmap direction is not turned back into a direction.
                    media += "a=extmap:" + el.GetAttribute("id") + " " + el.GetAttribute("uri") + "\r\n";
                }
            }

            // http://xmpp.org/extensions/xep-0339.html
            items = SDPUtil.SearchNodes(content, "description/source[urn:xmpp:jingle:apps:rtp:ssma:0]", false);
            if (items != null && items.Count > 0)
            {
                // Each source's parameters that have both a name and a value give "a=ssrc:<ssrc>
                // name:value" lines.
                ssrc = "";
                foreach (XmlNode src in items)
                {
                    el = src as XmlElement;
                    ssrc = el.GetAttribute("ssrc");
                    encryption = SDPUtil.SearchNodes(el, "parameter", true);

                    if (encryption != null && encryption.Count > 0)
                    {
                        foreach (XmlNode param in encryption)
                        {
                            el = param as XmlElement;
                            if (!string.IsNullOrEmpty(el.GetAttribute("name")) && !string.IsNullOrEmpty(el.GetAttribute("value")))
                            {
                                media += "a=ssrc:" + ssrc + " " + el.GetAttribute("name") + ":" + el.GetAttribute("value");
                            }
                            // The line break is added even when the parameter was skipped. The
                            // resulting blank lines are stripped by SDPUtil.RemoveEmptyLines when
                            // FromJingle composes Raw.
                            media += "\r\n";
                        }
                    }

                }
            }
            items = SDPUtil.SearchNodes(content, "description/ssrc-group[urn:xmpp:jingle:apps:rtp:ssma:0]", false);
            if (items != null && items.Count > 0)
            {
                string semantics = "";
                foreach (XmlNode group in items)
                {

                    el = group as XmlElement;
                    semantics = el.GetAttribute("semantics");
                    // For example, semantics FID with sources 111 and 222 gives "a=ssrc-group:FID
                    // 111 222".
                    media += "a=ssrc-group:" + semantics;
                    encryption = SDPUtil.SearchNodes(el, "source", true);
                    if (encryption != null && encryption.Count > 0)
                    {
                        foreach (XmlNode src in encryption)
                        {
                            el = src as XmlElement;
                            media += " " + el.GetAttribute("ssrc");
                        }
                    }
                    media += "\r\n";
                }
            }
            // Each dictionary from SDPUtil.parse_ssrc is read below with an "ssrc" key plus other
            // attribute keys.
            List<Dictionary<string, string>> ssrcs = SDPUtil.parse_ssrc(content);

            List<string> ssrcGroupLines = new List<string>();
            foreach (Dictionary<string, string> aso in ssrcs)
            {
                string ssrcLines = "";
                // Sources whose mslabel is missing or starts with "-" add nothing. For the others,
                // an a=msid line is written only the first time a given msid value is seen
                // (tracked in ssrcGroupLines), followed by one a=ssrc line per key other than
                // ssrc.
                if (aso.ContainsKey("mslabel") && !aso["mslabel"].StartsWith("-"))
                {
                    // add msid
                    if (aso.ContainsKey("msid") && !ssrcGroupLines.Contains(aso["msid"]))
                    {
                        ssrcLines = "a=msid:" + aso["msid"] + "\r\n";
                        ssrcGroupLines.Add(aso["msid"]);
                    }

                    foreach (string parameters in aso.Keys)
                    {
                        if (parameters != "ssrc")
                            ssrcLines += "a=ssrc:" + aso["ssrc"] + " " + parameters + ":" + aso[parameters] + "\r\n";
                    }
                }
                media += ssrcLines;
            }

            // Every line written ends in "\r\n", so FromJingle can concatenate the blocks
            // directly.
            return media;
        }


    }
}
