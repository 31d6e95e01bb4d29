using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenject;

/// <summary>
/// Journey map menu: sizes the scroll content for every world, but keeps only a small pool of
/// JourneyWorld instances and reassigns them to world indices as the player scrolls.
/// </summary>
public class JourneyMenu : Menu
{
    [Inject]
    private World i_world;

    [Header("Content Size Adjustment")]
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private RectTransform bottomStripe;

    [Header("World Spawning")]
    [SerializeField]
    private RectTransform worldsRoot;
    [SerializeField]
    private JourneyWorld rightWorldPrefab;
    [SerializeField]
    private JourneyWorld leftWorldPrefab;
    [SerializeField]
    private Sprite filledStar;

    [Header("Progression Fill")]
    [SerializeField]
    private RectTransform progressionFillBackground;
    [SerializeField]
    private RectTransform progressionFill;
    [SerializeField]
    private RectTransform cellProgressOnMapPrefab;
    [SerializeField]
    private RectTransform friendsProgressRoot;

    [Header("Stripes")]
    [SerializeField]
    private RectTransform stripesRoot;
    [SerializeField]
    private JourneyStripe darkStripePrefab;
    [SerializeField]
    private JourneyStripe whiteStripePrefab;

    [Header("Road")]
    [SerializeField]
    private RectTransform roadRoot;
    [SerializeField]
    private RectTransform roadPrefab;

    [HideInInspector]
    [SerializeField]
    private string[] worldsSpritesNames;

    [Header("TweenDelay")]
    [SerializeField]
    private float tweenDelay = 0.5f;

    [Header("Resources paths")]
    [SerializeField]
    private string resourcesWorldsPath = "Streaming/Journey/";
    [SerializeField]
    private string worldsListResPath = "Streaming/Journey/worldsToLoad";
    
    [Header("Other scene references")]
    [SerializeField]
    private RectTransform scrollableArea;
    [SerializeField]
    private RectTransform bottomReference;
    [SerializeField]
    private RectTransform comingSoonText;

    //Streamed world specific variables
    private float footerHeight;
	/// <summary>
	/// Height of the ScrollRect viewport, read once in Awake; the streaming math assumes it does
	/// not change afterwards.
	/// </summary>
	private float scrollableHeight;
	private float contentHeight;
	/// <summary>
	/// Scrollable travel (content minus viewport); normalized scroll position 1 maps to this many
	/// units above the bottom.
	/// </summary>
	private float heightDifference;
	private bool lastSwipeUp;
	private int lowestWorld;
	private float leftWorldHeight;
	private float rightWorldHeight;
    /// <summary>
    /// Extra worlds kept loaded beyond each edge of the visible band so fast swipes do not expose
    /// empty slots.
    /// </summary>
    private int topOrBottomToPreload = 2; //no. of world of the hidden part above and below the live part of the scroll exposed when scrolling fast

	/// <summary>
	/// Size of the world pool; capped at the total world count so small maps instantiate every
	/// world once.
	/// </summary>
	private int preloadedWorldsNumber;
	private int visibleWorldsNumber;

	/// <summary>
	/// Specific to the streamed worlds
	/// </summary>
    private int LowestWorld
    {
        get
        {
            return lowestWorld;
        }
        set
        {
            // Only a real change of the lowest visible world triggers reassignment and a haptic
            // tick, so per-frame scroll events stay cheap.
            if (lowestWorld != value)
            {
                // Called before the field is updated, because ApplyNewVisibility needs the
                // previous value to know the scroll direction.
                ApplyNewVisibility(value, lowestWorld);
                lowestWorld = value;

                TapticPlugin.TapticManager.Selection();
            }
        }
    }
    [HideInInspector]
    [SerializeField]
    private ScrollRect scrollRect;
	/// <summary>
	/// Pool slots in pairs: even slot holds an even world index, the next slot the following odd
	/// one; -1 means free.
	/// </summary>
	private JourneyWorldStreamContainer[] worlds_Stream;
	private List<string> worldsFullNames;
    private List<GameObject> friendsInstances = new List<GameObject>();

	protected override void Awake()
	{
		base.Awake();
		scrollableHeight = scrollableArea.sizeDelta.y;
		footerHeight = bottomReference.sizeDelta.y;
		SetUp_Streamed();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Friend cells are rebuilt on every open and destroyed in OnDisable, so avatars do not
        // pile up across openings.
        StartCoroutine(SetFriendsProgression());
    }

