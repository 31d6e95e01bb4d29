// Stand-in for the game's lives inbox server: ask (POST), view, send, sendBack and accept (GET) over stored life transmissions.
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace GameServers
{
    public static class LivesServer
    {
        public class Transmission
        {
            public int id;
            public string recipient;
            public string sender;
            public string type;
        }

        public static readonly List<Transmission> Transmissions = new List<Transmission>();
        static int s_LastId;

        public static int Add(string sender, string recipient, string type)
        {
            lock (Servers.Lock)
            {
                Transmissions.Add(new Transmission { id = ++s_LastId, sender = sender, recipient = recipient, type = type });
                return s_LastId;
            }
        }

        internal static (int, string) Handle(HttpListenerRequest request, string body)
        {
            string action = request.Url.Segments[request.Url.Segments.Length - 1];
            if (action == "ask" && request.HttpMethod == "POST")
            {
                Transmission asked = JsonConvert.DeserializeObject<Transmission>(body);
                if (string.IsNullOrEmpty(asked.recipient) || (asked.type != "Asked" && asked.type != "Sent"))
                {
                    return (400, "bad transmission");
                }
                return (200, "{\"id\":" + Add(asked.sender, asked.recipient, asked.type) + "}");
            }
            if (action == "view")
            {
                return (200, JsonConvert.SerializeObject(Transmissions.FindAll(t => t.recipient == request.QueryString["recipient"])));
            }
            string answers = action == "send" ? "Asked" : action == "sendBack" ? "Sent" : action == "accept" ? "SentBack" : null;
            Transmission found = Transmissions.Find(t => t.id.ToString() == request.QueryString["id"] && t.type == answers);
            if (found == null)
            {
                return (404, "no such transmission");
            }
            Transmissions.Remove(found);
            if (action != "accept")
            {
                Add(found.recipient, found.sender, action == "send" ? "Sent" : "SentBack");
            }
            return (200, "ok");
        }
    }
}
