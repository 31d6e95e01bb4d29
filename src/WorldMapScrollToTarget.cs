/*
 * Asks LevelsMap to scroll or jump to the last unlocked level index minus one, with false as the
 * second argument.
 */
using UnityEngine;

public class WorldMapScrollToTarget : MonoBehaviour
{
    [SerializeField]
    private Transform m_Target;

    public void SmoothScrollToTarget()
    {
        LevelsMap.Instance.ScrollOrJumpToLevel(GameData.GetLastUnlockedLevelUnclamped() - 1, false);
    }
}
