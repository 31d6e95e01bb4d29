// Stand-in for the game's shop config server: GET /configuration and /configurationTest answer the shop config (the bundled one by default).
using System.Net;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameServers
{
    public static class ShopConfigServer
    {
        public static string Json;

        public static void SetVersion(string version)
        {
            JObject config = JObject.Parse(Resources.Load<TextAsset>("Shop/configs").text);
            if (version != null)
            {
                config["versionNumber"] = version;
            }
            Json = config.ToString();
        }

        internal static (int, string) Handle(HttpListenerRequest request, string body)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && (path == "/configuration" || path == "/configurationTest"))
            {
                return (200, Json);
            }
            return (404, "not found");
        }
    }
}