    protected override void OnDisable()
    {
        UnloadFriendsPictures();
        base.OnDisable();
    }

    /// <summary>
    /// Populate and set the scroll area
    /// </summary>
    private void SetUp_Streamed()
    {
        scrollRect = scrollableArea.GetComponent<ScrollRect>();

        //--------------------------------
        //THE FOLLOWING IS NEEDED IN DEVICE FOR THE STREAMING 
        //TO WORK AS INTENDED (NAMING)
        //--------------------------------
    	
        //load the local resource textfile containing the worlds name with places
        TextAsset worldsListTextfile = Resources.Load<TextAsset>(worldsListResPath);
        //get the single pair strings worlds name / place
        string[] worldsSet = worldsListTextfile.text.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);

        //populate the List with this set
        worldsFullNames = new List<string>(worldsSet);
        //sort the list afterwars, as sprites are stored not car
        worldsFullNames.Sort(delegate (string s1, string s2) {
            // Each line must be "number_spriteName"; int.Parse throws on any other line, including
            // a trailing empty line in the text file.
            return int.Parse(s1.Split('_')[0]).CompareTo(int.Parse(s2.Split('_')[0]));
        });
    	
        //calculate parameters for the streamed scroll
    	//note that the number of chunks retrieved from the world is
        //not a reliable source, because of new chunks addition
        //real time.

        leftWorldHeight = leftWorldPrefab.GetComponent<RectTransform>().sizeDelta.y; //106.66667
        rightWorldHeight = rightWorldPrefab.GetComponent<RectTransform>().sizeDelta.y;//53.33333

        // True when the world count is odd, so the number of left/right rows differs by one and
        // the height formula changes.
        bool isWorldCountOdd = (worldsFullNames.Count+1) % 2 == 0;

        // Even case example: 7 worlds with heights 106.67 and 53.33 gives footer + 160 * 8 * 0.5 =
        // footer + 640.
        contentHeight = bottomReference.sizeDelta.y +
            (isWorldCountOdd ? //see creation loop on why the ternary operator
            ((rightWorldHeight+leftWorldHeight) * (worldsFullNames.Count + 1) * 0.5f) :
            (rightWorldHeight * worldsFullNames.Count * 0.5f + leftWorldHeight * (worldsFullNames.Count * 0.5f + 1f)));
        //setting content height
        content.sizeDelta = new Vector2(worldsRoot.sizeDelta.x, contentHeight);
        heightDifference = contentHeight - scrollableHeight;

		// Worlds per viewport plus one for partial rows, using the average of left and right world
		// heights as the row step.
		visibleWorldsNumber = 1 + (int)Mathf.Floor(scrollableHeight / ((leftWorldHeight + rightWorldHeight)*0.5f));
		// Rounded up to an even count so the pool can always be filled in even/odd pairs.
		preloadedWorldsNumber = 2 * topOrBottomToPreload + visibleWorldsNumber + (visibleWorldsNumber % 2 == 0 ? 0 : 1);
		preloadedWorldsNumber = preloadedWorldsNumber >= worldsFullNames.Count ? worldsFullNames.Count - worldsFullNames.Count % 2 : preloadedWorldsNumber;
        worlds_Stream = new JourneyWorldStreamContainer[preloadedWorldsNumber];

        //initializing the array containig the sprites names,
        //to avoid using the stupid new System.Collections.Generics.List from which
        //working with Lists must be avoided whenever possible
        worldsSpritesNames = new string[worldsFullNames.Count];

