using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rainbow.Jingle;
using LogConfigurator = Sharp.Xmpp.LogConfigurator;

namespace Rainbow.Jingle
{
	internal class IceParam
	{
	    public string Ufrag { get; set; }
	    public string Pwd { get; set; }
	}

	internal class MLine
	{
	    public string Media { get; set; }
	    public string Port { get; set; }

	    public string Proto { get; set; }
	    public List<string> Fmt { get; set; }
	}

	internal class Rtpmap
	{
	    public string Id { get; set; }
	    public string Name { get; set; }
	    public string Clockrate { get; set; }
	    public string Channels { get; set; }
	}

	internal class Simulcast
	{
	    public string Direction { get; set; }
	    public string Rid { get; set; }
	}

	internal class Crypto
	{
	    public string Tag { get; set; }
	    public string CryptoSuite { get; set; }
	    public string KeyParams { get; set; }
	    public string SessionParams { get; set; }
	}

	internal class Fingerprint
	{
	    public string Hash { get; set; }
	    public string FingerprintStr { get; set; }
	    public string Setup { get; set; }
	}

	internal class Fmtp
	{
	    public string Name { get; set; }
	    public string Value { get; set; }
	}

	public class IceCandidate
	{
	    public string Component { get; set; }
	    public string Foundation { get; set; }
	    public string Generation { get; set; }
	    public string Id { get; set; }
	    public string Ip { get; set; }
	    public string Port { get; set; }
	    public string Priority { get; set; }
	    public string Protocol { get; set; }
	    public string Type { get; set; }
	    public string RelAddr { get; set; }
	    public string RelPort { get; set; }
	    public string TcpType { get; set; }
	    public string NetworkCost { get; set; }
	    public string NetworkId { get; set; }
	    public string SdpMLineIndex { get; set; }
	    public string SdpMid { get; set; }
	    public string Candidate { get; set; }
	}

	internal class Rtcpfb
	{
	    public string Pt { get; set; }
	    public string Type { get; set; }
	    public List<string> Params { get; set; }
	}

	internal class Extmap
	{
	    public string Direction{ get; set; }
	    public string Value { get; set; }
	    public string Uri { get; set; }
	    public List<string> Params { get; set; }
	}

	internal class SDPUtil
	{
        #region Private members

        private static List<XmlNode> SearchNodes(XmlNode xmlNode, List<KeyValuePair<string, string>> nodesPath, bool directSubNode)
	    {
            List<XmlNode> result = new List<XmlNode>();
	        if (xmlNode == null)
	            return result;

	        if (xmlNode.ChildNodes.Count == 0)
	            return result;

            foreach (XmlNode subNode in xmlNode.ChildNodes)
	        {
	            if (subNode.Name == nodesPath[0].Key)
	            {
	                if ((subNode.NamespaceURI == nodesPath[0].Value || string.IsNullOrEmpty(nodesPath[0].Value)))
	                {
	                    if (nodesPath.Count > 1)
	                    {
	                        List<KeyValuePair<string, string>> newNodesPath = new List<KeyValuePair<string, string>>(nodesPath);
	                        newNodesPath.RemoveAt(0);
	                        List<XmlNode> l = SearchNodes(subNode, newNodesPath, true);
	                        if (l.Count > 0)
	                            result.AddRange(l);
	                    }
	                    else
	                        result.Add(subNode);
	                    continue;
	                }
	            }

	            if (directSubNode)
	                continue;

	            List<XmlNode> r = SearchNodes(subNode, nodesPath, false);
                if (r.Count > 0)
                    result.AddRange(r);
	        }

	        return result;
	    }

        #endregion // Private members

        #region Public members

