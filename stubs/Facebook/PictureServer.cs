// Stand-in for Facebook's picture host: serves a blank 50x50 PNG over HTTP on 127.0.0.1 for the picture URLs the Graph stand-in hands out.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Facebook.Unity
{
    internal static class PictureServer
    {
        static TcpListener s_Listener;
        static byte[] s_Png;

        public static string Url(string id)
        {
            if (s_Listener == null)
            {
                // The image is always one fully transparent 50x50 PNG, where Facebook's host
                // serves each user's actual picture.
                s_Png = BlankPng(50, 50);
                s_Listener = new TcpListener(IPAddress.Loopback, 0);
                s_Listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }
            return "http://127.0.0.1:" + ((IPEndPoint)s_Listener.LocalEndpoint).Port + "/" + Uri.EscapeDataString(id) + "/picture.png";
        }

        static void Serve()
        {
            while (true)
            {
                try
                {
                    using (var client = s_Listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        // The request line and headers are read only to be skipped, so the id in
                        // the path never changes the answer: every request gets the same image.
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: image/png\r\nContent-Length: " + s_Png.Length + "\r\nConnection: close\r\n\r\n"));
                        stream.Write(s_Png);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] BlankPng(int width, int height)
        {
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal))
            {
                zlib.Write(new byte[height * (1 + width * 4)]);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            png.Write(BigEndian(data.Length));
            png.Write(body);
            png.Write(BigEndian((int)~crc));
        }

        static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
