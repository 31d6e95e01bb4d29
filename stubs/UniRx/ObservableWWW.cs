// Stand-in for UniRx's ObservableWWW and UI click observable (headless): real HTTP, results delivered on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class ObservableWWW
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public static IObservable<string> Get(string url, Dictionary<string, string> headers = null)
        {
            return Fetch(HttpMethod.Get, url, null, headers);
        }

        public static IObservable<string> Post(string url, byte[] postData, Dictionary<string, string> headers)
        {
            return Fetch(HttpMethod.Post, url, postData, headers);
        }

        static IObservable<string> Fetch(HttpMethod method, string url, byte[] body, Dictionary<string, string> headers)
        {
            return Observable.Create<string>(o =>
            {
                string text = null;
                Exception error = null;
                try
                {
                    var req = new HttpRequestMessage(method, url);
                    if (body != null) req.Content = new ByteArrayContent(body);
                    if (headers != null)
                        foreach (var h in headers)
                            if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    // The request blocks the subscribing thread until the reply comes or the
                    // 5-second timeout passes. UniRx's ObservableWWW instead runs WWW in a
                    // coroutine and never blocks. A failure here reaches OnError as a plain
                    // Exception carrying the status and body, not as WWWErrorException.
                    using (var res = s_Client.Send(req))
                    {
                        text = new StreamReader(res.Content.ReadAsStream()).ReadToEnd();
                        if (!res.IsSuccessStatusCode) error = new Exception((int)res.StatusCode + " " + res.ReasonPhrase + " " + text);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                bool live = true;
                MainThreadDispatcher.Each(() =>
                {
                    if (!live) return false;
                    if (error != null) o.OnError(error);
                    else
                    {
                        o.OnNext(text);
                        o.OnCompleted();
                    }
                    return false;
                });
                return new AnonymousDisposable(() => live = false);
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return Observable.Create<Unit>(o =>
            {
                UnityAction a = () => o.OnNext(Unit.Default);
                button.onClick.AddListener(a);
                return new AnonymousDisposable(() => button.onClick.RemoveListener(a));
            });
        }
    }
}
