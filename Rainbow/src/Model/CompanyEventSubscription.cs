using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
	/// <summary>
	/// The CompanyEventSubscription class represents the informations about the subscription of a WebHook to an event for a Rainbow Company.
	/// </summary>
	public class CompanyEventSubscription
	{
		/// <summary>
		/// Identifier of the event subscription
		/// </summary>
		public string Id
		{
			get;

			set;
		}

		/// <summary>
		/// Identifier of the Rainbow Company holding the event subscription
		/// </summary>
		public string CompanyId
		{
			get;

			set;
		}

		/// <summary>
		/// Identifier of the WebHook that will receive the notification of subscribed event
		/// </summary>
		public string WebHookId
		{
			get;

			set;
		}

		/// <summary>
		/// Current state of the event subscription. Enabled means not paused 
		/// </summary>
		public bool Enabled
		{
			get;

			set;
		}

		#region --Json methods---

		/// <summary>
		/// Converts a company event subscription from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventSubscription converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanyEventSubscription FromJson(string jsonString, string nodeName = null)
		{
			return CompanyEventSubscription.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a CompanyEventSubscription from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the CompanyEventSubscription information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventSubscription converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanyEventSubscription FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			// As in Company.FromJson, a node name unwraps one level and the inner call is made
			// without a name.
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanyEventSubscription.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				// Enabled defaults to false when the key is absent, so a reply without it reads as
				// a paused subscription.
				CompanyEventSubscription data = new CompanyEventSubscription
				{
					Id = UtilJson.AsString(jsonNode, "id", ""),
					CompanyId = UtilJson.AsString(jsonNode, "companyId", ""),
					WebHookId = UtilJson.AsString(jsonNode, "webHookId", ""),
					Enabled = UtilJson.AsBoolean(jsonNode, "enabled", false)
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

	/// <summary>
	/// Paged list of event subscriptions; the paging fields are read from the reply by SetValues
	/// before the items are parsed.
	/// </summary>
	internal class CompanyEventSubscriptionListData : ListWithOffset<CompanyEventSubscription>
    {
		/// <summary>
		/// Converts a company event subscription list from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventSubscriptionListData converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanyEventSubscriptionListData FromJson(string jsonString, string nodeName = null)
		{
			return CompanyEventSubscriptionListData.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a CompanyEventSubscriptionListData from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the CompanyEventSubscriptionListData information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventSubscriptionListData converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanyEventSubscriptionListData FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanyEventSubscriptionListData.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				CompanyEventSubscriptionListData allInvitations = new CompanyEventSubscriptionListData();
				// Paging values are taken from the top-level node first; a "data" array, when
				// present, then updates the count.
				allInvitations.SetValues(jsonNode);

				JSONNode dataNode = jsonNode["data"];
				// When "data" is missing or is not an array, Data is left as is and the paging
				// values from the reply are kept.
				if (dataNode != null && dataNode.IsArray)
				{
					allInvitations.Data = new List<CompanyEventSubscription>();
					foreach (KeyValuePair<string, JSONNode> subNode in dataNode)
					{
						CompanyEventSubscription user = CompanyEventSubscription.FromJson(subNode);
						if (user != null) // ignore possible invalid event subscription
						{
							// Items that fail to parse are skipped, so Data.Count can be less than
							// the number of items the server sent.
							allInvitations.Data.Add(user);
						}
					}
					// The count is set from the items kept, after any invalid ones have been
					// dropped. For example, 5 items with 1 invalid gives 4.
					allInvitations.SetValues(allInvitations.Data.Count);
				}
				return allInvitations;
			}
			catch
			{
			}
			return null;
		}
	}
}
