/*
 * Events are built as nested JSON objects by CreateEvent and AddChild, turned into text by the
 * caller and sent by the Post coroutine. Post must run under a MonoBehaviour's StartCoroutine, as
 * OnPurchaseINAPP does through the owner given to the constructor. A failed post appends one
 * route-and-JSON line to the unsent store, and the next success drains the whole store and
 * re-posts each line in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Builds analytics events as JSON and posts them to the analytics endpoint; events that fail to
/// post are kept in a file and sent after the next post that succeeds.
/// </summary>
public class AnalyticsBase
{
    public enum PurchaseStatus
    {
        initiated,
        successful,
        failed
    }

    public static string Url = Environment.GetEnvironmentVariable("ANALYTICS_URL") ?? "http://127.0.0.1:3006";

    public bool DebugFlag;
    public bool SendInEditor;

    readonly MonoBehaviour m_Owner;
    readonly PersistenceLayer m_Unsent = new PersistenceLayer("UnsentAnalytics.txt");

    public AnalyticsBase(MonoBehaviour _Owner)
    {
        m_Owner = _Owner;
    }

    public JSONObject CreateEvent(string _Type, JSONObject _Data)
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("id", Guid.NewGuid().ToString());
        json.AddField("type", _Type);
        json.AddField("user", NetworkManager.UserID);
        json.AddField("data", _Data);
        return json;
    }

    public void AddChild(string _Type, JSONObject _Parent, JSONObject _Child, string _ParentKey)
    {
        // The parent's id goes into the child's data under _ParentKey, and the children array is
        // created on first use, so a parent without children carries no empty array.
        _Child.AddField(_ParentKey, _Parent.GetField("id").str);
        if (!_Parent.HasField("children"))
            _Parent.AddField("children", new JSONObject(JSONObject.Type.ARRAY));
        _Parent.GetField("children").Add(CreateEvent(_Type, _Child));
    }

    public IEnumerator Post(string _Json, string _Route, Action _OnSent = null)
    {
        if (DebugFlag)
            Debug.Log("Analytics " + _Route + " " + _Json);

        WWW www = new WWW(Url + _Route, Encoding.UTF8.GetBytes(_Json), new Dictionary<string, string> { { "Content-Type", "application/json" } });
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            // Replay splits the store on newlines and each line at its first space, so routes must
            // hold no space and the JSON no newline.
            m_Unsent.Append(_Route + " " + _Json + "\n");
            yield break;
        }
        if (_OnSent != null)
            _OnSent();

        string unsent = m_Unsent.Load();
        // Cleared before replaying, so a replayed event that fails again is appended once more
        // instead of staying alongside its old copy.
        m_Unsent.Empty();
        foreach (string line in unsent.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Example: the line "/ {...}" gives cut 1, route "/" and everything after the space as
            // the JSON.
            int cut = line.IndexOf(' ');
            // Each replay runs as a nested coroutine, so lines go out one at a time, and a replay
            // that succeeds also drains anything appended meanwhile.
            yield return Post(line.Substring(cut + 1), line.Substring(0, cut));
        }
    }

    public void OnPurchaseINAPP(string _ProductId, string _Currency, float _Price, PurchaseStatus _Status, bool _Valid = true)
    {
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        data.AddField("productId", _ProductId);
        data.AddField("currency", _Currency);
        data.AddField("price", _Price);
        data.AddField("status", _Status.ToString());
        data.AddField("valid", _Valid);
        m_Owner.StartCoroutine(Post(CreateEvent("purchase_inapp", data).ToString(), "/"));
    }
}
