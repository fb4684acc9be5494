/*
 * Represents a position as a datum, altitude, latitude and longitude, with the datum set to
 * "WGS84" by default. It converts both ways with JSON. ToString and ToLogString both delegate to
 * ToStringInternal and differ only in the asLog flag passed to Util.ToStringInternal. FromJson
 * returns null for a non-object or on any exception, and the two ToJson methods return null for a
 * null input or when building fails.
 */
#nullable enable
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    [RainbowJsonNeedSerialization]
    public class Geolocation
    {
        /// <summary>
        /// A null or empty datum is replaced by "WGS84", so Datum is never left empty by this
        /// constructor.
        /// </summary>
        public Geolocation(string datum, double altitude, double latitude, double longitude)
        {
            Datum = datum;
            if (string.IsNullOrEmpty(Datum))
                Datum = "WGS84";

            Altitude = altitude;
            Latitude = latitude;
            Longitude = longitude;
        }

        public Geolocation(double altitude, double latitude, double longitude)
        {
            Datum = "WGS84";
            Altitude = altitude;
            Latitude = latitude;
            Longitude = longitude;
        }

        public Geolocation()
        {
            Datum = "WGS84";
            Altitude = 0;
            Latitude = 0;
            Longitude = 0;
        }

        public string Datum { get; set; }
        public double Altitude { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }

        /// <summary>
        /// This overload and the override share one formatter; "small" gives a single-line form,
        /// and any other value gives the separated form.
        /// </summary>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        /// <summary>
        /// With "small", fields are joined by " - " with no leading separator; otherwise
        /// Util.LogElementSeparator() both starts the string and separates each field.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string column;
            string line;

            if (details == "small")
            {
                column = " - ";
                line = "";
            }
            else
                line = column = Util.LogElementSeparator();

            // The numbers use double.ToString() with the current culture, so 1.5 can appear as
            // "1,5". Longitude is printed before Latitude.
            return $"{line}Datum:[{Util.ToStringInternal(asLog, Datum)}]{column}Altitude:[{Util.ToStringInternal(asLog, Altitude.ToString())}]{column}Longitude:[{Util.ToStringInternal(asLog, Longitude.ToString())}]{column}Latitude:[{Util.ToStringInternal(asLog, Latitude.ToString())}]";
        }

        public static Geolocation? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Geolocation? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                // The object initializer runs after the parameterless constructor, so a missing
                // "datum" takes the "WGS84" default here.
                return new Geolocation
                {
                    Datum = UtilJson.AsString(jsonNode, "datum", "WGS84"),
                    Altitude = UtilJson.AsDouble(jsonNode, "altitude", 0),
                    Longitude = UtilJson.AsDouble(jsonNode, "longitude", 0),
                    Latitude = UtilJson.AsDouble(jsonNode, "latitude", 0),
                };
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Serializes through ToJsonNode, so a null input or a failed build returns null instead of
        /// a string.
        /// </summary>
        public static string? ToJson(Geolocation? geolocation)
        {
            try
            {
                var jsonNode = ToJsonNode(geolocation);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Writes the keys in the order datum, altitude, longitude, latitude, using the same names
        /// that FromJson reads.
        /// </summary>
        public static JSONNode? ToJsonNode(Geolocation? geolocation)
        {
            if (geolocation == null)
                return null;

            try
            {
                var jsonGeolocation = new JSONObject();
                UtilJson.AddNode(jsonGeolocation, "datum", geolocation.Datum);
                UtilJson.AddNode(jsonGeolocation, "altitude", geolocation.Altitude);
                UtilJson.AddNode(jsonGeolocation, "longitude", geolocation.Longitude);
                UtilJson.AddNode(jsonGeolocation, "latitude", geolocation.Latitude);
                return jsonGeolocation;
            }
            catch { }

            return null;
        }
    }
}
