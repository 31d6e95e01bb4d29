/*
 * Switches a point light and a directional light between two looks. The in-game look comes from
 * the current WorldChunk. The base look uses fixed colours and a fixed point-light position.
 * Colours are HTML hex strings parsed by ColorUtility. SetChunk ignores null, so the last valid
 * chunk stays in use. ActiveIGLight falls back to the base look only when no chunk was ever set.
 */
using UnityEngine;

public class RealtimeCatLightController : MonoBehaviour 
{

    [SerializeField]
    private Light m_InGameLight;

    [SerializeField]
    private Light m_DirectionalLight;

    private WorldChunk m_CurrentChunk;

    private string m_BaseDLHexaColor = "#DFC9B4FF";

    private string m_BasePLHexaColor = "#FFF7CBFF";

    private Vector3 m_BasePLPosition = new Vector3(0.5f, 1.6f, -0.5f);

    public void SetChunk(WorldChunk _Chunk)
    {
        if(_Chunk != null)
        {
            m_CurrentChunk = _Chunk;
        }
    }

    public void ActiveIGLight()
    {
        if (m_CurrentChunk != null)
        {
            SetDirectional(m_CurrentChunk.DirectionalLightHexaColor);
            SetPointLight(m_CurrentChunk.PointLightHexaColor, m_CurrentChunk.PointLightPosition, true);
        }
        else
        {
            ActiveBaseLight();
        }
    }

    public void ActiveBaseLight()
    {
        SetDirectional(m_BaseDLHexaColor);
        SetPointLight(m_BasePLHexaColor, m_BasePLPosition, false);
    }

    private void SetPointLight(string _PLColorHexa, Vector3 _PLPosition, bool _InGame)
    {
        m_InGameLight.transform.localPosition = _PLPosition;
        // The in-game look runs the point light at intensity 6, and the base look runs it at 1.
        m_InGameLight.intensity = _InGame ? 6 : 1;

        Color plColor;

        // The parse result is not checked, so an invalid string leaves whatever value the parser
        // wrote out.
        ColorUtility.TryParseHtmlString(_PLColorHexa, out plColor);

        m_InGameLight.color = plColor;
    }

    private void SetDirectional(string _DLColorHexa)
    {
        Color dlColor;

        ColorUtility.TryParseHtmlString(_DLColorHexa, out dlColor);

        m_DirectionalLight.color = dlColor;
    }
}
