using System.Collections.Generic;

namespace Rainbow.Model
{
    /// <summary>
    /// The result of a contact search: the users found, and the entries found in the phonebooks,
    /// the Office 365 directory and the company directory.
    /// </summary>
    public class SearchContactsResult
    {
        public List<Contact> Contacts { get; }

        public List<Phonebook> Phonebooks { get; }

        public List<O365AdContact> O365AdContacts { get; }

        public List<DirectoryContact> DirectoryContacts { get; }

        public SearchContactsResult(List<Contact> contacts, List<Phonebook> phonebooks, List<O365AdContact> o365AdContacts, List<DirectoryContact> directoryContacts)
        {
            Contacts = contacts ?? new List<Contact>();
            Phonebooks = phonebooks ?? new List<Phonebook>();
            O365AdContacts = o365AdContacts ?? new List<O365AdContact>();
            DirectoryContacts = directoryContacts ?? new List<DirectoryContact>();
        }
    }
}
