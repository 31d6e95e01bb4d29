// Stand-in for the game's analytics endpoint: keeps every POSTed event body in order (printed when UNITY_LOG=1).
using System;
using System.Collections.Generic;
using System.Net;

namespace GameServers
{
    public static class AnalyticsServer
    {
        public static readonly List<string> Posted = new List<string>();

        internal static (int, string) Handle(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod != "POST")
            {
                return (404, "not found");
            }
            Posted.Add(body);
            if (Environment.GetEnvironmentVariable("UNITY_LOG") == "1")
            {
                Console.WriteLine("[analytics] " + body);
            }
            return (200, "ok");
        }
    }
}
