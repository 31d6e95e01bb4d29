// Stand-in for Unity's Canvas, CanvasGroup, SortingLayer, Shader, Material, Mesh, Light and the trail/particle/skinned renderers: they keep what they are told.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };

        /// <summary>
        /// An unknown name is added here as a new layer with the next free ID; Unity cannot add
        /// sorting layers at runtime.
        /// </summary>
        public static int NameToID(string name)
        {
            int id = s_Names.IndexOf(name);
            if (id < 0)
            {
                id = s_Names.Count;
                s_Names.Add(name);
            }
            return id;
        }

        public static string IDToName(int id)
        {
            return id >= 0 && id < s_Names.Count ? s_Names[id] : "";
        }
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        /// <summary>
        /// Empty in this stub, whereas Unity's version runs pending canvas and layout updates.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
    }

    public class Mesh : Object { }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Material sharedMaterial { get; set; }
    }
}
