using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC
{
    /// <summary>
    /// Difficulty of the current level and the spawn of its block groups by weight.
    /// </summary>
    public class GameDirector
    {
        const int c_WeightStep = 5;
        const int c_WeightSteps = 2;

        LevelData m_Level;

        public static GameDirector Instance { get; private set; }

        public event Action<BlockGroup> OnBlockGroupWeightsChanged;

        public GameDifficulty Difficulty { get; private set; }

        /// <summary>
        /// Weight added to the most abundant block type when the board refills: the easier the
        /// level, the more it favours big groups (10, 5, then 0).
        /// </summary>
        public int ChangeInRealTimeWeight
        {
            get { return c_WeightStep * Mathf.Max(0, c_WeightSteps - (int)Difficulty); }
        }

        public static GameDirector CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new GameDirector();
            }
            return Instance;
        }

        public GameDifficulty GetCurrentDifficulty()
        {
            return Difficulty;
        }

        public void OnLevelDataLoaded(LevelData _Level)
        {
            m_Level = _Level;
            Difficulty = (GameDifficulty)GameData.GetCurrentDifficulty(0);
        }

        /// <summary>
        /// The drop group's weights now use the new difficulty, so its listeners rebuild them.
        /// </summary>
        public void SetDifficulty(GameDifficulty _Difficulty)
        {
            Difficulty = _Difficulty;
            BlockGroup dropGroup = m_Level == null ? null : m_Level.BlockGroups.FindLast(g => g.UseForDrop && g.Conditions.Count == 0);
            if (dropGroup != null && OnBlockGroupWeightsChanged != null)
            {
                OnBlockGroupWeightsChanged(dropGroup);
            }
        }

        /// <summary>
        /// GroupN draws from the level's Nth block group, each element by its weight.
        /// </summary>
        public BlockGroupElement GetBlockTypeForSpawn(BlockType _Group)
        {
            List<BlockGroupElement> elements = m_Level.BlockGroups[_Group - BlockType.Group1].Elements;
            int total = 0;
            foreach (BlockGroupElement element in elements)
            {
                total += element.Weight;
            }
            int roll = UnityEngine.Random.Range(0, total);
            foreach (BlockGroupElement element in elements)
            {
                roll -= element.Weight;
                if (roll < 0)
                {
                    return element;
                }
            }
            return elements[elements.Count - 1];
        }
    }
}
