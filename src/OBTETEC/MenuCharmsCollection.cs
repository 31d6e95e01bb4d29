/*
 * Charm collection screen built around a spinning carousel. When it opens, the carousel can grow
 * out of a mini-card rectangle, and when it closes it shrinks back into that rectangle. Stopping
 * on a charm equips it and refreshes the duplicate progress bar, the upgrade button and the
 * selected marker. If unlocked charms have not been shown yet, the carousel is locked and steps
 * through each one, which can be followed by a three-step tutorial. Upgrading spends coins, adds
 * the duplicates still missing for the next level and plays a bar and icon animation. Event
 * listeners are added on open and removed on close.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ExtensionMethods;
using OBTETEC.Charms;
using UnityEngine.EventSystems;
using OBTETEC.UI;
using UnityEngine.Events;
using CMExtensions;
using Zenject;

namespace OBTETEC
{
    public class MenuCharmsCollection : Menu
    {
        [Inject] private CharmManager i_charmsMgr;

        [Header("Prefabs")]
        [SerializeField] private GameObject m_upgradeFx;

        [Header("Local refs")]
        [SerializeField] private CharmCarouselBehaviour m_carouselBhv;
        [SerializeField] private Image m_selectedIcon;
        [SerializeField] private CanvasGroup m_upgradeGroup;
        [SerializeField] private Text m_upgradeText;
        [SerializeField] private RectTransform m_upgradeBar;
        [SerializeField] private RectTransform m_upgradeBarFill;
        [SerializeField] private Button m_upgradeButton;
        [SerializeField] private Image m_upgradeIcon;
        [SerializeField] private Text m_upgradeCost;
        [SerializeField] private Button m_arrowLeft;
        [SerializeField] private Button m_arrowRight;

        /// <summary>
        /// Charm currently shown; null while the carousel spins.
        /// </summary>
        private Charm m_charm;
        /// <summary>
        /// The carousel's resting pose is captured on the first open only, because later opens may
        /// move and scale it from the mini-card first.
        /// </summary>
        private bool m_initialValuesSet;
        private Vector3 m_initialCarouselPosition;
        private Vector3 m_initialCarouselScale;
        private Rect m_initialCarouselWorldRect;
        /// <summary>
        /// When set, open and close animate the carousel from and to this world rectangle.
        /// </summary>
        private Rect? m_minicardRect;
        /// <summary>
        /// True during the upgrade animation, which keeps the upgrade button non-interactable.
        /// </summary>
        private bool m_upgrading;
        /// <summary>
        /// Suppresses the selected marker while new charms are being presented.
        /// </summary>
        private bool m_showingNewCharms;
        private bool m_isOpen;
        private GameObject m_upgradeFxInstance;

        public void SetMinicardRect(Rect? worldRect)
        {
            m_minicardRect = worldRect;
        }

        public IEnumerable<Charm> ListCharmsToShow()
        {
            // ToList fixes the set, so marking charms as shown during the presentation does not
            // change which ones are iterated.
            return i_charmsMgr.ListUnlockedCharms(GameData.GetLastUnlockedLevelUnclamped())
                .Where(c=>!c.HasBeenShownToUser).ToList();
        }

        /// <summary>
        /// Per-axis ratio of mini-card size to resting carousel size, e.g. 100x150 against 400x600
        /// gives (0.25, 0.25, 1).
        /// </summary>
        private Vector3 GetMiniCardTargetScale(Rect miniCardWorldRect)
        {
            var min = m_initialCarouselWorldRect.size;
            var wr = miniCardWorldRect.size;
            return new Vector3(wr.x / min.x, wr.y / min.y, 1f);
        }

        protected override void Awake()
        {
            base.Awake();
            m_arrowLeft.onClick.AddListener(()=>
            {
                m_carouselBhv.MoveToPrev();
            });
            m_arrowRight.onClick.AddListener(()=>
            {
                m_carouselBhv.MoveToNext();
            });
        }

        protected override void OpenWindowInternal()
        {
            base.OpenWindowInternal();
            m_isOpen = true;
            if (!m_initialValuesSet)
            {
                m_initialCarouselPosition = m_carouselBhv.transform.position;
                m_initialCarouselScale = m_carouselBhv.transform.localScale;
                m_initialCarouselWorldRect = m_carouselBhv.GetComponent<RectTransform>().GetWorldRect();
                m_initialValuesSet = true;
            }
            // Paired with the removals in CloseWindowInternal, so repeated opens do not stack
            // handlers.
            m_upgradeButton.onClick.AddListener(HandleClickUpgrade);
            m_carouselBhv.OnStartMoving += HandleCarouselStartSpinning;
            m_carouselBhv.OnStopMoving += HandleCarouselStopSpinning;
            m_carouselBhv.Interactable = true;

            // t stays 0 without a mini-card, so the marker and new-card presentation start at
            // once; with one, they wait out the 0.4 s grow animation.
            float t = 0f;
            if (m_minicardRect.HasValue)
            {
                // The rectangle's center is used with the carousel's original depth.
                Vector3 rectCenter = (Vector3)m_minicardRect.Value.center + Vector3.forward * m_initialCarouselPosition.z;

                m_carouselBhv.transform.position = rectCenter;
                m_carouselBhv.transform.localScale = GetMiniCardTargetScale(m_minicardRect.Value);

                t = 0.4f;
                m_carouselBhv.transform.DOMove(m_initialCarouselPosition, t).SetEase(Ease.InOutQuad);
                m_carouselBhv.transform.DOScale(m_initialCarouselScale, t).SetEase(Ease.InOutQuad);

                // Card radius starts collapsed, and Update expands it toward 1 while open.
                m_carouselBhv.RadiusMultiplier = 0f;
            }
            else
            {
                m_carouselBhv.transform.position = m_initialCarouselPosition;
                m_carouselBhv.transform.localScale = m_initialCarouselScale;
            }

            m_carouselBhv.FocusCharm(i_charmsMgr.Equipped);
            m_charm = m_carouselBhv.Focused;
            // The marker starts at zero scale so RefreshSelectedIcon can animate it in.
            m_selectedIcon.transform.localScale = Vector3.zero;
            RefreshDupeBarFill();
            RefreshSelectedIcon(delay: t);
            RefreshButtons();

            // Arrows
            {
                // Arrows show only when exactly two charms are unlocked.
                var n = i_charmsMgr.ListUnlockedCharms(GameData.GetLastUnlockedLevelUnclamped()).Count();
                m_arrowLeft.gameObject.SetActive(n == 2);
                m_arrowRight.gameObject.SetActive(n == 2);
            }

            StartCoroutine(ShowNewCardsIfAny(t));
        }

        protected override void CloseWindowInternal()
        {
            // A leftover upgrade effect is removed so it does not outlive the menu.
            if (m_upgradeFxInstance != null)
            {
                Destroy(m_upgradeFxInstance);
            }

            base.CloseWindowInternal();
            m_isOpen = false;
            m_upgradeButton.onClick.RemoveListener(HandleClickUpgrade);
            m_carouselBhv.OnStartMoving -= HandleCarouselStartSpinning;
            m_carouselBhv.OnStopMoving -= HandleCarouselStopSpinning;
            m_carouselBhv.Interactable = false;

            if (m_minicardRect.HasValue)
            {
                // The first 0.2 s of the close animation is used as a delay and the rest as shrink
                // time, e.g. length 0.5 gives delay 0.2 and t 0.3, while length 0.1 gives delay
                // 0.1 and t 0.
                float t = GetCloseAnimation() != null ? GetCloseAnimation().length : 0f;
                float delay = Mathf.Min(t, 0.2f);
                t -= delay;

                Vector3 rectCenter = (Vector3)m_minicardRect.Value.center + Vector3.forward * m_initialCarouselPosition.z;
                m_carouselBhv.transform.DOMove(rectCenter, t).SetEase(Ease.InOutQuad).SetDelay(delay);
                m_carouselBhv.transform.DOScale(GetMiniCardTargetScale(m_minicardRect.Value), t).SetEase(Ease.InOutQuad).SetDelay(delay);
            }

            // m_isOpen is already false here, so this hides the marker.
            RefreshSelectedIcon();
        }

        private void Update()
        {
            // Moves the radius multiplier toward its target so a full 0-to-1 change takes 0.35 s.
            m_carouselBhv.RadiusMultiplier = Mathf.MoveTowards(m_carouselBhv.RadiusMultiplier, m_open ? 1f : 0f, Time.deltaTime / 0.35f);
        }

        /// <summary>
        /// While spinning, no charm is focused, the upgrade area dims and closing is blocked until
        /// the carousel stops.
        /// </summary>
        private void HandleCarouselStartSpinning()
        {
            m_charm = null;
            m_upgradeText.text = string.Empty;
            RefreshSelectedIcon();
            m_upgradeGroup.alpha = 0.85f;
            m_closeButton.interactable = false;
        }

        private void HandleCarouselStopSpinning(Charm charm)
        {
            // Stopping on a charm equips it, so browsing alone changes the equipped charm.
            i_charmsMgr.EquipCharm(charm, true);
            m_charm = charm;
            RefreshDupeBarFill();
            RefreshSelectedIcon();
            RefreshButtons();
            m_upgradeGroup.alpha = 1f;
            m_closeButton.interactable = true;
        }

        private void HandleClickUpgrade()
        {
            if (m_charm == null)
            {
                return;
            }

            // dupesHad counts duplicates beyond the current level's requirement; e.g. 7 owned,
            // current requirement 5 and next 10 gives dupesHad 2, cost 5, and 3 duplicates added
            // to reach 10.
            var dupesHad = m_charm.DuplicateCount - m_charm.GetCurrentLevelsDuplicateRequirement();
            var upgradeDupeCost = m_charm.GetNextLevelsDuplicateRequirement() - m_charm.GetCurrentLevelsDuplicateRequirement();
            var upgradeMoneyCost = m_charm.GetUpgradeCost();

            // Upgrading needs enough coins and a level below 4; otherwise the shop opens.
            if (InitScript.Coins >= upgradeMoneyCost && m_charm.GetLevel() < 4)
            {
                InitScript.Instance.SpendCoins("charm_upgrade", upgradeMoneyCost);
                m_charm.AddDuplicatesAndSave(upgradeDupeCost - dupesHad);
                RefreshDupeBarFillUpgradedAndCurrentLevel();
                RefreshButtons();
                if (m_upgradeFxInstance != null)
                {
                    GameObject.Destroy(m_upgradeFxInstance);
                }
                // Parented to this menu at the button position so it closes with the menu.
                m_upgradeFxInstance = Instantiate(m_upgradeFx, m_upgradeButton.transform.position, Quaternion.identity, transform);
                return;
            }

            ShopManager.Instance.ShowShopMenu();
        }

        private void RefreshSelectedIcon(float delay = 0f)
        {
            // The marker shows only when the focused charm is the equipped one, the menu is open
            // and no new charms are being presented; otherwise it shrinks, tilts and fades.
            if (m_charm == i_charmsMgr.Equipped && m_isOpen && !m_showingNewCharms)
            {
                m_selectedIcon.DOKill(true);
                m_selectedIcon.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack, overshoot: 2.2f).SetDelay(delay);
                m_selectedIcon.transform.DORotate(Vector3.zero, 0.6f).SetEase(Ease.OutBack, overshoot: 3f).SetDelay(delay);
                m_selectedIcon.DOFade(1, duration: 0.15f).SetDelay(delay);
            }
            else
            {
                m_selectedIcon.DOKill(false);
                m_selectedIcon.transform.DOScale(Vector3.one * 0.2f, 0.15f).SetDelay(delay);
                m_selectedIcon.transform.DORotate(Vector3.forward * -15, 0.15f).SetDelay(delay);
                m_selectedIcon.DOFade(0f, 0.15f).SetDelay(delay);
            }
        }

        private void RefreshDupeBarFill()
        {
            m_upgradeBarFill.DOKill(false);
            if (m_charm == null)
            {
                m_upgradeText.text = string.Empty;
                // With no charm, the fill collapses to the empty width.
                m_upgradeBarFill.DOSizeDelta(new Vector2(-(m_upgradeBarFill.parent as RectTransform).sizeDelta.x + 75f, 0f), 0.15f).SetEase(Ease.InQuad);
                return;
            }

            // Clamped at 0 so a count below the current requirement does not give a negative fill.
            var dupesHad = Mathf.Max(0, m_charm.DuplicateCount - m_charm.GetCurrentLevelsDuplicateRequirement());
            var upgradeDupeCost = m_charm.GetNextLevelsDuplicateRequirement() - m_charm.GetCurrentLevelsDuplicateRequirement();
            var notMaxed = m_charm.GetLevel() < 4;
            // E.g. 2 of 5 duplicates gives 0.4; a maxed charm shows a full bar.
            float ratio = notMaxed ? (dupesHad / (float)upgradeDupeCost) : 1f;
            
            int diff = upgradeDupeCost - dupesHad;
            m_upgradeText.text = notMaxed ? string.Format(I2.Loc.ScriptLocalization.XToNextLevel, diff) : I2.Loc.ScriptLocalization.MaxLevel;
            m_upgradeBarFill.DOSizeDelta(GetDupeBarFillSizeDelta(ratio), 0.25f).SetEase(Ease.OutQuad);
            m_upgradeCost.text = m_charm.GetUpgradeCost().ToString();
        }

        private void RefreshDupeBarFillUpgradedAndCurrentLevel(bool loop = false)
        {
            // Timeline: the bar fills and the icon squashes down over 0.5 s; at 0.5 s it pops up
            // 72 units and fades; then it drops 120 units, values refresh, and it eases back to
            // its starting y by about 1.15 s, when the button is re-enabled.
            var notMaxed = m_charm.GetLevel() < 4;
            m_upgradeText.text = string.Empty;
            m_upgrading = true;

            m_upgradeBarFill.DOKill(false);
            m_upgradeBarFill.DOSizeDelta(GetDupeBarFillSizeDelta(1f), 0.5f).SetEase(Ease.InQuad);
            m_upgradeIcon.transform.DOLocalMoveY(m_upgradeIcon.transform.localPosition.y - 18f, 0.5f).SetEase(Ease.InQuart);
            m_upgradeIcon.transform.DOScale(new Vector3(1.2f, 0.8f, 1), 0.5f).SetEase(Ease.InQuart);
            m_upgradeIcon.transform.DOScale(Vector3.one, 0.15f).SetDelay(0.5f);

            m_upgradeIcon.DOFade(0, 0.1f).SetEase(Ease.InQuad).SetEase(Ease.Linear).SetDelay(0.6f);
            m_upgradeIcon.transform.DOLocalMoveY(m_upgradeIcon.transform.localPosition.y + 72f, 0.2f).SetDelay(0.5f).OnComplete(() =>
            {
                m_upgradeIcon.transform.localPosition += Vector3.down * 120f;
                // The bar empties instantly for a charm that is not maxed, so RefreshDupeBarFill
                // then animates up from zero to the new ratio.
                m_upgradeBarFill.sizeDelta = GetDupeBarFillSizeDelta(notMaxed ? 0f : 1); // Instaclear
                RefreshDupeBarFill();
                // Values are refreshed in the mid-animation callback, after AddDuplicatesAndSave
                // has already raised the level.
                m_carouselBhv.RefreshCurrentCardOnLevelup();
                m_charm.HasBeenShownToUser = true;
            });

            m_upgradeIcon.DOFade(1, 0.2f).SetEase(Ease.OutQuad).SetDelay(0.85f);
            m_upgradeIcon.transform.DOLocalMoveY(m_upgradeIcon.transform.localPosition.y, 0.3f).SetEase(Ease.OutBack).SetDelay(0.85f).OnComplete(() =>
            {
                m_upgrading = false;
                RefreshButtons();
            });
            
        }

        private Vector2 GetDupeBarFillSizeDelta(float fillRatio)
        {
            // The fill's sizeDelta.x runs from -(parentWidth - 75) when empty to 0 when full; e.g.
            // parent width 500 and ratio 0.4 give -425 × 0.6 = -255.
            var fillWidth = -(m_upgradeBarFill.parent as RectTransform).sizeDelta.x + 75f;
            return Vector2.right * fillWidth * (1f - fillRatio);
        }

        /// <summary>
        /// Presents unseen charms one by one: it focuses the first, waits out the open animation,
        /// then steps to each next one every 0.4 s after the spin ends, marking each as shown.
        /// </summary>
        private IEnumerator ShowNewCardsIfAny(float delay)
        {
            var newCharms = ListCharmsToShow();
            if (newCharms.Any())
            {
                m_showingNewCharms = true;
                // Overrides the Interactable value set on open until the presentation ends.
                m_carouselBhv.Interactable = false;
                m_carouselBhv.FocusCharm(newCharms.First());
                yield return new WaitForSeconds(delay);
                newCharms.First().HasBeenShownToUser = true;
                foreach (var c in newCharms.Skip(1))
                {
                    yield return new WaitForSeconds(0.4f);
                    m_carouselBhv.MoveToNext();
                    c.HasBeenShownToUser = true;
                    while (m_carouselBhv.Spinning)
                    {
                        yield return null;
                    }
                }
                yield return new WaitForSeconds(0.3f);
                m_showingNewCharms = false;
                // Calling the stop handler directly equips the last presented charm and restores
                // the upgrade area.
                HandleCarouselStopSpinning(m_carouselBhv.Focused);

                // The tutorial runs once and only when the carousel has at least two cards.
                if (!GameData.HasDoneCollectionCharmsFTUE()
                    && m_carouselBhv.CardsCount >= 2)
                {
                    yield return ShowFTUE();
                }

                m_carouselBhv.Interactable = true;
            }
        }

        /// <summary>
        /// Three tutorial steps in sequence, each waiting until the tutorial menu fully closes
        /// before the next; steps two and three also point at the upgrade bar.
        /// </summary>
        private IEnumerator ShowFTUE()
        {
            var menuTut = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuTutorial>();
            RectTransform carou = m_carouselBhv.transform as RectTransform;

            string msg1 = I2.Loc.ScriptLocalization.Get("CharmsFTUE6");
            menuTut.Initialize(msg1, -288f, true, carou);
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuTutorial>();
            yield return MonoBehaviourSingleton<MenuManager>.Instance.WaitUntilMenuClosesCompletely<MenuTutorial>();

            string msg2 = I2.Loc.ScriptLocalization.Get("CharmsFTUE4");
            menuTut.Initialize(msg2, -365f, true, carou, m_upgradeBar);
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuTutorial>();
            yield return MonoBehaviourSingleton<MenuManager>.Instance.WaitUntilMenuClosesCompletely<MenuTutorial>();


            string msg3 = I2.Loc.ScriptLocalization.Get("CharmsFTUE5");
            menuTut.Initialize(msg3, -365f, true, carou, m_upgradeBar);
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuTutorial>();
            // The completion flag is stored before the last step is dismissed.
            GameData.SetHasDoneCollectionCharmsFTUE();
            yield return MonoBehaviourSingleton<MenuManager>.Instance.WaitUntilMenuClosesCompletely<MenuTutorial>();
        }

        private void RefreshButtons()
        {
            m_upgradeButton.interactable = !m_upgrading;
            // The button is hidden with no focused charm or at level 4.
            m_upgradeButton.gameObject.SetActive(m_charm != null && m_charm.GetLevel() < 4);
        }
    }
}
