/*
 * Copies the serialized sorting layer name and order onto a TrailRenderer at Start, also in edit
 * mode. When no trail is assigned it uses the one on this object, and it does nothing if there is
 * none.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TrailOrder : MonoBehaviour
{
    [SerializeField] private TrailRenderer m_Trail = null;
    [SerializeField] private int m_Order = 0;
    [SerializeField] private string m_LayerName = null;

    private void Start()
    {
        if (m_Trail == null)
        {
            m_Trail = GetComponent<TrailRenderer>();
            if (m_Trail == null)
            {
                return;
            }
        }

        m_Trail.sortingLayerName = m_LayerName;
        m_Trail.sortingOrder = m_Order;
    }
}
