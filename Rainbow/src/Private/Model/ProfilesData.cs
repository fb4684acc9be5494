/*
 * Plain data holders with no behavior: ProfilesData wraps a list of Profile entries, each
 * describing one profile and its subscription and offer.
 */
using System;
using System.Collections.Generic;

namespace Rainbow.Private.Model
{
    class ProfilesData
    {
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public List<Profile> Data { get; set; }
    }

    class Profile
    {
        public string SubscriptionId { get; set; }
        public string OfferId { get; set; }
        public string OfferName { get; set; }
        public string ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string Status { get; set; }
        public bool IsDefault { get; set; }
        public DateTime AssignationDate { get; set; }
    }
}
