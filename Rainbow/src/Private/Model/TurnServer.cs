/*
 * Plain data holder for one server entry: an id, a username and credential pair, and a list of
 * URLs.
 */
using System.Collections.Generic;

namespace Rainbow.Private.Model
{
    class TurnServer
    {
        public string Id { get; set; }

        public string Username { get; set; }

        public string Credential { get; set; }

        public List<string> Urls { get; set; }
    }
}