        // Built from the top world down, so stripes and roads added as siblings end in
        // top-to-bottom order for the layout.
        for (int worldIndex = worldsFullNames.Count - 1; worldIndex >= 0; worldIndex--)
        {
            //creation loop

            bool isAWorldRightAligned = worldIndex % 2 == 0; //last created world is right aligned by default (no 100% checked)

            //name splitting for sprite and human readable separation
            string[] namePieces = worldsFullNames[worldIndex].Split('_');
            string spriteName = namePieces[1];//one it was the whole name
            worldsSpritesNames[worldIndex] = spriteName;

            // Only the lowest indices get an instance here; higher worlds are shown later by
            // reusing these pool slots.
            if (worldIndex < preloadedWorldsNumber)
            {
                // Instantiate the prefab to put it into the scroll
                JourneyWorld world = Instantiate(isAWorldRightAligned ? rightWorldPrefab : leftWorldPrefab);
                //Sets parenting relation to the view content and resetting transformations
                world.transform.SetParent(worldsRoot, false);

                SetWorldUp(world, worldIndex, spriteName);
				worlds_Stream[worldIndex] = new JourneyWorldStreamContainer { journeyWorld = world, associatedTo = worldIndex };
			}

            //last created JourneyWorld
            if (worldIndex == worldsFullNames.Count - 1)
            {
                JourneyStripe darkStripeGO = Instantiate(isAWorldRightAligned ? whiteStripePrefab : darkStripePrefab);
                darkStripeGO.transform.SetParent(stripesRoot, false);
                darkStripeGO.GetComponentInChildren<Text>().gameObject.SetActive(false);

                JourneyStripe whiteStripeGO = Instantiate(isAWorldRightAligned ? darkStripePrefab : whiteStripePrefab);
                whiteStripeGO.transform.SetParent(stripesRoot, false);
                whiteStripeGO.GetComponentInChildren<Text>().gameObject.SetActive(false);

                darkStripeGO.transform.SetAsFirstSibling();

                Vector2 comingSoonTextPos = comingSoonText.localPosition;
                comingSoonText.localPosition =
                    new Vector2(comingSoonTextPos.x, comingSoonText.parent.GetComponent<RectTransform>().sizeDelta.y - comingSoonText.sizeDelta.y * 0.25f);
            }

            //creation of stripes and roads
            {
                JourneyStripe stripe = Instantiate(isAWorldRightAligned ? whiteStripePrefab : darkStripePrefab);
                stripe.transform.SetParent(stripesRoot, false);

                // Stripe label is the cumulative level count through this world, i.e. the last
                // level number it contains.
                stripe.Populate(i_world.GetLevelOffset(worldIndex) + i_world.Chunks[worldIndex].LevelCount, 0.5f * roadPrefab.sizeDelta.y);

                //road instancing
                if (isAWorldRightAligned)
                {
                    RectTransform road = Instantiate(roadPrefab);
                    road.transform.SetParent(roadRoot, false);
                }

                friendsProgressRoot.sizeDelta = new Vector2(friendsProgressRoot.sizeDelta.x, roadRoot.sizeDelta.y);

            }
        }

        try
        {
            // Worlds are positioned by hand in SetWorldUp, so the layout group and fitter must be
            // off; missing components are ignored.
            worldsRoot.GetComponent<VerticalLayoutGroup>().enabled = false;
            worldsRoot.GetComponent<ContentSizeFitter>().enabled = false;
        }
        catch { }

        // Even world count leaves the last pair without a road, so one more segment is added; an
        // odd count gets an extra right-aligned world for the top index instead.
        if (worldsFullNames.Count % 2 == 0)
        {
            RectTransform road = Instantiate(roadPrefab);
            road.transform.SetParent(roadRoot, false);
        }
        else
        {
            JourneyWorld world = Instantiate(rightWorldPrefab);
            world.transform.SetParent(worldsRoot, false);
            SetWorldUp(world, worldsFullNames.Count - 1, worldsSpritesNames[worldsFullNames.Count-1]);
        }

