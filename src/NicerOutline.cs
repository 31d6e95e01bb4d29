/*
 * Draws an outline around a UI graphic by adding eight shifted, recolored copies of its mesh.
 * ModifyMesh reads the triangle stream and calls ApplyShadow once for each of the four diagonal
 * and four straight directions. It then writes the grown stream back. Each pass shifts the newest
 * block of vertices and appends an untouched copy, so the unshifted mesh ends up last and is drawn
 * over the outline. Setting the color, distance or alpha mode through the properties marks the
 * graphic's vertices dirty so the mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;


public class NicerOutline : BaseMeshEffect {
    [SerializeField]
    private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
    [SerializeField]
    private Vector2 m_EffectDistance = new Vector2(1f, -1f);
    [SerializeField]
    private bool m_UseGraphicAlpha = true;
    public  NicerOutline() {
    }
    public Color effectColor {
        get { 
            return this.m_EffectColor; 
        }
        set {
            this.m_EffectColor = value;
            if (this.graphic != null) {
                this.graphic.SetVerticesDirty();
            }
        }
    }
    public Vector2 effectDistance {
        get {
            return this.m_EffectDistance; 
        }
        // Each axis is clamped to the range -600 to 600, and an unchanged value returns early
        // without forcing a mesh rebuild.
        set {
            if (value.x > 600f) {
                value.x = 600f;
            }
            if (value.x < -600f) {
               value.x = -600f;
            }
            if (value.y > 600f) {
                value.y = 600f;
            }
            if (value.y < -600f) {
                value.y = -600f;
            }
            if (this.m_EffectDistance == value) {
                return;
            }
            this.m_EffectDistance = value;
            if (this.graphic != null) {
                this.graphic.SetVerticesDirty();
            }
        }
    }
    public bool useGraphicAlpha {
        get { 
            return this.m_UseGraphicAlpha; 
        }
        set {
            this.m_UseGraphicAlpha = value;
            if (this.graphic != null) {
                this.graphic.SetVerticesDirty();
            }
        }
    }
    /// <summary>
    /// For each vertex in [start, end), an untouched copy is appended to the list, and the slot
    /// itself is overwritten with a copy moved by (x, y) and given the effect color. With n
    /// vertices, start 0 and end n, the list becomes 2n long: shifted copies in 0..n-1 and
    /// originals in n..2n-1.
    /// </summary>
    protected void ApplyShadowZeroAlloc(System.Collections.Generic.List<UIVertex> verts, Color32 color, int start, int end, float x, float y) {
        UIVertex vert;
        int count = verts.Count * 2;
        if (verts.Capacity < count) {
           verts.Capacity = count;
        }
        for (int i = start; i < end; i++) {
            vert = verts[i];
            verts.Add(vert);
            Vector3 v3 = vert.position;
            v3.x += x;
            v3.y += y;
            vert.position = v3;
            Color32 new_color = color;
            if (this.m_UseGraphicAlpha) {
                 // Alpha is scaled by the source vertex's alpha, which is read before the slot is
                 // overwritten below: an effect alpha of 128 on a vertex with alpha 128 gives 128
                 // * 128 / 255 = 64.
                 new_color.a = (byte)((new_color.a * verts[i].color.a) / 255);
            }
            vert.color = new_color;
            verts[i] = vert;
        }
    }
    protected void ApplyShadow(System.Collections.Generic.List<UIVertex> verts, Color32 color, int start, int end, float x, float y) {
        int count = verts.Count * 2;
        if (verts.Capacity < count) {
           verts.Capacity = count;
        }
        this.ApplyShadowZeroAlloc(verts, color, start, end, x, y);
    }
    public override void ModifyMesh(VertexHelper vh) {
        if (!this.IsActive()) {
            return;
        }
        System.Collections.Generic.List<UIVertex> verts = new System.Collections.Generic.List<UIVertex>();
        vh.GetUIVertexStream(verts);
        Text text = this.GetComponent<Text>();
        float size_mod = 1f;
        // With best-fit text, the offset shrinks in proportion to the font size actually used: a
        // used size of 20 with a maximum of 41 gives a factor of 20 / 40 = 0.5.
        if (text && text.resizeTextForBestFit) {
            size_mod = (float)text.cachedTextGenerator.fontSizeUsedForBestFit / (float)(text.resizeTextMaxSize - 1);
        }
        float x_Mod = this.effectDistance.x * size_mod;
        float y_Mod = this.effectDistance.y * size_mod;
        int start = 0;
        int end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, x_Mod, y_Mod);
        // Each pass works on the block appended by the previous one, which holds the unshifted
        // vertices. The list therefore grows by one mesh-sized block per pass and ends at nine
        // times the original count.
        start = end;
        end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, x_Mod, -y_Mod);
        start = end;
        end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, -x_Mod, y_Mod);
        start = end;
        end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, -x_Mod, -y_Mod);
        start = end;
        end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, x_Mod, 0f);
        start = end;
        end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, -x_Mod, 0f);
        start = end;
        end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, 0, y_Mod);
        start = end;
        end = verts.Count;
        this.ApplyShadow(verts, this.effectColor, start, verts.Count, 0f, -y_Mod);
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
    }
}
