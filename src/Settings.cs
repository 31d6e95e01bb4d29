/*
 * Settings menu for sound, music, notifications and Facebook. On enable it names the toggle
 * buttons, shows their saved states and shows or hides the Facebook-only buttons. It also
 * subscribes to data sync, and OnDisable removes that subscription. Each toggle shows its off
 * state with a child named "Cross": an active cross means off. Toggling flips the cross and saves
 * the resulting value. A completed sync grants the first Facebook connection reward once.
 */
using DG.Tweening;
using Facebook.Unity;
using I2.Extensions;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class Settings : Menu
{
    #region Editor
    [SerializeField] private Button m_SoundButton;
    [SerializeField] private Button m_MusicButton;

    [SerializeField] private Button m_NotifButton;

    [SerializeField] private Button m_GPGButton;

    [SerializeField] private Button m_FBLogin;
    [SerializeField] private Button m_FBLogout;

    [SerializeField] private Button _SendLives;
    [SerializeField] private Button _InviteFriends;

    [SerializeField] private Button _DebugGameDirectorButton;

    [SerializeField] private RectTransform iconFacebookGift;
    [SerializeField] private RectTransform iconInviteGift;
    #endregion

    private const string c_SoundButtonName = "SoundToggle";
    private const string c_MusicButtonName = "MusicToggle";
    private const string c_NotifButtonName = "NotifToggle";

    #region Unity Methods
    protected override void OnEnable()
    {
        base.OnEnable();

        m_SoundButton.gameObject.name = c_SoundButtonName;
        m_MusicButton.gameObject.name = c_MusicButtonName;
        m_NotifButton.gameObject.name = c_NotifButtonName;

        // Only a stored volume of exactly 1 counts as on.
        EnableButton(m_SoundButton, GameData.GetSoundVolume() == 1);
        EnableButton(m_MusicButton, GameData.GetMusicVolume() == 1);
        EnableButton(m_NotifButton, GameData.IsNotificationsActive());

        _SendLives.gameObject.SetActive(GameData.IsFacebookLogged());
        _InviteFriends.gameObject.SetActive(GameData.IsFacebookLogged());
        
        if(NetworkManager.dataManager != null)
            NetworkManager.dataManager.OnDataSynched += OnLoginCompleted;

        if (GameData.HasEstablishedFirstFBConnection())
        {
            // The Facebook gift icon is hidden once the first connection has been recorded. The
            // invite gift icon is hidden on every enable.
            iconFacebookGift.gameObject.SetActive(false);
        }

        iconInviteGift.gameObject.SetActive(false);
        m_FBLogout.gameObject.SetActive(GameData.IsFacebookLogged());
    }

    private void EnableButton(Button _Btn, bool _Active)
    {
        // Every toggle button needs a child named "Cross", or Find returns null.
        GameObject _Cross = _Btn.transform.Find("Cross").gameObject;
        _Cross.SetActive(!_Active);
    }
    #endregion

    #region Public Methods
    public void ToggleSound()
    {
        SoundEnabled = UpdateButton(m_SoundButton);
    }

    public void ToggleMusic()
    {
        MusicEnabled = UpdateButton(m_MusicButton);
    }

    public void ToggleNotifications()
    {
        bool enabled = UpdateButton(m_NotifButton);
        // The notification choice is applied to the notifications manager and saved in GameData.
        UTNotifications.Manager.Instance.SetNotificationsEnabled(enabled);
        GameData.SetNotificationsActive(enabled);
    }

    private bool UpdateButton(Button _Btn)
    {
        GameObject _Cross = _Btn.transform.Find("Cross").gameObject;
        // Flips the cross and returns the new on state. For example, a visible cross (off) is
        // hidden, and the method returns true.
        _Cross.SetActive(!_Cross.activeSelf);

        return !_Cross.activeSelf;
    }

    public bool SoundEnabled
    {
        get { return GameData.GetSoundVolume() == 1; }
        set
        {
            // Volume is stored as 0 or 1 only, matching the getter's comparison with 1.
            _sfxManager.Volume = !value ? 0 : 1;

            InitScript.sound = value;
            GameData.SetSoundVolume(!value ? 0 : 1);
        }
    }

    public bool MusicEnabled
    {
        get { return GameData.GetMusicVolume() == 1; }
        set
        {
            _musicManager.Volume = !value ? 0 : 1;

            InitScript.sound = value;
            GameData.SetMusicVolume(!value ? 0 : 1);
        }
    }
    #endregion

    protected override void OnDisable()
    {
        // Loggin / update data events
        if(NetworkManager.dataManager != null)
            NetworkManager.dataManager.OnDataSynched -= OnLoginCompleted;

        base.OnDisable();
    }

    private void OnLoginCompleted()
    {
        // Recording the first connection before granting coins keeps later syncs from paying the
        // reward again.
        if (!GameData.HasEstablishedFirstFBConnection())
        {
            GameData.EstablishedFirstFBConnection(true, true);
            InitScript.Instance.AddCoins(ItemSource.facebookConnectionReward, FacebookManager.Instance.RewardFacebookConnection);
        }

        iconFacebookGift.gameObject.SetActive(false);
        // The invite gift icon is hidden only once friends have been invited.
        if (GameData.HasInvitedFriendsToPlay())
        {
            iconInviteGift.gameObject.SetActive(false);
        }
    }
}
