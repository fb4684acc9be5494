/*
 * Builds a paged list of conversations from a JSON object. The string overload parses the text and
 * hands it to the node overload, which can first step into one named child. It then gives the
 * whole node to the inherited SetValues, converts each "data" array item with
 * Conversation.FromJson, and reports how many items were kept. Any exception while building gives
 * null rather than a partial list.
 */
using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class ConversationsListData : ListWithOffset<Conversation>
    {
        public static new ConversationsListData FromJson(string jsonString, string nodeName = null)
        {
            return ConversationsListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new ConversationsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject) return null;

            // The child is looked up once and parsed without a name, so only one level of nesting
            // is followed.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return ConversationsListData.FromJson(jsonNode[nodeName]);

            try
            {
                ConversationsListData conversationsListData = new ConversationsListData();
                conversationsListData.SetValues(jsonNode);

                // Data management
                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    conversationsListData.Data = new List<Conversation>();
                    foreach (var item in jsonData)
                    {
                        var conversation = Conversation.FromJson(item);
                        if (conversation != null)
                            conversationsListData.Data.Add(conversation);
                    }

                    conversationsListData.SetValues(conversationsListData.Data.Count);
                }

                return conversationsListData;
            }
            catch { }
            return null;
        }
    }
}
