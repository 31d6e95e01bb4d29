// Fills what a Unity scene file would hold: every still-null serialized reference of the game's components
// becomes a blank placeholder (a child object carrying that component, a blank sprite, an empty list).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    /// <summary>
    /// Walks the game's components and gives every still-null serialized field a placeholder; Fill,
    /// Make and Child call one another, and s_Done records which components have been visited so
    /// none is filled twice.
    /// </summary>
    public static class SceneFiller
    {
        /// <summary>
        /// DeclaredOnly is used because Fill walks the base types itself, so each class's own
        /// fields are read exactly once.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Only components whose types come from the same assembly as InitScript are filled, and
        /// the base-type walk stops at the first type from another assembly, such as MonoBehaviour.
        /// </summary>
        static readonly Assembly s_Game = typeof(InitScript).Assembly;
        static readonly HashSet<Component> s_Done = new HashSet<Component>();

        public static void FillAll()
        {
            // Clearing the visited set lets a later FillAll visit every component again.
            s_Done.Clear();
            // Passing true includes inactive objects as well.
            foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true))
            {
                Fill(mb, 0);
            }
        }

        // Fills one component; placeholders that are game components are filled in turn (prefab assets stay assets).
        public static void Fill(Component c, int depth)
        {
            // The depth check caps nesting: a scene component starts at 0, each placeholder built
            // by Make is filled at one deeper, so chains stop after depth 4; Add returns false for
            // a component already seen, which also breaks cycles.
            if (c == null || c.GetType().Assembly != s_Game || depth > 4 || !s_Done.Add(c))
            {
                return;
            }
            for (Type t = c.GetType(); t != null && t.Assembly == s_Game; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!Serialized(f) || f.IsDefined(typeof(HideInInspector)))
                    {
                        continue;
                    }
                    object v = f.GetValue(c);
                    Type ft = f.FieldType;
                    if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    {
                        // The cast applies Unity's null comparison, so destroyed objects are
                        // replaced too.
                        if ((UnityEngine.Object)v == null)
                        {
                            f.SetValue(c, Make(c, ft, f.Name, depth));
                        }
                    }
                    else if (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
                    {
                        Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                        IList list = (IList)v;
                        // Only null or empty collections are built; a collection that already has
                        // entries is left as it is.
                        if (list == null || list.Count == 0)
                        {
                            // Element count: 7 for Sprite, 3 for other fillable Unity object
                            // types, 0 otherwise; e.g. a List<Sprite> field "icons" gets seven
                            // entries named icons0 to icons6.
                            int n = typeof(UnityEngine.Object).IsAssignableFrom(et) && Fillable(et) ? (et == typeof(Sprite) ? 7 : 3) : 0;
                            IList made = ft.IsArray ? Array.CreateInstance(et, n) : (IList)Activator.CreateInstance(ft);
                            for (int i = 0; i < n; i++)
                            {
                                object e = Make(c, et, f.Name + i, depth);
                                if (ft.IsArray)
                                {
                                    made[i] = e;
                                }
                                else
                                {
                                    made.Add(e);
                                }
                            }
                            f.SetValue(c, made);
                        }
                    }
                    else if (v == null && ft.IsClass && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            // A field counts only if it is not [NonSerialized], readonly or const, is public or
            // [SerializeField], is not a delegate, interface or object, and is an array, List<>,
            // Unity object or [Serializable] type; any other generic type is excluded.
            return !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.FieldType.IsInterface && f.FieldType != typeof(object)
                && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)
                    || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.FieldType.IsDefined(typeof(SerializableAttribute)))
                && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() != typeof(List<>));
        }

        static bool Fillable(Type t)
        {
            // Decides whether a collection's element type gets placeholders or stays empty.
            return t == typeof(GameObject) || t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(AudioClip)
                || (typeof(Component).IsAssignableFrom(t) && Concrete(t) != null);
        }

        static Type Concrete(Type t)
        {
            // Maps the engine's abstract or general types to a concrete type that can be added;
            // returns null when no such type can be added.
            if (t == typeof(Graphic) || t == typeof(MaskableGraphic))
            {
                return typeof(Image);
            }
            if (t == typeof(Renderer))
            {
                return typeof(SpriteRenderer);
            }
            if (t == typeof(Selectable))
            {
                return typeof(Button);
            }
            return t.IsAbstract || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) ? null : t;
        }

        static object Make(Component owner, Type t, string name, int depth)
        {
            // Asset placeholders come from Resources under Placeholders/ plus the field name, so
            // the result is null when no asset of that name exists.
            if (t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(AudioClip))
            {
                return Resources.Load("Placeholders/" + name, t);
            }
            // A prefix is stripped so "m_Title" matches a child named "Title" and "_icon" matches
            // "icon"; the comparison ignores case.
            string bare = name.StartsWith("m_") ? name.Substring(2) : name.TrimStart('_');
            foreach (Transform named in owner.GetComponentsInChildren<Transform>(true))
            {
                if (named != owner.transform && string.Equals(named.name, bare, StringComparison.OrdinalIgnoreCase))
                {
                    // A matching child without the wanted component yields null, and the search
                    // goes on to the next child.
                    UnityEngine.Object o = t == typeof(GameObject) ? named.gameObject : typeof(Component).IsAssignableFrom(t) ? named.GetComponent(t) : null;
                    if (o != null)
                    {
                        return o;
                    }
                }
            }
            bool asset = Scene.IsAsset(owner.gameObject);
            // A placeholder is treated as a prefab when its owner is an asset, the field name
            // contains "prefab", or the type derives from PooledObject.
            bool prefab = asset || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || typeof(PooledObject).IsAssignableFrom(t);
            if (t == typeof(GameObject))
            {
                return Child(owner, name, null, prefab).gameObject;
            }
            Type ct = typeof(Component).IsAssignableFrom(t) ? Concrete(t) : null;
            if (ct == null)
            {
                return null;
            }
            // Transform types are excluded because GetComponent would return the owner's own
            // transform.
            if (t != typeof(Transform) && t != typeof(RectTransform) && owner.GetComponent(t) != null)
            {
                return owner.GetComponent(t);
            }
            // Scene-side game components reuse the first existing instance found anywhere,
            // inactive ones included.
            if (!prefab && ct.Assembly == s_Game)
            {
                UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(ct, true);
                if (found.Length > 0)
                {
                    return found[0];
                }
            }
            Component made = Child(owner, name, ct, prefab);
            if (made is ScrollRect scroll)
            {
                Scene.Content(scroll);
            }
            // The new component is filled one level deeper, so its own fields get placeholders
            // too.
            Fill(made, depth + 1);
            return made;
        }

        static Component Child(Component owner, string name, Type t, bool prefab)
        {
            bool inAsset = Scene.IsAsset(owner.gameObject);
            if (prefab)
            {
                // Prefab placeholders are created between Engine.BeginPrefab and Engine.EndPrefab.
                Engine.BeginPrefab();
            }
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (prefab)
            {
                Engine.EndPrefab();
            }
            // Prefab placeholders whose owner is in the scene stay unparented; all others become
            // children of the owner.
            if (!prefab || inAsset)
            {
                go.transform.SetParent(owner.transform, false);
            }
            // With no type the child's transform is returned; otherwise an existing component,
            // such as the RectTransform, is reused before one is added.
            return t == null ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
        }
    }
}
