/*
 * Serializable pairing of a premium cat kind with its sprite.
 */
using System;
using UnityEngine;

[Serializable]
public class PremiumCatSprite
{
    public PremiumCat m_Type;
    public Sprite m_Sprite;
}
