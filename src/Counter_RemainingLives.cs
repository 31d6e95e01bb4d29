/*
 * Shows the remaining move count with a localized label and switches to an alternate colour and a
 * shake when moves run low during play.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Counter_RemainingLives : MonoBehaviour
{
    #region Members
    Text m_Text;
    int m_PreviousValue;

    Color m_InitialColor = Color.black;
    [SerializeField]
    Color m_AlternateColor = Color.red;
    #endregion
    #region EngineMethods
    void Start()
    {
        m_Text = GetComponent<Text>();
        m_InitialColor = m_Text.color;
    }
    void Update()
    {
        // The text is rebuilt only when the move count differs from the value stored at the end of
        // the previous frame.
        if (LevelManager.Instance.RemainingMoves != m_PreviousValue)
        {
            // Counts as play unless the win animations or the win state are running, so the
            // warning is not shown once the level is won.
            bool isGameStatePlay = OBTETEC.GameLoop.State != GameState.PreWinAnimations && OBTETEC.GameLoop.State != GameState.Win;

            bool shouldTriggerRedTextEffect = LevelManager.Instance.RemainingMovesLow && isGameStatePlay;
            m_Text.text = I2.Loc.ScriptLocalization.Moves + " : " + LevelManager.Instance.RemainingMoves.ToString();
            m_Text.color = shouldTriggerRedTextEffect ? m_AlternateColor : m_InitialColor;

            if (shouldTriggerRedTextEffect)
            {
                transform.DOShakePosition(1, new Vector3(10, 4)).SetRecyclable().OnComplete(
                () =>
                {
                    // Rewinding after the shake puts the label back at its start position.
                    transform.DORewind();
                }
                );
            }
        }
        m_PreviousValue = LevelManager.Instance.RemainingMoves;
    }
    #endregion
}
