// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient, made inside the constructor; as in Unity, isDone is true at the earliest on a later frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly MultipartFormDataContent m_Multipart = new MultipartFormDataContent();
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        bool m_HasBinary;

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
            m_Multipart.Add(new StringContent(value), fieldName);
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            var part = new ByteArrayContent(contents);
            part.Headers.TryAddWithoutValidation("Content-Type", mimeType);
            m_Multipart.Add(part, fieldName, fileName);
            m_HasBinary = true;
        }

        internal HttpContent Content()
        {
            return m_HasBinary ? (HttpContent)m_Multipart : new FormUrlEncodedContent(m_Fields);
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public string url { get; private set; }
        readonly int m_Frame = Time.frameCount;
        public bool isDone { get { return Time.frameCount > m_Frame; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get; private set; }
        public int bytesDownloaded { get; private set; }

        public WWW(string url) : this(url, (HttpContent)null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.Content(), null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, new ByteArrayContent(postData), headers) { }

        WWW(string url, HttpContent content, Dictionary<string, string> headers)
        {
            this.url = url;
            bytes = new byte[0];
            try
            {
                var request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null)
                        {
                            content.Headers.Remove(h.Key);
                            content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = s_Client.Send(request))
                {
                    bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            text = Encoding.UTF8.GetString(bytes);
            bytesDownloaded = bytes.Length;
        }

        public Texture2D texture
        {
            get
            {
                if (error != null || bytes.Length == 0)
                {
                    return null;
                }
                bool png = bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P';
                return png ? new Texture2D(BigEndian(16), BigEndian(20)) : new Texture2D(8, 8);
            }
        }

        int BigEndian(int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        /// <summary>
        /// The body is empty here, whereas Unity's Dispose aborts the request and frees it; in this
        /// stub the request has already finished inside the constructor.
        /// </summary>
        public void Dispose() { }
    }
}
