/*
 * A HUD button that shows the equipped charm either as a small icon or, when expanded, as a full
 * card that slides to an anchor. A click passes the button's world rect to the charms collection
 * menu and stacks that menu. A coroutine then hides the button while the menu is open, refreshes
 * it, and pops it back after the close animation. The m_started flag keeps OnEnable from
 * refreshing before Start has recorded the initial position and wired the click. After an expand
 * tween finishes, a one-time tutorial tip may appear.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using ExtensionMethods;
using I2.Loc;
using Zenject;
using OBTETEC.Charms;

namespace OBTETEC
{
    [RequireComponent(typeof(Button))]
    public class HudCharmBehaviour : RefreshOnFacebookConnectBehaviour
    {
        [Inject]
        private CharmManager i_charmsMgr;

        [SerializeField] bool m_expanded;

        [SerializeField] CharmCardBehaviour m_cardBhv;

        [SerializeField] Image m_charmIcon;
        [SerializeField] RectTransform m_cardAnchor;

        Vector3 m_initialPos;

        bool m_started;

        public void ExpandOrCollapse(bool expand)
        {
            // With no equipped charm, both the icon and the card are hidden, but the move tween
            // still runs.
            bool haveAccessToCharmsMenu = i_charmsMgr.Equipped != null;
            m_expanded = expand;
            m_cardBhv.gameObject.SetActive(haveAccessToCharmsMenu && m_expanded);
            m_charmIcon.gameObject.SetActive(haveAccessToCharmsMenu && !m_expanded);

            // The button's tint target follows whichever graphic is meant to be visible.
            GetComponent<Button>().targetGraphic = m_expanded ? m_cardBhv.BackgroundImage : m_charmIcon;

            Vector3 destPos = m_expanded ? m_cardAnchor.localPosition : m_initialPos;
            // Stops any running tween so that repeated calls don't fight; the 0.35-second move
            // then calls HandleTweenComplete.
            transform.DOKill();
            transform.DOLocalMove(destPos, 0.35f).OnComplete(HandleTweenComplete);
        }

        void OnEnable()
        {
            HandleActivate();
        }

        void OnDisable()
        {
            // Clears the rect handed over in HandleClick so the menu isn't left with a stale one.
            MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCharmsCollection>().SetMinicardRect(null);
        }

        protected override void Start()
        {
            base.Start();

            // Recorded before any tween runs, so collapsing returns to this spot.
            m_initialPos = transform.localPosition;

            GetComponent<Button>().onClick.AddListener(HandleClick);

            m_started = true;

            HandleActivate();
        }

        void HandleActivate()
        {
            if (!m_started)
                return;

            Refresh();

            // Restores the scale in case the object was disabled while the hide coroutine had it
            // at zero; disabling stops that coroutine.
            transform.localScale = Vector3.one;
        }

        public void HandleClick()
        {
            Rect minicardWorldRect = (transform as RectTransform).GetWorldRect();
            MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCharmsCollection>().SetMinicardRect(minicardWorldRect);
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuCharmsCollection>();

            // Started after StackMenu, so its first loop waits until the menu reports open.
            StartCoroutine(HideWhileCharmSelectorIsOpen());
        }

        void Refresh()
        {
            bool haveAccessToCharmsMenu = i_charmsMgr.Equipped != null;
            m_cardBhv.gameObject.SetActive(haveAccessToCharmsMenu && m_expanded);
            m_charmIcon.gameObject.SetActive(haveAccessToCharmsMenu && !m_expanded);

            if (haveAccessToCharmsMenu)
            {
                m_cardBhv.Initialize(i_charmsMgr.Equipped);
                m_charmIcon.sprite = i_charmsMgr.Equipped.GetSprite(true);
            }
        }

        IEnumerator HideWhileCharmSelectorIsOpen()
        {
            //wait for CharmSelector to open
            while (!MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<MenuCharmsCollection>())
                yield return null;

            //hide self (insta-scalled down)
            transform.localScale = Vector3.zero;

            //wait for CharmSelector to close
            while (MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<MenuCharmsCollection>())
                yield return null;

            // The equipped charm may have changed while the menu was open.
            Refresh();

            AnimationClip closeAnim = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCharmsCollection>().GetCloseAnimation();
            // Waits out the menu's close animation, or no time if it has none.
            yield return new WaitForSeconds(closeAnim == null ? 0 : closeAnim.length);

            //show self (animation-in)
            transform.localScale = Vector3.one;
            // Punches the scale by 7% over 0.2 seconds with 10 vibrations and elasticity 1.
            transform.DOPunchScale(
                Vector3.one * 0.07f,
                0.2f,
                10,
                1
                );
        }

        void HandleTweenComplete()
        {
            // Shown only once, because the flag is saved right after the tip is stacked.
            if (m_expanded && m_cardBhv.isActiveAndEnabled && !GameData.HasDoneMenuPlayCharmsFTUE())
            {
                string tip = ScriptLocalization.Get("CharmsFTUE1") + "\n" + ScriptLocalization.Get("CharmsFTUE2");
                MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuTutorial>().Initialize(tip, -161f, true, transform as RectTransform);
                MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuTutorial>();
                GameData.SetHasDoneMenuPlayCharmsFTUE();
            }
        }
    }
}
