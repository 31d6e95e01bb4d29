// Stand-in for Unity's Resources and TextAsset (headless engine): text and JSON files under src/Resources, prefabs from the host, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static string s_Root;

        static readonly JsonSerializerSettings s_Json = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new ObjectReferenceConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        internal static void Reset()
        {
            s_Cache.Clear();
            s_Root = null;
        }

        static string Root
        {
            get
            {
                if (s_Root == null)
                {
                    s_Root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                    foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    {
                        for (DirectoryInfo d = new DirectoryInfo(start); string.IsNullOrEmpty(s_Root) && d != null; d = d.Parent)
                        {
                            string p = Path.Combine(d.FullName, "src", "Resources");
                            if (Directory.Exists(p))
                            {
                                s_Root = p;
                            }
                        }
                    }
                }
                return s_Root;
            }
        }

        static string FindFile(string path)
        {
            string dir = Path.Combine(Root ?? "", Path.GetDirectoryName(path) ?? ""), name = Path.GetFileName(path);
            if (Root == null || !Directory.Exists(dir))
            {
                return null;
            }
            return Directory.EnumerateFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
                && !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            if (s_Cache.TryGetValue((path, type), out Object o) && o != null)
            {
                return o;
            }
            o = LoadNew(path, type);
            s_Cache[(path, type)] = o;
            return o;
        }

        static Object LoadNew(string path, Type type)
        {
            string file = FindFile(path);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || (type == typeof(Object) && file == null))
            {
                GameObject go = Engine.PrefabProvider?.Invoke(path);
                return go == null || type == typeof(GameObject) || type == typeof(Object) ? go : go.GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (file == null)
                {
                    return null;
                }
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                // Fields are filled from a JSON file through the resolver and converter below, not
                // from Unity's serialized asset format.
                JsonConvert.PopulateObject(File.ReadAllText(file), so, s_Json);
                so.name = Path.GetFileName(path);
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            // Textures and the sprites built from them are blank 100 by 100 placeholders made
            // whether or not a file exists, and so is any concrete type handled below; Unity
            // returns null for a path with no asset.
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                return new Texture2D(100, 100) { name = Path.GetFileName(path) };
            }
            if (type == typeof(Sprite))
            {
                return Sprite.Create((Texture2D)LoadNew(path, typeof(Texture2D)), new Rect(0f, 0f, 100f, 100f), new Vector2(0.5f, 0.5f), 100f);
            }
            if (type.IsAbstract)
            {
                return null;
            }
            var asset = (Object)Engine.Create(type);
            asset.name = Path.GetFileName(path);
            return asset;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load finishes before this returns, so isDone is already true, whereas Unity's
            // request completes later.
            return new ResourceRequest { asset = Load(path, type), isDone = true };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only the cache entries are dropped, so the next Load of that path builds a new
            // object; Unity frees the asset's memory instead.
            foreach (var key in s_Cache.Where(e => ReferenceEquals(e.Value, assetToUnload)).Select(e => e.Key).ToList())
            {
                s_Cache.Remove(key);
            }
        }

        class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                if (!typeof(Object).IsAssignableFrom(t) && !(t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly))
                {
                    return base.GetSerializableMembers(t);
                }
                var members = new List<MemberInfo>();
                for (Type b = t; b != null && b != typeof(Object) && b != typeof(ScriptableObject) && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
                {
                    members.AddRange(b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(Engine.IsSerialized));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }

            public override bool CanConvert(Type t)
            {
                return typeof(Object).IsAssignableFrom(t);
            }

            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                if (reader.TokenType == JsonToken.String)
                {
                    return Load((string)reader.Value, t);
                }
                ScriptableObject so = ScriptableObject.CreateInstance(t);
                serializer.Populate(reader, so);
                return so;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
