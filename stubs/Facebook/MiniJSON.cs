// Stand-in for the Facebook SDK's Facebook.MiniJSON: JSON text to and from dictionaries and lists, through Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    internal static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    return ToObject(JToken.ReadFrom(reader));
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        static object ToObject(JToken token)
        {
            if (token is JObject o)
            {
                var dict = new Dictionary<string, object>();
                foreach (var p in o.Properties())
                {
                    dict[p.Name] = ToObject(p.Value);
                }
                return dict;
            }
            if (token is JArray a)
            {
                var list = new List<object>();
                foreach (var item in a)
                {
                    list.Add(ToObject(item));
                }
                return list;
            }
            return ((JValue)token).Value;
        }
    }
}
