/*
 * Holds one level's settings and grid, filled by Json.NET from the Resources text asset named
 * folder plus "Level" plus the level number, with field names matching the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace OBTETEC
{
    public class LevelData
    {
        public int Level;
        public int Limit;
        public int MaxColumn;
        public int MaxRow;
        public int ColorLimit;
        public int Star1;
        public int Star2;
        public int Star3;
        public int[] IngredientCountTargets;
        public LevelSquare[,] GridData;
        public Dictionary<CollectGoal, int> CollectGoals = new Dictionary<CollectGoal, int>();
        public Dictionary<ToyGoal, int> ToyGoals = new Dictionary<ToyGoal, int>();
        public List<BlockGroup> BlockGroups = new List<BlockGroup>();
        public TutorialData TutorialData;
        private readonly string m_Folder;

        public bool HasTutorial { get { return TutorialData != null; } }

        public LevelData(int _Level, string _Folder)
        {
            Level = _Level;
            m_Folder = _Folder;
        }

        public void Load()
        {
            // PopulateObject fills this instance in place; the dictionaries and the list start
            // empty, so JSON entries are added into them.
            JsonConvert.PopulateObject(Resources.Load<TextAsset>(m_Folder + "Level" + Level).text, this);
            // Column and row counts always come from GridData after loading, whatever the file
            // says; the first dimension is columns, so a [9,10] grid gives 9 columns and 10 rows.
            MaxColumn = GridData.GetLength(0);
            MaxRow = GridData.GetLength(1);
        }
    }
}
