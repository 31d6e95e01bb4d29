/*
 * Pause menu stacked over a running level. Its close handler decides where play goes next.
 * ReturnToMap sets m_BackToMap before closing, which sends the player to the map. Any other close,
 * such as ResumeGame, sets the game state back to Playing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuPause : Menu
{
    private bool m_BackToMap;
    [SerializeField] protected Text m_Level;

    public virtual void OnPause()
    {
        _sfxManager.PlayClick();
        MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuPause>();
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        // Reset on each opening, so a map return chosen in an earlier pause does not carry over.
        m_BackToMap = false;
        if(m_Level != null)
        {
            // m_Level is optional; when present it shows the open level's number in the localized
            // "Level X" format.
            m_Level.text = string.Format(I2.Loc.ScriptLocalization.LevelX, GameData.GetOpenLevel());
        }
    }

    protected override void CloseWindowInternal()
    {
        if(m_BackToMap)
        {
            BackToMap();
        }
        else
        {
            OBTETEC.GameLoop.State = GameState.Playing;
        }
        base.CloseWindowInternal();
    }

    public void ResumeGame()
    {
        this.OnCloseButtonOrOverlayClicked();
    }

    public void ReturnToMap()
    {
        m_BackToMap = true;
        OnCloseButtonOrOverlayClicked();
    }
}
