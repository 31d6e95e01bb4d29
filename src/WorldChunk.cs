/*
 * Holds per-chunk scene data, namely placement positions, background sprites and lighting
 * settings, as a project asset under the same Resources folder scheme as World.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "(new WorldChunk)", menuName = "World Chunk")]
public class WorldChunk : ScriptableObject
{
    [SerializeField] public GameObject BackgroundFX;
    [SerializeField] public Vector2[] WaypointsPos;
    [SerializeField] public Vector2 MailboxPos;
    [SerializeField] public Vector2 ChestCatPos;
    [SerializeField] public Vector2 MailboxCatPos;

    [SerializeField] public float Height;
    [SerializeField] public Sprite BackgroundImage;
    [SerializeField] public Sprite InGameBackgroundImage;
    [SerializeField] public Sprite InGameBackgroundPatch;
    [SerializeField] public Vector3 PointLightPosition;
    /// <summary>
    /// Colors are stored as hex text strings rather than Color values.
    /// </summary>
    [SerializeField] public string PointLightHexaColor;
    [SerializeField] public string DirectionalLightHexaColor;

    public static string GetResourcePath(string name)
    {
        return "Worlds/" + name;
    }

    public static string GetAssetPath(string name)
    {
        // For the name Forest this gives Assets/Resources/Worlds/Forest.asset, while
        // GetResourcePath leaves out the folder prefix and the extension.
        return "Assets/Resources/" + GetResourcePath(name) + ".asset";
    }
}
