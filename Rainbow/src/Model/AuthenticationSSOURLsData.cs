/*
 * Reads a list of AuthenticationSSOUrl objects from the "data" array of a JSON object, without
 * paging fields. The string overload parses text and passes the node on; the node overload returns
 * false for null or non-object input or when an exception is thrown.
 */
using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class AuthenticationSSOUrlsData
    {
        public List<AuthenticationSSOUrl> Data { get; set; }

        public static bool TryJsonParse(String jsonString, out AuthenticationSSOUrlsData authenticationSSOUrlsData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out authenticationSSOUrlsData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out AuthenticationSSOUrlsData authenticationSSOUrlsData)
        {
            authenticationSSOUrlsData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                authenticationSSOUrlsData = new AuthenticationSSOUrlsData();
                JSONNode data = jsonNode["data"];
                // If "data" is missing or not an array, Data stays null and true is returned.
                if (data != null && data.IsArray)
                {
                    authenticationSSOUrlsData.Data = new List<AuthenticationSSOUrl>();
                    foreach (JSONNode item in data)
                    {
                        // Items that fail to parse are dropped, so the list may hold fewer entries
                        // than the array.
                        if(AuthenticationSSOUrl.TryJsonParse(item, out AuthenticationSSOUrl Item))
                            authenticationSSOUrlsData.Data.Add(Item);
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
