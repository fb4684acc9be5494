/*
 * Holds calendar states in a dictionary keyed by string, with no parsing code of its own.
 */
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    [Private.RainbowJsonAvoidParser]
    public class CalendarsStateResult
    {
        public Dictionary<string, CalendarState> Calendars { get; set; }
    }
}