        public static List<XmlNode> SearchNodes(XmlElement xmlElement, string nodeSyntax, bool directSubNode = true)
        {
            if (string.IsNullOrEmpty(nodeSyntax))
                return new List<XmlNode>();

            List<KeyValuePair<string, string>> nodes = new List<KeyValuePair<string, string>>();
            List<string> nodesNames;
            if (nodeSyntax.IndexOf("/") > 0)
                nodesNames = nodeSyntax.Split('/').ToList();
            else
            {
                nodesNames = new List<string>();
                nodesNames.Add(nodeSyntax);
            }
            foreach (string str in nodesNames)
            {
                string keyNode;
                string valueNode;

                int indexOfPonder  = str.IndexOf("[");
                int indexOfEndPonder = str.IndexOf("]");
                if ((indexOfPonder > 0) && (indexOfEndPonder > 0))
                {
                    valueNode = str.Substring(indexOfPonder + 1, indexOfEndPonder - (indexOfPonder + 1));
                    keyNode = str.Substring(0, indexOfPonder);
                }
                else
                {
                    valueNode = "";
                    keyNode = str;
                }
                nodes.Add(new KeyValuePair<string, string>(keyNode, valueNode));
            }

            List<XmlNode> result = SearchNodes(xmlElement, nodes, directSubNode);
            if (result.Count > 0)
            {
                return result;
            }
            return new List<XmlNode>();
        }

        public static XmlNode SearchNode(XmlElement xmlElement, string nodeSyntax, bool directSubNode)
        {
            // Syntax: node1/node2[@value]/node3
            List<XmlNode> result = SearchNodes(xmlElement, nodeSyntax, directSubNode);
            if (result.Count > 0)
            {
                return result[0];
            }
            return null;
        }

        public static string Shift(ref List<string> array)
        {
            if (array == null)
                return null;

            string result = null;
            if (array.Count > 0)
            {
                result = array[0];
                array.RemoveAt(0);
            }
            return result;
        }

        public static void SetAttributeWithValueOnly(XmlElement xmlElement, string attributeName, string attributeValue)
	    {
            // Add only if not empty
	        if (string.IsNullOrEmpty(attributeValue))
	            return;
            xmlElement.SetAttribute(attributeName, attributeValue);
        }

	    public static string Pop(ref List<string> array)
	    {
	        // remove last element and return it
            if (array == null)
                return null;

            string result = null;
            if (array.Count > 0)
            {
                result = array[array.Count - 1];
                array.RemoveAt(array.Count - 1);
            }
            return result;
        }

        public static string RemoveEmptyLines(string lines)
        {
            return System.Text.RegularExpressions.Regex.Replace(lines, @"^\s*$\n|\r", string.Empty, System.Text.RegularExpressions.RegexOptions.Multiline).TrimEnd(null);
        }

	    public static XmlElement GetXmlElementFromString(string xml)
	    {
	        XmlElement xmlElement = null;
	        try
	        {
	            XmlDocument xmlDoc = new XmlDocument();
	            xmlDoc.LoadXml(xml);
	            xmlElement = xmlDoc.DocumentElement;
	        }
	        catch { }
	        return xmlElement;
        }

	    internal static IceParam iceparams(string mediadesc, string sessiondesc)
	    {
	        IceParam data = null;
	        string ufrag = find_line(mediadesc, "a=ice-ufrag:", sessiondesc);
	        string pwd = find_line(mediadesc, "a=ice-pwd:", sessiondesc);
	        if (!string.IsNullOrEmpty(ufrag) && !string.IsNullOrEmpty(pwd))
	        {
	            data = new IceParam();
	            data.Ufrag = parse_iceufrag(ufrag);
	            data.Pwd = parse_icepwd(pwd);
	        }
            return data;
	    }

        public static string parse_iceufrag(string line)
        {
            return line.Substring(12);
        }

        public static string build_iceufrag(string frag)
        {
            return "a=ice-ufrag:" + frag;
        }

        public static string parse_icepwd(string line)
        {
            return line.Substring(10);
        }

        public static string build_icepwd(string pwd)
        {
            return "a=ice-pwd:" + pwd;
        }

        public static string parse_mid(string line)
        {
            return line.Substring(6);
        }

