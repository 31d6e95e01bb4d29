using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Banner shown while a level prepares; when it ends the level waits for its popup, then the board is launched.
/// </summary>
public class PrePlayBannerMenu : MonoBehaviourSingleton<PrePlayBannerMenu>
{
    const float c_Duration = 1.5f;

    [SerializeField] GameObject m_Banner;
    [SerializeField] Text m_Title;

    public ChallengeLevel ChallengeLevel;

    public static void Show()
    {
        LevelManager.Instance.StartCoroutine(Instance.ShowBanner());
    }

    IEnumerator ShowBanner()
    {
        if (m_Title != null)
        {
            m_Title.text = string.Format(ScriptLocalization.LevelX, LevelManager.Instance.CurrentLevelNumber);
        }
        SetBannerActive(true);
        yield return new WaitForSeconds(c_Duration);
        SetBannerActive(false);
        // GameLoop launches the board from there, after the charms' first-time tip if one is due.
        OBTETEC.GameLoop.State = GameState.WaitForPopup;
    }

    void SetBannerActive(bool _Active)
    {
        if (m_Banner != null)
        {
            m_Banner.SetActive(_Active);
        }
    }
}
