/*
 * Lets a UI element raise a set of canvases above others and later undo it. Each canvas keeps its
 * sorting order and layer name in a per-canvas stack whose bottom holds the values captured at
 * Start. UpdateLayer pushes a new state offset from the current top, RemoveLastLayer pops back one
 * step and ResetLayer returns to the captured values. Each change is written straight to the
 * Canvas. Calls made before Start find no entries and only toggle the GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CanvasLayerModifier : MonoBehaviour
{
    [SerializeField]
    private List<Canvas> m_Canvas;
    private List<CanvasLayerData> m_CanvasLayerData = new List<CanvasLayerData>();

    private void Start()
    {
        foreach(var _Canvas in m_Canvas)
        {
            m_CanvasLayerData.Add(new CanvasLayerData(_Canvas));
        }
    }


    /// <summary>
    /// The offset adds to the current top of the stack, not to the starting value, so calls build
    /// on each other. A canvas starting at order 5 goes to 15 after UpdateLayer(10), to 25 after a
    /// second call, back to 15 after RemoveLastLayer and to 5 after ResetLayer. A null or empty
    /// name keeps the canvas's present layer name.
    /// </summary>
    public void UpdateLayer(int _layerIDOffset, string _layerName = null)
    {
        gameObject.SetActive(true);
        foreach(var _CanvasLayerData in m_CanvasLayerData)
        {
            int sortingOrder = _CanvasLayerData.SortingOrder + _layerIDOffset;
            string layerName = string.IsNullOrEmpty(_layerName)? _CanvasLayerData.Canvas.sortingLayerName: _layerName;
            _CanvasLayerData.Canvas.sortingOrder = sortingOrder;
            _CanvasLayerData.Canvas.sortingLayerName = layerName;

            _CanvasLayerData.PushSortingOrderAndLayerName(sortingOrder, layerName);
        }
    }

    public void DeactiveLayer()
    {
        gameObject.SetActive(false);
    }

    public void ResetLayer()
    {
        gameObject.SetActive(true);
        foreach(var _CanvasLayerData in m_CanvasLayerData)
        {
            _CanvasLayerData.ResetToFirstValue();
            _CanvasLayerData.Canvas.sortingOrder = _CanvasLayerData.SortingOrder;
            _CanvasLayerData.Canvas.sortingLayerName = _CanvasLayerData.LayerName;
        }
    }
    public void RemoveLastLayer()
    {
        gameObject.SetActive(true);
        foreach (var _CanvasLayerData in m_CanvasLayerData)
        {
            _CanvasLayerData.RemoveLast();
            _CanvasLayerData.Canvas.sortingOrder = _CanvasLayerData.SortingOrder;
            _CanvasLayerData.Canvas.sortingLayerName = _CanvasLayerData.LayerName;
        }
    }
}

/// <summary>
/// Holds the history for one canvas. Both stacks are pushed and popped together and never drop
/// below their first entry, so SortingOrder and LayerName always have a value to peek.
/// </summary>
class CanvasLayerData
{
    private Canvas m_Canvas;
    private Stack<int> m_SortingOrder = new Stack<int>();
    private Stack<string> m_LayerName = new Stack<string>();

    public CanvasLayerData(Canvas _Canvas)
    {
        m_Canvas = _Canvas;
        m_SortingOrder.Push(_Canvas.sortingOrder);
        m_LayerName.Push(_Canvas.sortingLayerName);
    }

    public Canvas Canvas{get {return m_Canvas;}}
    public int SortingOrder{get {return m_SortingOrder.Peek();}}
    public string LayerName{get {return m_LayerName.Peek();}}

    public void PushSortingOrderAndLayerName(int sortingOrder, string layerName)
    {
        m_SortingOrder.Push(sortingOrder);
        m_LayerName.Push(layerName);
    }

    public void ResetToFirstValue()
    {
        // Stack enumerates from the most recent push, so LINQ Last returns the value pushed first,
        // which is the one captured in the constructor.
        var firstSortingOrder = m_SortingOrder.Last();
        m_SortingOrder.Clear();
        m_SortingOrder.Push(firstSortingOrder);
        var firstLayerName = m_LayerName.Last();
        m_LayerName.Clear();
        m_LayerName.Push(firstLayerName);
    }

    public void RemoveLast()
    {
        if(m_SortingOrder.Count > 1)
            m_SortingOrder.Pop();
        if(m_LayerName.Count > 1)
            m_LayerName.Pop();
    }
}
