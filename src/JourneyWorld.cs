/*
 * Controls one world tile in the journey menu. Init stores the index, name, sprite path and body
 * height, releases any sprite already loaded and hides the image. LoadSprite then loads the sprite
 * from Resources, and isImageLoaded makes further calls do nothing until UnloadSprite clears it.
 * This lets a pooled tile be reused for another world. SetStars shows either a completed badge or
 * a star count animated up from zero. Clicking the image makes the world map jump to the stored
 * index and closes the journey menu.
 */
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;
using DG.Tweening;


public class JourneyWorld : MonoBehaviour
{
	[SerializeField] private int worldIndex;
	[SerializeField] private Text worldName;
	[SerializeField] private Text starCount;
	[SerializeField] private Image star;
	[SerializeField] private Image worldImage;
	[SerializeField] private GameObject complete;
	[SerializeField] private Text completeStarCount;

	//new runtime stuff only solution for a memory friendy level display
	[SerializeField]
	private string spritePath;
	[SerializeField]
    private bool isImageLoaded;
    public float bodyHeight = 0; //used to anchor the position with JourneyMenu
	private Sprite emptyStar;

	#region Initializing population

	void Awake()
	{
		// The sprite assigned in the inspector is kept as the empty star, so SetStars can switch
		// back to it after a filled star was shown.
		emptyStar = star.sprite;
	}

	void Start()
	{
		worldImage.GetComponent<Button>().onClick.AddListener(HandleWorldImageClick);
	}

	public void Setup(string name, Sprite worldSprite)
	{
		gameObject.name = ScriptLocalization.Get(name);
		worldName.text = ScriptLocalization.Get(name);
		worldImage.sprite = worldSprite;
	}

	/// <summary>
	/// called on prefab initialisation
	/// </summary>
	/// <param name="index"> the index formerly stored in the name</param>
	/// <param name="name"> the world display name </param>
    public void Init(int index, string name, string worldSpritePath, float bodyHeight) {

        worldIndex = index;//set the index of this JourneyWorld

        gameObject.name = name;
        worldName.text = name; //may not be necessary
        // The tile may be reused for a different world, so the old sprite is released before the
        // new path replaces spritePath.
        UnloadSprite();

        spritePath = worldSpritePath; //deferr the loading to further calls
        this.bodyHeight = bodyHeight;

        worldImage.enabled = false;

    }

    #endregion

    #region Streaming
    private System.Collections.IEnumerator LoadSpriteAsync()
    {
        ResourceRequest spriteRequest = Resources.LoadAsync<Sprite>(spritePath);

        while (!spriteRequest.isDone)
        {
            yield return null;
        }

        worldImage.sprite = (spriteRequest.asset as Sprite);
        worldImage.enabled = true;

        isImageLoaded = true;
    }

    /// <summary>
    /// Synchronous version of sprite loading
    /// </summary>
    public void LoadSprite()
    {
        if (!isImageLoaded)
        {
            worldImage.sprite = Resources.Load<Sprite>(spritePath);
            worldImage.enabled = true;

            isImageLoaded = true;
        }
    }

    public void UnloadSprite()
    {
        if (isImageLoaded)
        {
            if (worldImage.sprite != null)
            {
                worldImage.enabled = false;

                isImageLoaded = false;

                Sprite spr = worldImage.sprite;
                worldImage.sprite = null;

                // Unloads the texture behind the sprite so the tile does not keep the previous
                // world's image in memory.
                Resources.UnloadAsset(spr.texture);
                spr = null;
            }
        }
    }
    #endregion
    #region Utility

    /// <summary>
    /// Set the world stars.
    /// </summary>
    public void SetStars(int starNumber, int maxStar, Sprite filledStar, float animationDelay)
    {
		complete.SetActive(false);
		// The tween getter reads the number before the slash, so this reset makes every animation
		// start from zero. For example, 5 of 9 stars counts from 0/9 up to 5/9 over one second,
		// after animationDelay.
		starCount.text = "0/" + maxStar; //reset the count before animating

        // A world with zero levels gives 0 == 0 here and shows the complete badge as 0/0.
        if (starNumber == maxStar)
        {
            star.gameObject.SetActive(false);
            starCount.gameObject.SetActive(false);
            complete.SetActive(true);
            completeStarCount.text = string.Format("{0}/{0}", maxStar);
        }
        else
        {
            star.gameObject.SetActive(true);
            starCount.gameObject.SetActive(true);
            complete.SetActive(false);
            if (starNumber > 0)
            {
                star.sprite = filledStar;
                DOTween.To(
					() => { return int.Parse(starCount.text.Split('/')[0]); },
					x => {
						starCount.text = x + "/" + maxStar;
					},
					starNumber,
					1f
				).SetDelay(animationDelay);
            }
            else
                star.sprite = emptyStar;
        }
    }

    private void HandleWorldImageClick()
    {
        WorldMap map = GameObject.FindObjectOfType<WorldMap>();

        if (map)
        {
            map.Jump(worldIndex);
            // The menu is closed only after a map is found and told to jump.
            MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<JourneyMenu>().OnCloseButtonOrOverlayClicked();
        }
        else
        {
            UnityEngine.Debug.LogWarning("FindObjectOfType<WorldMap>() returned null");
        }
    }

	#endregion
}
