using UnityEngine;

// The player's cat on the world map: it rides the character of the map in use (levels or
// challenge) and wears the saved skin.
public class CatOnTheMap : MonoBehaviour
{
    [SerializeField] Transform m_LevelsMapCharacter;
    [SerializeField] Transform m_ChallengeCharacter;

    void Start()
    {
        Reset();
        PutCatOnMap();
    }

    // Puts the saved skin back on; -1 (none chosen yet) means the first one.
    public void Reset()
    {
        GetComponentInChildren<Customization>().SetSkin(Mathf.Max(GameData.GetSkin(), 0), false, GameData.GetSkinType());
    }

    public void PutCatOnMap()
    {
        bool challenge = GameData.GetOpenLevelType() == GameData.c_TypeChallenge;
        transform.SetParent(challenge ? m_ChallengeCharacter : m_LevelsMapCharacter, false);
        transform.localPosition = Vector3.zero;
    }

    public void ChangeCatSkin(int _Index, SkinType _Type)
    {
        GameData.SetSkin(_Index, _Type);
        GetComponentInChildren<Customization>().SetSkin(_Index, false, _Type);
    }
}
