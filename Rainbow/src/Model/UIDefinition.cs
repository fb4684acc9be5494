using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents the UI color settings.
    /// </summary>
    [RainbowJsonNeedSerialization]
    public class UIDefinition
    {
        /// <summary>
        /// Parse JSON from JSON formatted string to build a new UIDefinition object.
        /// </summary>
        /// <param name="jsonString">JSON to parse, as a string</param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new UIDefinition object build based on given JSON, as a string, or <see langword="null" /> if parsing failed.</returns>
        public static UIDefinition FromJson(string jsonString, string nodeName = null)
        {
            // Same path as the node overload: a string that is not a JSON object gives null.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Parse JSON from <see cref="JSONNode"/> to build a new UIDefinition object.
        /// </summary>
        /// <param name="jsonNode">JSON to parse, as a <see cref="JSONNode"/></param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new UIDefinition object build based on given JSON, as a <see cref="JSONNode"/>, or <see langword="null" /> if parsing failed.</returns>
        public static UIDefinition FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Only a JSON object can describe the colour set. Anything else gives null.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            // The recursive call drops nodeName, so only a single wrapping node is unwrapped.
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            // Any failure while reading a field discards the whole object and returns null.
            try
            {
                // Every colour defaults to an empty string when its key is missing, so no property
                // is left null after parsing. The strings are copied as they come and are never
                // checked as colour values.
                return new UIDefinition
                {
                    // Parse MainBackgroundColor
                    MainBackgroundColor = UtilJson.AsString(jsonNode, "mainBackgroundColor", ""),

                    // Parse SecondBackgroundColor
                    SecondBackgroundColor = UtilJson.AsString(jsonNode, "secondBackgroundColor", ""),

                    // Parse AsideBackgroundColor
                    AsideBackgroundColor = UtilJson.AsString(jsonNode, "asideBackgroundColor", ""),

                    // Parse HeaderBackgroundColor
                    HeaderBackgroundColor = UtilJson.AsString(jsonNode, "headerBackgroundColor", ""),

                    // Parse HeaderContrastedBackgroundColor
                    HeaderContrastedBackgroundColor = UtilJson.AsString(jsonNode, "headerContrastedBackgroundColor", ""),

                    // Parse TabsMenuBackgroundColor
                    TabsMenuBackgroundColor = UtilJson.AsString(jsonNode, "tabsMenuBackgroundColor", ""),

                    // Parse FooterBackgroundColor
                    FooterBackgroundColor = UtilJson.AsString(jsonNode, "footerBackgroundColor", ""),

                    // Parse ContrastedBackgroundColor
                    ContrastedBackgroundColor = UtilJson.AsString(jsonNode, "contrastedBackgroundColor", ""),

                    // Parse ActiveBackgroundColor
                    ActiveBackgroundColor = UtilJson.AsString(jsonNode, "activeBackgroundColor", ""),

                    // Parse HomeTopBackgroundColor
                    HomeTopBackgroundColor = UtilJson.AsString(jsonNode, "homeTopBackgroundColor", ""),

                    // Parse HomeBackgroundColor
                    HomeBackgroundColor = UtilJson.AsString(jsonNode, "homeBackgroundColor", ""),

                    // Parse ButtonBackgroundColor
                    ButtonBackgroundColor = UtilJson.AsString(jsonNode, "buttonBackgroundColor", ""),

                    // Parse MainTitlesColor
                    MainTitlesColor = UtilJson.AsString(jsonNode, "mainTitlesColor", ""),

                    // Parse ContrastedTitlesColor
                    ContrastedTitlesColor = UtilJson.AsString(jsonNode, "contrastedTitlesColor", ""),

                    // Parse ContrastedTextColor
                    ContrastedTextColor = UtilJson.AsString(jsonNode, "contrastedTextColor", ""),

                    // Parse ContrastedHoverTextColor
                    ContrastedHoverTextColor = UtilJson.AsString(jsonNode, "contrastedHoverTextColor", ""),

                    // Parse TextColor
                    TextColor = UtilJson.AsString(jsonNode, "textColor", ""),

                    // Parse TextHoverColor
                    TextHoverColor = UtilJson.AsString(jsonNode, "textHoverColor", ""),

                    // Parse TextActiveColor
                    TextActiveColor = UtilJson.AsString(jsonNode, "textActiveColor", ""), ButtonTextColor = UtilJson.AsString(jsonNode, "buttonTextColor", ""),

                    // Parse BadgeCounterColor
                    BadgeCounterColor = UtilJson.AsString(jsonNode, "badgeCounterColor", ""),

                    // Parse ContrastedIconColor
                    ContrastedIconColor = UtilJson.AsString(jsonNode, "contrastedIconColor", ""),

                    // Parse ShadowsColor
                    ShadowsColor = UtilJson.AsString(jsonNode, "shadowsColor", ""),

                    // Parse AsideBorderColor
                    AsideBorderColor = UtilJson.AsString(jsonNode, "asideBorderColor", ""),

                    // Parse ContrastedBordersColor
                    ContrastedBordersColor = UtilJson.AsString(jsonNode, "contrastedBordersColor", ""),
                };
            }
            catch
            {
                // Nothing to do
            }
            // Reached only when building the object threw.
            return null;
        }

        /// <summary>
        /// Serialize the given UIDefinition object as JSON formatted string.
        /// </summary>
        /// <param name="uIDefinition">The UIDefinition object to serialize as JSON</param>
        /// <returns>The JSON formatted string representing the UIDefinition, or <see langword="null" /> if serialization failed.</returns>
        public static string ToJson(UIDefinition uIDefinition)
        {
            // Serialization errors are turned into a null return, so callers must handle null as
            // well as a JSON string.
            try
            {
                // A null input comes back as a null node, which makes this method return null too.
                JSONNode jsonNode = ToJsonNode(uIDefinition);
                if (jsonNode != null)
                {
                    return jsonNode.ToString();
                }
            }
            catch
            {
                // Nothing to do
            }
            return null;
        }

        /// <summary>
        /// Serialize the given UIDefinition object as <see cref="JSONNode"/> object.
        /// </summary>
        /// <param name="uIDefinition">The UIDefinition object to serialize as <see cref="JSONNode"/></param>
        /// <returns>The <see cref="JSONNode"/> representing the UIDefinition, or <see langword="null" /> if serialization failed.</returns>
        public static JSONNode ToJsonNode(UIDefinition uIDefinition)
        {
            // A null definition gives null rather than an empty JSON object.
            if (uIDefinition == null)
            {
                return null;
            }
            // Exceptions from AddNode are caught below and turn the result into null.
            try
            {
                // The keys written here must match the keys read in FromJson, or a round trip
                // loses that colour. Every colour property is listed once in both places,
                // including buttonTextColor.
                var json = new JSONObject();
                UtilJson.AddNode(json, "mainBackgroundColor", uIDefinition.MainBackgroundColor);
                UtilJson.AddNode(json, "secondBackgroundColor", uIDefinition.SecondBackgroundColor);
                UtilJson.AddNode(json, "asideBackgroundColor", uIDefinition.AsideBackgroundColor);
                UtilJson.AddNode(json, "headerBackgroundColor", uIDefinition.HeaderBackgroundColor);
                UtilJson.AddNode(json, "headerContrastedBackgroundColor", uIDefinition.HeaderContrastedBackgroundColor);
                UtilJson.AddNode(json, "tabsMenuBackgroundColor", uIDefinition.TabsMenuBackgroundColor);
                UtilJson.AddNode(json, "footerBackgroundColor", uIDefinition.FooterBackgroundColor);
                UtilJson.AddNode(json, "contrastedBackgroundColor", uIDefinition.ContrastedBackgroundColor);
                UtilJson.AddNode(json, "activeBackgroundColor", uIDefinition.ActiveBackgroundColor);
                UtilJson.AddNode(json, "homeTopBackgroundColor", uIDefinition.HomeTopBackgroundColor);
                UtilJson.AddNode(json, "homeBackgroundColor", uIDefinition.HomeBackgroundColor);
                UtilJson.AddNode(json, "buttonBackgroundColor", uIDefinition.ButtonBackgroundColor);
                UtilJson.AddNode(json, "mainTitlesColor", uIDefinition.MainTitlesColor);
                UtilJson.AddNode(json, "contrastedTitlesColor", uIDefinition.ContrastedTitlesColor);
                UtilJson.AddNode(json, "contrastedTextColor", uIDefinition.ContrastedTextColor);
                UtilJson.AddNode(json, "contrastedHoverTextColor", uIDefinition.ContrastedHoverTextColor);
                UtilJson.AddNode(json, "textColor", uIDefinition.TextColor);
                UtilJson.AddNode(json, "textHoverColor", uIDefinition.TextHoverColor);
                UtilJson.AddNode(json, "textActiveColor", uIDefinition.TextActiveColor);
                UtilJson.AddNode(json, "buttonTextColor", uIDefinition.ButtonTextColor);
                UtilJson.AddNode(json, "badgeCounterColor", uIDefinition.BadgeCounterColor);
                UtilJson.AddNode(json, "contrastedIconColor", uIDefinition.ContrastedIconColor);
                UtilJson.AddNode(json, "shadowsColor", uIDefinition.ShadowsColor);
                UtilJson.AddNode(json, "asideBorderColor", uIDefinition.AsideBorderColor);
                // The last key; when adding a colour property, add it here and in FromJson.
                UtilJson.AddNode(json, "contrastedBordersColor", uIDefinition.ContrastedBordersColor);
                // The order keys are added in sets their order in the JSON text.
                return json;
            }
            catch
            {
                // Nothing to do
            }
            return null;
        }

        #region Accessors

        /// <summary>
        /// Color used as background of the application interface (e.g. to fill the blank space around the main panel).
        /// </summary>
        public string MainBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of elements placed on top of the main background (e.g. import strip, tab panes, button panel, conversations pane, main timeline).
        /// </summary>
        public string SecondBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of elements listed on the left panel of the main timeline (e.g. colored pages of the left panel tabs).
        /// </summary>
        public string AsideBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of conversation header's background color..
        /// </summary>
        public string HeaderBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of web apps bubbles area.
        /// </summary>
        public string HeaderContrastedBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of the tabs menu.
        /// </summary>
        public string TabsMenuBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of the footer above tabs menu.
        /// </summary>
        public string FooterBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of contrasted elements (e.g. selected tab of the tabs menu, search bar of the conversation list, tiles used to invite users).
        /// </summary>
        public string ContrastedBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of messages sent by the current user in a conversation.
        /// </summary>
        public string ActiveBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of the main timeline top panel.
        /// </summary>
        public string HomeTopBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of the center of the main timeline.
        /// </summary>
        public string HomeBackgroundColor { get; set; }

        /// <summary>
        /// Color used as background of the conversation action buttons area.
        /// </summary>
        public string ButtonBackgroundColor { get; set; }

        /// <summary>
        /// Color used as text of main titles (e.g. conversation names in header or conversation list).
        /// </summary>
        public string MainTitlesColor { get; set; }

        /// <summary>
        /// Color used as title color of contrasted elements (e.g. user names in tiles to invite people).
        /// </summary>
        public string ContrastedTitlesColor { get; set; }

        /// <summary>
        /// Color used as text of contrasted elements (e.g. the text of the search bar in the conversation list).
        /// </summary>
        public string ContrastedTextColor { get; set; }

        /// <summary>
        /// Color used as text in hover state on contrasted elements.
        /// </summary>
        public string ContrastedHoverTextColor { get; set; }

        /// <summary>
        /// Color used as text of normal state elements (e.g. conversation previews in the conversation list, the text of messages received in a conversation).
        /// </summary>
        public string TextColor { get; set; }

        /// <summary>
        /// Color used as hover text color for normal states elements.
        /// </summary>
        public string TextHoverColor { get; set; }

        /// <summary>
        /// Color used as text in active states elements.
        /// </summary>
        public string TextActiveColor { get; set; }

        /// <summary>
        /// Color used as text of action buttons.
        /// </summary>
        public string ButtonTextColor { get; set; }

        /// <summary>
        /// Color used as text of badge counters (for unreads messages).
        /// </summary>
        public string BadgeCounterColor { get; set; }

        /// <summary>
        /// Color used as color for icons of contrasted state elements.
        /// </summary>
        public string ContrastedIconColor { get; set; }

        /// <summary>
        /// Color used as color of shadows around elements.
        /// </summary>
        public string ShadowsColor { get; set; }

        /// <summary>
        /// Color used as borders of left panel elements (e.g. conversation list panel and conversation list panel menu tabs..
        /// </summary>
        public string AsideBorderColor { get; set; }

        /// <summary>
        /// Color used as borders of contrasted elements (e.g. borders of web apps bubbles).
        /// </summary>
        public string ContrastedBordersColor { get; set; }

        #endregion Accessors
    }
}
