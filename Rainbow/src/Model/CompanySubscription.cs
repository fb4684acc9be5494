using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
	/// <summary>
	/// The CompanySubscription class represents the informations about the subscription of a company administrator to a rainbow offer.
	/// </summary>
	public class CompanySubscription
	{
		/// <summary>
		/// Identifier of the company subscription.
		/// </summary>
		public string Id
		{
			get;

			set;
		}

		/// <summary>
		/// Identifier of the associated company offer.
		/// </summary>
		public string OfferId
		{
			get;

			set;
		}

		/// <summary>
		/// Name of the associated company offer.
		/// </summary>
		public string OfferName
		{
			get;

			set;
		}

		/// <summary>
		/// OfferDescription of the associated company offer.
		/// </summary>
		public string OfferDescription
		{
			get;

			set;
		}

		/// <summary>
		/// Technical description of the associated company offer.
		/// </summary>
		public string OfferTechnicalDescription
		{
			get;

			set;
		}

		/// <summary>
		/// True forthe default offer of the country.
		/// </summary>
		public bool IsDefault
		{
			get;

			set;
		}

		/// <summary>
		/// Billing engine used to fill the data. Possible values:
		/// - none: no billing model, for limited offer only allowing to add contacts to network.
		/// - nb_users: billing by number of registered users.
		/// - usage: billing by duration (in minute) and number of sms (fix and mobile).
		/// - flat_fee: billing by a fixed monthly amount.
		/// - nb_services: responsibility to bill relies on the sales team, the API is used to stored the commercial plan, there is no automatic billing mechanism.
		/// </summary>
		public string BusinessModel
		{
			get;

			set;
		}

		/// <summary>
		/// Contains metadata about the associated offer for billing.
		/// </summary>
		public List<string> BusinessSpecific
		{
			get;

			set;
		}

		/// <summary>
		/// true for Public offer shared with Parent Company or by direct sold with Operator
		/// </summary>
		public bool IsExclusive
		{
			get;

			set;
		}

		/// <summary>
		/// True if the offer is Postpaid.
		/// </summary>
		public bool IsPrepaid
		{
			get;

			set;
		}

		/// <summary>
		/// Expiration date
		/// </summary>
		public DateTime ExpirationDate
		{
			get;

			set;
		}

		/// <summary>
		/// Creation date
		/// </summary>
		public DateTime CreationDate
		{
			get;

			set;
		}

		/// <summary>
		/// Possible values are:
		/// - active: offer is active, so user can log in
		/// - pending: offer is waiting to be validated by subscription manager
		/// - expired: offer has expired, and user can't log in anymore
		/// - suspended: offer is suspended, and user can't log in anymore
		/// - disable_for_cause: an Admin has disable this subscription for some cause.
		/// - unknown: offer can't be defined by BP
		/// </summary>
		public string Status
		{
			get;

			set;
		}

		/// <summary>
		/// Maximal number of users.
		/// </summary>
		public int MaxNumberUsers
		{
			get;

			set;
		}

		/// <summary>
		/// Number of assigned users.
		/// </summary>
		public int NumberAssignedUsers
		{
			get;

			set;
		}

		/// <summary>
		/// Nb of BP licences purchased
		/// </summary>
		public int NbBPLicences
		{
			get;

			set;
		}

		/// <summary>
		/// Nb of assigned BP users
		/// </summary>
		public int NbAssignedBPUsers
		{
			get;

			set;
		}

		/// <summary>
		/// Nb of licences assigned to subsidiaries
		/// </summary>
		public int NbLicencesAssignedToECs
		{
			get;

			set;
		}

		/// <summary>
		/// Nb of licences really used by the company and its subsidiaries
		/// </summary>
		public int NbLicencesUsed
		{
			get;

			set;
		}

		/// <summary>
		/// Indicates if this offer is dedicated for China.
		/// </summary>
		public bool IsChinaOffer
		{
			get;

			set;
		}

		/// <summary>
		/// Indicates if this offer uses voice features.
		/// </summary>
		public bool HasVoice
		{
			get;

			set;
		}

		/// <summary>
		/// Attribute used for the management of subscriptions. offers
		/// Defines the offer business type.
		/// This field and bpType are used for the management of subscriptions and offers changes.
		/// </summary>
		public string BpBusinessType
		{
			get;

			set;
		}

		/// <summary>
		/// Attribute used for the management ofsubscriptions. offers
		/// defines the group the offer belongs to. used in case of custom offers
		/// </summary>
		public string GroupName
		{
			get;

			set;
		}

		/// <summary>
		/// Builds a one-line summary of the subscription. Each field ends with the log separator,
		/// including the last one, so the result ends with a separator.
		/// </summary>
		public override string ToString()
		{
			string separator = Util.LogElementSeparator();
			string licences = $"{MaxNumberUsers}";
			// Only "active" is renamed, to "Subscribed"; any other status, including an empty one,
			// is shown as received. The "none" case below overrides the status.
			string status = this.Status == "active" ? "Subscribed" : this.Status;
			string plan = "";
			// An unknown or empty BusinessModel matches no case, so the plan stays empty and
			// licences shows MaxNumberUsers.
			switch (this.BusinessModel)
			{
				// Free offers always show status "Free" and licences "Unlimited", whatever the
				// server's status and MaxNumberUsers are.
				case "none":
					plan = "";
					status = "Free";
					licences = "Unlimited";
					break;
				case "nb_users":
					plan = "Monthly";
					break;
				case "usage":
					// Usage billing shows "Usage" instead of a number of licences.
					licences = "Usage";
					plan = "Monthly";
					break;
				case "flat_fee":
					plan = "Monthly";
					break;
				case "nb_services":
					plan = "";
					break;
			}

			string expiDate;
			// DateTime.MinValue is treated as "no expiration date", so it is printed as NONE.
			if (this.ExpirationDate == DateTime.MinValue)
			{
				expiDate = "NONE";
			}
			else
			{
				// Uses the current culture's date format, so the text depends on the machine's
				// locale.
				expiDate = this.ExpirationDate.ToString();
			}

			return $"Service:[{OfferTechnicalDescription}]{separator}Plan:[{plan}]{separator}ExpirationDate:[{expiDate}]{separator}Licences:[{licences}]{separator}Allocated:[{this.NumberAssignedUsers}]{separator}Status:[{status}]{separator}";
		}

		#region --Json methods---

		/// <summary>
		/// Converts a company subscription from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanySubscription converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanySubscription FromJson(string jsonString, string nodeName = null)
		{
			return CompanySubscription.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a CompanySubscription from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the CompanySubscription information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanySubscription converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanySubscription FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			// As in Company.FromJson, a node name unwraps one level and the inner call is made
			// without a name.
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanySubscription.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				// Absent counts read as 0 and absent strings as empty. An unset expirationDate is
				// expected to leave DateTime.MinValue, which ToString prints as NONE.
				CompanySubscription data = new CompanySubscription
				{
					Id = UtilJson.AsString(jsonNode, "id", ""),
					OfferId = UtilJson.AsString(jsonNode, "offerId", ""),
					OfferName = UtilJson.AsString(jsonNode, "offerName", ""),
					OfferDescription = UtilJson.AsString(jsonNode, "offerDescription", ""),
					OfferTechnicalDescription = UtilJson.AsString(jsonNode, "offerTechnicalDescription", ""),
					IsDefault = UtilJson.AsBoolean(jsonNode, "isDefault", false),
					BusinessModel = UtilJson.AsString(jsonNode, "businessModel", ""),
					BusinessSpecific = UtilJson.AsStringList(jsonNode, "businessSpecific"),
					IsExclusive = UtilJson.AsBoolean(jsonNode, "isExclusive", false),
					IsPrepaid = UtilJson.AsBoolean(jsonNode, "isPrepaid", false),
					ExpirationDate = UtilJson.AsDateTime(jsonNode, "expirationDate"),
					CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate"),
					Status = UtilJson.AsString(jsonNode, "status", ""),
					MaxNumberUsers = UtilJson.AsInt(jsonNode, "maxNumberUsers", 0),
					NumberAssignedUsers = UtilJson.AsInt(jsonNode, "numberAssignedUsers", 0),
					NbBPLicences = UtilJson.AsInt(jsonNode, "nbBPLicences", 0),
					NbAssignedBPUsers = UtilJson.AsInt(jsonNode, "nbAssignedBPUsers", 0),
					NbLicencesAssignedToECs = UtilJson.AsInt(jsonNode, "nbLicencesAssignedToECs", 0),
					NbLicencesUsed = UtilJson.AsInt(jsonNode, "nbLicencesUsed", 0),
					IsChinaOffer = UtilJson.AsBoolean(jsonNode, "isChinaOffer", false),
					HasVoice = UtilJson.AsBoolean(jsonNode, "hasVoice", false),
					BpBusinessType = UtilJson.AsString(jsonNode, "bpBusinessType", ""),
					GroupName = UtilJson.AsString(jsonNode, "groupName", "")
				};
				return data;
			}
			catch
			{
			}
			return null;
		}

		#endregion
	}
}
