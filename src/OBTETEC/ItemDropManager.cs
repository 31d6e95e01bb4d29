/*
 * Chooses which block type falls into a board cell by weighted random picks from block groups.
 * Initialize splits the level's drop groups into conditional pools, each tracked by a
 * BlockGroupConditionCheck with a parallel list of cumulative weights, plus one default pool.
 * UpdateBlockCountOnBoard recounts the board, raises the weight of the most common type and
 * rebuilds the lists. GetItemFromWeightedList then draws from the first conditional pool whose
 * conditions hold, or else from the default pool. Cleanup, also run on win or lose, empties the
 * pools until Initialize fills them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PRIRATRO;

namespace OBTETEC
{
    public class ItemDropManager {

        /// <summary>
        /// Set by every constructor call, so it refers to the most recently built manager.
        /// </summary>
        public static ItemDropManager Instance;
        public bool m_Debug = false;

        private Board m_Board;
        /// <summary>
        /// Bias for GetRandomMouseType, clamped to 0..maxMouseScore and starting at 2. The higher
        /// it is, the rarer a vertical mouse.
        /// </summary>
        private int m_MouseVerticalScore = 2;
        private BlockGroup m_BlockGroupForDrop;
        private List<BlockType> m_BlockTypesForCurrLevel;
        private List<int> m_CumulativeWeights;
        /// <summary>
        /// These two lists are parallel: entry i of ConditionalDropGroupWeightList belongs to entry
        /// i of BlockGroupConditions, so both must be filled in the same order.
        /// </summary>
        List<BlockGroupConditionCheck> BlockGroupConditions = new List<BlockGroupConditionCheck>();
        List<List<int>> ConditionalDropGroupWeightList = new List<List<int>>();
        List<int> DefaultDropGroupWeightList = new List<int>();
        /// <summary>
        /// Holds one entry for every enum value below MAX_COUNT, zeroed and refilled by
        /// UpdateBlockCountOnBoard.
        /// </summary>
        private Dictionary<BlockType, int> m_BlockCountOnBoard;
        /// <summary>
        /// First-in, first-out queue of requested types, created on the first AddBlockToSpawn.
        /// </summary>
        private List<BlockType> m_BlockToSpawn;
        #region styleable mouse drop balance
        private const int maxMouseScore = 3;
        private const int increment = 1;

        private int verticalMouseCount = 0;
        private int horizontalMouseCount = 0;
        private BlockType previousMouseType;
        private int maxMouseStreak = 0;
        private int currentMouseStreak = 0;
        #endregion


        /// <summary>
        /// Maps a column to the first row, counted from 0, whose space is not Ghost. A column made
        /// only of Ghost spaces has no entry.
        /// </summary>
        private Dictionary<int, int> m_TopRowInfo;

        /// <summary>
        /// A win or a loss clears the pools through OnGameOver.
        /// </summary>
        public ItemDropManager() {
            Instance = this;
            GameDirector.Instance.OnBlockGroupWeightsChanged += OnBlockGroupUpdated;
            GameLoop.OnWin += OnGameOver;
            GameLoop.OnLose += OnGameOver;
        }

        ~ItemDropManager() {
            GameDirector.Instance.OnBlockGroupWeightsChanged -= OnBlockGroupUpdated;
            GameLoop.OnWin -= OnGameOver;
            GameLoop.OnLose -= OnGameOver;
        }

        public void Initialize( List<BlockGroup> _BlockGroups, Dictionary<CollectGoal, int> _CollectGoals, Dictionary<ToyGoal, int> _ToyGoals) {
            Cleanup();
            // Top rows are read from LevelManager's current board, not from the arguments.
            InitializeTopRows( LevelManager.Instance.Board);

            // For each block group
            foreach (BlockGroup group in _BlockGroups) {
                // Set the block group for the game
                if (group.UseForDrop && group.Conditions.Count > 0) {
                    // A drop group with conditions becomes a conditional pool. One without
                    // conditions becomes the default pool, and if several qualify, the last one
                    // wins.
                    BlockGroupConditionCheck newCheck = new BlockGroupConditionCheck();
                    newCheck.Initialize( group);
                    BlockGroupConditions.Add( newCheck);
                }
                else if( group.UseForDrop) {
                    m_BlockGroupForDrop = group;
                }
            }

            // Element weights 3, 2 and 5 give the cumulative list [3, 5, 10], whose last entry is
            // the pool total. Each RealTimeWeight is reset to its base weight at the same time.
            foreach( BlockGroupConditionCheck _CheckGroup in BlockGroupConditions) {
                int totalWeight = 0;
                List<int> dropWeights = new List<int>();
                foreach( BlockGroupElement element in _CheckGroup.BlockGroupToUseForDrop.Elements) {
                    element.RealTimeWeight = element.Weight;
                    totalWeight += element.Weight;
                    dropWeights.Add( totalWeight);
                }
                ConditionalDropGroupWeightList.Add( dropWeights);
            }

            GenerateWeightList();

            // Initialize the count for each available block type
            m_BlockCountOnBoard = new Dictionary<BlockType, int>((int)BlockType.MAX_COUNT);
            for (int i = 0; i < (int)BlockType.MAX_COUNT; i++)
            {
                m_BlockCountOnBoard.Add((BlockType)i, 0);
            }
        }

        void GenerateWeightList() {
            // With no default pool, this falls back to the first UseForDrop group of the current
            // level and logs before and after the lookup.
            if( m_BlockGroupForDrop == null ) {
                Debug.LogError( "m_BlockGroupForDrop " + m_BlockGroupForDrop);
                Debug.Log( "current level group : " + LevelManager.Instance.CurrentLevel.BlockGroups);
                m_BlockGroupForDrop = LevelManager.Instance.CurrentLevel.BlockGroups.Find( T => T.UseForDrop);
                Debug.LogError( "m_BlockGroupForDrop " + m_BlockGroupForDrop);
            }
            int totalWeight = 0;
            DefaultDropGroupWeightList = new List<int>();
            // Built from base Weight, and each RealTimeWeight is reset to it, so this list never
            // carries raised weights.
            foreach( BlockGroupElement element in m_BlockGroupForDrop.Elements) {
                element.RealTimeWeight = element.Weight;
                totalWeight += element.Weight;
                DefaultDropGroupWeightList.Add( totalWeight);
            }
        }

        void InitializeTopRows(Board _Board) {
            m_TopRowInfo = new Dictionary<int, int>();
            // Scans each column from row 0 and stops at the first non-Ghost space.
            for( int i = 0; i < _Board.ColumnCount; i++) {
                for( int j = 0; j < _Board.RowCount; j++) {
                    BlockSpaceType spaceType = _Board.Grid[i, j].Type;
                    if( spaceType != BlockSpaceType.Ghost) {
                        m_TopRowInfo.Add( i, j);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Raises the first element of the given type to its base weight plus the director's change
        /// and returns true. Returns false when the group disallows weight changes or lacks that
        /// type. Other elements keep their current RealTimeWeight.
        /// </summary>
        bool UpdateRealTimeWeightForBlockGroup( BlockGroup _BlockGroup, BlockType _MostAbundantBlock) {
            if( _BlockGroup.ModifyWeights) {
                foreach( BlockGroupElement element in _BlockGroup.Elements) {
                    if( element.Type == _MostAbundantBlock) {
                        element.RealTimeWeight = element.Weight + GameDirector.Instance.ChangeInRealTimeWeight;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only pools flagged HasBeenUpdated get their lists rebuilt, now from RealTimeWeight, and
        /// the flag is then cleared. index keeps each list aligned with its check.
        /// </summary>
        void UpdateWeightListForBlockGroups() {
            int index = 0;
            foreach( BlockGroupConditionCheck _CheckGroup in BlockGroupConditions) {
                if( _CheckGroup.HasBeenUpdated) {
                    ConditionalDropGroupWeightList[index].Clear();
                    int totalWeight = 0;
                    foreach( BlockGroupElement element in _CheckGroup.BlockGroupToUseForDrop.Elements) {
                        totalWeight += element.RealTimeWeight;
                        ConditionalDropGroupWeightList[index].Add( totalWeight);
                    }
                    _CheckGroup.HasBeenUpdated = false;
                }
                index++;
            }
            GenerateWeightList();
        }

        public void DebugShowBlockGroupElements( BlockGroup _Group, string strOptionalMessage = null) {
            if (strOptionalMessage != null && m_Debug) {
                Debug.Log(strOptionalMessage);
            }
            foreach (BlockGroupElement element in _Group.Elements) {
                if (m_Debug) {
                    Debug.Log(element.Type + " " + element.RealTimeWeight);
                }
            }
        }

        /// <summary>
        /// Empties the pools but keeps the board counts, the top-row map, the spawn queue and the
        /// mouse statistics.
        /// </summary>
        public void Cleanup() {
            m_BlockGroupForDrop = null;
            foreach( List<int> weights in ConditionalDropGroupWeightList) {
                weights.Clear();
            }
            ConditionalDropGroupWeightList.Clear();
            DefaultDropGroupWeightList.Clear();
            BlockGroupConditions.Clear();
        }

        public void AddBlockToSpawn(BlockType _BlockType)
        {
            if (m_BlockToSpawn == null)
            {
                m_BlockToSpawn = new List<BlockType>();
            }

            m_BlockToSpawn.Add(_BlockType);
        }

        public BlockType GetNextBlockToSpawn()
        {
            // Returns BlockType.Empty when nothing is queued or the queue was never created.
            if (m_BlockToSpawn != null && m_BlockToSpawn.Count > 0)
            {
                BlockType r = m_BlockToSpawn[0];
                m_BlockToSpawn.RemoveAt(0);
                return r;
            }
            else
            {
                return BlockType.Empty;
            }
        }

        public void OnSubmit(TriggerContext _Context)
        {
            // A null context does nothing. Otherwise each block whose final action collects a
            // bubble is reported to every check with a count of 1, and other actions are ignored.
            if (_Context == null)
            {
                return;
            }

            foreach (TriggerChainLink link in _Context.chainLinks)
            {
                foreach (KeyValuePair<Block, EFinalAction> pair in link.finalActions)
                {
                    EFinalAction action = pair.Value;
                    if (action == EFinalAction.ExplodeBubbleAndCollect ||
                         action == EFinalAction.PopBubbleAndCollect)
                    {
                        // Get the block type
                        BlockType type = pair.Key.BlockType;
                        foreach( BlockGroupConditionCheck _CheckGroup in BlockGroupConditions) {
                            _CheckGroup.OnBlockCollectedByPlayer( type, 1);
                        }
                    }
                }
            }
        }

        public void UpdateBlockCountOnBoard(LevelData _Level)
        {
            // Get the count of the blocks on the board
            List<Block> allBlocks = LevelManager.Instance.Board.GetAllBlocks();

            // Reset the count for each block type
            for (int i = 0; i < (int)BlockType.MAX_COUNT; i++) {
                m_BlockCountOnBoard[(BlockType)i] = 0;
            }

            // For each block on board
            foreach (Block block in allBlocks) {

                BlockType key = block.BlockType;

                // A caged block in the Trench1 to Trench6 range is counted under the enum value
                // six places later, not under its own type.
                if( key >= BlockType.Trench1 && key <= BlockType.Trench6 &&
                    block.IsCaged()) {
                    key = key + 6;
                }

                m_BlockCountOnBoard[key] += 1;
                
                // Are we looking at a secondary type ?
                BlockType secondaryType = block.GetBlockSecondaryType();
                // A block with a secondary type is counted once under each type.
                if (secondaryType != BlockType.Empty) {
                    m_BlockCountOnBoard[secondaryType] += 1;
                }
            }

            // Find the most abundant block
            BlockType mostAbundantBlock = BlockType.Yellow;
            // Because the comparison is strict, a tie keeps the first type reached in the
            // dictionary's enumeration. If every count is 0, Yellow is kept.
            int count = 0;
            if( m_Debug) {
                Debug.Log(m_BlockCountOnBoard.Count);
            }
            foreach( KeyValuePair<BlockType, int> entry in m_BlockCountOnBoard)
            {
                if(entry.Value > count)
                {
                    count = entry.Value;
                    mostAbundantBlock = entry.Key;
                }
            }
            if( m_Debug) {
                Debug.Log("Most abundant block: " + mostAbundantBlock);
            }

            // For each BlockGroupConditionCheck
            foreach( BlockGroupConditionCheck _CheckGroup in BlockGroupConditions) {
                // Every check gets the new counts before any is asked whether its conditions hold.
                _CheckGroup.OnBlockCountOnBoardUpdated( m_BlockCountOnBoard);
            }
            foreach( BlockGroupConditionCheck _CheckGroup in BlockGroupConditions) {
                if( _CheckGroup.HasAllConditionsBeenMet(LevelManager.Instance.RemainingMoves)) {
                    // A raised pool is flagged so UpdateWeightListForBlockGroups rebuilds its
                    // list.
                    if( UpdateRealTimeWeightForBlockGroup( _CheckGroup.BlockGroupToUseForDrop, mostAbundantBlock)) {
                        _CheckGroup.HasBeenUpdated = true;
                    }
                }
            }

            // Update the group for drop
            if (m_BlockGroupForDrop != null ) {
                // Raises only the first matching element of the default group.
                foreach (BlockGroupElement element in m_BlockGroupForDrop.Elements) {
                    if (element.Type == mostAbundantBlock) {
                        element.RealTimeWeight = element.Weight + GameDirector.Instance.ChangeInRealTimeWeight;
                        break;
                    }
                }
            }
            else {
                Debug.LogWarning( "Secret log 1");
            }

            UpdateWeightListForBlockGroups();
        }

        public void OnGameOver()
        {
            Cleanup();
        }

        public BlockType GetItemFromWeightedList(int _Column, int _Row, out int _OptionalParam)
        {
            // Stays 0 unless a conditional pool supplies the element's BlockIntParameter.
            _OptionalParam = 0;
            // If in the middle of a game
            if (GameLoop.State == GameState.Playing && BlockGroupConditions.Count >= 0) {

                // Get a random number between 0 and the total weight
                int index = 0;
                // Pools are tried in list order, and the first whose conditions hold supplies the
                // block. OnlyTopRow pools are skipped for cells outside their column's top row.
                // index advances on every path so it stays aligned with the weight lists.
                foreach( BlockGroupConditionCheck checkGroup in BlockGroupConditions) {
                    if( checkGroup.BlockGroupToUseForDrop.OnlyTopRow && !IsTopRow( _Column, _Row)) {
                        index++;
                        continue;
                    }
                    if( checkGroup.HasAllConditionsBeenMet( LevelManager.Instance.RemainingMoves)) {
                        if( m_Debug) {
                            Debug.Log("Getting block from pool #" + index + "...");
                            Debug.Log("   --because the following is true: " + checkGroup);
                        }
                        List<int> weights = ConditionalDropGroupWeightList[index];
                        int totalWeight = weights[weights.Count - 1];
                        // The integer Random.Range excludes its upper bound, so the roll runs from
                        // 0 to totalWeight inclusive. With [3, 5, 10], a roll of 4 picks index 1.
                        int weight = UnityEngine.Random.Range(0, totalWeight + 1);
                        int weightIndex = FindIndex(weights, weight, 0, weights.Count - 1);
                        BlockType bType = checkGroup.BlockGroupToUseForDrop.Elements[weightIndex].Type;
                        checkGroup.OnBlockGroupUsed( bType);
                        _OptionalParam = checkGroup.BlockGroupToUseForDrop.Elements[weightIndex].BlockIntParameter;
                        if( m_Debug) {
                            Debug.Log("Got: " + bType);
                        }
                        return bType;
                    }
                    index++;
                }
            }

            // If a block group hasn't been used, get a random number from the default weight list
            if( m_Debug) {
                Debug.Log("Getting block from default pool...");
            }
            List<int> dropWeights = DefaultDropGroupWeightList;
            // An empty default list, as after Cleanup, pauses the editor through Debug.Break and
            // is rebuilt before the draw.
            if( dropWeights.Count == 0) {
                Debug.LogError( "Should not be a blocking error anymore, call Alex");
                Debug.Break();
                GenerateWeightList();
                dropWeights = DefaultDropGroupWeightList;
            }
            // Turns cumulative entries back into per-element weights for the log, so [3, 5, 10]
            // becomes 3, 2, 5.
            string[] ws = new string[dropWeights.Count];
            int last = 0;
            for( int i = 0; i < dropWeights.Count; i++) {
                ws[i] = (dropWeights[i] - last).ToString();
                last = dropWeights[i];
            }
            if( m_Debug) {
                Debug.Log("   --blocks are: " + string.Join(", ", m_BlockGroupForDrop.Elements.Select(o => o.Type.ToString()).ToArray()));
                Debug.Log("   --weights are: " + string.Join(", ", ws));
            }
            int defaultTotalWeight = dropWeights[dropWeights.Count - 1];
            int defaultRoll = UnityEngine.Random.Range(0, defaultTotalWeight + 1);
            int defaultIndex = FindIndex(dropWeights, defaultRoll, 0, dropWeights.Count - 1);
            if( m_Debug) {
                Debug.Log("Got: " + m_BlockGroupForDrop.Elements[defaultIndex].Type);
            }
            return m_BlockGroupForDrop.Elements[defaultIndex].Type;

        }

        public BlockType GetRandomMouseType()
        {
            // Rolls 0, 1 or 2. At a score of 2 or 3, no roll exceeds it, so Mouse is returned and
            // the score drops. At score 1, a roll of 2 gives MouseVertical; at 0, rolls of 1 and 2
            // do. Each vertical pick raises the score and makes the next one less likely.
            int randomRange = UnityEngine.Random.Range(0, maxMouseScore);
            if (randomRange > m_MouseVerticalScore)
            {
                TrackMouseStreak(BlockType.MouseVertical);

                m_MouseVerticalScore = Mathf.Clamp(m_MouseVerticalScore + increment, 0, maxMouseScore);
                return BlockType.MouseVertical;
            }
            else
            {
                TrackMouseStreak(BlockType.Mouse);

                m_MouseVerticalScore = Mathf.Clamp(m_MouseVerticalScore - increment, 0, maxMouseScore);
                return BlockType.Mouse;
            }
        }



        /// <summary>
        /// Counts each type and the longest run. A change of type sets the streak to 0, and because
        /// the zero case is checked first, the next call of either type sets it to 1.
        /// </summary>
        private void TrackMouseStreak(BlockType mouseType)
        {
            if (currentMouseStreak == 0)
            {
                currentMouseStreak++;
            }
            else if (previousMouseType == mouseType)
            {
                currentMouseStreak++;
            }
            else
            {
                currentMouseStreak = 0;
            }

            if (currentMouseStreak > maxMouseStreak)
            {
                maxMouseStreak = currentMouseStreak;
            }

            if (mouseType == BlockType.Mouse)
                horizontalMouseCount++;
            else
                verticalMouseCount++;

            previousMouseType = mouseType;
        }

        /// <summary>
        /// Replaces the default pool and rebuilds the type and cumulative lists from base weights.
        /// DefaultDropGroupWeightList is also rebuilt here, through GenerateWeightList.
        /// </summary>
        void OnBlockGroupUpdated( BlockGroup _BlockGroup) {
            Debug.Log("Group block update : " + _BlockGroup);
            m_BlockGroupForDrop = _BlockGroup;
            m_BlockTypesForCurrLevel = new List<BlockType>();
            m_CumulativeWeights = new List<int>();

            List<BlockGroupElement> elements = m_BlockGroupForDrop.Elements;

            // Hold the total weight given all the elements
            int totalWeight = 0;
            foreach (BlockGroupElement element in elements)
            {
                m_BlockTypesForCurrLevel.Add(element.Type);
                totalWeight += element.Weight;
                m_CumulativeWeights.Add(totalWeight);
            }
            GenerateWeightList();
        }

        /// <summary>
        /// Binary search over an ascending cumulative list. With strictly increasing entries, it
        /// returns the first index whose entry is at least _Weight, or the last index if _Weight
        /// exceeds all entries. For [3, 5, 10] and 4: the middle entry 5 is larger, so search 0..1;
        /// the middle entry 3 is smaller, so search 1..1, which gives 1.
        /// </summary>
        private int FindIndex(List<int> _Weights, int _Weight, int _StartIndex, int _EndIndex) {
            // Base case
            if (_StartIndex == _EndIndex) {
                return _StartIndex;
            }

            if (_Weight == _Weights[(_StartIndex + _EndIndex) / 2])
            {
                // Found the weight !
                return (_StartIndex + _EndIndex) / 2;
            }

            if (_Weight < _Weights[(_StartIndex + _EndIndex) / 2])
            {
                // Check the left half
                return FindIndex(_Weights, _Weight, _StartIndex, (_StartIndex + _EndIndex) / 2);
            }
            else
            {
                // Check the right half
                return FindIndex(_Weights, _Weight, (_StartIndex + _EndIndex) / 2 + 1, _EndIndex);
            }
        }

        /// <summary>
        /// Returns only the default group's types in the Trench1 to Trench6 range, in element
        /// order.
        /// </summary>
        public List<BlockType> GetDefaultBlockTypes() {
            List<BlockType> types = new List<BlockType>();
            foreach( BlockGroupElement element in m_BlockGroupForDrop.Elements) {
                if( element.Type >= BlockType.Trench1 && element.Type <= BlockType.Trench6) {
                    types.Add(element.Type);
                }
            }
            return types;
        }

        bool IsTopRow( int _Column, int _Row) {
            // Returns false for any column missing from the top-row map.
            return m_TopRowInfo.ContainsKey(_Column) && m_TopRowInfo[_Column] == _Row;
        }
    }
}
