using System.Text.RegularExpressions;

namespace InspireClientPlugin.InspireAPI.Config
{
    /// <summary>
    /// The link to the Inspire hub. The dock overwrites each default with its appSettings key when
    /// that key exists.
    /// </summary>
    public static class InspireHubConfig
    {
        private static string uavName = "IRON MAN";
        private static string uavId = "ironman";
        private static string endpoint = "http://localhost:5080";
        private static string token = string.Empty;

        public static void SetUavName(string name) => uavName = name;
        public static string GetUavName() => uavName;
        public static void SetUavId(string id) => uavId = id;
        public static void SetEndpoint(string baseEndpoint) => endpoint = baseEndpoint.TrimEnd('/');
        public static string GetEndpoint() => endpoint;
        public static void SetToken(string bearerToken) => token = bearerToken;
        public static string GetToken() => token;

        /// <summary>
        /// The UAV's folder in the snapshot bucket.
        /// </summary>
        public static string GetUavId_S3() => uavId;

        /// <summary>
        /// The hub's notification socket of this UAV: the endpoint with ws or wss for http or https.
        /// </summary>
        public static string GetWebSocketUri() => Regex.Replace(endpoint, "^http", "ws", RegexOptions.IgnoreCase) + "/ws/" + uavId;
    }
}
