/*
 * Level-complete screen. On open, it shows the completed level's objectives and number, clears a
 * pending quick-level entry that matches this level, and slides the live cat to its anchor. On
 * close, it counts the pass, resets the cat's transform and shadow, and registers a tutorial event
 * after level 1. Going to the next level returns to the map and closes this menu one second later.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MenuComplete : MenuObjectives
{
    [SerializeField] private RectTransform m_catAnchor;
    [SerializeField] private Transform m_realtimeCat;
    [SerializeField] private Image m_catShadow;
    
    public Text Level;

    [Inject] StarBarView _starBarView;

    public void OnWin()
    {
         // Queues this menu rather than opening it directly.
         MenuManager.Instance.QueueMenu<MenuComplete>(false);
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();

        // Inicializar els objectius del nivell
        InitObjectivesComplete();

        m_CurrentLevel = GameData.GetOpenLevel();
        
        Level.text = string.Format(I2.Loc.ScriptLocalization.LevelX, m_CurrentLevel);
        
        // A quick-load request for the level just finished is removed so that it does not reload.
        if (m_CurrentLevel == GameData.GetQuickLevelToLoad())
        {
            GameData.RemoveQuickLevelToLoad(true);
        }
        
        // The 0.6 s delay lets the opening animation play before the cat moves.
        m_realtimeCat.DOMove(m_catAnchor.position, 0.4f).SetDelay(0.6f).SetEase(Ease.Linear);
    }
    
    public void ActiveStars(int starCount)
    {
        // For example, starCount 2 with three stars activates indices 0 and 1 and hides index 2.
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].gameObject.SetActive(i < starCount);
        }
    }

    protected override void CloseWindowInternal()
    {
        if (GameData.GetOpenLevel() == 1)
        {
            // tutorial première étape: passes niveau 1
            EventsListener.RegisterUniqueUnityEvent("BackToMapLevel1");
        }

        OBTETEC.GameLoop.PassLevelCounter++;

        // Resets the cat's local pose so the next opening starts from its default placement.
        m_realtimeCat.transform.localPosition = Vector3.zero;
        m_realtimeCat.transform.localScale = Vector3.one;
        m_realtimeCat.transform.rotation = Quaternion.identity;

        Image img = m_catShadow;
        // Adding Color.black raises only alpha by 1, which brings back a faded shadow.
        img.color += Color.black;

        base.CloseWindowInternal();
    }

    public void GoToNextLevel()
    {
        BackToMap();
        // Closing is delayed one second after returning to the map.
        StartCoroutine(WaitAndClose());
    }

    IEnumerator WaitAndClose()
    {
        yield return new WaitForSeconds(1f);
        MenuManager.Instance.CloseMenu(this, false, false);
    }
}
