using Rainbow.Private;
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Rainbow.Model
{
	/// <summary>
	/// The Company class represents a Rainbow Company.
	/// </summary>
	[RainbowJsonNeedSerialization]
	public class Company
	{
		/// <summary>
		/// Unique identifier [unique]
		/// </summary>
		public string Id
		{
			get;

			set;
		}

		/// <summary>
		/// Spare options for testing purposes [required]
		/// </summary>
		public bool IsMonitorable
		{
			get;

			set;
		}

		/// <summary>
		/// Maximum number of users in a company [read-only]
		/// </summary>
		public int NumberUsers
		{
			get;

			set;
		}

		/// <summary>
		/// Each company administrator must belong to the network of new users you create by default [optional]
		/// </summary>
		public bool AutoAddToUserNetwork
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
		/// Company name [required]
		/// </summary>
		public string Name
		{
			get;

			set;
		}

		/// <summary>
		/// Where does the company come from? (IATA codes, City) [required]
		/// </summary>
		public string Location
		{
			get;

			set;
		}

		/// <summary>
		/// Country in ISO3166-1 Alpha2 [required]
		/// </summary>
		public string Country
		{
			get;

			set;
		}

		/// <summary>
		/// Full street address [required]
		/// </summary>
		public string Street
		{
			get;

			set;
		}

		/// <summary>
		/// City of the company [required]
		/// </summary>
		public string City
		{
			get;

			set;
		}

		/// <summary>
		/// State [optional]
		/// </summary>
		public string State
		{
			get;

			set;
		}

		/// <summary>
		/// Postal [required]
		/// </summary>
		public string PostalCode
		{
			get;

			set;
		}

		/// <summary>
		/// Currency Use in the Company : [required]
		/// </summary>
		public string Currency
		{
			get;

			set;
		}

		/// <summary>
		/// Status : [read-only]
		/// </summary>
		public string Status
		{
			get;

			set;
		}

		/// <summary>
		/// Admin Email of the Company [required]
		/// </summary>
		public string AdminEmail
		{
			get;

			set;
		}

		/// <summary>
		/// Support Email of the Company [required]
		/// </summary>
		public string SupportEmail
		{
			get;

			set;
		}

		/// <summary>
		/// Point of Contact ID [optional]
		/// </summary>
		public string CompanyContactId
		{
			get;

			set;
		}

		/// <summary>
		/// Is the company allow user self register [required]
		/// </summary>
		public bool UserSelfRegisterEnabled
		{
			get;

			set;
		}

		/// <summary>
		/// List of allowed domains for user self register [optional]
		/// </summary>
		public List<string> UserSelfRegisterAllowedDomains
		{
			get;

			set;
		}

		/// <summary>
		/// Short description of the company [optional]
		/// </summary>
		public string Slogan
		{
			get;

			set;
		}

		/// <summary>
		/// Detailed description of the company [optional]
		/// </summary>
		public string Description
		{
			get;

			set;
		}

		/// <summary>
		/// Model Size of the company (service and product sales only) [optional]
		/// </summary>
		public string Size
		{
			get;

			set;
		}

		/// <summary>
		/// Activate or not Giphy services on the Company  [optional]
		/// </summary>
		public bool GiphyEnabled
		{
			get;

			set;
		}

		/// <summary>
		/// Company website [optional]
		/// </summary>
		public string Website
		{
			get;

			set;
		}

		/// <summary>
		/// [Read-only]
		/// </summary>
		public string OrganisationId
		{
			get;

			set;
		}

		/// <summary>
		/// [Read-only]
		/// </summary>
		public string CatalogId
		{
			get;

			set;
		}

		/// <summary>
		/// [Read-only]
		/// </summary>
		public string BpId
		{
			get;

			set;
		}

		/// <summary>
		/// [Read-only] Is the company isBP ?
		/// </summary>
		public bool IsBP
		{
			get;

			set;
		}

		/// <summary>
		/// the actually subscribed plan of the company [optional]
		/// </summary>
		public string OfferType
		{
			get;

			set;
		}

		/// <summary>
		/// Parameter setting allowing set external if user company are visible or not for other users [optional] Possible values are
		///  - private: this value can only be set by rainbow if the  company is private.
		///  - internal: users of  company A can only see their own company. users of  company A can’t see other companies.
		///  - external: users of  company A can only see company A but also any external companies (i.e. company B). All user part of the external company B are not visible by user of company A to protect information between companies.
		/// </summary>
		public string Visibility
		{
			get;

			set;
		}

		/// <summary>
		/// Indicates if the company allows users to personalize their rainbow interface [optional]
		/// By default this value is set to false when creating a company.
		/// </summary>
		public bool AllowUsersSelectTheme
		{
			get;

			set;
		}

		/// <summary>
		/// Indicates if the company allows users to share their personalized interface with other users of the same company [optional]
		/// By default this value is set to false when creating a company.
		/// </summary>
		public bool AllowUsersSelectPublicTheme
		{
			get;

			set;
		}

		/// <summary>
		/// The company theme selected by the user on the Rainbow portal (if user personalized interface allowed) [optional]
		/// </summary>
		public string SelectedTheme
		{
			get;

			set;
		}

		public string FileSharingCustomisation
		{
			get;

			set;
		}

		public string UserTitleNameCustomisation
		{
			get;

			set;
		}

		public string TryNewUiCustomisation
		{
			get;

			set;
		}

		public string SoftphoneOnlyCustomisation
		{
			get;

			set;
		}

		public string UseRoomCustomisation
		{
			get;

			set;
		}

		public string PhoneMeetingCustomisation
		{
			get;

			set;
		}

		public string UseChannelCustomisation
		{
			get;

			set;
		}

		public string UseWebRTCVideoCustomisation
		{
			get;

			set;
		}

		public string UseWebRTCAudioCustomisation
		{
			get;

			set;
		}

		public Dictionary<string, object> CustomData
		{
			get;

			set;
		}

		#region --Json methods---

		/// <summary>
		/// Converts a company from Json node.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// Company converted from the json string, null if no converted data. 
		/// </returns>
		public static Company FromJson(string jsonString, string nodeName = null)
		{
			return Company.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a Company from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the Company information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// Company converted from the json node, null if no converted data. 
		/// </returns>
		public static Company FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject)
			{
				return null;
			}
			// When a node name is given, only that child is parsed, and the recursive call passes
			// no name, so nesting is unwrapped exactly one level. A missing child gives null,
			// because the child is then null or not an object.
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return Company.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				// Every absent string field becomes an empty string and every absent flag false,
				// so a parsed company never holds null for these; callers cannot tell "missing"
				// from "empty" or "false".
				Company data = new Company
				{
					Id = UtilJson.AsString(jsonNode, "id", ""),
					IsMonitorable = UtilJson.AsBoolean(jsonNode, "isMonitorable", false),
					NumberUsers = UtilJson.AsInt(jsonNode, "numberUsers", 0),
					AutoAddToUserNetwork = UtilJson.AsBoolean(jsonNode, "autoAddToUserNetwork", false),
					CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate"),
					Name = UtilJson.AsString(jsonNode, "name", ""),
					Location = UtilJson.AsString(jsonNode, "location", ""),
					Country = UtilJson.AsString(jsonNode, "country", ""),
					Street = UtilJson.AsString(jsonNode, "street", ""),
					City = UtilJson.AsString(jsonNode, "city", ""),
					State = UtilJson.AsString(jsonNode, "state", ""),
					PostalCode = UtilJson.AsString(jsonNode, "postalCode", ""),
					Currency = UtilJson.AsString(jsonNode, "currency", ""),
					Status = UtilJson.AsString(jsonNode, "status", ""),
					AdminEmail = UtilJson.AsString(jsonNode, "adminEmail", ""),
					SupportEmail = UtilJson.AsString(jsonNode, "supportEmail", ""),
					CompanyContactId = UtilJson.AsString(jsonNode, "companyContactId", ""),
					UserSelfRegisterEnabled = UtilJson.AsBoolean(jsonNode, "userSelfRegisterEnabled", false),
					UserSelfRegisterAllowedDomains = UtilJson.AsStringList(jsonNode, "userSelfRegisterAllowedDomains"),
					Slogan = UtilJson.AsString(jsonNode, "slogan", ""),
					Description = UtilJson.AsString(jsonNode, "description", ""),
					Size = UtilJson.AsString(jsonNode, "size", ""),
					GiphyEnabled = UtilJson.AsBoolean(jsonNode, "giphyEnabled", false),
					Website = UtilJson.AsString(jsonNode, "website", ""),
					OrganisationId = UtilJson.AsString(jsonNode, "organisationId", ""),
					CatalogId = UtilJson.AsString(jsonNode, "catalogId", ""),
					BpId = UtilJson.AsString(jsonNode, "bpId", ""),
					IsBP = UtilJson.AsBoolean(jsonNode, "isBP", false),
					OfferType = UtilJson.AsString(jsonNode, "offerType", ""),
					Visibility = UtilJson.AsString(jsonNode, "visibility", ""),
					AllowUsersSelectTheme = UtilJson.AsBoolean(jsonNode, "allowUsersSelectTheme", false),
					AllowUsersSelectPublicTheme = UtilJson.AsBoolean(jsonNode, "allowUsersSelectPublicTheme", false),
					SelectedTheme = UtilJson.AsString(jsonNode, "selectedTheme", ""),
					FileSharingCustomisation = UtilJson.AsString(jsonNode, "fileSharingCustomisation", ""),
					UserTitleNameCustomisation = UtilJson.AsString(jsonNode, "userTitleNameCustomisation", ""),
					TryNewUiCustomisation = UtilJson.AsString(jsonNode, "tryNewUiCustomisation", ""),
					SoftphoneOnlyCustomisation = UtilJson.AsString(jsonNode, "softphoneOnlyCustomisation", ""),
					UseRoomCustomisation = UtilJson.AsString(jsonNode, "useRoomCustomisation", ""),
					PhoneMeetingCustomisation = UtilJson.AsString(jsonNode, "phoneMeetingCustomisation", ""),
					UseChannelCustomisation = UtilJson.AsString(jsonNode, "useChannelCustomisation", ""),
					UseWebRTCVideoCustomisation = UtilJson.AsString(jsonNode, "useWebRTCVideoCustomisation", ""),
					UseWebRTCAudioCustomisation = UtilJson.AsString(jsonNode, "useWebRTCAudioCustomisation", ""),
					CustomData = UtilJson.AsDictionaryOfStringAndObject(jsonNode, "customData")
				};
				// Any exception while reading a field discards the whole company and yields null,
				// rather than returning a partly filled object.
				return data;
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Converts a Company to its Json string. 
		/// </summary>
		/// <param name="company">Company object</param>
		/// <returns>
		/// The Json string. 
		/// </returns>
		public static string ToJson(Company company)
		{
			// The catch makes this method never throw: a failure while building or printing the
			// node gives null, the same result as a null company.
			try
			{
				JSONNode jsonNode = ToJsonNode(company);
				if (jsonNode != null)
				{
					return jsonNode.ToString();
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Converts a Company to its JSON node.
		/// </summary>
		/// <param name="company">Company object</param>
		/// <returns>
		/// The Json node. 
		/// </returns>
		public static JSONNode ToJsonNode(Company company)
		{
			// A null company gives null rather than an empty object, and ToJson passes that null
			// on to its caller.
			if (company == null)
			{
				return null;
			}
			try
			{
				// Keys are written with the same names FromJson reads, so a company written here
				// can be read back by FromJson. Keep the two lists in step when adding a field.
				JSONObject node = new JSONObject();
				UtilJson.AddNode(node, "id", company.Id);
				UtilJson.AddNode(node, "isMonitorable", company.IsMonitorable);
				UtilJson.AddNode(node, "numberUsers", company.NumberUsers);
				UtilJson.AddNode(node, "autoAddToUserNetwork", company.AutoAddToUserNetwork);
				// CreationDate is written even when it was never set, in which case it holds
				// DateTime.MinValue.
				UtilJson.AddNode(node, "creationDate", company.CreationDate);
				UtilJson.AddNode(node, "name", company.Name);
				UtilJson.AddNode(node, "location", company.Location);
				UtilJson.AddNode(node, "country", company.Country);
				UtilJson.AddNode(node, "street", company.Street);
				UtilJson.AddNode(node, "city", company.City);
				UtilJson.AddNode(node, "state", company.State);
				UtilJson.AddNode(node, "postalCode", company.PostalCode);
				UtilJson.AddNode(node, "currency", company.Currency);
				UtilJson.AddNode(node, "status", company.Status);
				UtilJson.AddNode(node, "adminEmail", company.AdminEmail);
				UtilJson.AddNode(node, "supportEmail", company.SupportEmail);
				UtilJson.AddNode(node, "companyContactId", company.CompanyContactId);
				UtilJson.AddNode(node, "userSelfRegisterEnabled", company.UserSelfRegisterEnabled);
				UtilJson.AddNode(node, "userSelfRegisterAllowedDomains", company.UserSelfRegisterAllowedDomains);
				UtilJson.AddNode(node, "slogan", company.Slogan);
				UtilJson.AddNode(node, "description", company.Description);
				UtilJson.AddNode(node, "size", company.Size);
				UtilJson.AddNode(node, "giphyEnabled", company.GiphyEnabled);
				UtilJson.AddNode(node, "website", company.Website);
				UtilJson.AddNode(node, "organisationId", company.OrganisationId);
				UtilJson.AddNode(node, "catalogId", company.CatalogId);
				UtilJson.AddNode(node, "bpId", company.BpId);
				UtilJson.AddNode(node, "isBP", company.IsBP);
				UtilJson.AddNode(node, "offerType", company.OfferType);
				UtilJson.AddNode(node, "visibility", company.Visibility);
				UtilJson.AddNode(node, "allowUsersSelectTheme", company.AllowUsersSelectTheme);
				UtilJson.AddNode(node, "allowUsersSelectPublicTheme", company.AllowUsersSelectPublicTheme);
				UtilJson.AddNode(node, "selectedTheme", company.SelectedTheme);
				UtilJson.AddNode(node, "fileSharingCustomisation", company.FileSharingCustomisation);
				UtilJson.AddNode(node, "userTitleNameCustomisation", company.UserTitleNameCustomisation);
				UtilJson.AddNode(node, "tryNewUiCustomisation", company.TryNewUiCustomisation);
				UtilJson.AddNode(node, "softphoneOnlyCustomisation", company.SoftphoneOnlyCustomisation);
				UtilJson.AddNode(node, "useRoomCustomisation", company.UseRoomCustomisation);
				UtilJson.AddNode(node, "phoneMeetingCustomisation", company.PhoneMeetingCustomisation);
				UtilJson.AddNode(node, "useChannelCustomisation", company.UseChannelCustomisation);
				UtilJson.AddNode(node, "useWebRTCVideoCustomisation", company.UseWebRTCVideoCustomisation);
				UtilJson.AddNode(node, "useWebRTCAudioCustomisation", company.UseWebRTCAudioCustomisation);
				UtilJson.AddNode(node, "customData", company.CustomData);
				return node;
			}
			catch
			{
			}
			// Reached only when AddNode throws; the partly built node is dropped.
			return null;
		}

		#endregion

	}
}
