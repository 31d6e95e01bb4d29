/*
 * Shows leaderboard icons for the current level, one per player with a positive score, and
 * animates the panel in and out. Enabling the panel asks the friends manager for the level
 * leaderboard, right away if logged in to Facebook or once login happens. The NetworkManager load
 * event, subscribed in Start, then builds the icons and scrolls to the local player's. While the
 * level-complete menu is open, the live score first replaces a lower saved one and the list is
 * re-sorted.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class LeadboardManager : MonoBehaviourSingleton<LeadboardManager>
{
    public LeadboardObject playerIconPrefab;
    public ScrollRect scrollRect;
    public Button facebookButton;
    public Transform loadingIndicator;

    // Animations
    public Animation m_Animation;
    /// <summary>
    /// Clip names in the Animation's enumeration order, filled once by SetupAnimations; Appear
    /// plays index 0 and Disappear plays index 1, so two clips are needed.
    /// </summary>
    private string[] m_AnimationNames;

    [SerializeField]
    private RectTransform iconFacebookGift;
    [SerializeField]
    private RectTransform raysFacebookGift;

    List<LeadboardObject> playerIconsList = new List<LeadboardObject>();

    void Start()
    {
        // Held for the object's whole lifetime and removed in OnDestroy, so a load finishing while
        // the panel is hidden still arrives but is dropped by the activity check.
        NetworkManager.OnLevelLeadboardLoaded += OnLeadboardFullLoad;
    }

    public void Appear()
    {
        SetupAnimations();
        gameObject.SetActive(true);
        m_Animation.Play(m_AnimationNames[0]);
    }

    public void Disappear()
    {
        m_Animation.Play(m_AnimationNames[1]);
        StartCoroutine(WaitAnimationEnd());
    }

    IEnumerator WaitAnimationEnd()
    {
        yield return new WaitForSeconds(m_Animation.GetClip(m_AnimationNames[1]).averageDuration);
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        NetworkManager.OnLevelLeadboardLoaded -= OnLeadboardFullLoad;
    }
    void OnEnable()
    {
        if (NetworkManager.dataManager != null)
        {
            NetworkManager.dataManager.OnDataSynched += OnLogin;
        }
        loadingIndicator.gameObject.SetActive(true);
        facebookButton.gameObject.SetActive(!GameData.IsFacebookLogged());
        
        // When not logged in, the request waits in a coroutine until login, and the Facebook
        // button stays visible meanwhile.
        if (!GameData.IsFacebookLogged())
        {
            StartCoroutine(WaitForConnexion());
        }
        else
        {
            NetworkManager.friendsManager.GetLeadboardOnLevel();
        }
        
        if(GameData.HasEstablishedFirstFBConnection())
        {
            // hide gift icon + animation
            iconFacebookGift.gameObject.SetActive(false);
            raysFacebookGift.gameObject.SetActive(false);
        }
    }

    void OnLogin()
    {
        // The first connection is recorded before the coin reward is granted, so later syncs skip
        // the reward; the gift icon is hidden on every sync.
        if (!GameData.HasEstablishedFirstFBConnection())
        {
            GameData.EstablishedFirstFBConnection(true, true);
            InitScript.Instance.AddCoins(ItemSource.facebookConnectionReward, FacebookManager.Instance.RewardFacebookConnection);
        }
        
        iconFacebookGift.gameObject.SetActive(false);
        raysFacebookGift.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        ResetLeadboard();
        if (NetworkManager.dataManager != null)
        {
            NetworkManager.dataManager.OnDataSynched -= OnLogin;
        }
    }

    IEnumerator WaitForConnexion()
    {
        yield return new WaitUntil(GameData.IsFacebookLogged);
        NetworkManager.friendsManager.GetLeadboardOnLevel();
    }

    void OnLeadboardFullLoad()
    {
        OnLeadboardFullLoad(NetworkManager.leadboardList);
    }

    void OnLeadboardFullLoad(List<LeadboardPlayerData> playerDatas)
    {
        // Results arriving while the panel is hidden build nothing; the next OnEnable requests
        // them again.
        if (gameObject == null || !gameObject.activeInHierarchy)
            return;
        loadingIndicator.gameObject.SetActive(false);
        facebookButton.gameObject.SetActive(false);

        if (MenuManager.Instance.IsOpen<MenuComplete>())
        {
            // override saved player score with the actual score since we can't update gloabl leadboard after each level (and if we are here, it means we won abd finished the current level)
            foreach (LeadboardPlayerData entry in playerDatas)
            {
                if (NetworkManager.Instance.IsYou(entry.userID) && LevelManager.Instance.ScoreManager.CurrentScore > entry.score)
                {
                    entry.score = LevelManager.Instance.ScoreManager.CurrentScore;
                }
            }
            
            // Sorted highest score first, and positions are renumbered from 0 so the overridden
            // score ranks correctly.
            playerDatas.Sort(ScoreSorter);
            int i = 0;
            foreach (LeadboardPlayerData entry in playerDatas)
            {
                entry.position = i;
                i += 1;
            }
        }

        int position = 0;
        int heroPosition = -1;
        foreach (LeadboardPlayerData data in playerDatas)
        {
            if (data.score <= 0) continue;

            if (NetworkManager.Instance.IsYou(data.userID))
            {
                // position counts only created icons, so it matches the hero icon's child index
                // when the icons are the content's only children.
                heroPosition = position;
            }

            LeadboardObject playerIcon = Instantiate<LeadboardObject>(playerIconPrefab);
            playerIcon.PlayerData = data;
            playerIcon.transform.SetParent(scrollRect.content, false);

            playerIconsList.Add(playerIcon);

            position++;
        }

        if (heroPosition != -1)
        {
            // Forces layout so the new icons have final positions before the hero's x is read; an
            // icon at x 300 moves the content 300 units left.
            Canvas.ForceUpdateCanvases();
            scrollRect.content.localPosition = scrollRect.content.localPosition - scrollRect.content.transform.GetChild(heroPosition).localPosition.x * Vector3.right;
        }
    }

    /// <summary>
    /// Descending comparison for List.Sort: a higher score sorts first, and equal scores return 0.
    /// </summary>
    int ScoreSorter(LeadboardPlayerData a, LeadboardPlayerData b)
    {
        if (a.score > b.score)
        {
            return -1;
        }
        else if (a.score < b.score)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    public void FacebookLogin()
    {
        FacebookManager.Instance.CallFBLogin(false);
    }

    void ResetLeadboard()
    {
        foreach (LeadboardObject icon in playerIconsList)
        {
            Destroy(icon.gameObject);
        }
        playerIconsList.Clear();
    }

    void SetupAnimations()
    {
        // Runs only while the names are unset, so they are gathered once per instance.
        if (m_AnimationNames == null && m_Animation != null && m_Animation.GetClipCount() > 0)
        {
            m_AnimationNames = new string[m_Animation.GetClipCount()];

            int i = 0;
            foreach (AnimationState state in m_Animation)
            {
                m_AnimationNames[i] = state.name;
                i++;
            }
        }
    }
}
