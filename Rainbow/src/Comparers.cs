using System;
using System.Collections.Generic;
using Rainbow.Delegates;
using Rainbow.Model;

namespace Rainbow
{
    /// <summary>
    /// How names are written and sorted: display names from first name, last name and nickname
    /// (first name first unless the user set otherwise), initials, and the comparers that sort
    /// the cached lists by name. A change of the name order raises ContactComparerUpdated so
    /// that the lists are sorted again.
    /// </summary>
    public class Comparers
    {
        private readonly Application application;
        private bool displayNameOrderFirstNameFirst = true;

        public event VoidDelegate ContactComparerUpdated;

        public event VoidDelegate BotComparerUpdated;

        public event VoidDelegate TvComparerUpdated;

        public IComparer<Contact> ContactComparer { get; }

        public IComparer<Bot> BotComparer { get; }

        public IComparer<TV> TvComparer { get; }

        public IComparer<DirectoryContact> DirectoryContactComparer { get; }

        public IComparer<Phonebook> PhonebookComparer { get; }

        public IComparer<O365AdContact> O365AdContactComparer { get; }

        internal Comparers(Application application)
        {
            this.application = application;
            ContactComparer = Comparer<Contact>.Create((a, b) => CompareNames(a?.Peer?.DisplayName, b?.Peer?.DisplayName));
            BotComparer = Comparer<Bot>.Create((a, b) => CompareNames(a?.Peer?.DisplayName, b?.Peer?.DisplayName));
            TvComparer = Comparer<TV>.Create((a, b) => CompareNames(a?.Name, b?.Name));
            DirectoryContactComparer = Comparer<DirectoryContact>.Create((a, b) => CompareNames(GetDisplayName(a?.FirstName, a?.LastName, ""), GetDisplayName(b?.FirstName, b?.LastName, "")));
            PhonebookComparer = Comparer<Phonebook>.Create((a, b) => CompareNames(GetDisplayName(a?.FirstName, a?.LastName, ""), GetDisplayName(b?.FirstName, b?.LastName, "")));
            O365AdContactComparer = Comparer<O365AdContact>.Create((a, b) => CompareNames(GetDisplayName(a?.FirstName, a?.LastName, ""), GetDisplayName(b?.FirstName, b?.LastName, "")));
        }

        /// <summary>
        /// Display names start with the first name unless set false (a user setting).
        /// </summary>
        public bool DisplayNameOrderFirstNameFirst
        {
            get => displayNameOrderFirstNameFirst;
            set
            {
                if (displayNameOrderFirstNameFirst == value)
                    return;
                displayNameOrderFirstNameFirst = value;
                Util.RaiseEvent(() => ContactComparerUpdated, application);
            }
        }

        private static int CompareNames(string name1, string name2)
        {
            return string.Compare(name1 ?? "", name2 ?? "", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// A name without surrounding spaces and with single spaces inside.
        /// </summary>
        public string NameFormat(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "";
            return string.Join(" ", name.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// "First Last" (or "Last First"), or the nickname when both names are empty.
        /// </summary>
        public string GetDisplayName(string firstName, string lastName, string nickName)
        {
            firstName = NameFormat(firstName);
            lastName = NameFormat(lastName);
            if (firstName == "" && lastName == "")
                return NameFormat(nickName);
            return NameFormat(displayNameOrderFirstNameFirst ? firstName + " " + lastName : lastName + " " + firstName);
        }

        /// <summary>
        /// The first letters of the names in display order, or of the first two words of the
        /// nickname when both names are empty; upper case.
        /// </summary>
        public string GetInitials(string firstName, string lastName, string nickName)
        {
            string[] words = GetDisplayName(firstName, lastName, nickName).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string initials = "";
            for (int i = 0; i < words.Length && i < 2; i++)
                initials += char.ToUpper(words[i][0]);
            return initials;
        }
    }
}