        progressionFillBackground.anchoredPosition = roadRoot.anchoredPosition;
        // Half a road height per world plus one, matching the road segments added above.
        progressionFillBackground.sizeDelta = new Vector2(progressionFillBackground.sizeDelta.x, (worldsFullNames.Count + 1) * 0.5f * roadPrefab.sizeDelta.y);
    }

	/// <summary>
    /// Create / Setup the current player JourneyWorld
	/// </summary>
	/// <param name="_world"></param>
	/// <param name="_worldIndex"></param>
	/// <param name="_name"></param>
    private void SetWorldUp(JourneyWorld _world, int _worldIndex, string _name)
    {
		bool isAWorldRightAligned = _worldIndex % 2 == 0;
		Vector2 scrollContentCenter = worldsRoot.GetComponent<RectTransform>().localPosition;

		//Positioning
		_world.GetComponent<RectTransform>().localPosition =
			new Vector2(scrollContentCenter.x, bottomReference.sizeDelta.y + ((0.5f) * roadPrefab.sizeDelta.y) * _worldIndex);

		//initializing
		_world.Init(_worldIndex, _name, resourcesWorldsPath + worldsFullNames[_worldIndex], (isAWorldRightAligned ? rightWorldPrefab : leftWorldPrefab).GetComponent<RectTransform>().sizeDelta.y);
		_world.LoadSprite();

		//setting stars
		int offset = i_world.GetLevelOffset(_worldIndex);
		int levelCount = i_world.Chunks[_worldIndex].LevelCount;
		int wonStars = 0;
		for (int level = 1; level <= levelCount; level++)
		{
			// Negative star values are counted as zero.
			wonStars += Mathf.Max(0, GameData.GetStars(offset + level));
		}
		_world.SetStars(wonStars, levelCount * 3, filledStar, tweenDelay);
	}

    /// <summary>
    /// Updates the lowest visible world from the scroll position
    /// </summary>
    /// <param name="_ratios"></param>
    public void OnScroll_Streamed(Vector2 _ratios)
    {
        // The passed ratios are ignored; the ScrollRect's own position is read instead.
        float verticalRatio = scrollRect.normalizedPosition.y;
        
        //when at the top, there is a height difference from the scroll content
        //and the scroll area, we calculate that difference and work on it
        float currentScrollHeight = verticalRatio * heightDifference;

        float averageWorldHeight = (leftWorldHeight + rightWorldHeight) * 0.5f;

        //assets the inputs is smaller than scroll height
        if (currentScrollHeight >= 0f && currentScrollHeight <= heightDifference)
        {
            float worldBottom = footerHeight;
            for (int worldIndex = 0; worldIndex < worldsFullNames.Count; worldIndex++)
            {
                if (currentScrollHeight >= worldBottom && currentScrollHeight <= worldBottom + averageWorldHeight)
                {                	
                    LowestWorld = worldIndex;
                    break;
                }

                worldBottom += averageWorldHeight;
            }
        }
    }

	private void ApplyNewVisibility(int _lowestWorld, int _prevLowestWorld)
    {
    	// Bottom and top of the visible band, with the visible count rounded up to even as in the
    	// pool size.
    	int[] highestLowestWorldsForStreamCheck = 
    		new int[2] { _lowestWorld, _lowestWorld + (visibleWorldsNumber % 2 != 0 ? visibleWorldsNumber + 1 : visibleWorldsNumber) };

		//indicating whether the player scrolls down, up or stays still
        int sign = _lowestWorld - _prevLowestWorld;
        int evenWorldCount = worldsSpritesNames.Length % 2 != 0 ? worldsSpritesNames.Length - 1 : worldsSpritesNames.Length;

        // Reassignment runs only when the new lowest world is even, so pairs move together; odd
        // lowest values change nothing.
        if (_lowestWorld % 2 == 0)
        {
            if (sign > 0)
            {
				//checking for out of view reference eliminations
                for (int viewContentIndex = 0; viewContentIndex < worlds_Stream.Length; viewContentIndex += 2)
                {
                    // Scrolling up: pairs more than topOrBottomToPreload below the band are freed.
                    if (highestLowestWorldsForStreamCheck[0] - topOrBottomToPreload > worlds_Stream[viewContentIndex].associatedTo)
                    {
                        worlds_Stream[viewContentIndex].associatedTo = -1;
                        worlds_Stream[viewContentIndex + 1].associatedTo = -1;
                    }
                }

                //calculate highest value atm
                int highestMapRefValue = 0;

                for (int viewContentIndex = 0; viewContentIndex < worlds_Stream.Length; viewContentIndex += 2)
                {
                	if (worlds_Stream[viewContentIndex].associatedTo != -1)
		            {
		                highestMapRefValue = highestMapRefValue <= worlds_Stream[viewContentIndex].associatedTo ? worlds_Stream[viewContentIndex].associatedTo : highestMapRefValue;
		            }                
                }

                // Freed pairs are refilled with the next pairs above the highest one still
                // assigned.
                for (int worldIndex = highestMapRefValue + 2; worldIndex <= evenWorldCount; worldIndex += 2)
                {
                    for (int viewContentIndex = 0; viewContentIndex < worlds_Stream.Length; viewContentIndex += 2)
                    {
                        if (worlds_Stream[viewContentIndex].associatedTo == -1 && worlds_Stream[viewContentIndex + 1].associatedTo == -1)
                        {                            	
                            if(worldIndex <= evenWorldCount - 2)
                            {
	                            worlds_Stream[viewContentIndex].associatedTo = worldIndex;
	                            worlds_Stream[viewContentIndex + 1].associatedTo = worldIndex + 1;

	                            SetWorldUp(worlds_Stream[viewContentIndex].journeyWorld, worldIndex, worldsSpritesNames[worldIndex]);
	                            SetWorldUp(worlds_Stream[viewContentIndex + 1].journeyWorld, worldIndex + 1, worldsSpritesNames[worldIndex+1]);
                        	}
	                        break;
                        }
	                }
				}
            }
            else if (sign < 0)
            {
                //Checking for out of view reference elimination
                for (int viewContentIndex = 0; viewContentIndex < worlds_Stream.Length; viewContentIndex += 2)
                {
                    // Scrolling down: pairs at or above the band top plus margin are freed and
                    // refilled below the lowest assigned pair.
                    if (worlds_Stream[viewContentIndex].associatedTo >= highestLowestWorldsForStreamCheck[1]  + topOrBottomToPreload)
                    {
                        worlds_Stream[viewContentIndex].associatedTo = -1;
                        worlds_Stream[viewContentIndex + 1].associatedTo = -1;
                    }
                }

                //calculate lowest value atm
                int lowestAssignedWorld = (worldsSpritesNames.Length & 1) != 0 ? worldsSpritesNames.Length - 1 : worldsSpritesNames.Length;

                for (int viewContentIndex = 0; viewContentIndex < worlds_Stream.Length; viewContentIndex += 2)
                {
                	if (worlds_Stream[viewContentIndex].associatedTo != -1)
			        {
		                lowestAssignedWorld = lowestAssignedWorld >= worlds_Stream[viewContentIndex].associatedTo ? worlds_Stream[viewContentIndex].associatedTo : lowestAssignedWorld;
		            }
                }

                for (int worldIndex = lowestAssignedWorld - 2; worldIndex >= 0; worldIndex -= 2)
                {
                    for (int viewContentIndex = 0; viewContentIndex < worlds_Stream.Length; viewContentIndex += 2)
                    {
                        if (worlds_Stream[viewContentIndex].associatedTo == -1 && worlds_Stream[viewContentIndex + 1].associatedTo == -1)
                        {
                            worlds_Stream[viewContentIndex].associatedTo = worldIndex;
                            worlds_Stream[viewContentIndex + 1].associatedTo = worldIndex + 1;

                            SetWorldUp(worlds_Stream[viewContentIndex].journeyWorld, worldIndex, worldsSpritesNames[worldIndex]);
                            SetWorldUp(worlds_Stream[viewContentIndex + 1].journeyWorld, worldIndex + 1, worldsSpritesNames[worldIndex+1]);

                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates the progression of all play's friend and the current logged player
    /// </summary>
    private IEnumerator SetFriendsProgression()
    {
        yield return new WaitForEndOfFrame();
        
        UnloadFriendsPictures();
        float yCoordinate = 0;

        // Friends Cells
        if (FacebookManager.Friends.Count > 0)
        {
            // Friends are sorted by level and split into groups sharing the same last unlocked
            // level, so each group is drawn as one row of cells.
            List<FriendData> friendsOrderedByLevel = FacebookManager.Friends.OrderBy(f => f.lastUnlockedLevel).ToList();

            // Start below any real level so the first friend always opens a group.
            int previousLevel = -100;
            List<int> setsStartingIndexes = new List<int>();

            for (int i = 0; i < friendsOrderedByLevel.Count; i++)
            {
                if (previousLevel < friendsOrderedByLevel[i].lastUnlockedLevel)
                    setsStartingIndexes.Add(i);

                previousLevel = friendsOrderedByLevel[i].lastUnlockedLevel;
            }

            List<List<FriendData>> friendsSets = new List<List<FriendData>>();

            for (int i = 0; i < setsStartingIndexes.Count; i++)
            {
                List<FriendData> set = new List<FriendData>();
                // The last group runs to the end of the list; the others stop at the next group's
                // start index.
                for (int z = setsStartingIndexes[i]; i == setsStartingIndexes.Count - 1 ? z < friendsOrderedByLevel.Count : z < setsStartingIndexes[i + 1]; z++)
                    set.Add(friendsOrderedByLevel[z]);

                friendsSets.Add(set);
            }

            foreach (List<FriendData> set in friendsSets)
                SetFriendsProgressionOnMap(set);

            yCoordinate = GetYFromLevel(FacebookManager.Instance.GetCurrentUserAsFriend().lastUnlockedLevel - 1);
        }
        else
            SetFriendsProgressionOnMap();

        //////////
        //Player
        yCoordinate = GetYFromLevel(GameData.GetLastUnlockedLevelUnclamped() - 1);

        progressionFill.sizeDelta = new Vector2(progressionFill.sizeDelta.x, yCoordinate);
        FastScrollTo(yCoordinate);
    }

    private void UnloadFriendsPictures()
    {
        foreach (GameObject go in friendsInstances)
            Destroy(go);

        friendsInstances.Clear();
    }

    private void SetFriendsProgressionOnMap(List<FriendData> _friendsSet = null)
    {
        //////////
        //Friends
        int levelIndex;
        float fillBarHeight;
        if (_friendsSet == null || _friendsSet.Count == 0)
            levelIndex = GameData.GetLastUnlockedLevelUnclamped() - 1;
        else
            levelIndex = _friendsSet[0].lastUnlockedLevel - 1;

        // friend on map refers to a cell on the map representing the progress
        //(border and profile picture as with a square)

        // calculate the height from the bottom of the fill and the cell's center
        fillBarHeight = GetYFromLevel(levelIndex);

        // calculate the current horizontal position to we can center the cell
        float xForHeight = GetXFromHeight(fillBarHeight);


        if (_friendsSet != null && _friendsSet.Count > 0)
        {
            // Case of more than 1 friend
            // create the line representing the progress and store it into a variable
            float cellWidth = 30f;
            // Cells are 30 units wide and centred on the road, e.g. 3 friends span 90 units
            // starting 45 left of the road.
            float width = cellWidth * _friendsSet.Count;
            float xCoordinate = xForHeight - width * 0.5f;


            // set the progress line onto the map for each friend
            for (int i = 0; i < _friendsSet.Count; i++)
            {
                RectTransform friendOnMap = Instantiate(cellProgressOnMapPrefab);
                friendOnMap.SetParent(friendsProgressRoot, false);

                //the player progress way needs to cover the invisble level
                if (_friendsSet[i].FacebookID == FacebookManager.Instance.GetCurrentUserAsFriend().FacebookID)
                {
                    fillBarHeight = GetYFromLevel(GameData.GetLastUnlockedLevelUnclamped() - 1);
                    xCoordinate = GetXFromHeight(fillBarHeight);

                }

                friendOnMap.localPosition = new Vector2(xCoordinate, fillBarHeight);

                friendsInstances.Add(friendOnMap.gameObject);

                xCoordinate += cellWidth;
                LoadFriendAvatar(friendOnMap, _friendsSet[i]);
            }
        }
        else
        {
            // Create an instance of the cell progress on map
            RectTransform friendOnMap = Instantiate(cellProgressOnMapPrefab);
            friendOnMap.SetParent(friendsProgressRoot, false);
            friendOnMap.localPosition = new Vector2(xForHeight, fillBarHeight);

            friendsInstances.Add(friendOnMap.gameObject);
        }
    }

    /// <summary>
    /// scroll Y calculation from level
    /// </summary>
    /// <param name="_level"></param>
    /// <returns></returns>
    private float GetYFromLevel(int _level)
    {
        float yCoordinate = 0;
        int levels = 0;

        // this part of the code figure out where to place the friend
        // cell on the progress bar
        float height = 0;
        for (int i = 0; i < i_world.ChunkCount; i++)
        {
            // Finds the world whose level range holds the level and interpolates within its
            // half-road span; example: level 5 of 10 in world 2 gives 0.25 + 1.0 road heights.
            if (_level >= levels && (_level <= levels + i_world.Chunks[i].LevelCount || (i == i_world.ChunkCount - 1 && _level <= levels + i_world.Chunks[i].LevelCount)))
            {
                levels = _level - levels;
                height = ((float)levels / (float)i_world.Chunks[i].LevelCount) * roadPrefab.sizeDelta.y * 0.5f;
                yCoordinate = height + roadPrefab.sizeDelta.y * 0.5f * i;
                break;
            }

            levels += i_world.Chunks[i].LevelCount;
        }

        return yCoordinate;
    }

    /// <summary>
    /// Horizontal scroll value based on vertical Y
    /// </summary>
    /// <param name="_height"></param>
    /// <returns></returns>
    private float GetXFromHeight(float _height)
    {
        // The road is drawn as a sine wave, one full period per road segment height, phase-shifted
        // by PI.
        float xForHeight = Mathf.Sin((_height * 2 * Mathf.PI) / roadPrefab.sizeDelta.y + Mathf.PI) * roadPrefab.sizeDelta.x * 0.5f;

        // Near the wave's peaks the sine offset is replaced with a narrower curve so cells stay on
        // the road's visible bend.
        if (Mathf.Abs(xForHeight) > roadPrefab.sizeDelta.x * 0.25f)
            xForHeight = 0.23f * roadPrefab.sizeDelta.y * Mathf.Cos((Mathf.PI * 0.5f) - Mathf.Asin(Mathf.Sin((_height * 2 * Mathf.PI) / roadPrefab.sizeDelta.y + Mathf.PI)));

        return xForHeight;
    }

    /// <summary>
    /// Friend protrait load / cell
    /// </summary>
    /// <param name="_friend"></param>
    private void LoadFriendAvatar(RectTransform _friendPicture, FriendData _friend)
    {
        if (_friend.picture != null)
            _friendPicture.transform.GetChild(0).GetComponent<Image>().sprite = _friend.picture;
    }

    /// <summary>
    /// Scrolls the menu to the target height
    /// </summary>
    /// <param name="_height"></param>
	private void FastScrollTo(float _height)
    {
        float scrollHeight = contentHeight - scrollableHeight;
        float bar = _height / scrollHeight;
        float visibleTopPart = (scrollableHeight - footerHeight * 0.6f) / scrollHeight;

        // Prevent scrolling if cell is already on screen
        if (bar > scrollRect.verticalNormalizedPosition && bar < visibleTopPart + scrollRect.verticalNormalizedPosition)
            return;

        //first we scroll to the target height
        float normalized = bar - scrollableHeight * 0.5f / scrollHeight;
        normalized = normalized > 1f ? 0.999f : normalized;
        normalized = normalized < 0f ? 0.001f : normalized;

        scrollRect.verticalNormalizedPosition = normalized;

        //secondly we want to get the bottom of the view to be above the height
        //at most by 3/5 of the height while still not exceeding the screen height

        //now the normalized value got directly into t.localPosition coordinates
        float averageWorldHeight = (leftWorldHeight + rightWorldHeight) * 0.5f;
        // Height spanned by the whole pool, centred on the target, to decide which worlds to load.
        float difference = averageWorldHeight * preloadedWorldsNumber;

        float lowerbound = _height - difference * 0.5f;
        float upperbound = _height + difference * 0.5f;

        int endWorld = 0;
        int startWorld = worldsFullNames.Count - 1;

        //in the level is close the top of the scrollable area
        if (upperbound > contentHeight)
        {
            startWorld = worldsFullNames.Count - 1 - preloadedWorldsNumber;
        }
        //if the level is close to the bottom
        else if (lowerbound < bottomStripe.sizeDelta.y)
        {
            startWorld = 0; //to be better checked out the reason as for why it's not first
        }
        //middle of the map
        else
        {
            float worldBottom = bottomStripe.sizeDelta.y;

            for (int worldIndex = 0; worldIndex < worldsFullNames.Count; worldIndex++)
            {
                if (lowerbound > worldBottom && lowerbound < worldBottom + averageWorldHeight)
                {
                    startWorld = worldIndex;
                    break;
                }

                worldBottom += averageWorldHeight;
            }
        }

        //refactore to avoid having any duplicate world
        if (startWorld % 2 == 1)
            startWorld++;
        startWorld = Mathf.Max(0, Mathf.Min(startWorld, (worldsFullNames.Count - preloadedWorldsNumber) & ~1));

        endWorld = startWorld + preloadedWorldsNumber;

		// Loads worlds startWorld to startWorld + pool size - 1 into slots 0 onward.
		for (int worldIndex = startWorld, viewIndex = 0; worldIndex < endWorld; worldIndex++, viewIndex++)
		{
			worlds_Stream[viewIndex].associatedTo = worldIndex;
			SetWorldUp(worlds_Stream[viewIndex].journeyWorld, worldIndex, worldsSpritesNames[worldIndex]);
		}
    }
}
