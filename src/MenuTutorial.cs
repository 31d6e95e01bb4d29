/*
 * Shows a tutorial message at a given height and lifts chosen UI objects above the dimming
 * overlay. Initialize must run before opening, because HighlightObjs consumes the objects it
 * stores. On open, each object gets a canvas with overridden sorting in the tutorial's sorting
 * layer at order 2, reusing any canvas it already has. The original sorting values are saved in
 * m_objData, and RestoreObjs puts them back on close and destroys any canvas that was added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class MenuTutorial : Menu
{
    [SerializeField] private Text m_message;

    [SerializeField] private Image m_pointer;

    [Header("Needed to force refresh the layout")]
    [SerializeField] private ContentSizeFitter m_messageContentSizeFitter;

    [SerializeField] private HorizontalLayoutGroup m_messageLayoutComponent;

    bool m_bigHudCat;
    /// <summary>
    /// Objects waiting to be highlighted on the next opening; empty by default so opening without
    /// Initialize highlights nothing.
    /// </summary>
    IEnumerable<RectTransform> m_toShow = Enumerable.Empty<RectTransform>();
    List<ObjData> m_objData = new List<ObjData>();

    Canvas m_canvas;

    public void Initialize(string message, float ypos, bool bigHudCat, params RectTransform[] objs)
    {
        m_message.text = message;
        m_message.transform.parent.localPosition = new Vector2(0f, ypos);

        m_bigHudCat = bigHudCat;

        // Where is lazy, so null entries are filtered when HighlightObjs enumerates, not at this
        // call.
        m_toShow = objs.Where(o => o != null);
    }

    /// <summary>
    /// When bigHudCat was passed to Initialize, the HUD cat is drawn in front of the overlay.
    /// </summary>
    public override bool HudCatInFrontOfOverlay
    {
        get
        {
            return m_bigHudCat;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_canvas = GetComponent<Canvas>();
    }

    /// <summary>
    /// Clears the message and position, so a later opening without Initialize shows no leftover
    /// text.
    /// </summary>
    protected override void OnDisable()
    {
        m_message.text = string.Empty;
        m_message.transform.parent.localPosition = Vector2.zero;
        m_bigHudCat = false;
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();

        // The fitter is enabled only long enough to force an immediate layout rebuild sized to the
        // new text. It is then switched off, so it does not resize the box later.
        m_messageContentSizeFitter.enabled = true;
        m_messageLayoutComponent.SetLayoutHorizontal();
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)m_messageLayoutComponent.transform);
        m_messageContentSizeFitter.enabled = false;

        // Moves the shared overlay onto this canvas's sorting layer, so highlighted objects at
        // order 2 in that layer can draw above it.
        MonoBehaviourSingleton<MenuManager>.Instance.OverrideOverlaySortingLayer(m_canvas.sortingLayerID,
            transform.localPosition.z);

        HighlightObjs();
    }

    protected override void CloseWindowInternal()
    {
        base.CloseWindowInternal();
        RestoreObjs();
    }

    void HighlightObjs()
    {
        foreach (var obj in m_toShow)
        {
            ObjData data = new ObjData { obj = obj };
            // Objects without a canvas get a temporary one, recorded in tempCanvas so RestoreObjs
            // can remove it.
            var c = data.obj.GetComponent<Canvas>();
            if (!c)
            {
                data.tempCanvas = c = data.obj.gameObject.AddComponent<Canvas>();
            }
            // The original sorting values are captured before they are overwritten, so RestoreObjs
            // can put them back.
            data.originalOverrideSorting = c.overrideSorting;
            data.originalSortingLayerID = c.sortingLayerID;
            data.originalSortingOrder = c.sortingOrder;
            c.overrideSorting = true;
            c.sortingLayerID = m_canvas.sortingLayerID;
            c.sortingOrder = 2;

            m_objData.Add(data);
        }

        // Empty list -> no need to keep references.
        m_toShow = Enumerable.Empty<RectTransform>();
    }

    void RestoreObjs()
    {
        foreach (var data in m_objData)
        {
            // Objects destroyed while the tutorial was open are skipped.
            if (data.obj != null)
            {
                var c = data.obj.GetComponent<Canvas>();
                c.overrideSorting = data.originalOverrideSorting;
                c.sortingLayerID = data.originalSortingLayerID;
                c.sortingOrder = data.originalSortingOrder;
                // Only canvases added in HighlightObjs are stored in tempCanvas; a canvas the
                // object already had keeps existing with its restored settings.
                Destroy(data.tempCanvas);
            }
        }
        m_objData.Clear();
    }

    /// <summary>
    /// Per-object record of the canvas changes made while highlighting, holding what is needed to
    /// undo them.
    /// </summary>
    struct ObjData
    {
        public RectTransform obj;
        public Canvas tempCanvas;

        public bool originalOverrideSorting;
        public int originalSortingLayerID;
        public int originalSortingOrder;
    }
}
