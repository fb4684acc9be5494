/*
 * Converts a theme between JSON and the Theme class in both directions. FromJson reads the scalar
 * fields, the visibleBy string list and two dates, then parses the nested "UIElements" object
 * through UIDefinition.FromJson. ToJsonNode writes the same key names back, delegating UIElements
 * to UIDefinition.ToJsonNode, and ToJson turns that node into text. The keys ToJsonNode writes,
 * including the capitalised "UIElements", are the keys FromJson looks for. The node-level methods
 * catch exceptions and return null.
 */
using System;
using System.Collections.Generic;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    [RainbowJsonNeedSerialization]
    public class Theme
    {
        public static Theme FromJson(string jsonString, string nodeName = null)
        {
            return Theme.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Theme FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses with no name, so only one
                // level is followed.
                return Theme.FromJson(jsonNode[nodeName]);
            }

            try
            {
                Theme result = new Theme
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Name = UtilJson.AsString(jsonNode, "name"),
                    IsRainbowDefaultTheme = UtilJson.AsBoolean(jsonNode, "isRainbowDefaultTheme"),
                    OwnedByCompany = UtilJson.AsString(jsonNode, "ownedByCompany"),
                    Visibility = UtilJson.AsString(jsonNode, "visibility"),
                    VisibleBy = UtilJson.AsStringList(jsonNode, "visibleBy"),
                    UIElements = null,
                    CreatedBy = UtilJson.AsString(jsonNode, "createdBy"),
                    CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate"),
                    AvatarShape = UtilJson.AsString(jsonNode, "avatarShape"),
                    LastAvatarUpdateDate = UtilJson.AsDateTime(jsonNode, "lastAvatarUpdateDate"),
                    Website = UtilJson.AsString(jsonNode, "website")
                };

                // UIElements is parsed after the other fields. When UIDefinition.FromJson returns
                // null, UIElements keeps the null set above and the theme is still returned.
                UIDefinition uiDefinition = UIDefinition.FromJson(jsonNode["UIElements"]);
                if (uiDefinition != null)
                {
                    result.UIElements = uiDefinition;
                }
                return result;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns null both when no node is built, as for a null theme, and when serialising
        /// throws.
        /// </summary>
        public static string ToJson(Theme theme)
        {
            try
            {
                JSONNode json = Theme.ToJsonNode(theme);
                if (json != null)
                {
                    return json.ToString();
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// A null theme gives null. Keys are added in a fixed order, with UIElements placed between
        /// visibleBy and createdBy. That key is left out when UIDefinition.ToJsonNode returns null,
        /// so a theme without UI elements produces no UIElements key.
        /// </summary>
        public static JSONNode ToJsonNode(Theme theme)
        {
            if (theme == null)
            {
                return null;
            }

            try
            {
                JSONObject jsonNode = new JSONObject();
                UtilJson.AddNode(jsonNode, "id", theme.Id);
                UtilJson.AddNode(jsonNode, "name", theme.Name);
                UtilJson.AddNode(jsonNode, "isRainbowDefaultTheme", theme.IsRainbowDefaultTheme);
                UtilJson.AddNode(jsonNode, "ownedByCompany", theme.OwnedByCompany);
                UtilJson.AddNode(jsonNode, "visibility", theme.Visibility);
                UtilJson.AddNode(jsonNode, "visibleBy", theme.VisibleBy);
                JSONNode uiElementsNode = UIDefinition.ToJsonNode(theme.UIElements);
                if (uiElementsNode != null)
                {
                    UtilJson.AddNode(jsonNode, "UIElements", uiElementsNode);
                }
                UtilJson.AddNode(jsonNode, "createdBy", theme.CreatedBy);
                UtilJson.AddNode(jsonNode, "creationDate", theme.CreationDate);
                UtilJson.AddNode(jsonNode, "avatarShape", theme.AvatarShape);
                UtilJson.AddNode(jsonNode, "lastAvatarUpdateDate", theme.LastAvatarUpdateDate);
                UtilJson.AddNode(jsonNode, "website", theme.Website);
                return jsonNode;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsRainbowDefaultTheme { get; set; }
        public string OwnedByCompany { get; set; }
        public string Visibility { get; set; }
        public List<string> VisibleBy { get; set; }
        [RainbowJsonNoCamelCase]
        public UIDefinition UIElements { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreationDate { get; set; }
        public string AvatarShape { get; set; }
        public DateTime LastAvatarUpdateDate { get; set; }
        public string Website { get; set; }

        #endregion Public properties
    }
}
