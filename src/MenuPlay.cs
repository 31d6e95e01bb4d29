/*
 * Shows the pre-level play popup. On open it places the panel by game state, refreshes the boost
 * icons and earned stars, fills in the objectives and level label, and expands the charm HUD.
 * While the popup is enabled, a network data sync also refreshes the boosts and stars. Play spends
 * a life when lives are limited. It then either queues the loading screen to the board or, after a
 * game over, switches the state to PrepareGame. With no lives it opens the life shop.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MenuPlay : MenuObjectives
{
    [Inject] private OBTETEC.HudCharmBehaviour m_hudCharmBhv;

    [SerializeField] private GameObject m_Anchor;

    public Text LevelText;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Re-runs InitInfo whenever network data syncs. The handler is removed in OnDisable, so a
        // hidden popup does not refresh.
        NetworkManager.dataManager.OnDataSynched += InitInfo;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        NetworkManager.dataManager.OnDataSynched -= InitInfo;
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();

        InitPosition();

        InitInfo();
        InitObjectives();

        m_CurrentLevel = GameData.GetOpenLevel();

        LevelText.text = string.Format(I2.Loc.ScriptLocalization.LevelX, m_CurrentLevel);

        m_hudCharmBhv.ExpandOrCollapse(true);
    }

    private void InitPosition()
    {
        if(OBTETEC.GameLoop.State == GameState.Map)
        {
            // The panel sits 70 units higher when opened from the map and is centered during play.
            m_Anchor.transform.localPosition = Vector3.up * 70;
        }
        else
        {
            m_Anchor.transform.localPosition = Vector3.up * 0;
        }
    }

    private void InitInfo()
    {
        // These lookups rely on this exact child hierarchy; a renamed or moved boost makes Find
        // return null and the GetComponent call throw.
        transform.Find("Image/Anchor/Boosts/Boost1").GetComponent<BoostIcon>().InitBoost();
        transform.Find("Image/Anchor/Boosts/Boost2").GetComponent<BoostIcon>().InitBoost();
        transform.Find("Image/Anchor/Boosts/Boost3").GetComponent<BoostIcon>().InitBoost();
        ActiveStars();
    }

    private void ActiveStars()
    {
        if(Stars.Length == 0)
        {
            return;
        }
        // All stars are hidden first, so a lower count than last time leaves no stale stars lit.
        for(int i = 0; i < Stars.Length; i++)
        {
            Stars[i].gameObject.SetActive(false);
        }
        // Lights the first totalStars stars. For example, 2 earned stars activate Stars[0] and
        // Stars[1]. The earned count must not exceed Stars.Length.
        int totalStars = GameData.GetStars(GameData.GetOpenLevel());
        for(int i = 0; i < totalStars; i++)
        {
            Stars[i].gameObject.SetActive(true);
        }
    }

    protected override void CloseWindowInternal()
    {
        // Closing after a game over returns to the map instead of leaving the player on the failed
        // board.
        if(OBTETEC.GameLoop.State == GameState.GameOver)
        {
            BackToMap();
        }

        m_hudCharmBhv.ExpandOrCollapse(false);

        base.CloseWindowInternal();
    }

    public void Play()
    {
        bool hasInfiniteLives = InitScript.Instance.HasInfiniteLives();
        if(hasInfiniteLives || InitScript.Lifes > 0)
        {
            // Take life
            if (!hasInfiniteLives) InitScript.Instance.SpendLife(1);

            // Outside a game over, the loading screen takes the player to the board. After a game
            // over, setting PrepareGame restarts from the current state.
            if(OBTETEC.GameLoop.State != GameState.GameOver)
            {
                MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<FakeLoadingScreenManager>().GoToBoard();
            }
            else
            {
                OBTETEC.GameLoop.State = GameState.PrepareGame;
            }

            OnCloseButtonOrOverlayClicked();
        }
        else
        {
            MonoBehaviourSingleton<MenuManager>.Instance.DisplayLifeShop();
        }
    }
}
