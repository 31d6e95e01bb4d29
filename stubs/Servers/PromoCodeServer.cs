// Stand-in for the game's promo code server: POST {code, user} answers {"rewards": [...]} from promocodes.json; each code once per user, unknown codes refused.
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace GameServers
{
    public static class PromoCodeServer
    {
        public static readonly Dictionary<string, JArray> Codes = Load();
        public static readonly List<(string Code, string User)> Redeemed = new List<(string Code, string User)>();

        static Dictionary<string, JArray> Load()
        {
            using (var reader = new StreamReader(typeof(PromoCodeServer).Assembly.GetManifestResourceStream("GameServers.promocodes.json")))
            {
                return JObject.Parse(reader.ReadToEnd()).ToObject<Dictionary<string, JArray>>();
            }
        }

        internal static (int, string) Handle(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod != "POST")
            {
                return (404, "not found");
            }
            JObject asked = JObject.Parse(body);
            string code = (string)asked["code"], user = (string)asked["user"];
            JArray rewards;
            if (code == null || !Codes.TryGetValue(code, out rewards))
            {
                return (404, "unknown code");
            }
            if (Redeemed.Contains((code, user)))
            {
                return (409, "code already used");
            }
            Redeemed.Add((code, user));
            return (200, new JObject { ["rewards"] = rewards }.ToString());
        }
    }
}
