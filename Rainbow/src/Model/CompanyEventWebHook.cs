using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
	/// <summary>
	/// The CompanyEventWebHook class represents a Webhook for Rainbow events 
	/// </summary>
	public class CompanyEventWebHook
	{
		/// <summary>
		/// Identifier of the webhook
		/// </summary>
		public string Id
		{
			get;

			set;
		}

		/// <summary>
		/// Identifier of the Rainbow Company belonging the webhook
		/// </summary>
		public string CompanyId
		{
			get;

			set;
		}

		/// <summary>
		/// Http(s) POST URL of the webhook, required POST URL must be https and point to a TCP port in 443, 8443, 9443. Presence of http scheme is required.
		/// </summary>
		public string PostUrl
		{
			get;

			set;
		}

		#region --Json methods---

		/// <summary>
		/// Converts a company WebHook from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventWebHook converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanyEventWebHook FromJson(string jsonString, string nodeName = null)
		{
			return CompanyEventWebHook.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a CompanyEventWebHook from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the CompanyEventWebHook information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventWebHook converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanyEventWebHook FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			// As in Company.FromJson, a node name unwraps one level and the inner call is made
			// without a name.
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanyEventWebHook.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				// PostUrl is copied as received; no check of its scheme or port is made here.
				CompanyEventWebHook data = new CompanyEventWebHook
				{
					Id = UtilJson.AsString(jsonNode, "id", ""),
					CompanyId = UtilJson.AsString(jsonNode, "companyId", ""),
					PostUrl = UtilJson.AsString(jsonNode, "postUrl", ""),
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
	/// Paged list of webhooks, built from the reply's paging fields and its "data" array.
	/// </summary>
	internal class CompanyEventWebHookListData : ListWithOffset<CompanyEventWebHook>
	{
		/// <summary>
		/// Converts a company event WebHook list from Json string.
		/// </summary>
		/// <param name="jsonString">String used to convert to object</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventWebHookListData converted from the json string, null if no converted data. 
		/// </returns>
		public static CompanyEventWebHookListData FromJson(string jsonString, string nodeName = null)
		{
			return CompanyEventWebHookListData.FromJson(JSON.Parse(jsonString), nodeName);
		}

		/// <summary>
		/// Converts a CompanyEventWebHookListData from Json node.
		/// </summary>
		/// <param name="jsonNode">jsonNode containing the CompanyEventWebHookListData information</param>
		/// <param name="nodeName">String to indicate the name of the Json node. This name is part of the Json string given into the jsonString parameter. If omitted, the parameter value is set to 'null' and the Json string is considered as a pure user data node.</param>
		/// <returns>
		/// CompanyEventWebHookListData converted from the json node, null if no converted data. 
		/// </returns>
		public static CompanyEventWebHookListData FromJson(JSONNode jsonNode, string nodeName = null)
		{
			// check if json callback node (with user data) or json user data
			if (jsonNode == null || !jsonNode.IsObject) return null;
			if (!string.IsNullOrWhiteSpace(nodeName))
			{
				JSONNode jsonNodeName = jsonNode[nodeName];
				return CompanyEventWebHookListData.FromJson(jsonNodeName);
			}
			// parse node
			try
			{
				CompanyEventWebHookListData allInvitations = new CompanyEventWebHookListData();
				// Paging values are taken from the reply first; the count is replaced below only
				// when a "data" array exists.
				allInvitations.SetValues(jsonNode);

				JSONNode dataNode = jsonNode["data"];
				if (dataNode != null && dataNode.IsArray)
				{
					allInvitations.Data = new List<CompanyEventWebHook>();
					foreach (KeyValuePair<string, JSONNode> subNode in dataNode)
					{
						CompanyEventWebHook user = CompanyEventWebHook.FromJson(subNode);
						if (user != null) // ignore possible invalid webhook
						{
							// Invalid webhooks are dropped, so the list can be shorter than the
							// server's page.
							allInvitations.Data.Add(user);
						}
					}
					// The count reflects the webhooks kept. For example, 3 received with 1 null
					// gives 2.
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
