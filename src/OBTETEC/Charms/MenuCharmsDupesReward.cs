/*
 * Runs a reveal of reward cards for duplicate charms. Opening starts a coroutine that asks the
 * loot manager for up to three rewards. For each reward, one at a time, it spawns a card, flies it
 * in, nudges it sideways, flips it to reveal the loot, settles it into a row and grants the loot.
 * When all cards are done, it queues the charms collection if it has charms to show. Closing stops
 * the coroutine and destroys the spawned cards.
 */
using System.Collections;
using Zenject;
using UnityEngine;
using System.Linq;
using DG.Tweening;

namespace OBTETEC.Charms
{
    public class MenuCharmsDupesReward : Menu
    {
        [SerializeField] private Transform _cardParent;
        [SerializeField] private Transform _cardEndPos;
        [Inject] LootManager i_lootMgr;

        /// <summary>
        /// Fixed three slots, indexed by loot position; the rewards returned must number at most
        /// three.
        /// </summary>
        StarChestCard[] m_cards = new StarChestCard[3];

        private Coroutine m_corout;

        protected override void OpenWindowInternal()
        {
            base.OpenWindowInternal();

            m_corout = StartCoroutine(SpawnCards());
        }

        protected override void CloseWindowInternal()
        {
            base.CloseWindowInternal();

            // Stops the reveal, so no further cards spawn or loot is granted after the window
            // closes.
            StopCoroutine(m_corout);

            var array = m_cards;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] != null)
                    Destroy(array[i].gameObject);
            }
        }

        public IEnumerator SpawnCards()
        {
            var loots = i_lootMgr.GetDupesReward(3);
            for (int lootID = 0; lootID < loots.Length; lootID++)
            {
                var card = Instantiate(loots[lootID].GetCardPrefab(), _cardParent, false);
                card.transform.localPosition = Vector3.zero;
                m_cards[lootID] = card;

                var particleRenderer = card.transform.Find("FX").GetChild(0).GetComponentInChildren<Renderer>();
                var frontRenderer = particleRenderer.transform.GetChild(0).GetComponentInChildren<Renderer>();
                // Later cards sort higher. Card 0 adds 1, card 1 adds 2 and card 2 adds 3, so each
                // new card draws above the earlier ones.
                particleRenderer.sortingOrder += lootID + 1;
                frontRenderer.sortingOrder += lootID + 1;

                // The added canvas sorts one above the particles on the same layer, so the card's
                // UI draws over its own effects.
                var cardCanvas = card.gameObject.AddComponent<Canvas>();
                cardCanvas.overrideSorting = true;
                cardCanvas.sortingLayerName = particleRenderer.sortingLayerName;
                cardCanvas.sortingOrder = particleRenderer.sortingOrder + 1;

                var tween = card.transform.DOMove(_cardEndPos.position, card.AppearLength).SetEase(Ease.OutBack);
                // Waits for the fly-in to finish before the nudge and flip begin.
                yield return tween.WaitForCompletion();

                float tempX = 0;
                // Uses integer division: with 3 loots the middle index is 1. Card 0 nudges right
                // (+1), card 1 stays and card 2 nudges left (-1).
                if (lootID < loots.Length / 2)
                {
                    tempX = 1;
                }
                else if (lootID > loots.Length / 2)
                {
                    tempX = -1;
                }

                // The relative 0.8 nudge lasts twice MidTurnLength, and the flip is triggered at
                // its halfway point.
                card.transform.DOMoveX(tempX * 0.8f, card.MidTurnLength * 2).SetRelative();
                _sfxManager.Play(SFX.gameBoardSlideIn);
                yield return new WaitForSeconds(card.MidTurnLength);
                card.Turn(loots[lootID]);
                yield return new WaitForSeconds(card.MidTurnLength);

                var spacing = 1.7f;
                // Sets the absolute final X to -1.7 + 1.7 × lootID, giving -1.7, 0 and 1.7 for
                // three cards.
                card.transform.DOMoveX(-spacing + spacing * lootID, card.SettleLength);

                yield return new WaitForSeconds(card.SettleLength * 0.7f);

                // The loot is granted at 70% of the settle move, from the card's current position.
                loots[lootID].Obtain(card.transform.position);
            }

            if (MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCharmsCollection>().ListCharmsToShow().Any())
            {
                MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuCharmsCollection>(false);
            }

        }
    }
}
