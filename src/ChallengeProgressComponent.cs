/*
 * Draws a row of challenge waypoints joined by path segments, marking reached, current and locked
 * stages and, on failure, a cross. Reset shows the first levelCount waypoints and picks locked or
 * unlocked sprites around levelIndex, with golden ones for the last shown waypoint. It shows stars
 * only before levelIndex and moves the cross onto the current waypoint when isFailure is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeProgressComponent : MonoBehaviour {
    [Header("Local refs")]
    [SerializeField] private RectTransform ProgressContainer;
    [SerializeField] private Image[] WaypointImages;
    [SerializeField] private Image[] WaypointPaths;
    [SerializeField] private Image FailedCross;
    [Header("Prefabs")]
    [SerializeField] private Sprite SpriteLocked;
    [SerializeField] private Sprite SpriteUnlocked;
    [SerializeField] private Sprite SpriteLockedGolden;
    [SerializeField] private Sprite SpriteUnlockedGolden;
    [SerializeField] private Sprite SpriteWaypointPath1;
    [SerializeField] private Sprite SpriteWaypointPath2;
    [SerializeField] private Sprite SpriteWaypointPath1Complete;
    [SerializeField] private Sprite SpriteWaypointPath2Complete;

    /// <summary>
    /// Example: levelIndex 2 and levelCount 4 show waypoints 0 to 3, give 0 to 2 unlocked sprites
    /// and 3 the locked golden one, and show stars on 0 and 1.
    /// </summary>
    public void Reset(int levelIndex, int levelCount, bool isFailure)
    {
        if (FailedCross)
        {
            FailedCross.enabled = isFailure;
        }

        for (int i = 0; i < WaypointImages.Length; i++) {
            bool isLastWaypoint = (i == levelCount - 1);
            // Each waypoint image needs a first child, used as its star, and WaypointPaths needs
            // at least WaypointImages.Length - 1 entries.
            GameObject starGo = WaypointImages[i].transform.GetChild(0).gameObject;
            WaypointImages[i].gameObject.SetActive(i < levelCount);
            if (i >= 1)
            {
                WaypointPaths[i - 1].gameObject.SetActive(i < levelCount);
            }

            WaypointImages[i].sprite = (i > levelIndex) ? (isLastWaypoint ? SpriteLockedGolden : SpriteLocked) : (isLastWaypoint ? SpriteUnlockedGolden : SpriteUnlocked);
            if (i >= 1)
            {
                // Path i - 1 leads into waypoint i. Odd i use the first path sprites and even i
                // the second, in their complete form once i is at most levelIndex.
                WaypointPaths[i - 1].sprite = (i > levelIndex) ? ((i % 2 == 1) ? SpriteWaypointPath1 : SpriteWaypointPath2) : ((i % 2 == 1) ? SpriteWaypointPath1Complete : SpriteWaypointPath2Complete);
            }

            starGo.SetActive(i < levelIndex);

            if (i == levelIndex)
            {
                if (isFailure && FailedCross)
                {
                    FailedCross.transform.SetParent(starGo.transform.parent);
                    FailedCross.GetComponent<RectTransform>().pivot = starGo.GetComponent<RectTransform>().pivot;
                    FailedCross.GetComponent<RectTransform>().anchoredPosition = starGo.GetComponent<RectTransform>().anchoredPosition;
                    FailedCross.GetComponent<RectTransform>().position = starGo.GetComponent<RectTransform>().position;
                }
            }
        }
    }
}
