/*
 * Groups server entries with a TTL value and a configuration date; Data stays null until it is
 * assigned.
 */
using System;
using System.Collections.Generic;

namespace Rainbow.Private.Model
{
    class TurnServersConfiguration
    {
        public int TTL { get; set; }

        public DateTime configurationDate { get; set; }

        public List<TurnServer> Data { get; set; } = null;
    }
}
