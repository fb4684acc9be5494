/*
 * Splits an XMPP address string into node, domain and resource, and rebuilds it with ToString.
 * Equality compares the rebuilt strings ignoring case, and hashing uses their lower-cased form.
 */
using System;

namespace Sharp.Xmpp
{
    /// <summary>
    /// An XMPP address: node@domain/resource, where node and resource are optional.
    /// </summary>
    public sealed class Jid : IEquatable<Jid>
    {
        public string Node { get; }
        public string Domain { get; }
        public string Resource { get; }

        public bool IsBareJid => string.IsNullOrEmpty(Resource);

        public Jid(string jid)
        {
            if (string.IsNullOrEmpty(jid))
                throw new ArgumentNullException(nameof(jid));
            // The first slash ends the bare part, so a resource may itself hold slashes: "a@b/c/d"
            // gives resource "c/d". The @ is looked for only before that slash, so "b/x@y" has
            // domain "b" and no node.
            var slash = jid.IndexOf('/');
            var bare = slash < 0 ? jid : jid.Substring(0, slash);
            Resource = slash < 0 ? null : jid.Substring(slash + 1);
            var at = bare.IndexOf('@');
            Node = at < 0 ? null : bare.Substring(0, at);
            Domain = at < 0 ? bare : bare.Substring(at + 1);
        }

        public Jid(string node, string domain, string resource = null)
        {
            // Empty node and resource become null so that IsBareJid and ToString treat them as
            // absent; the domain is kept as given.
            Node = string.IsNullOrEmpty(node) ? null : node;
            Domain = domain;
            Resource = string.IsNullOrEmpty(resource) ? null : resource;
        }

        public Jid GetBareJid()
        {
            return new Jid(Node, Domain);
        }

        public override string ToString()
        {
            var bare = Node == null ? Domain : Node + "@" + Domain;
            return IsBareJid ? bare : bare + "/" + Resource;
        }

        public bool Equals(Jid other)
        {
            return other is not null && string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => Equals(obj as Jid);

        public override int GetHashCode() => ToString().ToLowerInvariant().GetHashCode();

        /// <summary>
        /// A null or empty string gives a null Jid.
        /// </summary>
        public static implicit operator Jid(string jid)
        {
            return string.IsNullOrEmpty(jid) ? null : new Jid(jid);
        }
    }
}
