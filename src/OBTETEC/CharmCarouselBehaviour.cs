/*
 * Drives a Carousel with pointer input and places one CharmCardBehaviour per charm unlocked at the
 * player's level. OnEnable builds the charm lists and a new Carousel and hooks its events. Start
 * clones the first child into one card per charm, picks the active ones and destroys the
 * prototype. Each frame Update applies the carousel's per-card props and, while a drag holds the
 * pointer near a screen edge, keeps scrolling. Sorting events reorder siblings so the focused card
 * draws on top. Start and stop of a spin are passed on as OnStartMoving and OnStopMoving with the
 * focused charm.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using ExtensionMethods;
using System.Linq;
using System.Collections.Generic;
using System;

namespace OBTETEC
{
    [RequireComponent(typeof(RectTransform))]
    public class CharmCarouselBehaviour : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        [Inject]
        Charms.CharmManager i_charmsMgr = null;

        List<Charms.Charm> m_charms;
        List<Charms.Charm> m_activeCharms;
        CharmCardBehaviour[] m_cards;
        List<CharmCardBehaviour> m_activeCards;
        Carousel m_carousel;
        bool m_dragging;
        float m_lastPointerDownTime;
        float m_continueScrolling;

        bool m_interactable;

        public float RadiusMultiplier
        {
            get { return m_carousel.RadiusMultiplier; }
            set { m_carousel.RadiusMultiplier = value; }
        }

        /// <summary>
        /// Turning interaction off cancels any drag and edge scroll, so the carousel goes back to
        /// inertia and snapping.
        /// </summary>
        public bool Interactable
        {
            get { return m_interactable; }
            set
            {
                if (!value)
                {
                    m_dragging = false;
                    m_continueScrolling = 0f;
                    m_carousel.EndDrag();
                }

                m_interactable = value;
            }
        }

        public bool Spinning { get { return m_carousel.Spinning; } }

        public int CardsCount { get; private set; }

        public event Action OnStartMoving;
        public event Action<Charms.Charm> OnStopMoving;

        private void OnEnable()
        {
            //                                                                                             = basically all levels completed, no "+new levels" 
            m_charms = i_charmsMgr.ListUnlockedCharms(int.MaxValue).ToList();
            m_activeCharms = i_charmsMgr.ListUnlockedCharms(GameData.GetLastUnlockedLevelUnclamped()).ToList();

            // Both lists are reversed so that their order matches the card order InitActiveCards
            // builds from m_charms.
            m_charms.Reverse();
            m_activeCharms.Reverse();

            var focusIndex = m_activeCharms.IndexOf(i_charmsMgr.Equipped);
            // A new Carousel is built on every enable, so rotation and speed start fresh at the
            // equipped charm.
            m_carousel = new Carousel(m_activeCharms.Count, focusIndex);
            CardsCount = m_activeCharms.Count;
            m_carousel.OnChangeSortingOrder += ReorderCards;
            m_carousel.OnStartSpinning += HandleStartSpinning;
            m_carousel.OnStopSpinning += HandleStopSpinning;

            // On the first enable this returns at once because Start has not created the cards
            // yet; later enables refresh which cards are active.
            InitActiveCards();
        }

        private void OnDisable()
        {
            m_carousel.OnChangeSortingOrder -= ReorderCards;
            m_carousel.OnStartSpinning -= HandleStartSpinning;
            m_carousel.OnStopSpinning -= HandleStopSpinning;
        }

        private void Start()
        { 
            // The first child is the template; it is cloned once per charm in m_charms, including
            // locked ones, and removed afterwards.
            var proto = transform.GetChild(0).gameObject;//prototype
            m_cards = new CharmCardBehaviour[m_charms.Count];
            for (int i = 0; i < m_charms.Count; i++)
            {
                m_cards[i] = Instantiate(proto, transform).GetComponent<CharmCardBehaviour>();
                m_cards[i].name = m_charms[i].GetNameKey();
            }

            InitActiveCards();

            ReorderCards();
            Destroy(proto);
        }

        void Update()
        {
            int i = 0;
            // Enumerating every card is also what advances the carousel's rotation and focus for
            // this frame.
            foreach (var props in m_carousel.Update(Time.deltaTime))//flexibility to setup card distribution from here
            {
                // The carousel's card index is used both here and in m_activeCharms, so the two
                // lists must stay in the same order.
                var card = m_activeCards[i++];
                card.transform.localPosition = props.position;
                card.transform.localScale = Vector3.one * props.scale;
                card.SetBrightness(props.brightness);
            }

            //Continue scrolling
            if (m_continueScrolling != 0f)
                m_carousel.Drag(-m_continueScrolling * Time.deltaTime * 1.5f);
        }

        private void OnDestroy()
        {
            m_carousel.OnChangeSortingOrder -= ReorderCards;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!Interactable || m_activeCards.Count < 2)
                return;

            m_dragging = true;

            //Viewport delta
            float delta;
            // Converts the pointer's pixel move to a fraction of the viewport and scales it by the
            // total card count, inactive cards included.
            delta = eventData.pressEventCamera.ScreenToViewportPoint(eventData.delta).x * m_cards.Length;

            //Clamp viewport delta
            float maxDragDelta = Mathf.Abs(eventData.delta.x) / Screen.dpi * 2f;
            // Caps the step at two cards per inch of pointer movement.
            delta = Mathf.Clamp(delta, -maxDragDelta, maxDragDelta);

            //Apply smooth drag
            m_carousel.Drag(-delta);

            //Prepare to continue scrolling when pointer is in the side screen bounds through OnDrag()
            float scrollBorder = Screen.dpi * 0.4f;
            // Integer division gives 0 unless the pointer is within 0.4 inch of a side. For
            // example, width 1000 and dpi 200 give a divisor of 420, so x 950 gives 1 while x 900
            // gives 0. Update then drags 1.5 cards per second.
            m_continueScrolling = (int)(eventData.position.x - Screen.width / 2) / (int)(Screen.width / 2 - scrollBorder);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!Interactable || m_activeCards.Count < 2)
                return;

            m_lastPointerDownTime = Time.time;
            m_carousel.BeginDrag();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!Interactable || m_activeCards.Count < 2)
                return;

            // A press released within 0.25 s without any drag counts as a tap.
            if (!m_dragging && Time.time - m_lastPointerDownTime < 0.25f)
            {
                // A tap inside the carousel's rect always moves to the next card; outside it, the
                // half of the screen decides the direction.
                if ((transform as RectTransform).GetWorldRect().Contains(Camera.main.ScreenToWorldPoint(eventData.position)))
                {
                    m_carousel.MoveToNext();
                }
                else if (eventData.position.x < Screen.width / 2)
                    m_carousel.MoveToPrev();
                else
                    m_carousel.MoveToNext();
            }

            // Ending the drag lets the carousel's inertia and snapping take over.
            m_dragging = false;
            m_continueScrolling = 0f;
            m_carousel.EndDrag();
        }

        /// <summary>
        /// The carousel's focused index points straight into m_activeCharms.
        /// </summary>
        public Charms.Charm Focused { get { return m_activeCharms[m_carousel.Focused]; } }

        public void FocusCharm(Charms.Charm m_charm)
        {
            m_carousel.SetFocused(m_activeCharms.IndexOf(m_charm));
        }

        public Vector3 RefreshCurrentCardOnLevelup()
        {
            // Refreshes the focused card's level display and returns its last lit peg position, or
            // zero.
            return m_activeCards[m_carousel.Focused] .RefreshLevel(Focused);
        }

        public void MoveToNext()
        {
            m_carousel.MoveToNext();
        }

        public void MoveToPrev()
        {
            m_carousel.MoveToPrev();
        }

        private void HandleStartSpinning()
        {
            if (OnStartMoving != null)
                OnStartMoving();
        }

        private void HandleStopSpinning()
        {
            if (OnStopMoving != null)
                OnStopMoving(Focused);
        }

        private void InitActiveCards()
        {
            if (m_cards == null) return;//it's cards aren't instantiated yet

            var playerLvl = GameData.GetLastUnlockedLevelUnclamped();
            m_activeCards = new List<CharmCardBehaviour>();
            for (int i = 0; i < m_charms.Count; i++)
            {
                // Cards whose charm is locked at the player's level stay inactive and are left out
                // of m_activeCards.
                var charmUnlocked = m_charms[i].IsUnlockedIfPlayerReached(playerLvl);
                m_cards[i].gameObject.SetActive(charmUnlocked);
                if (charmUnlocked)
                {
                    m_cards[i].Initialize(m_charms[i]);
                    m_activeCards.Add(m_cards[i]);
                }
            }
        }

        void ReorderCards()
        {
            // Sorting events can arrive before Start has built m_activeCards.
            if (m_activeCards == null) return;
            // Each index is moved to the end in turn, so the last entry, the focused card, is
            // drawn on top.
            foreach (int i in m_carousel.SortingOrder)
                m_activeCards[i].transform.SetAsLastSibling();
        }
    }
}
