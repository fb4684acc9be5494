using System.Collections.Generic;
using Rainbow.Model;
using Rainbow.SimpleJSON;

namespace Rainbow.Private
{
	/// <summary>
	/// The list items may carry "subscriptionId" and "isVoicePhone"; these override the fields
	/// parsed by CompanySubscription.FromJson.
	/// </summary>
	[RainbowJsonSpecificParser]
	internal class CompanySubscriptionsListData : ListWithOffset<CompanySubscription>
	{
		/// <summary>
		/// Converts a subscriptions from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanySubscriptionsListData converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanySubscriptionsListData FromJson(string jsonString, string nodeName = null)
		{
			return CompanySubscriptionsListData.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a subscriptions from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the subscriptions information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanySubscriptionsListData converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanySubscriptionsListData FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanySubscriptionsListData.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				CompanySubscriptionsListData allSubscriptions = new CompanySubscriptionsListData();
				// Paging values come from the reply; the count is replaced below only when "data"
				// is an array.
				allSubscriptions.SetValues(jsonNode);

				JSONNode dataNode = jsonNode["data"];
				if (dataNode != null && dataNode.IsArray)
				{
					allSubscriptions.Data = new List<CompanySubscription>();
					foreach (KeyValuePair<string, JSONNode> subNode in dataNode)
					{
						JSONNode dataJson = subNode;
						CompanySubscription user = CompanySubscription.FromJson(dataJson);
						if (user != null) // ignore possible invalid subscription
						{
							// Applied after the base parse, so "subscriptionId" takes precedence
							// over "id" when both are present. When it is absent, "id" is kept.
							if (UtilJson.CheckJsonNode(dataJson, "subscriptionId"))
							{
								user.Id = UtilJson.AsString(dataJson, "subscriptionId", "");
							}

							// When present, "isVoicePhone" replaces any "hasVoice" value. When it
							// is absent, "hasVoice" (or false) stays.
							if (UtilJson.CheckJsonNode(dataJson, "isVoicePhone"))
							{
								user.HasVoice = UtilJson.AsBoolean(dataJson, "isVoicePhone", false);
							}

							allSubscriptions.Data.Add(user);
						}
					}
					// The count covers only the subscriptions that parsed. For example, 4 items
					// with 1 invalid gives 3.
					allSubscriptions.SetValues(allSubscriptions.Data.Count);
				}
				return allSubscriptions;
			}
			catch { }
			return null;
		}

	}
}
