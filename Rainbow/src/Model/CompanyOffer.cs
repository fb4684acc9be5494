using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
	/// <summary>
	/// The CompanyOffer class represents the informations about a rainbow offer for a Rainbow Company.
	/// </summary>
	public class CompanyOffer
	{
		/// <summary>
		/// Identifier of the company offer [required]
		/// </summary>
		public string Id
		{
			get;

			set;
		}

		/// <summary>
		/// Company offer name [read-only]
		/// </summary>
		public string Name
		{
			get;

			set;
		}
		
		/// <summary>
		/// Company offer description [required]
		/// </summary>
		public string Description
		{
			get;

			set;
		}

		/// <summary>
		/// Company offer technical description [optional]
		/// </summary>
		public string TechnicalDescription
		{
			get;

			set;
		}

		/// <summary>
		/// true for the default offer of the country [read-only]
		/// </summary>
		public bool IsDefault
		{
			get;

			set;
		}

		/// <summary>
		/// Creation date [read-only]
		/// </summary>
		public DateTime CreationDate
		{
			get;

			set;
		}

		/// <summary>
		/// Company offer profil identifier [read-only]
		/// </summary>
		public string ProfileId
		{
			get;

			set;
		}

		/// <summary>
		/// true if the offer can be subscribe [required]
		/// </summary>
		public bool CanBeSold
		{
			get;

			set;
		}

		/// <summary>
		/// Billing engine used to fill the data [optional] Possible values are:
		/// - none: no billing model, for limited offer only allowing adding contacts to network.
		/// - nb_users: billing by number of registered users (i.e. number of licences).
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
		/// set metadata about the offer for billing [optional]
		/// </summary>
		public List<string> BusinessSpecific
		{
			get;

			set;
		}

		/// <summary>
		/// true if the offer is automatically sold [required]
		/// </summary>
		public bool AutoSubscribe
		{
			get;

			set;
		}

		/// <summary>
		/// true for Public offer shared with Parent Company or by direct sold with Operator [required]
		/// </summary>
		public bool IsExclusive
		{
			get;

			set;
		}

		/// <summary>
		/// true if the offer is Postpaid [required]
		/// </summary>
		public bool IsPrepaid
		{
			get;

			set;
		}


		/// <summary>
		/// It is the  duration of a prepaid subscription.[optional]
		/// </summary>
		public long PrepaidDuration
		{
			get;

			set;
		}

		/// <summary>
		/// Indicates if this offer is designed to be used with web conferencing: permission to create an ad hoc bubble in a L1  Bubble [optional]
		/// </summary>
		public bool HasConference
		{
			get;

			set;
		}

		/// <summary>
		/// Indicates if this offer is a demo offer.
		/// </summary>
		public bool IsDemo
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
		/// Attribute used for the management of offers. Defines the offer business type.
		/// This field and bpType are used for the management of subscriptions and offers changes.
		/// </summary>
		public string BpBusinessType
		{
			get;

			set;
		}

		/// <summary>
		/// Attribute used for the management of offers, defines the group the offer belongs to.
		/// Used in case of custom offers.
		/// </summary>
		public string GroupName
		{
			get;

			set;
		}

		/// <summary>
		/// Attribute used for the management of offers.
		/// Defines the offer business line.
		/// This field is used for the management of subscriptions and offers changes.
		/// </summary>
		public string BpType
		{
			get;

			set;
		}

		/// <summary>
		/// is the offer is Archived [required] 
		/// </summary>
		public bool IsArchived
		{
			get;

			set;
		}

		/// <summary>
		/// Archived date [read-only]
		/// </summary>
		public DateTime ArchivedDate
		{
			get;

			set;
		}

		#region --Json methods---

		/// <summary>
		/// Converts a company offer from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyOffer converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanyOffer FromJson(string jsonString, string nodeName = null)
		{
			return CompanyOffer.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a CompanyOffer from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the CompanyOffer information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyOffer converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanyOffer FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			// As in Company.FromJson, a node name unwraps one level and the inner call is made
			// without a name.
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanyOffer.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				// Absent strings become empty strings, flags become false and PrepaidDuration
				// becomes 0. Dates come from AsDateTime with no fallback given.
				CompanyOffer data = new CompanyOffer
				{
					Id = UtilJson.AsString(jsonNode, "id", ""),
					Name = UtilJson.AsString(jsonNode, "name", ""),
					Description = UtilJson.AsString(jsonNode, "description", ""),
					TechnicalDescription = UtilJson.AsString(jsonNode, "technicalDescription", ""),
					IsDefault = UtilJson.AsBoolean(jsonNode, "isDefault", false),
					CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate"),
					ProfileId = UtilJson.AsString(jsonNode, "profileId", ""),
					CanBeSold = UtilJson.AsBoolean(jsonNode, "canBeSold", false),
					BusinessModel = UtilJson.AsString(jsonNode, "businessModel", ""),
					BusinessSpecific = UtilJson.AsStringList(jsonNode, "businessSpecific"),
					AutoSubscribe = UtilJson.AsBoolean(jsonNode, "autoSubscribe", false),
					IsExclusive = UtilJson.AsBoolean(jsonNode, "isExclusive", false),
					IsPrepaid = UtilJson.AsBoolean(jsonNode, "isPrepaid", false),
					PrepaidDuration = UtilJson.AsLong(jsonNode, "prepaidDuration", 0),
					HasConference = UtilJson.AsBoolean(jsonNode, "hasConference", false),
					IsDemo = UtilJson.AsBoolean(jsonNode, "isDemo", false),
					IsChinaOffer = UtilJson.AsBoolean(jsonNode, "isChinaOffer", false),
					HasVoice = UtilJson.AsBoolean(jsonNode, "hasVoice", false),
					BpBusinessType = UtilJson.AsString(jsonNode, "bpBusinessType", ""),
					GroupName = UtilJson.AsString(jsonNode, "groupName", ""),
					BpType = UtilJson.AsString(jsonNode, "bpType", ""),
					IsArchived = UtilJson.AsBoolean(jsonNode, "isArchived", false),
					ArchivedDate = UtilJson.AsDateTime(jsonNode, "archivedDate")
				};
				// A failure on any field makes the whole offer null, and the list parser then
				// skips it.
				return data;
			}
			catch
			{
			}
			return null;
		}

		#endregion
	}

	/// <summary>
	/// Container for  a list of CompanyOffer
	/// </summary>
	public class CompanyOffersListData : ListWithOffset<CompanyOffer>
	{
		/// <summary>
		/// Converts a company offer list from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyOffersListData converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanyOffersListData FromJson(string jsonString, string nodeName = null)
		{
			return CompanyOffersListData.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a CompanyOffersListData from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the CompanyOffersListData information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyOffersListData converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanyOffersListData FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanyOffersListData.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				CompanyOffersListData allCompanies = new CompanyOffersListData();
				// Paging values are read before the items; the count is overwritten from the
				// parsed items only when "data" is an array.
				allCompanies.SetValues(jsonNode);

				JSONNode dataNode = jsonNode["data"];
				if (dataNode != null && dataNode.IsArray)
				{
					allCompanies.Data = new List<CompanyOffer>();
					foreach (KeyValuePair<string, JSONNode> subNode in dataNode)
					{
						CompanyOffer user = CompanyOffer.FromJson(subNode);
						if (user != null) // ignore possible invalid offer
						{
							// Offers that fail to parse are left out, so Data.Count can be lower
							// than the page size the server reported.
							allCompanies.Data.Add(user);
						}
					}
					// For example, 10 items with 2 unparsable gives a count of 8.
					allCompanies.SetValues(allCompanies.Data.Count);
				}
				return allCompanies;
			}
			catch
			{
			}
			return null;
		}

	}
}
