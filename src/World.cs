/*
 * Describes a world as an ordered array of chunks, each owning a run of consecutive global level
 * indices and a height; methods map level indices to chunks and back and measure vertical distance
 * between chunks.
 */
using System;
using System.Linq;
using ExtensionMethods;
using UnityEngine;

[CreateAssetMenu(fileName = "(brave new world)", menuName = "World")]
public class World: ScriptableObject
{
    [Serializable]
    public struct ChunkInfo
    {
        public string Name;
        public int LevelCount;
        public float Height;

        public int GetChestLevelIndex()
        {
            // Middle level of the chunk, the lower one when the count is even: 5 levels give 2,
            // and 6 levels also give 2.
            return (LevelCount - 1) / 2;
        }
    }

    [SerializeField] public ChunkInfo[] Chunks;
    [SerializeField] public ChunkInfo CloudsChunk;

    public int ChunkCount { get { return Chunks.Length; } }

    public int GetLevelOffset(int chunkIndex)
    {
        // Global index of the chunk's first level; with level counts 5 and 8, chunk 1 starts at 5.
        return Chunks.Take(chunkIndex).Sum(info => info.LevelCount);
    }

    public int GetChunkIndexForLevel(int levelIndex)
    {
        // Counts the leading CumulativeSum entries not above levelIndex, clamped so that
        // out-of-range levels map to the first or last chunk.
        return Mathf.Clamp(Chunks.CumulativeSum(c => c.LevelCount).TakeWhile(sum => levelIndex >= sum).Count(), 0, Chunks.Length - 1);
    }

    public int GetTotalLevelCount()
    {
        return Chunks.Sum(c => c.LevelCount);
    }
	
	public int GetGoldLevelIndex(int chunkIndex)
	{
		// Chunk 0 uses the fixed level 4; every other chunk's gold level is its own first level.
		return chunkIndex == 0 ? 4 : GetLevelOffset(chunkIndex); 
	}
	
	public bool IsGoldLevel(int levelIndex)
	{
		return GetGoldLevelIndex(GetChunkIndexForLevel(levelIndex)) == levelIndex;
	}

    public float GetChunksDistance(int fromChunkIndex, int toChunkIndex)
    {
        if (fromChunkIndex == toChunkIndex)
        {
            return 0f;
        }

        if (fromChunkIndex > toChunkIndex)
        {
            return -GetChunksDistance(toChunkIndex, fromChunkIndex);
        }

        float chunkHeightSum = Chunks.Skip(fromChunkIndex).Take(toChunkIndex - fromChunkIndex).Sum(info => info.Height);

        // With heights 10, 20 and 30, going from chunk 0 to chunk 2 gives 10+20 plus (30-10)*0.5,
        // which is 40, the gap between the chunk centres.
        return chunkHeightSum + (-Chunks[fromChunkIndex].Height + Chunks[toChunkIndex].Height) * 0.5f;
    }

    public int GetChestLevelIndex(int chunkIndex)
    {
        return (Chunks[chunkIndex].LevelCount - 1) / 2;
    }

    public static string GetResourcePath(string name)
    {
        return "Worlds/" + name;
    }

    public static string GetAssetPath(string name)
    {
        return "Assets/Resources/" + GetResourcePath(name) + ".asset";
    }
}