        internal static MLine parse_mline(string line)
        {
            List<string> parts = line.Substring(2).Split(' ').ToList();
            MLine parsed = new MLine()
            {
                Media = Shift(ref parts),
                Port = Shift(ref parts),
                Proto = Shift(ref parts),
            };
            // Otherwise parts.shift() would on the last fmt return empty string an add it to fmt list
            if (parts[parts.Count - 1] == "")
                Pop(ref parts);
            parsed.Fmt = parts;
            return parsed;
        }

	    internal static string build_mline(MLine mline)
	    {
	        return "m=" + mline.Media + " " + mline.Port + " " + mline.Proto + " " + string.Join(" ", mline.Fmt.ToArray());
	    }

        internal static Rtpmap parse_rtpmap(string line)
        {
            List<String> parts = line.Substring(9).Split(' ').ToList();
            Rtpmap parsed = new Rtpmap();
            parsed.Id = Shift(ref parts);

            parts = parts[0].Split('/').ToList();
            parsed.Name = Shift(ref parts);
            parsed.Clockrate = Shift(ref parts);
            parsed.Channels = parts.Count > 0 ? Shift(ref parts) : "1";
            return parsed;
        }

        public static string build_rtpmap(XmlElement el)
        {
            string line = "a=rtpmap:" + el.GetAttribute("id") + " " + el.GetAttribute("name") + "/" + el.GetAttribute("clockrate");
            string channels = el.GetAttribute("channels");
            if (!string.IsNullOrEmpty(channels) && channels != "1")
            {
                line += "/" + el.GetAttribute("channels");
            }
            return line;
        }

        internal static Simulcast parse_simulcast(string line)
        {
            List<String> parts = line.Substring(13).Split(' ').ToList();
            Simulcast parsed = new Simulcast()
            {
                Direction = Shift(ref parts),
                Rid = Shift(ref parts).Substring(4)
            };
            return parsed;
        }

        internal static Crypto parse_crypto(string line)
        {
            // Parse a=crypto line into obj
            List<String> parts = line.Substring(9).Split(' ').ToList();

            Crypto parsed = new Crypto();
            parsed.Tag = Shift(ref parts);
            parsed.CryptoSuite = Shift(ref parts);
            parsed.KeyParams = Shift(ref parts);
            if (parts.Count > 0)
            {
                parsed.SessionParams = string.Join(" ", parts.ToArray());
            }
            return parsed;
        }

	    internal static Fingerprint parse_fingerprint(string line)
	    {
	        // RFC 4572
          // fingerprint = "fingerprint" ":" hash-func SP fingerprint

            List<String> parts = line.Substring(14).Split(' ').ToList();

            Fingerprint fp = new Fingerprint()
            {
                Hash = Shift(ref parts),
                FingerprintStr = Shift(ref parts)
            };
            return fp;
        }

	    internal static List<Fmtp> parse_fmtp(string line)
        {
            List<string> parts = line.Split(' ').ToList();
            Shift(ref parts);
            parts = string.Join(" ", parts.ToArray()).Split(';').ToList();
	        List<Fmtp> parsed = new List<Fmtp>();
	        for (int i = 0; i < parts.Count; i++)
	        {
	            string param = parts[i].Split('=')[0];
                while (param.Length > 0 && param[0] == ' ')
                    param = param.Substring(1);
                string[] keyValue = parts[i].Split(new char[] { '=' }, 2);
                string value = keyValue.Length > 1 ? keyValue[1] : "";
                if (!string.IsNullOrEmpty(param) && !string.IsNullOrEmpty(value))
                    parsed.Add(new Fmtp()
                    {
                        Name = param,
                        Value = value
                    });
                else if (!string.IsNullOrEmpty(param))
                {
                    parsed.Add(new Fmtp()
                    {
                        Name = "",
                        Value = param
                    });
                }
            }
            return parsed;
        }

