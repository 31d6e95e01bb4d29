/*
 * Builds a friends leaderboard from the friend list each time the menu is enabled. The player's
 * own entry first gets the local level and star totals. The list is then ranked by level and then
 * by stars, and one cell is created per friend. A cell whose data arrives later calls
 * SortLeaderBoard, which re-ranks the list and moves the existing cells and their place numbers to
 * match.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using ExtensionMethods;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GlobalLeaderboard : Menu
{
    [Inject] private RightMenu m_RightMenu;

    [SerializeField] private RectTransform content;
    [SerializeField] private GlobalLeaderboardCell cellPrefab;
    [SerializeField] private Image contentBackground;

    [Header("Colors"), SerializeField] private Color _evenColor;
    [SerializeField] private Color _oddColor;
    [SerializeField] private Color _youColor;

    private List<FriendData> friends;

	/// <summary>
    /// Active the leaderboard button
    /// </summary>
    public GameObject LeaderBoardButton;
    public void ActiveLeaderBoard()
    {
        LeaderBoardButton.SetActive(true);
        m_RightMenu.UpdateMenu();
    }
	
	/// <summary>
	/// Call in unity
	/// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        // Clears the previous rows so that reopening the menu does not duplicate them.
        for (int i = content.childCount - 1; i >= 0; i--)
            Destroy(content.GetChild(i).gameObject);

        Load();
    }

    private void Load()
    {
        friends = FacebookManager.Friends;
        FriendData playerData = friends.Find(T => T.userID == NetworkManager.UserID);

		// The local values replace the player's synced entry, so the player's own row reflects
		// current progress.
		playerData.lastUnlockedLevel = GameData.GetLastUnlockedLevelUnclamped();
		playerData.StarCount = GameData.GetTotalStars();

		// For example, A (level 10, 20 stars), B (level 10, 25 stars) and C (level 12) rank as C,
		// B, A.
		friends = friends.OrderByDescending(T => T.lastUnlockedLevel).ThenByDescending(T => T.StarCount).ToList();

        int i = 1;
        foreach (var friend in friends)
        {
            GlobalLeaderboardCell cell = null;
            cell = Instantiate(cellPrefab);

            cell.transform.SetParent(content, false);

            bool isYou = NetworkManager.Instance.IsYou(friend.userID);

            string name = isYou ? ScriptLocalization.You : friend.Name;

            // Odd places get _oddColor and even places get _evenColor, so place 1 is odd. The
            // player's row always uses _youColor.
            Color c = isYou ? _youColor : ((i % 2 != 0) ? _oddColor : _evenColor);

            cell.InitLeaderboardCell(i, name, c, friend, SortLeaderBoard);

            i++;
        }

        if (i > 1)
        {
            // After the loop, i is the row count plus one. With 3 rows, i is 4 and the background
            // takes the even color, continuing the alternation below the last row.
            contentBackground.color = (i % 2 != 0) ? _oddColor : _evenColor;
        }

        // The height is the row count times the prefab's row height, for example 5 × 100 = 500.
        content.sizeDelta = new Vector2(content.sizeDelta.x, friends.Count * cellPrefab.GetComponent<RectTransform>().sizeDelta.y);
    }

    private void SortLeaderBoard()
    {
        friends = friends.OrderByDescending(T => T.lastUnlockedLevel).ThenByDescending(T => T.StarCount).ToList();

        for (int i = 0; i < friends.Count; i++)
        {
            var name = friends[i].Name;

            if (NetworkManager.Instance.IsYou(friends[i].userID))
            {
                name = ScriptLocalization.You;
            }

            // Cells are matched by their displayed name, which is why the player is looked up
            // under the localized "You".
            GlobalLeaderboardCell cell = content.GetComponentsInChildren<GlobalLeaderboardCell>().ToList().Find(T => T.FriendName == name);
            cell.transform.SetSiblingIndex(i);
            cell.UpdateCellPlace(i + 1);
        }
    }
}
