using Rainbow.SimpleJSON;
using System;
using System.Linq;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains conference phone number.
    /// </summary>
    public class ConferencePhoneNumber
    {
        /// <summary>
        ///  Location description of phone number.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        ///  Location code of phone number.
        /// </summary>
        public string Locationcode { get; set; }

        /// <summary>
        ///  Phone number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        ///  Indicates if Language Selection is needed.
        /// </summary>
        public bool NeedLanguageSelection { get; set; }

        /// <summary>
        ///  Number Type.
        /// </summary>
        public String NumberType { get; set; }
        /// <summary>
        /// Display object.
        /// </summary>
        public override string ToString()
        {
            var EOL = Util.LogElementSeparator();
            // Number passes through Util.LogPhoneNumber before output. The other fields are
            // printed as they are.
            return EOL + $"Location:[{Location}]" + EOL + $"Locationcode:[{Locationcode}]" + EOL + $"Number:[{Util.LogPhoneNumber(Number)}]" + EOL + $"NumberType:[{NumberType}]" + EOL + $"NeedLanguageSelection:[{NeedLanguageSelection}]";
        }
        #region JSON
        /// <summary>
        /// (For internal usage) Create an ConferencePhoneNumber from a JSON string
        /// </summary>
        /// <param name="jsonString">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferencePhoneNumber or null in case of error</returns>
        public static ConferencePhoneNumber FromJson(string jsonString, string nodeName = null)
        {
            // JSON.Parse output goes straight to the node overload, which returns null for any
            // non-object root.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// (For internal usage) Create an ConferencePhoneNumber from a JSON Node
        /// </summary>
        /// <param name="jsonNode">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferencePhoneNumber or null in case of error</returns>
        public static ConferencePhoneNumber FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Null or non-object nodes give null, never an empty instance.
            if (jsonNode is null || !jsonNode.IsObject)
                return null;
            // A nodeName selects one child object and recurses once into it with no nodeName.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            // Any exception during field reads is swallowed and turns the whole result into null.
            try
            {
                ConferencePhoneNumber result = new ConferencePhoneNumber
                {
                    Location = UtilJson.AsString(jsonNode, "location"),
                    Locationcode = UtilJson.AsString(jsonNode, "locationcode"),
                    Number = UtilJson.AsString(jsonNode, "number"),
                    NeedLanguageSelection = UtilJson.AsBoolean(jsonNode, "needLanguageSelection"),
                    NumberType = UtilJson.AsString(jsonNode, "numberType")
                };
                return result;
            }
            catch { }
            return null;
        }
        #endregion

    }
}
