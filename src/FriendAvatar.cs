using UnityEngine;
using UnityEngine.UI;

// A friend's marker on the world map: shows the friend's picture at the last level they unlocked.
public class FriendAvatar : MonoBehaviour
{
    [SerializeField] Image m_Picture;
    FriendData m_FriendData;

    public FriendData FriendData
    {
        get { return m_FriendData; }
        set
        {
            m_FriendData = value;
            m_Picture.sprite = value.picture;
            LevelsMap map = FindObjectOfType<LevelsMap>();
            if (map != null && value.lastUnlockedLevel > 0)
            {
                map.SetFriendMarker(value.lastUnlockedLevel, gameObject);
            }
        }
    }
}
