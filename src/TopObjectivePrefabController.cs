/*
 * Sets up one objective entry. The string, background and gradient mask sprites come from one
 * style index, the gradient from a separate index, and the entry also gets a count and an
 * objective sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopObjectivePrefabController : MonoBehaviour
{
    [SerializeField]
    private Image
        m_String,
        m_Background,
        m_GradientMask,
        m_Gradient,
        m_Objective;

    [SerializeField]
    private Text
        m_Count;

    [SerializeField]
    private Sprite[]
        m_StringSprites,
        m_BackgroundSprites,
        m_GradientMaskSprites,
        m_GradientSprites;

    /// <summary>
    /// _ID must be a valid index into the string, background and gradient mask sprite arrays, and
    /// _GradientID into the gradient array, or an IndexOutOfRangeException is thrown.
    /// </summary>
    public void Init(int _ID, int _GradientID, int _ObjectiveCount, Sprite _ObjectiveSprite)
    {
        m_String.sprite = m_StringSprites[_ID];
        m_Background.sprite = m_BackgroundSprites[_ID];
        m_GradientMask.sprite = m_GradientMaskSprites[_ID];
        m_Gradient.sprite = m_GradientSprites[_GradientID];
        m_Count.text = _ObjectiveCount.ToString();
        m_Objective.sprite = _ObjectiveSprite;
    }
}
