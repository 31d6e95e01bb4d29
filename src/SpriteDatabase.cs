/*
 * Get looks the key up first and loads only on a miss. A sprite that fails to load is stored as
 * null and returned as null.
 */
using System.Collections.Generic;
using UnityEngine;

// Reward sprites by key, loaded once from Resources "RewardSprites/key".
public class SpriteDatabase : MonoBehaviour
{
    Dictionary<RewardSprites, Sprite> m_Sprites = new Dictionary<RewardSprites, Sprite>();

    public Sprite Get(RewardSprites _Key)
    {
        Sprite sprite;
        if (!m_Sprites.TryGetValue(_Key, out sprite))
        {
            sprite = m_Sprites[_Key] = Resources.Load<Sprite>("RewardSprites/" + _Key);
        }
        return sprite;
    }
}
