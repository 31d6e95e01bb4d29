// Stand-in for the game's receipt check server: POST {data, signature}; valid when signature is the base64 SHA-256 of data, else 400 "not valid".
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServers
{
    public static class ReceiptServer
    {
        public static readonly List<(string Data, bool Valid)> Checked = new List<(string Data, bool Valid)>();

        internal static (int, string) Handle(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod != "POST")
            {
                return (404, "not found");
            }
            JObject receipt = JObject.Parse(body);
            string data = (string)receipt["data"];
            bool valid = false;
            if (data != null)
            {
                using (SHA256 sha = SHA256.Create())
                {
                    valid = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(data))) == (string)receipt["signature"];
                }
            }
            Checked.Add((data, valid));
            return valid ? (200, "valid") : (400, "not valid");
        }
    }
}