        /// <summary>
        // Parse a candidate:foo SDP line into a candidate object. The candidate
        // object is similar to the Candidate object used by the XmlJSON module.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static IceCandidate parse_icecandidate(string line)
        {
            // <candidate component="1" foundation="3862384112" generation="0" id="FhEQmthRP8d3kLkAACnPd7rvQ" ip="{IP}" network="0" port="35429" priority="2122125311" protocol="udp" rel-addr="172.24.152.2" rel-port="49774" type="prflx"/>
            // a=candidate:842163049 1 udp 1686052607 {IPVJINGLE} {PORT} typ srflx raddr {IP} rport 43321?generation?
            List<string> parts = line.Split(' ').ToList();
            IceCandidate parsed = new IceCandidate();
            parsed.Foundation = parts[0].Substring(12); // Foundation --> jingle igid || foundation ||  Foundation(required.  An identifier that MUST be the same for all candidates of a given type (host, srflx, prflx, or relay), base IP address, and STUN or TURN server.)
            parsed.Component = parts[1];                // Component --> jingle component || component ||  Component Id(required. An integer value of 1 to 256.  In an a=candidate: element that integer MUST indicate whether this candidate is suitable for RTP (1) or RTCP (2).)
            parsed.Protocol = parts[2].ToLower();       // Protocol --> jingle protocol || protocol || Transport protocol over which the candidate is reachable (required. "UDP", "TCP", or "TLS".  SHOULD be "UDP" if equal to zero or more.)
            parsed.Priority = parts[3];                 // Priority --> jingle priority || priority || Priority(required.)
            parsed.Ip = parts[4];                       // Ip --> jingle ip || ip || Ip Address(required.)
            parsed.Port = parts[5];                     // Port --> jingle port || port || Port(required.)
            // skip parts[6] == typ
            parsed.Type = parts[7];                     // Type --> jingle type || type || Type(required. One of the RFC 5245 defined short codes ("host", "srflx", or "relay".  A full registry of other types is in .)
            parsed.Generation = "0";

            for (int i = 8; i < parts.Count; i += 2)
            {
                switch (parts[i])
                {
                    case "raddr":
                        parsed.RelAddr = parts[i + 1]; // RelAddr --> jingle rel-addr || relAddr  ||  Related Address(an IPv4 or IPv6 address.  required for non-host candidates.)
                        break;
                    case "rport":
                        parsed.RelPort = parts[i + 1]; // RelPort --> jingle rel-port || relPort  || Related Port(an IP port.  required for non-host candidates.)
                        break;
                    case "generation":
                        parsed.Generation = parts[i + 1]; // Generation --> jingle generation || generation || ?generation?
                        break;
                    case "tcptype":
                        parsed.TcpType = parts[i + 1]; // TcpType --> jingle tcptype || tcpType || TCP Candidate Type(Required when protocol is TCP.  MUST be absent for all other values of "transport".)
                        break;
                    default:
                        log.Debug("[parse_icecandidate]  not translating " + parts[i] + " =  " + parts[i + 1]);
                        break;
                }
            }
            return parsed;
        }

        public static string build_icecandidate(IceCandidate cand)
        {
            // <candidate component="1" foundation="3862384112" generation="0" id="FhEQmthRP8d3kLkAACnPd7rvQ" ip="{IP}" network="0" port="35429" priority="2122125311" protocol="udp" rel-addr="172.24.152.2" rel-port="49774" type="prflx"/>
            // a=candidate:842163049 1 udp 1686052607 {IPVJINGLE} {PORT} typ srflx raddr {IP} rport 43321?generation?

            string[] parts = { "a=candidate:" + cand.Foundation,
			           cand.Component,
			           cand.Protocol,
			           cand.Priority,
			           cand.Ip,
			           cand.Port,
			     "typ",
			           cand.Type
		            };
            string line = string.Join(" ", parts);
            line += " ";
            switch (cand.Type)
            {
                case ("srflx"):
                case ("prflx"):
                case ("relay"):
                    if (!string.IsNullOrEmpty(cand.RelAddr) && !string.IsNullOrEmpty(cand.RelPort))
                    {
                        line += "raddr";
                        line += " ";
                        line += cand.RelAddr;
                        line += " ";
                        line += "rport";
                        line += " ";
                        line += cand.RelPort;
                        line += " ";
                    }
                    break;
            }
            if (!string.IsNullOrEmpty(cand.TcpType))
            {
                line += "tcptype";
                line += " ";
                line += cand.TcpType;
                line += " ";
            }
            line += "generation";
            line += " ";
            line += !string.IsNullOrEmpty(cand.Generation) ? cand.Generation : "0";
            log.Debug("[build_icecandidate] " + line);
            return line;
        }

