// Stand-in for the JSONObject asset (global JSONObject): a JSON tree kept in Newtonsoft.Json's JToken.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    readonly JToken m_Token;

    JSONObject(JToken token)
    {
        m_Token = token;
    }

    public JSONObject() : this(Type.OBJECT) { }

    public JSONObject(Type type)
    {
        m_Token = type == Type.ARRAY ? new JArray() : type == Type.OBJECT ? (JToken)new JObject() : JValue.CreateNull();
    }

    public JSONObject(string json)
    {
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                m_Token = JToken.ReadFrom(reader);
            }
        }
        catch (JsonException)
        {
            m_Token = JValue.CreateNull();
        }
    }

    public List<JSONObject> list
    {
        get { return (m_Token is JObject o ? o.PropertyValues() : m_Token.Children()).Select(t => new JSONObject(t)).ToList(); }
    }

    public string str { get { return m_Token.Type == JTokenType.String ? (string)m_Token : null; } }

    public float f { get { return m_Token.Type == JTokenType.Integer || m_Token.Type == JTokenType.Float ? (float)m_Token : 0f; } }

    public bool b { get { return m_Token.Type == JTokenType.Boolean && (bool)m_Token; } }

    /// <summary>
    /// Only an array instance takes items, since the cast throws on any other kind, and a null item
    /// throws too; the JSONObject asset turns a non-array into an array and skips null.
    /// </summary>
    public void Add(JSONObject obj)
    {
        ((JArray)m_Token).Add(obj.m_Token);
    }

    public void AddField(string name, string val)
    {
        m_Token[name] = val;
    }

    public void AddField(string name, int val)
    {
        m_Token[name] = val;
    }

    public void AddField(string name, float val)
    {
        m_Token[name] = val;
    }

    public void AddField(string name, bool val)
    {
        m_Token[name] = val;
    }

    public void AddField(string name, JSONObject obj)
    {
        m_Token[name] = obj.m_Token;
    }

    public JSONObject GetField(string name)
    {
        var token = m_Token is JObject o ? o[name] : null;
        return token == null ? null : new JSONObject(token);
    }

    public bool HasField(string name)
    {
        return m_Token is JObject o && o.ContainsKey(name);
    }

    public override string ToString()
    {
        return m_Token.ToString(Formatting.None);
    }
}
