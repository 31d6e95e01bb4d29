/*
 * Plays the star chest opening. It shows the chest, waits for a tap to open it, reveals one card
 * per loot in turn and grants each loot, then closes on a final tap. Open either builds the loot
 * list from a StarChestSkin through LootManager or takes a ready list, then queues or stacks the
 * menu and starts OpenCoroutine on the injected AsyncProcessor. The coroutine hides the star bar
 * buttons for the whole sequence and restores them at the end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class StarChestView : Menu
{
    [Inject] private LootManager   _lootManager;
    [Inject] private StarBarView   _starBar;
    [Inject] private OBTETEC.AsyncProcessor _async;

    [SerializeField] private Animator _chestAnimator;
    [SerializeField] private Button   _openButton;
    [SerializeField] private Button   _claimButton;

    [SerializeField] private Image     _background;
    [SerializeField] private Transform _cardParent;
    [SerializeField] private Transform _cardEndPos;

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        // Opening the chest closes the cat selector if it is showing.
        if (MonoBehaviourSingleton<MenuManager>.Instance.IsOpen<CatSelectorMenu>())
        {
            MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<CatSelectorMenu>();
        }
    }

    /// <summary>
    /// With no skin passed, the StarChestSkin on this GameObject is used. Its booster and charm
    /// counts are passed to GetRewardsFromPool.
    /// </summary>
    public void Open(StarChestSkin skin = null, bool stack = false)
    {
        if (skin == null)
        {
            skin = GetComponent<StarChestSkin>();
        }

        skin.ReplaceMesh();

        Loot[] loots = _lootManager.GetRewardsFromPool(skin.BoosterCount, skin.CharmCount);

        Open(loots, stack);
    }

    public void Open(Loot[] loots, bool stack = false)
    {
        // A queued menu waits its turn, while a stacked one opens above the current menu. Either
        // way, OpenCoroutine waits for m_open.
        if (!stack)
        {
            MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<StarChestView>();
        }
        else
        {
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<StarChestView>();
        }
        
        _async.StartCoroutine(OpenCoroutine(loots));
    }

    private IEnumerator OpenCoroutine(Loot[] loots)
    {
        // A queued view is not visible yet; the sequence starts once the menu is actually open.
        yield return new WaitUntil(() => m_open);
        _starBar.HiddenButtons = true;
        
        ResetGraphics();

        // We wait before displaying the button to prevent misclick.
        yield return _async.StartCoroutine(DisplayButtonUntilPressed());
            
        //Lance animation opening + particules + sons au relâchement du bouton. + animation bonus sortant du coffre
        StarChestCard[] cards = new StarChestCard[loots.Length];
        // Each card flies to _cardEndPos over AppearLength, slides right over two MidTurnLength,
        // turns at the slide's midpoint and then settles. Example: a MidTurnLength of 0.3 gives a
        // 0.6 second slide, with the turn starting at 0.3.
        for (int lootID = 0; lootID < loots.Length; lootID++)
        {
            // Animation chest
            _chestAnimator.Play("Bounce", 0, 0);

            StarChestCard card = SpawnCard(loots, cards, lootID);

            //Fx BEHIND CARD
            MakeFXGoBehindCard(lootID, card);

            Tweener tween = card.transform.DOMove(_cardEndPos.position, card.AppearLength).SetEase(Ease.OutExpo);
            yield return tween.WaitForCompletion();

            MoveCardToTheSide(loots, lootID, card);

            yield return new WaitForSeconds(card.MidTurnLength);

            // Turn
            card.Turn(loots[lootID]);

            // Attend la fin de retournement
            yield return new WaitForSeconds(card.MidTurnLength);

            // Waiting only 70% of SettleLength grants the loot before the settle move has
            // finished.
            MoveCardToFinalDestination(lootID, card);

            // Attend la fin de rangement anim
            yield return new WaitForSeconds(card.SettleLength * 0.7f);

            loots[lootID].Obtain(card.transform.position);

            // destroy previous card
            if (lootID > 0)
            {
                // Only the previous card is destroyed, so at most two cards exist at once. The
                // last card remains for the close animation.
                Destroy(cards[lootID - 1].gameObject);
            }
            
            // Tap to skip where the wait happens, this allows skipping with less taps.
            yield return _async.StartCoroutine(WaitUntilClick());
        }

        QueueCharmCollectionIfACharmWasUpgraded();

        _claimButton.gameObject.SetActive(true);
        // DOScale(...).From() pops the button in from zero to its current scale.
        _claimButton.transform.DOScale(0, 0.1f).From();

        yield return _async.StartCoroutine(LaunchCharmFTUEIfLootWasACharm(loots, cards));

        // A tap anywhere starts the close; Input.GetMouseButtonDown is true only in the frame the
        // press begins.
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));

        yield return _async.StartCoroutine(LaunchCloseAnimation(cards));
        
        _starBar.HiddenButtons = false;
    }

    /// <summary>
    /// Polls once per frame for a new press; a button already held down does not count.
    /// </summary>
    private static IEnumerator WaitUntilClick()
    {
        while (!Input.GetMouseButtonDown(0)) yield return null;
    }

    private static void QueueCharmCollectionIfACharmWasUpgraded()
    {
        // The charm collection is queued only when it has charms to show.
        if (!MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuCharmsCollection>().ListCharmsToShow().Any()) return;
        
        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<MenuCharmsCollection>();
    }

    private IEnumerator DisplayButtonUntilPressed()
    {
        // After the tap, the Opening animation gets 1 second before the first card spawns.
        yield return new WaitForSeconds(2);
        _openButton.gameObject.SetActive(true);
        _openButton.transform.DOScale(0, 0.1f).From();
                
        yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
                
        _openButton.gameObject.SetActive(false);
            
        _chestAnimator.CrossFade("Opening", 0.1f);
        yield return new WaitForSeconds(1);
    }

    private void ResetGraphics()
    {
        // Restores the background colour, whose alpha the close animation fades to zero, and hides
        // both buttons left from any earlier opening.
        _background.color = Color.white;
        _openButton.gameObject.SetActive(false);
        _claimButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Expects at least one card; with an empty loot array, cards[cards.Length - 1] and
    /// loots.Last() throw.
    /// </summary>
    private IEnumerator LaunchCloseAnimation(StarChestCard[] cards)
    {
        _claimButton.gameObject.SetActive(false);

        // The chest scale is saved because it is tweened to zero here and restored after the menu
        // closes, ready for the next opening.
        Vector3 startScale = _chestAnimator.transform.localScale;

        //Chest
        _chestAnimator.transform.DOScale(0, 0.2f);

        //Caché les visuels du chest
        _chestAnimator.transform.Find("FX/God_Ray_Inside").gameObject.SetActive(false);

        //Carte
        var card = cards[cards.Length - 1];
        // Removing the Animator leaves the scale tween as the only thing changing the card.
        Destroy(card.GetComponent<Animator>());
        var tween = card.transform.DOScale(0, 0.1f).SetEase(Ease.InBack);
        yield return tween.WaitForCompletion();
        Destroy(card.gameObject);

        // Background
        yield return _background.DOFade(0, 0.2f).WaitForCompletion();

        MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this);

        _chestAnimator.transform.localScale = startScale;
    }

    /// <summary>
    /// Runs only when the duplicate-charm tutorial is not yet done and the last loot is a
    /// CharmLoot. It then waits 1 second, points the tutorial at the last card and records it as
    /// done.
    /// </summary>
    private static IEnumerator LaunchCharmFTUEIfLootWasACharm(Loot[] loots, StarChestCard[] cards)
    {
        // FTUE charm doublon only -> 
        if (!GameData.HasDoneDupesCharmsFTUE() && loots.Last() is CharmLoot)
        {
            yield return new WaitForSeconds(1);
            string msg = ScriptLocalization.Get("CharmsFTUE3");
            MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<MenuTutorial>().Initialize(msg, 86, false, new[] { cards.Last().transform as RectTransform });
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuTutorial>();
            GameData.SetHasDoneDupesCharmsFTUE();
        }
    }

    private void MoveCardToTheSide(Loot[] loots, int lootID, StarChestCard card)
    {
        float xMove = 1.2f;
        // SetRelative makes 1.2 an offset from the current x, not an absolute position.
        card.transform.DOMoveX(xMove, card.MidTurnLength * 2).SetRelative();
        _sfxManager.Play(SFX.gameBoardSlideIn);
    }

    private static void MoveCardToFinalDestination(int lootID, StarChestCard card)
    {
        // Scaling by 0 makes draggingGap zero, so every card settles at the same offset: 0.2 up
        // and 2.6 left of where the slide left it.
        Vector2 draggingGap = new Vector2(0.5f, -0.5f)*0.0f;
        card.transform.DOMove(card.transform.position + (Vector3.up * 0.2f) + Vector3.left*2.6f + (Vector3)draggingGap*lootID,
            card.SettleLength);
    }

    private static void MakeFXGoBehindCard(int lootID, StarChestCard card)
    {
        Renderer cardSparkleRenderer = card.transform.Find("FX").GetChild(0).GetComponentInChildren<Renderer>();
        Renderer cardSparkleBGRenderer = cardSparkleRenderer.transform.GetChild(0).GetComponentInChildren<Renderer>();

        // Both FX renderers rise by lootID + 1, and the card's own Canvas sorts one above them.
        // Example: a sparkle at order 5 on the third card (lootID 2) goes to 8 and the canvas to
        // 9. Later cards' effects therefore draw above earlier ones but behind their own card.
        cardSparkleRenderer.sortingOrder += lootID + 1;
        cardSparkleBGRenderer.sortingOrder += lootID + 1;

        Canvas c = card.gameObject.AddComponent<Canvas>();
        c.overrideSorting = true;
        c.sortingLayerName = cardSparkleRenderer.sortingLayerName;
        c.sortingOrder = cardSparkleRenderer.sortingOrder + 1;
    }

    private StarChestCard SpawnCard(Loot[] loots, StarChestCard[] cards, int lootID)
    {
        // Placed at _cardParent's local origin and stored in cards, so later steps can destroy it
        // or point the tutorial at it.
        StarChestCard card = Instantiate(loots[lootID].GetCardPrefab(), _cardParent, false);
        card.transform.localPosition = Vector3.zero;
        cards[lootID] = card;
        return card;
    }
}
