/*
 * Drives the map's star-progress bar toward a chest. It animates newly earned stars flying from
 * the screen centre into the chest icon and swaps the buy/info button for an open button once the
 * bar is full. ExecuteStarAnimationIfNeeded consumes pending stars from StarInventory and runs
 * MakeStarsFly. Each star's arrival calls UpdateDisplay with a count one higher, so the bar fills
 * step by step. Only UpdateDisplay sets the bar fill, text, glow and button visibility.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using OBTETEC;

public class StarBarView : MonoBehaviour, IPointerClickHandler
{
	public GameObject StarPrefab;
	public Text ProgressText;
    public Image ProgressBar;
	public Image ChestImage;
	public Button OpenButton;
    public Button BuyButton;
    public GameObject GlowFX;

    [Inject] StarInventory _starInventory;
    [Inject] StarChestPopupView _popupView;
    [Inject] FXManager _fxManager;

    bool _hiddenButtons;
    public bool HiddenButtons
    {
        get { return _hiddenButtons; }
        set
        {
            _hiddenButtons = value;
            // Pending stars are subtracted so the bar shows the count from before the
            // not-yet-animated stars arrive.
            UpdateDisplay(_starInventory.GetCurrentStarsUnclamped() - _starInventory.GetPendingStars(), _starInventory.GetMaxStars());
        }
    }

    void Awake()
    {
        // Redraws whenever the inventory finishes loading stars.
        _starInventory.OnStarsLoaded += value =>
        {
            UpdateDisplay(value, _starInventory.GetMaxStars());
        };
    }

    void Start()
    {
        GameLoop.OnMapState += OnMapState;
        OpenButton.onClick.AddListener(() =>
        {
            // Opens the chest, then redraws with the new count before showing StarChestView with a
            // null skin.
            _starInventory.OpenChest();
            UpdateDisplay(_starInventory.GetCurrentStars(), _starInventory.GetMaxStars());

            StarChestSkin currentChestSkin = null;

            MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<StarChestView>().Open(currentChestSkin, true);
        });

        BuyButton.onClick.AddListener(OpenInfoMenu);
    }

    void OnMapState()
    {
        // Animates on returning to the map only when the inventory reports a new high score on a
        // level.
        if (_starInventory.HasNewHighScoreOnLevel())
        {
            ExecuteStarAnimationIfNeeded(true);
        }
    }


    void Update()
    {
        // Tab adds a full bar's worth of stars and plays the animation.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            _starInventory.AddStar(_starInventory.GetMaxStars());
            ExecuteStarAnimationIfNeeded(true);
        }
    }

    public Coroutine ExecuteStarAnimationIfNeeded(bool waitUntilMenusAreClosed = true)
    {
        // Reads and consumes the pending stars; zero means there is nothing to fly, so null is
        // returned.
        int newlyAddedStars = _starInventory.ConsumePendingStars();

        if (newlyAddedStars > 0)
        {
            // This is the count shown before flight: 7 current with 3 new starts at 4, and
            // arrivals then display 5, 6 and 7.
            var previousNumber = _starInventory.GetCurrentStarsUnclamped() - newlyAddedStars;
            return StartCoroutine(MakeStarsFly(previousNumber, newlyAddedStars, _starInventory.GetMaxStars(), waitUntilMenusAreClosed));
        }
        else
        {
            return null;
        }
    }

    IEnumerator MakeStarsFly(int previousNumber, int number, int maxNumber, bool waitUntilMenusAreClosed)
    {
        if (waitUntilMenusAreClosed)
        {
            // Holds the animation while any menu is open.
            yield return new WaitWhile(() => { return MonoBehaviourSingleton<MenuManager>.Instance.IsMenuOpen(); });
        }

        float halfAngle = 70;

        // The launch point is the viewport centre, 5 units in front of the main camera.
        var startPos = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 5));

        List<GameObject> _stars = new List<GameObject>();

        for (int i = 0; i < number; i++)
        {
            var instance = Instantiate(StarPrefab);

            instance.transform.SetParent(transform.parent, false);

            float startScale = instance.transform.localScale.x;

            instance.transform.localScale = Vector3.zero;
            instance.transform.position = startPos;
            instance.transform.SetAsLastSibling();

            _stars.Add(instance);

            // Spreads stars evenly across -70 to +70 degrees; with 3 stars, ratios of 0, 0.5 and 1
            // give angles of -70, 0 and 70.
            float ratio = (i / (float)(number - 1));

            // for some reason when calculating the ratio, when number is 1 it will result in NaN, since fractions by zero are undefinite
            if(number == 1)
            {
                ratio = 0.5f;
            }

            float angle = Mathf.LerpAngle(-halfAngle, halfAngle, ratio);
            var dir = Quaternion.AngleAxis(angle, -Vector3.forward) * (Vector3.up * 1.3f);

            Debug.DrawRay(startPos, dir, Color.blue, 10f);

            // Tilts each star by a quarter of its fan angle.
            instance.transform.up = Quaternion.AngleAxis(angle * 0.25f, -Vector3.forward) * instance.transform.up;

            // Middle stars grow most: a ratio of 0.5 adds 0.5 to the scale, and the end stars add
            // nothing.
            instance.transform.DOScale(startScale + (1 - Mathf.Abs(0.5f - ratio) * 2) * 0.5f, 0.2f);
            // SetRelative makes dir an offset from the start position. Stars pop out one every 0.3
            // seconds.
            instance.transform.DOMove(dir, 0.3f).SetRelative().SetEase(Ease.OutBack);

            yield return new WaitForSeconds(0.3f);
        }

        for (int i = 0; i < _stars.Count; i++)
        {
            int numberToDisplay = previousNumber + (i + 1);
            // Delays of 0.3, 0.6, 0.9 seconds stagger the arrivals. Only the last coroutine is
            // awaited, so the caller resumes when the final star lands.
            var coroutine = StartCoroutine(MakeSingleStarFly((i + 1) * 0.3f, _stars[i], () =>
            {
                UpdateDisplay(numberToDisplay, maxNumber);
            }));

            if (i == _stars.Count - 1) yield return coroutine;
        }
    }

    IEnumerator MakeSingleStarFly(float delay, GameObject instance, Action callback)
    {
        yield return new WaitForSeconds(delay);

        // The first child is activated for the flight and detached before the star is destroyed,
        // so it outlives the star.
        instance.transform.GetChild(0).gameObject.SetActive(true);

        var tween = instance.transform.DOMove(ChestImage.transform.position, 0.5f).SetEase(Ease.InBack);
        instance.transform.DOScale(instance.transform.localScale.x * 0.5f, 0.5f);

        yield return tween.WaitForCompletion();

        // Finishing the running chest tween first stops punches from stacking.
        ChestImage.transform.DOComplete();

        _fxManager.Play(FX.CollectStarChestStar, ChestImage.transform.position);

        // Skips the punch once the open button shows, leaving the enlarged full-chest scale alone.
        if (!OpenButton.gameObject.activeInHierarchy)
        {
            ChestImage.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10).OnComplete(() =>
            {
                ChestImage.transform.localScale = Vector3.one;
            });
        }

        instance.transform.GetChild(0).SetParent(null);
        Destroy(instance);

        callback();
    }

	void UpdateDisplay(int numberToDisplay, int maxNumber)
	{
        // Clamping makes overflow show as full; for example, 12 of 10 displays "10/10" with fill
        // 1.0.
        numberToDisplay = Mathf.Clamp(numberToDisplay, 0, maxNumber);
        ProgressBar.DOFillAmount(numberToDisplay / (float)maxNumber, 0.1f);
        ProgressText.text = numberToDisplay + "/" + (maxNumber);

        bool isFull = numberToDisplay >= maxNumber;

        // The reveal runs only on the change to full, because the open button is not yet active
        // then. The other branch undoes scale and glow when the bar drops below full.
        if (isFull && !OpenButton.gameObject.activeInHierarchy)
        {
            OpenButton.transform.localScale = Vector3.zero;
            OpenButton.transform.DOScale(1, 0.2f);
            ChestImage.transform.DOComplete();
            ChestImage.transform.DOScale(1.5f, 0.2f);
            GlowFX.SetActive(true);
        }
        else if (!isFull && OpenButton.gameObject.activeInHierarchy)
        {
            ChestImage.transform.localScale = Vector3.one;
            GlowFX.SetActive(false);
        }

        BuyButton.gameObject.SetActive(!_hiddenButtons && !isFull);
        // HiddenButtons hides both buttons whatever the fill.
        OpenButton.gameObject.SetActive(_hiddenButtons ? false : isFull);
        ProgressText.enabled = !isFull;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OpenInfoMenu();
    }

    private void OpenInfoMenu()
    {
        // The info popup opens only when the star count is not exactly at max.
        if (_starInventory.GetCurrentStars() != _starInventory.GetMaxStars())
        {
            _popupView.Stack();
        }
    }
}
