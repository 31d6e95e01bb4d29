// Stand-in for the game's own servers (shop config, connection check, promo codes, receipt check, lives inbox, analytics): starts them on 127.0.0.1 and hosts the shared HTTP loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServers
{
    public static class Servers
    {
        internal static readonly object Lock = new object();
        static readonly Dictionary<string, HttpListener> s_Listeners = new Dictionary<string, HttpListener>();

        public static void StartAll()
        {
            lock (Lock)
            {
                if (ShopConfigServer.Json == null)
                {
                    Reset();
                }
                Start(ShopConfigServer.Handle, "SHOP_CONFIG_URL", "http://127.0.0.1:3010");
                Start((request, body) => (200, "ok"), "CONNECTION_CHECK_URL", "http://127.0.0.1:3011/");
                Start(PromoCodeServer.Handle, "PROMO_CODE_URL", "http://127.0.0.1:3003/");
                Start(ReceiptServer.Handle, "RECEIPT_CHECK_URL", "http://127.0.0.1:3004");
                Start(LivesServer.Handle, "LIVES_SERVER_URL", "http://127.0.0.1:3005/LifeRequest/");
                Start(AnalyticsServer.Handle, "ANALYTICS_URL", "http://127.0.0.1:3006");
            }
        }

        public static void StopAll()
        {
            lock (Lock)
            {
                foreach (HttpListener listener in s_Listeners.Values)
                {
                    listener.Close();
                }
                s_Listeners.Clear();
            }
        }

        // Stops the one server whose address is that setting, e.g. SHOP_CONFIG_URL.
        public static void Stop(string setting)
        {
            lock (Lock)
            {
                s_Listeners[setting].Close();
                s_Listeners.Remove(setting);
            }
        }

        public static void Reset()
        {
            lock (Lock)
            {
                ShopConfigServer.SetVersion(null);
                ReceiptServer.Checked.Clear();
                PromoCodeServer.Redeemed.Clear();
                LivesServer.Transmissions.Clear();
                AnalyticsServer.Posted.Clear();
            }
        }

        static void Start(Func<HttpListenerRequest, string, (int, string)> handler, string setting, string fallback)
        {
            if (s_Listeners.ContainsKey(setting))
            {
                return;
            }
            string url = Environment.GetEnvironmentVariable(setting) ?? fallback;
            int port = new Uri(url).Port;
            HttpListener listener = Listen(port);
            if (listener == null)
            {
                int free = FreePort();
                listener = Listen(free);
                Environment.SetEnvironmentVariable(setting, url.Replace(":" + port, ":" + free));
            }
            s_Listeners.Add(setting, listener);
            new Thread(() => Serve(listener, handler)) { IsBackground = true }.Start();
        }

        static HttpListener Listen(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                listener.Start();
                return listener;
            }
            catch (HttpListenerException)
            {
                listener.Close();
                return null;
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static void Serve(HttpListener listener, Func<HttpListenerRequest, string, (int, string)> handler)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                (int status, string text) reply;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (Lock)
                    {
                        reply = handler(context.Request, body);
                    }
                }
                catch (Exception e)
                {
                    reply = (400, e.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply.text);
                context.Response.StatusCode = reply.status;
                context.Response.ContentType = reply.text.StartsWith("[") || reply.text.StartsWith("{") ? "application/json" : "text/plain";
                context.Response.ContentLength64 = bytes.Length;
                try
                {
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
