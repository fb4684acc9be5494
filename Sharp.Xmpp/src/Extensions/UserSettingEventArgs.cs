/*
 * Immutable event data: the constructor stores a setting's name and new value as given strings,
 * which are never reassigned.
 */
using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// A user setting changed.
    /// </summary>
    public class UserSettingEventArgs : EventArgs
    {
        public string Name { get; }
        public string Value { get; }

        public UserSettingEventArgs(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
