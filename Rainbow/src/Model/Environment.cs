/*
 * Reads an environment's name and API URL from a JSON object, optionally unwrapping one named
 * child first. Input that is not an object, or an exception while reading, gives null.
 */
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class Environment
    {
        public string EnvironmentName { get; set; }
        public string EnvironmentApiUrl { get; set; }

        public static Environment FromJson(string jsonString, string nodeName = null)
        {
            return Environment.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Environment FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject) return null;

            // The child is parsed without a name, so {"env": {...}} with nodeName "env" unwraps
            // one level only.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return Environment.FromJson(jsonNode[nodeName]);

            try
            {
                Environment environment = new Environment
                {
                    EnvironmentName = UtilJson.AsString(jsonNode, "environmentName"),
                    EnvironmentApiUrl = UtilJson.AsString(jsonNode, "environmentApiUrl")
                };
                return environment;
            }
            catch { }

            return null;
        }
    }
}
