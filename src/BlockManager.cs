using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the block prefabs and finds block and board sprites by name in Resources.
/// </summary>
public class BlockManager
{
    static BlockManager s_Instance;

    readonly GameObject m_Root;
    readonly Dictionary<string, GameObject> m_SpecialPrefabs = new Dictionary<string, GameObject>();
    readonly Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

    public static BlockManager Instance
    {
        get
        {
            // A fresh manager is made once the engine has destroyed the prefab root.
            if (s_Instance == null || s_Instance.m_Root == null)
            {
                s_Instance = new BlockManager();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Prefabs sit under an inactive root, so they stay out of play while their clones start
    /// active.
    /// </summary>
    BlockManager()
    {
        m_Root = new GameObject("BlockManager");
        m_Root.SetActive(false);
        Object.DontDestroyOnLoad(m_Root);
        BlockPrefab = NewPrefab("Block");
        BlockPrefab.AddComponent<SpriteRenderer>();
        BlockPrefab.transform.localScale = Vector3.one * OBTETEC.Block.c_Scale;
    }

    public BlockManager Manager { get { return this; } }

    public GameObject BlockPrefab { get; private set; }

    /// <summary>
    /// A special prefab carries a text child, such as the alarm's move counter.
    /// </summary>
    public GameObject GetSpecialPrefab(string _Name)
    {
        GameObject prefab;
        if (!m_SpecialPrefabs.TryGetValue(_Name, out prefab))
        {
            prefab = NewPrefab(_Name);
            GameObject text = new GameObject("Text", typeof(RectTransform));
            text.transform.SetParent(prefab.transform, false);
            text.AddComponent<Text>();
            m_SpecialPrefabs.Add(_Name, prefab);
        }
        return prefab;
    }

    public Sprite GetBlockSprite(string _Name)
    {
        return GetSprite("Sprites/Blocks/" + _Name);
    }

    public Sprite GetBoardSprite(string _Name)
    {
        return GetSprite("Sprites/Board/" + _Name);
    }

    Sprite GetSprite(string _Path)
    {
        Sprite sprite;
        if (!m_Sprites.TryGetValue(_Path, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(_Path);
            m_Sprites[_Path] = sprite;
        }
        return sprite;
    }

    GameObject NewPrefab(string _Name)
    {
        GameObject prefab = new GameObject(_Name);
        prefab.transform.SetParent(m_Root.transform, false);
        return prefab;
    }
}
