using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Globalization;

/// <summary>
/// Friend cells are pooled: a fixed set of prefab instances is reused and refilled with different
/// friends as the list scrolls.
/// </summary>
public class InviteFriendsWindow : Menu // A window that displays the friends that can be invited. When the player selects friends and clicks on the "Invite" button, invitations are sent to them.
{
    [SerializeField]
    private GameObject InvitableFriendPrefab; // A reference to the friend prefab to instantiate the right number of friends in the scroll view

    public ScrollRect ScrollRect; // The background rect (scroll rect) of the window
    public RectTransform Viewport;
    public GameObject scrollContent;

    public Button ToggleAll;
    public GameObject CheckMark;

    public Text Title; // The title of the window
    public Text Text; // A subtext that will explain the purpose of the scroll view

    public Button Invite; // The button that will be clickable once at least one friend is selected to inivte

    private float cellHeight = 81.5f; // The height of the friend prefab
    private float cellHeightSpacing = 4.5f; // the height spacing between each cell
    private float cellInitialOffset = -50.75f; // This vale is the initial position of the first cell
    private float cellTotalHeight; // The total height (which is cellHeight + cellHeightSpacing)

    private float contentHeight; // The height of the whole content inside the scroll view
    private float viewPortHeight; // The height of the viewPort
    private float scrollHeightDifference; // the difference in height between the viewport and the content

    private int topOrBottomToPreload = 4; // This value represent how many cell should be pre-loaded when scrolling
    private InvitableItem[] InvitableGOContainer; // This array will contain the MAX number of cell needed to be display in addition to the diffence determined by "topOrBottomToPreload" * 2. This value is determined in part by the ViewPort height
    private int highestFriendToShow; // This value represent the friend that should be shown at the top of the screen, although it might not be visible right away since we pre-load a few cell above to make the stream smoother
    private int maxShownCells; // calculation of the maximum number of cells to show in the scroll view
    private int shownCells; // Since we avoid querying more data that the existing number of friends, this variable will hold how many cells will be created based on the invitableFriendsData number
    private bool isStreamingNecessary; // This variable is used when the number of cells to show for the view port + the pre-loaded cells is greater that the existing number of cells

    private bool allowedScroll;

    private InviteFriendsManager inviteMgrInstance;

    private List<string> selectedFriendsToken = new List<string>();
    private List<string> visualySelectedFriendsTokens = new List<string>();

    /// <summary>
    /// Only selectedFriendsToken is capped. The visual list has no cap, so after a select-all over
    /// more than 49 friends, cells can show as checked for tokens that will not be sent.
    /// </summary>
    private int facebookSpamLimit = 49; // Overshoot facebook limit: 50 frinds at the time can be invited.

    private int HighestFriendToShow
    {
        get
        {
            return highestFriendToShow;
        }

        set
        {
            // allowedScroll stays false until the first SetCellInfo call finishes, so scroll
            // events before any cell is filled are ignored.
            if(highestFriendToShow != value && allowedScroll)
            {
                // A jump of 10 or more rows refills every pooled cell around the new top row
                // instead of swapping them one by one.
                if(Mathf.Abs(value - highestFriendToShow) < 10) // Impossible to move faster than the farthest cell
                {
                    LoadUnloadCell(value, highestFriendToShow);
                    highestFriendToShow = value;
                }
                else
                {
                    RefillAllCells(value);
                    highestFriendToShow = value;
                }
            }
        }
    }

    private void RefillAllCells(int highestCellIndex)
    {
        if (!isStreamingNecessary)
            return;

        int firstIndex = Mathf.Clamp(highestCellIndex - topOrBottomToPreload, 0, inviteMgrInstance.invitableFriendsData.Count - InvitableGOContainer.Length);

        for (int i = 0; i < InvitableGOContainer.Length; i++)
        {
            int friendIndex = firstIndex + i;
            InvitableGOContainer[i].InvitableFriendIndex = friendIndex;
            InvitableGOContainer[i].cellContainer.GetComponent<FacebookFriendPrefab>().Reset();
            StartCoroutine(SetCellInfo(InvitableGOContainer[i], inviteMgrInstance.invitableFriendsData[friendIndex]));
            InvitableGOContainer[i].cellContainer.GetComponent<RectTransform>().localPosition = new Vector2(InvitableGOContainer[i].cellContainer.GetComponent<RectTransform>().localPosition.x, ((-1 * friendIndex) * cellTotalHeight) + cellInitialOffset);
        }
    }