        public static List<Dictionary<string, string>> parse_ssrc(XmlElement contentElement)
	    {
	        List<Dictionary<string, string>> ssrcs = new List<Dictionary<string, string>>();
            List<XmlNode> l = SearchNodes(contentElement, "description/source", true);
	        if (l.Count > 0)
	        {
	            foreach (XmlNode node in l)
	            {
	                var source = node as XmlElement;
	                Dictionary<string,string> parsedSsrc = new Dictionary<string, string>();
	                parsedSsrc.Add("ssrc", source.GetAttribute("ssrc"));

	                foreach (XmlNode subNode in SearchNodes(source, "parameter", true))
	                {
	                    XmlElement parameter = subNode as XmlElement;
                        string paramName = parameter.GetAttribute("name");
                        string paramValue = parameter.GetAttribute("value");

                        if (!string.IsNullOrEmpty(paramName))
	                        parsedSsrc.Add(paramName, paramValue);
	                }
	                ssrcs.Add(parsedSsrc);
                }
            }

	        return ssrcs;
	    }

        public static bool CheckMsidSemantic(string media)
        {
            // webrtc 1.0 api set MsidSemantic = WMS due to reported of chrome bug that is not yet fixed
            List<string> lines = media.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith("a=ssrc:")
                    && lines[i].Contains("mslabel:"))
                {
                    return true;
                }
            }
            return false;
        }

        internal static Rtcpfb parse_rtcpfb(string line)
        {
            // Parse a=rtcp-fb: topline into obj.
            List<String> parts = line.Substring(10).Split(' ').ToList();
            return new Rtcpfb()
            {
                Pt = Shift(ref parts),
                Type = Shift(ref parts),
                Params = parts
            };
        }

        public static Extmap parse_extmap(string line)
        {
            // Parse a=extmap: line into obj.
            List<string> parts = line.Substring(9).Split(' ').ToList();
            Extmap parsed = new Extmap();
            parsed.Value = Shift(ref parts);
            if (parsed.Value.IndexOf('/') != -1)
            {
                parsed.Direction = parsed.Value.Substring(parsed.Value.IndexOf('/') + 1);
                parsed.Value = parsed.Value.Substring(0, parsed.Value.IndexOf('/'));
            }
            else
            {
                parsed.Direction = "both";
            }
            parsed.Uri = Shift(ref parts);
            parsed.Params = parts;
            return parsed;
        }

        public static string find_line(string haystack, string needle, string sessionpart = null)
        {
            List<string> lines = haystack.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith(needle))
                {
                    return lines[i];
                }
            }
            if (string.IsNullOrEmpty(sessionpart))
                return null;

            lines = sessionpart.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith(needle))
                {
                    return lines[i];
                }
            }
            return null;
        }

        public static List<string> find_lines(string haystack, string needle, string sessionpart = null)
        {
            List<string> lines = haystack.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            List<string> result = new List<string>();

            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith(needle))
                {
                    result.Add(lines[i]);
                }
            }
            if (result.Count > 0 || string.IsNullOrEmpty(sessionpart))
                return result;

            lines = sessionpart.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith(needle))
                {
                    result.Add(lines[i]);
                }
            }
            return result;
        }

        public static IceCandidate candidateToJingle(string line)
        {
            // a=candidate:2979166662 1 udp 2113667326 192.0.2.3 45664 typ host generation 0 network-id 1 network-cost 10
            // a=candidate:2979166662 1 udp 2113667326 192.0.2.3 45664 typ host generation 0
            // a=candidate:2979166662 1 udp 2113667326 192.0.2.3 45664 typ host
            log.Debug("[candidateToJingle] " + line);
            if (line.IndexOf("candidate:") == 0)
            {
                line = "a=" + line;
            }
            else if (line.StartsWith("a=candidate:") == false)
            {
                log.Warn("[candidateToJingle] parseCandidate called with a line that is not a candidate line");
                return null;
            }

            if (line.Substring(line.Length - 2) == "\r\n") // chomp it
            {
                line = line.Substring(0, line.Length - 2);
            }
            IceCandidate candidate = new IceCandidate();
            List<string> elems = line.Split(' ').ToList();
            if (elems[6] != "typ")
            {
                log.Warn("[candidateToJingle] did not find typ in the right place");
                return null;
            }

            candidate.Foundation = elems[0].Substring(12); // Foundation --> jingle igid || foundation ||  Foundation(required.  An identifier that MUST be the same for all candidates of a given type (host, srflx, prflx, or relay), base IP address, and STUN or TURN server.)
            candidate.Component = elems[1];                // Component --> jingle component || component ||  Component Id(required. An integer value of 1 to 256.  In an a=candidate: element that integer MUST indicate whether this candidate is suitable for RTP (1) or RTCP (2).)
            candidate.Protocol = elems[2].ToLower();       // Protocol --> jingle protocol || protocol || Transport protocol over which the candidate is reachable (required. "UDP", "TCP", or "TLS".  SHOULD be "UDP" if equal to zero or more.)
            candidate.Priority = elems[3];                 // Priority --> jingle priority || priority || Priority(required.)
            candidate.Ip = elems[4];                       // Ip --> jingle ip || ip || Ip Address(required.)
            candidate.Port = elems[5];                     // Port --> jingle port || port || Port(required.)
            // skip elems[6] == typ
            candidate.Type = elems[7];                     // Type --> jingle type || type || Type(required. One of the RFC 5245 defined short codes ("host", "srflx", or "relay".  A full registry of other types is in .)
            candidate.Generation = "0";

            for (int i = 8; i < elems.Count; i += 2)
            {
                switch (elems[i])
                {
                    case "raddr":
                        candidate.RelAddr = elems[i+1]; // RelAddr --> jingle rel-addr || relAddr  ||  Related Address(an IPv4 or IPv6 address.  required for non-host candidates.)
                        break;
                    case "rport":
                        candidate.RelPort = elems[i+1]; // RelPort --> jingle rel-port || relPort  || Related Port(an IP port.  required for non-host candidates.)
                        break;
                    case "generation":
                        candidate.Generation = elems[i+1]; // Generation --> jingle generation || generation || ?generation?
                        break;
                    case "tcptype":
                        candidate.TcpType = elems[i+1]; // TcpType --> jingle tcptype || tcpType || TCP Candidate Type(Required when protocol is TCP.  MUST be absent for all other values of "transport".)
                        break;
                    case "network-cost":
                        candidate.NetworkCost = elems[i+1]; // this is extremely useful from jingle over XMPP
                        break;
                    case "network-id":
                        candidate.NetworkId = elems[i+1]; // this is extremely useful from jingle over XMPP
                        break;
                    default:
                        log.Warn("[candidateToJingle] not translating " + elems[i] + " = " + elems[i + 1]);
                        break;
                }
            }
            candidate.Id = Guid.NewGuid().ToString("N").Substring(10);
            return candidate;
        }

	    public static string candidateFromJingle(XmlElement cand, string ufrag = null, string pwd = null)
	    {
			// should create an a=candidate: line for a given jingle candidate object
			// similar to Candidate object from XmlJSON module

            // <candidate component="1" foundation="3862384112" generation="0" id="FhEQmthRP8d3kLkAACnPd7rvQ" ip="{IP}" network="0" port="35429" priority="2122125311" protocol="udp" rel-addr="172.24.152.2" rel-port="49774" type="prflx"/>
            // a=candidate:842163049 1 udp 1686052607 {IPVJINGLE} {PORT} typ srflx raddr {IP} rport 43321?generation?

            List<string> parts = new List<string>();
		    parts.Add("a=candidate:" + cand.GetAttribute("foundation")); // Foundation --> jingle igid || foundation ||  Foundation(required.  An identifier that MUST be the same for all candidates of a given type (host, srflx, prflx, or relay), base IP address, and STUN or TURN server.)
		    parts.Add(cand.GetAttribute("component"));                   // Component --> jingle component || component ||  Component Id(required. An integer value of 1 to 256.  In an a=candidate: element that integer MUST indicate whether this candidate is suitable for RTP (1) or RTCP (2).)
		    parts.Add(cand.GetAttribute("protocol"));               // Protocol --> jingle protocol || protocol || Transport protocol over which the candidate is reachable (required. "UDP", "TCP", or "TLS".  SHOULD be "UDP" if equal to zero or more.)
		    parts.Add(cand.GetAttribute("priority"));               // Priority --> jingle priority || priority || Priority(required.)
		    parts.Add(cand.GetAttribute("ip"));                     // Ip --> jingle ip || ip || Ip Address(required.)
		    parts.Add(cand.GetAttribute("port"));                   // Port --> jingle port || port || Port(required.)
		    /* <!-- generate an a=cand-type line -->*/
		    parts.Add("typ");
            parts.Add(cand.GetAttribute("type"));			         // Type --> jingle type || type || Type(required. One of the RFC 5245 defined short codes ("host", "srflx", or "relay".  A full registry of other types is in .)
		    switch (cand.GetAttribute("type"))
		    {
		        case ("srflx"):
		        case ("prflx"):
		        case ("relay"):
		            if (!string.IsNullOrEmpty(cand.GetAttribute("rel-addr")) && !string.IsNullOrEmpty(cand.GetAttribute("rel-port")))
		            {
		                parts.Add("raddr");
		                parts.Add(cand.GetAttribute("rel-addr"));    // RelAddr --> jingle rel-addr || relAddr  ||  Related Address(an IPv4 or IPv6 address.  required for non-host candidates.)
		                parts.Add("rport");
		                parts.Add(cand.GetAttribute("rel-port"));    // RelPort --> jingle rel-port || relPort  || Related Port(an IP port.  required for non-host candidates.)
		            }
		            break;
		    }
		    parts.Add("generation");
            parts.Add(!string.IsNullOrEmpty(cand.GetAttribute("generation"))
                ? cand.GetAttribute("generation")                    // Generation --> jingle generation || generation || ?generation?
		        : "0");

		    if (!string.IsNullOrEmpty(cand.GetAttribute("network")))
		    {
		        parts.Add("network-id");
		        parts.Add(cand.GetAttribute("network"));
		    }
            if (!string.IsNullOrEmpty(cand.GetAttribute("cost"))) 
            {
                parts.Add("network-cost");
                parts.Add(cand.GetAttribute("cost"));
            }

            if (!string.IsNullOrEmpty(ufrag))
            {
                parts.Add("ufrag");
                parts.Add(ufrag);
            }
            if (!string.IsNullOrEmpty(pwd))
            {
                parts.Add("pwd");
                parts.Add(pwd);
            }
            return string.Join(" ", parts);
        }
        #endregion
        private static readonly NLog.Logger log = LogConfigurator.GetLogger(typeof(SDPUtil));
        private static readonly NLog.Logger logWebRTC = LogConfigurator.GetWebRTCLogger(typeof(SDPUtil));
    }

}