    void AddToSelectedFriends(string friendToken)
    {
        if(!selectedFriendsToken.Contains(friendToken) && selectedFriendsToken.Count < facebookSpamLimit)
            selectedFriendsToken.Add(friendToken);

        if(!visualySelectedFriendsTokens.Contains(friendToken))
            visualySelectedFriendsTokens.Add(friendToken);
    }

    void RemoveFromSelectedFriends(string friendToken)
    {
        if (selectedFriendsToken.Contains(friendToken))
            selectedFriendsToken.Remove(friendToken);

        if (visualySelectedFriendsTokens.Contains(friendToken))
            visualySelectedFriendsTokens.Remove(friendToken);
    }

    public void Init() // Called when the InviteFriendsWindow menu is open- this method is setting up the scroll view so that the scroll will work as expected
    {
        inviteMgrInstance = InviteFriendsManager.Instance;

        if(inviteMgrInstance.invitableFriendsData.Count != 0)
        {
            cellHeight = InvitableFriendPrefab.GetComponent<RectTransform>().sizeDelta.y;
            cellTotalHeight = cellHeight + cellHeightSpacing;

            viewPortHeight = ScrollRect.GetComponent<RectTransform>().sizeDelta.y;

            // With the default sizes (81.5 + 4.5 = 86) and a 600 high viewport: 600 / 86 = 6, plus
            // 1, plus 4 above and 4 below, gives 15 cells.
            maxShownCells = (int)(viewPortHeight / cellTotalHeight) + 1 + (topOrBottomToPreload * 2);

            // Just in case the maximum number of cells don't exist

            shownCells = (maxShownCells <= inviteMgrInstance.invitableFriendsData.Count) ? maxShownCells : inviteMgrInstance.invitableFriendsData.Count;

            // Without streaming, every friend has its own cell and LoadUnloadCell does nothing.
            isStreamingNecessary = (inviteMgrInstance.invitableFriendsData.Count <= shownCells) ? false : true;

            // For example, 100 friends * 86 = 8600 units of content.
            contentHeight = inviteMgrInstance.invitableFriendsData.Count * cellTotalHeight;

            scrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollContent.GetComponent<RectTransform>().sizeDelta.x, contentHeight);
            // A normalized y of 1 is the top, so the list opens on the first friend.
            ScrollRect.normalizedPosition = new Vector2(ScrollRect.normalizedPosition.x, 1f);

            // This also clears selections left from an earlier opening and points ToggleAll back
            // to SelectAll.
            UnselectAll();

            InvitableGOContainer = new InvitableItem[shownCells]; // The array to temporarely hold the gameobject and it's index in case it goes out of scope

            // Instanciate the correct number of friend prefab based on the number of maximum cell needed for the scroll view
            for (int i = 0; i < shownCells; i++)
            {
                InvitableGOContainer[i] = new InvitableItem();
                InvitableGOContainer[i].cellContainer = Instantiate(InvitableFriendPrefab);
                InvitableGOContainer[i].cellContainer.transform.SetParent(scrollContent.transform);
                // Row i sits at -i * cellTotalHeight + cellInitialOffset. With 86, row 2 is at
                // -172 - 50.75 = -222.75.
                InvitableGOContainer[i].cellContainer.GetComponent<RectTransform>().localPosition = new Vector2(InvitableGOContainer[i].cellContainer.GetComponent<RectTransform>().localPosition.x, ((-1 * i) * cellTotalHeight) + cellInitialOffset); ;
                InvitableGOContainer[i].cellContainer.transform.localScale = Vector3.one;
                InvitableGOContainer[i].cellContainer.SetActive(true);
                InvitableGOContainer[i].InvitableFriendIndex = i; // starting index for all cell loaded initially

                StartCoroutine(SetCellInfo(InvitableGOContainer[i], inviteMgrInstance.invitableFriendsData[i], true));
            }

            // The field is set directly, bypassing the property, so no swap runs for the initial
            // fill.
            highestFriendToShow = 0;
        }
    }

    // This method is called when the Init() method is called as well as when data needs to be swapped with LoadUnloadCell()
    IEnumerator SetCellInfo(InvitableItem cell, InvitableFriendData data, bool showImmediatelyAfter = true)
    {
        // The part before the first yield runs inside StartCoroutine, so the name text is set
        // before the caller moves the cell.
        Sprite sprite = new Sprite();
        int expectedIndex = cell.InvitableFriendIndex;
        FacebookFriendPrefab cellFBPrefab = cell.cellContainer.GetComponent<FacebookFriendPrefab>();

        if (data.name.Contains("\\u"))
        {
            data.name = Regex.Replace(data.name, @"\\u(?<Value>[a-zA-Z0-9]{4})", m => {
                return ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString();
            });
        }

        cellFBPrefab.Name.text = data.name;

        if (data.sprite == null)
        {
            yield return new WaitForEndOfFrame();
            

            // The downloaded sprite is kept on the data, so scrolling back does not download it
            // again. After an error the sprite stays null and the next fill tries again.
            WWW www = new WWW(data.pictureURL);
            yield return www;
            
            if (string.IsNullOrEmpty(www.error))
            {
                // Takes only the 50x50 pixels at the texture's bottom-left, with the pivot in that
                // corner.
                sprite = Sprite.Create(www.texture, new Rect(0, 0, 50, 50), new Vector2(0, 0), 1f);
                data.sprite = sprite;
            }
            www = null;
        }
        else
        {
            yield return null;
        }

        if (cell.InvitableFriendIndex != expectedIndex)
            yield break;
        
        cell.cellContainer.name = data.name;
        cellFBPrefab.Init(data.sprite, data.name, data.inviteTokenID, OnFriendSelected, OnFriendUnselected);
        
        // A reused cell shows the check mark from the visual list, not from the capped send list.
        if (visualySelectedFriendsTokens.Contains(data.inviteTokenID))
            cellFBPrefab.OnAdd();

        allowedScroll = true;
        cell.cellContainer.SetActive(showImmediatelyAfter);
    }

    public void OnScroll(Vector2 normalizedPosition) // when we scroll, we display different data from the array of friends based on where we are at on the scroll view
    {
        
        // Lists no longer than one screen plus one row never move the window.
        if (inviteMgrInstance.invitableFriendsData.Count >= (int)(viewPortHeight / cellTotalHeight) + 1)
        {
            float contentVerticalPosition = ScrollRect.normalizedPosition.y;
            scrollHeightDifference = contentHeight - viewPortHeight;

            if (contentVerticalPosition >= 0 && contentVerticalPosition <= 1)
            {
                // Measured from the bottom. With content 8600 and viewport 600, the difference is
                // 8000, and y = 0.5 gives 4000.
                float scrolledPosition = scrollHeightDifference * contentVerticalPosition;

                float contentHeightLeft = scrollHeightDifference;

                // Walks down from the top. Row i is the top one when scrolledPosition is strictly
                // between left - 86 and left. For 4000, that is row 46, where left is 4044.
                for (int i = 0; i < inviteMgrInstance.invitableFriendsData.Count && contentHeightLeft > 0; i++)
                {
                    if(scrolledPosition < contentHeightLeft && scrolledPosition > contentHeightLeft - cellTotalHeight)
                    {
                        HighestFriendToShow = i;
                        break;
                    }
                    else
                    {
                        contentHeightLeft -= cellTotalHeight;
                    }
                }

                // If the walk uses up the whole height, the top row is pinned to the end of the
                // list.
                if(contentHeightLeft <= 0)
                {
                    HighestFriendToShow = inviteMgrInstance.invitableFriendsData.Count - (int)(viewPortHeight / cellTotalHeight) + 1; // the highest friend to show is the number of friend we could possibly load - the number of cell we can display
                }
            }
        }
    }

    // This method swaps data in and out of the existing cells depending on where the cursor is on the scroll list and where is located the first item: highestCellIndex
    void LoadUnloadCell(int highestCellIndex, int previousValue = -1)
    {
        if(isStreamingNecessary)
        {
            int[] cornersCellIndex = new int[2];
            cornersCellIndex[0] = highestCellIndex;
            cornersCellIndex[1] = cornersCellIndex[0] + ((int)(viewPortHeight / cellTotalHeight) + 1);
            // The sign gives the scroll direction. Zero, or no previous value, swaps nothing.
            int swappedValue = (previousValue != -1) ? highestCellIndex - previousValue : 0;

            if (swappedValue > 0)
            {
                for (int i = 0; i < InvitableGOContainer.Length; i++)
                {
                    // Scrolling down frees every cell whose row is topOrBottomToPreload or more
                    // rows above the top. With the top at row 10, rows 0 to 6 are freed.
                    if (cornersCellIndex[0] - topOrBottomToPreload >= InvitableGOContainer[i].InvitableFriendIndex)
                    {
                        InvitableGOContainer[i].InvitableFriendIndex = -1;
                        InvitableGOContainer[i].cellContainer.GetComponent<FacebookFriendPrefab>().Reset();
                    }
                }


                int highestCellIndexFinder = 0;

                for (int i = 0; i < InvitableGOContainer.Length; i++)
                {
                    if (InvitableGOContainer[i].InvitableFriendIndex != -1)
                    {
                        // Freed cells are handed the rows that follow the highest row still
                        // filled, in order.
                        highestCellIndexFinder = (highestCellIndexFinder <= InvitableGOContainer[i].InvitableFriendIndex) ? InvitableGOContainer[i].InvitableFriendIndex : highestCellIndexFinder;
                    }
                }

                for (int i = highestCellIndexFinder + 1; i <= inviteMgrInstance.invitableFriendsData.Count; i++)
                {
                    for (int j = 0; j < InvitableGOContainer.Length; j++)
                    {
                        if (InvitableGOContainer[j].InvitableFriendIndex == -1)
                        {
                            InvitableGOContainer[j].InvitableFriendIndex = i;

                            // A freed cell given index Count stays claimed but is neither refilled
                            // nor moved.
                            if (i != inviteMgrInstance.invitableFriendsData.Count)
                            {
                                StartCoroutine(SetCellInfo(InvitableGOContainer[j], inviteMgrInstance.invitableFriendsData[i]));
                                InvitableGOContainer[j].cellContainer.GetComponent<RectTransform>().localPosition = new Vector2(InvitableGOContainer[j].cellContainer.GetComponent<RectTransform>().localPosition.x, ((-1 * i) * cellTotalHeight) + cellInitialOffset);
                            }
                            break;
                        }
                    }
                }
            }
            else if(swappedValue < 0)
            {
                for (int i = InvitableGOContainer.Length - 1; i >= 0; i--)
                {
                    // Scrolling up frees every cell at or below the bottom row plus
                    // topOrBottomToPreload. With the top at 10 and 7 visible rows, rows 21 and up
                    // are freed.
                    if (InvitableGOContainer[i].InvitableFriendIndex >= cornersCellIndex[1] + topOrBottomToPreload)
                    {
                        InvitableGOContainer[i].InvitableFriendIndex = -1;
                        InvitableGOContainer[i].cellContainer.GetComponent<FacebookFriendPrefab>().Reset();
                    }
                }

                // Starts at Count so that any filled row is lower.
                int lowestCellIndex = inviteMgrInstance.invitableFriendsData.Count;

                for (int i = 0; i < InvitableGOContainer.Length; i++)
                {
                    if (InvitableGOContainer[i].InvitableFriendIndex != -1)
                    {
                        lowestCellIndex = (lowestCellIndex >= InvitableGOContainer[i].InvitableFriendIndex) ? InvitableGOContainer[i].InvitableFriendIndex : lowestCellIndex;
                    }
                }

                // Once no freed cell remains, the inner loop finds nothing, so the remaining rows
                // down to 0 are skipped cheaply.
                for (int i = lowestCellIndex - 1; i >= 0; i--)
                {
                    for (int j = InvitableGOContainer.Length - 1; j >= 0; j--)
                    {
                        if (InvitableGOContainer[j].InvitableFriendIndex == -1)
                        {
                            InvitableGOContainer[j].InvitableFriendIndex = i;
                            StartCoroutine(SetCellInfo(InvitableGOContainer[j], inviteMgrInstance.invitableFriendsData[i]));
                            InvitableGOContainer[j].cellContainer.GetComponent<RectTransform>().localPosition = new Vector2(InvitableGOContainer[j].cellContainer.GetComponent<RectTransform>().localPosition.x, ((-1 * i) * cellTotalHeight) + cellInitialOffset);
                            break;
                        }
                    }
                }
            }
        }
    }

    void OnFriendSelected(string friendToken)
    {
        AddToSelectedFriends(friendToken);
        
        // The check mark turns on only when every friend is visually selected.
        if (visualySelectedFriendsTokens.Count >= inviteMgrInstance.invitableFriendsData.Count)
        {
            ToggleAll.onClick.RemoveAllListeners();
            ToggleAll.onClick.AddListener(UnselectAll);
            CheckMark.SetActive(true);
        }
    }

    void OnFriendUnselected(string friendToken)
    {
        RemoveFromSelectedFriends(friendToken);

        if (selectedFriendsToken.Count <= 0)
        {
            ToggleAll.onClick.RemoveAllListeners();
            ToggleAll.onClick.AddListener(SelectAll);
            CheckMark.SetActive(false);
        }

        // Any shortfall from all friends puts ToggleAll back to SelectAll, even while some friends
        // stay selected.
        if (visualySelectedFriendsTokens.Count < inviteMgrInstance.invitableFriendsData.Count)
        {
            ToggleAll.onClick.RemoveAllListeners();
            ToggleAll.onClick.AddListener(SelectAll);
            CheckMark.SetActive(false);
        }
    }

    void SelectAll()
    {
        // Clearing first makes the 49-entry cap apply again from the start of the list order.
        selectedFriendsToken.Clear();
        visualySelectedFriendsTokens.Clear();

        if(inviteMgrInstance.invitableFriendsData != null)
        {
            foreach (InvitableFriendData data in inviteMgrInstance.invitableFriendsData)
            {
                AddToSelectedFriends(data.inviteTokenID);
            }
        }

        // Only pooled cells can be refreshed here. Other rows get their check mark in SetCellInfo
        // when they are scrolled in.
        if(InvitableGOContainer != null)
        {
            foreach (InvitableItem cell in InvitableGOContainer)
            {
                FacebookFriendPrefab fbFriendPrefab = cell.cellContainer.GetComponent<FacebookFriendPrefab>();

                if (fbFriendPrefab != null && visualySelectedFriendsTokens.Contains(fbFriendPrefab.FriendID))
                    fbFriendPrefab.OnAdd();
            }
        }

        ToggleAll.onClick.RemoveAllListeners();
        ToggleAll.onClick.AddListener(UnselectAll);
        CheckMark.SetActive(true);
    }

    void UnselectAll()
    {
        selectedFriendsToken.Clear();
        visualySelectedFriendsTokens.Clear();

        // Every child of the content must carry FacebookFriendPrefab, or this throws.
        foreach(Transform individualCell in ScrollRect.content)
        {
            FacebookFriendPrefab FBPrefab = individualCell.GetComponent<FacebookFriendPrefab>();
            FBPrefab.OnRemove();
        }

        ToggleAll.onClick.RemoveAllListeners();
        ToggleAll.onClick.AddListener(SelectAll);
        CheckMark.SetActive(false);
    }

    public void SendInvitations()
    {
        inviteMgrInstance.SendInvitations(selectedFriendsToken);         
    }

    public void ToggleSelectAll()
    {
        if (inviteMgrInstance.invitableFriendsData.Count != 0)
        {
            // Selects all unless every friend is already visually selected.
            if (visualySelectedFriendsTokens.Count <= inviteMgrInstance.invitableFriendsData.Count - 1)
            {
                SelectAll();
            }
            else
            {
                UnselectAll();
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        inviteMgrInstance = InviteFriendsManager.Instance;

        // This window closes itself at once while PlayWithFriendsWindow is open.
        if(MenuManager.Instance.IsOpen<PlayWithFriendsWindow>())
        {
            MenuManager.Instance.CloseMenu(this, false);
        }
    }

    protected override void OnDisable()
    {
        // Destroys the pool so that the next Init builds it again for the current friend list.
        for (int i = 0; i < shownCells; i++)
        {
            Destroy(InvitableGOContainer[i].cellContainer);
            InvitableGOContainer[i] = null;

        }

        shownCells = 0;
        InvitableGOContainer = null;

        base.OnDisable();
    }

    protected void Update()
    {
        // Tied to the capped list, so Invite is enabled only when at least one token will actually
        // be sent.
        Invite.interactable = selectedFriendsToken.Count > 0;
    }
}
