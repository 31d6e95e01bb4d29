/*
 * Builds a puzzle board of BlockSpace cells from level data, answers grid queries over it, draws
 * its border outline and checker tiles, and reshuffles or rewrites blocks when no move is left.
 * Board must be given a level through Initialize before any query, because RowCount, ColumnCount
 * and Grid all come from CurrentLevel; Clear later tears the cells and outline down. TryShuffle
 * picks one of three coroutines, Shuffle, ResolveNoPossibleMatch or ResolveSpecialCase, and all of
 * them run on LevelManager.Instance. The rest is a camera component that widens its culling
 * volume, an animation receiver with an empty method, and a booster registry filled by Zenject
 * injection.
 */
using DG.Tweening;
using OBTETEC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class Board
{
    /// <summary>
    /// Distance from a cell's centre at which border segments and corners are placed, e.g. a left
    /// segment sits at Position + (-0.4, 0, 0) and an up-left corner at Position + (-0.4, 0.4, 0).
    /// </summary>
    private const float BORDER_OFFSET = 0.4f;

    /// <summary>
    /// Segments draw at 20 and corners at 21, so corners cover segment ends.
    /// </summary>
    public const int BORDER_SORTING_ORDER = 20;
    /// <summary>
    /// Negative order keeps checker tiles behind the borders.
    /// </summary>
    private const int CHECKER_SORTING_ORDER = -2;


    public Transform BoardRoot { get; private set; }
    /// <summary>
    /// Lazily creates the "Outlining" child under BoardRoot, one unit forward on z. Unity's ==
    /// reports a destroyed object as null, so after Clear destroys it the next access builds a new
    /// one.
    /// </summary>
    public Transform BoardOutlinesRoot
    {
        get
        {
            if (m_OutlineRoot == null)
            {
                m_OutlineRoot = new GameObject("Outlining");
                m_OutlineRoot.transform.SetParent(BoardRoot, false);
                m_OutlineRoot.transform.localPosition = Vector3.forward;
            }
            return m_OutlineRoot.transform;
        }
    }

    public LevelData CurrentLevel { get; private set; }
    /// <summary>
    /// Indexed [column, row]. Row 0 is the top row: CreateOutline treats row - 1 as "up" and row 0
    /// as the upper edge.
    /// </summary>
    public BlockSpace[,] Grid { get; private set; }
    public int RowCount { get { return CurrentLevel.MaxRow; } }
    public int ColumnCount { get { return CurrentLevel.MaxColumn; } }
    /// <summary>
    /// Returns a copy on every access, so callers cannot add or remove entries in m_AllSpaces.
    /// </summary>
    public List<BlockSpace> AllSpaces { get { return new List<BlockSpace>(m_AllSpaces); } }


    /// <summary>
    /// Loaded once per Board in Initialize, guarded by the null check on spriteInnerCorner.
    /// </summary>
    private Sprite spriteInnerCorner = null;
    private Sprite spriteOuterCorner = null;
    private Sprite spriteSegment = null;
    private Sprite spriteCheckerWhite = null;
    private Sprite spriteCheckerBlack = null;


    private Board m_Board = null;
    private GameObject m_OutlineRoot = null;
    /// <summary>
    /// Raised by 2 for each swap that Shuffle starts and lowered by OnSwapFinish, never going below
    /// zero.
    /// </summary>
    private int m_SwappingBlockCount = 0;

    /// <summary>
    /// Every space made by CreateBlockSpace, including the three extra cells of a card deck, in
    /// creation order.
    /// </summary>
    private List<BlockSpace> m_AllSpaces = new List<BlockSpace>();


    public Board(Transform _BoardRoot)
    {
        BoardRoot = _BoardRoot;
    }

    /// <summary>
    /// Walks every cell as Grid[column, row] and assumes none of them is null, then destroys the
    /// outline root and all segment, corner and checker objects under it.
    /// </summary>
    public void Clear()
    {
        for (int j = 0; j < CurrentLevel.MaxColumn; j++)
        {
            for (int i = 0; i < CurrentLevel.MaxRow; i++)
            {
                Grid[j, i].ClearFromBoard();
            }
        }

        GameObject.Destroy(m_OutlineRoot);
    }
    /// <summary>
    /// Fills Grid in two passes: first the cells, then outlines, because CreateOutline reads the
    /// types of neighbouring cells, which must already exist.
    /// </summary>
    public void Initialize(LevelData _Level)
    {
        if (spriteInnerCorner == null)
        {
            spriteInnerCorner = BlockManager.Instance.Manager.GetBoardSprite("Outline_CornerInner");
            spriteOuterCorner = BlockManager.Instance.Manager.GetBoardSprite("Outline_CornerOuter");
            spriteSegment = BlockManager.Instance.Manager.GetBoardSprite("Outline_Segment");
            spriteCheckerWhite = BlockManager.Instance.Manager.GetBoardSprite("Checker_White");
            spriteCheckerBlack = BlockManager.Instance.Manager.GetBoardSprite("Checker_Black");
        }

        CurrentLevel = _Level;

        // Cells whose square has NeedSpawn false are left null unless a card deck fills them. The
        // second loop reads every cell's Type, so the level data must cover each cell.
        Grid = new BlockSpace[ColumnCount, RowCount];
        for (int i = 0; i < ColumnCount; i++)
        {
            for (int j = 0; j < RowCount; j++)
            {
                LevelSquare s = _Level.GridData[i, j];
                if (s.NeedSpawn)
                {
                    // A card deck takes a 2x2 area. The anchor at (i, j) creates the block, and
                    // the cells right, below and diagonal get spaces sharing the anchor's Content.
                    // It needs i + 1 < ColumnCount and j + 1 < RowCount. Because the loop is
                    // column-major, a covered cell whose own square also had NeedSpawn would be
                    // overwritten when reached.
                    if (s.BlockType == BlockType.CardDeck)
                    {
                        Grid[i, j] = CreateBlockSpace(_Level.GridData[i, j], i, j);
                        Grid[i + 1, j] = CreateBlockSpace(_Level.GridData[i, j], i + 1, j, Grid[i, j].Content);
                        Grid[i, j + 1] = CreateBlockSpace(_Level.GridData[i, j], i, j + 1, Grid[i, j].Content);
                        Grid[i + 1, j + 1] = CreateBlockSpace(_Level.GridData[i, j], i + 1, j + 1, Grid[i, j].Content);
                    }
                    else
                    {
                        Grid[i, j] = CreateBlockSpace(_Level.GridData[i, j], i, j);
                    }
                }
            }
        }

        // Ghost cells get no border and no checker tile.
        for (int i = 0; i < ColumnCount; i++)
        {
            for (int j = 0; j < RowCount; j++)
            {
                if (Grid[i, j].Type == BlockSpaceType.Ghost)
                {
                    continue;
                }

                CreateOutline(i, j);
            }
        }
    }

    /// <summary>
    /// Adds 5 to the count of every block that reports IsAlarm; no block is taken off the board
    /// here.
    /// </summary>
    public void RemoveAlarmBlock()
    {
        foreach (var item in GetAllBlocks())
        {
            if (item.IsAlarm())
            {
                (item as Alarm).AddCount(5);
            }
        }
    }
    /// <summary>
    /// Collects up to range blocks in a line starting at startBlock's own cell. Any non-zero dir.x
    /// means horizontal. Left (x &lt; 0) and up (y &gt; 0) step by -1; right and down step by +1.
    /// Example: column 3, range 2, moving right gives minNum 2 and maxNum 5, so columns 3 and 4 are
    /// visited; moving left visits 3 and 2. Cells without Content are skipped, so fewer than range
    /// blocks may come back.
    /// </summary>
    public List<Block> GetBlocksInLineInDirection(Block startBlock, Vector2 dir, int range)
    {
        List<Block> blocks = new List<Block>();

        int modifier = (dir.x < 0 || dir.y > 0) ? -1 : 1;   //Right and Down are viewed as positive directions / explicit
        bool isHorizontal = (dir.x != 0 ? true : false);

        int startNum = (isHorizontal ? startBlock.Space.Column : startBlock.Space.Row);

        // The loop stops as soon as i leaves [minNum, maxNum). The bounds are clamped to the grid,
        // e.g. start 4 with range 3 in a 5-wide row gives maxNum 5, so only column 4 is visited
        // when moving right.
        int minNum = Mathf.Max(startNum - (range - 1), 0);
        int maxNum = Mathf.Min(startNum + range, (isHorizontal ? ColumnCount : RowCount));

        for (int i = startNum; i >= minNum && i < maxNum; i += modifier)
        {
            BlockSpace tempSpace = AccessFromBlockInDirection(i, isHorizontal, startBlock);
            if (tempSpace != null && tempSpace.Content != null)
            {
                blocks.Add(tempSpace.Content);
            }
        }

        return blocks;

    }

    /// <summary>
    /// Maps an index along the axis to a cell in the start block's row (horizontal) or column
    /// (vertical). The cell may be of any type.
    /// </summary>
    private BlockSpace AccessFromBlockInDirection(int x, bool horizontal, Block startBlock)
    {
        if (horizontal)
        {
            return Grid[x, startBlock.Space.Row];
        }
        else
        {
            return Grid[startBlock.Space.Column, x];
        }
    }

    #region binding
    /// <summary>
    /// Succeeds only for an in-bounds Normal cell; otherwise _Space is null and the result false.
    /// </summary>
    public bool GetSpace(int _Column, int _Row, out BlockSpace _Space)
    {
        if (_Row >= 0 && _Row < RowCount && _Column >= 0 && _Column < ColumnCount && Grid[_Column, _Row].Type == BlockSpaceType.Normal)
        {
            _Space = Grid[_Column, _Row];
            return true;
        }
        _Space = null;
        return false;
    }

    /// <summary>
    /// Returns cells of any type, ghost and blocking included; null only when out of bounds.
    /// </summary>
    public BlockSpace GetSpaceWithEmpties(int _Column, int _Row)
    {
        BlockSpace s = null;
        if (_Row >= 0 && _Row < RowCount && _Column >= 0 && _Column < ColumnCount)
        {
            s = Grid[_Column, _Row];
        }
        return s;
    }

    /// <summary>
    /// Normal cells of the row, left to right; an empty list for an out-of-range row.
    /// </summary>
    public List<BlockSpace> GetRow(int _Row)
    {
        List<BlockSpace> spaces = new List<BlockSpace>();
        if (_Row >= 0 && _Row < RowCount)
        {
            for (int i = 0; i < ColumnCount; i++)
            {
                if (Grid[i, _Row].Type == BlockSpaceType.Normal)
                {
                    spaces.Add(Grid[i, _Row]);
                }
            }
        }
        return spaces;
    }

    /// <summary>
    /// Every cell of the row regardless of type, left to right.
    /// </summary>
    public List<BlockSpace> GetRowWithEmpties(int _Row)
    {
        List<BlockSpace> spaces = new List<BlockSpace>();
        if (_Row >= 0 && _Row < RowCount)
        {
            for (int i = 0; i < ColumnCount; i++)
            {
                spaces.Add(Grid[i, _Row]);
            }
        }
        return spaces;
    }

    /// <summary>
    /// Normal cells of the column, top to bottom.
    /// </summary>
    public List<BlockSpace> GetColumn(int _Column)
    {
        List<BlockSpace> spaces = new List<BlockSpace>();
        if (_Column >= 0 && _Column < ColumnCount)
        {
            for (int i = 0; i < RowCount; i++)
            {
                if (Grid[_Column, i].Type == BlockSpaceType.Normal)
                {
                    spaces.Add(Grid[_Column, i]);
                }
            }
        }
        return spaces;
    }

    /// <summary>
    /// Every cell of the column regardless of type, top to bottom.
    /// </summary>
    public List<BlockSpace> GetColumnWithEmpties(int _Column)
    {
        List<BlockSpace> spaces = new List<BlockSpace>();
        if (_Column >= 0 && _Column < ColumnCount)
        {
            for (int i = 0; i < RowCount; i++)
            {
                spaces.Add(Grid[_Column, i]);
            }
        }
        return spaces;
    }

    /// <summary>
    /// Normal cells in a square of side 2 * _Size + 1 centred on the cell and clipped to the grid,
    /// column by column. Example: (2, 2, 1) covers columns 1 to 3 and rows 1 to 3, up to 9 cells;
    /// at (0, 0, 1) only columns and rows 0 to 1 remain.
    /// </summary>
    public List<BlockSpace> GetArea(int _Column, int _Row, int _Size)
    {
        List<BlockSpace> spaces = new List<BlockSpace>();
        int fromX = Mathf.Max(0, _Column - _Size);
        int fromY = Mathf.Max(0, _Row - _Size);
        int toX = Mathf.Min(ColumnCount - 1, _Column + _Size);
        int toY = Mathf.Min(RowCount - 1, _Row + _Size);
        for (int i = fromX; i <= toX; i++)
        {
            for (int j = fromY; j <= toY; j++)
            {
                if (Grid[i, j].Type == BlockSpaceType.Normal)
                {
                    spaces.Add(Grid[i, j]);
                }
            }
        }
        return spaces;
    }

    /// <summary>
    /// Builds a cross of two bands through the cell, each 2 * _Width + 1 cells thick. The
    /// horizontal band covers rows fromY to toY for columns up to 8 away on each side. The vertical
    /// band covers columns fromX to toX for rows up to 8 away. Both are clipped to the grid.
    /// Example: (4, 4, 0) yields row 4 from column 0 to 12 and column 4 from row 0 to 12, within
    /// bounds. The Contains checks drop cells reached twice, such as the centre when x or y is 0
    /// and the overlap of the bands.
    /// </summary>
    public List<BlockSpace> GetCrossArea(int _Column, int _Row, int _Width)
    {
        List<BlockSpace> spaces = new List<BlockSpace>();
        int fromX = Mathf.Max(0, _Column - _Width);
        int toX = Mathf.Min(ColumnCount - 1, _Column + _Width);
        int fromY = Mathf.Max(0, _Row - _Width);
        int toY = Mathf.Min(RowCount - 1, _Row + _Width);

        for (int x = 0; x < 9; x++)
        {
            if (_Column + x < ColumnCount)
            {
                for (int j = fromY; j <= toY; j++)
                {
                    if (Grid[_Column + x, j].Type == BlockSpaceType.Normal && !spaces.Contains(Grid[_Column + x, j]))
                    {
                        spaces.Add(Grid[_Column + x, j]);
                    }
                }
            }
            if (_Column - x >= 0)
            {
                for (int j = fromY; j <= toY; j++)
                {
                    if (Grid[_Column - x, j].Type == BlockSpaceType.Normal && !spaces.Contains(Grid[_Column - x, j]))
                    {
                        spaces.Add(Grid[_Column - x, j]);
                    }
                }
            }
        }
        for (int y = 0; y < 9; y++)
        {
            if (_Row + y < RowCount)
            {
                for (int i = fromX; i <= toX; i++)
                {
                    if (Grid[i, _Row + y].Type == BlockSpaceType.Normal && !spaces.Contains(Grid[i, _Row + y]))
                    {
                        spaces.Add(Grid[i, _Row + y]);
                    }
                }
            }
            if (_Row - y >= 0)
            {
                for (int i = fromX; i <= toX; i++)
                {
                    if (Grid[i, _Row - y].Type == BlockSpaceType.Normal && !spaces.Contains(Grid[i, _Row - y]))
                    {
                        spaces.Add(Grid[i, _Row - y]);
                    }
                }
            }
        }

        return spaces;
    }

    /// <summary>
    /// Tests only Normal cells, in column-major order.
    /// </summary>
    public List<BlockSpace> FindSpace(Predicate<BlockSpace> _Predicate)
    {
        List<BlockSpace> spaces = new List<BlockSpace>();

        for (int i = 0; i < ColumnCount; i++)
        {
            for (int j = 0; j < RowCount; j++)
            {
                if (Grid[i, j].Type == BlockSpaceType.Normal && _Predicate(Grid[i, j]))
                {
                    spaces.Add(Grid[i, j]);
                }
            }
        }

        return spaces;
    }

    /// <summary>
    /// Filters a fresh list from GetAllBlocks, so removing non-matches does not touch the board.
    /// </summary>
    public List<Block> FindBlocks(Predicate<Block> _Predicate)
    {
        List<Block> blocks = GetAllBlocks();
        blocks.RemoveAll(T => !_Predicate(T));

        return blocks;
    }

    /// <summary>
    /// Scans columns left to right and each column from the bottom row up. It returns the lowest
    /// match in the leftmost column that has one, or null.
    /// </summary>
    public BlockSpace FindFirstFromBottomLeft(Predicate<BlockSpace> _Predicate)
    {
        for (int x = 0; x < ColumnCount; x++)
        {
            for (int y = RowCount - 1; y >= 0; y--)
            {
                if (Grid[x, y].Type == BlockSpaceType.Normal && _Predicate(Grid[x, y]))
                {
                    return Grid[x, y];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Scans rows from the top, each left to right, and returns the first Normal match or null.
    /// </summary>
    public BlockSpace FindFirstFromTopLeft(Predicate<BlockSpace> _Predicate)
    {
        for (int y = 0; y < RowCount; y++)
        {
            for (int x = 0; x < ColumnCount; x++)
            {
                if (Grid[x, y].Type == BlockSpaceType.Normal && _Predicate(Grid[x, y]))
                {
                    return Grid[x, y];
                }
            }
        }
        return null;
    }
    #endregion  
    /// <summary>
    /// Goes through the copy from AllSpaces and keeps the Content of Normal spaces that have one.
    /// </summary>
    public List<Block> GetAllBlocks()
    {
        List<Block> blocks = new List<Block>();
        foreach (BlockSpace space in AllSpaces)
        {
            if (space.Type == BlockSpaceType.Normal
                && space.Content != null)
            {
                blocks.Add(space.Content);
            }
        }
        return blocks;
    }

    /// <summary>
    /// Each of these checks returns false off the grid, so IsNotGhost is not the negation of
    /// IsGhost there; CreateOutline relies on this and handles edges separately.
    /// </summary>
    public bool IsGhost(int _Column, int _Row)
    {
        return _Row >= 0 && _Row < RowCount && _Column >= 0 && _Column < ColumnCount && Grid[_Column, _Row].Type == BlockSpaceType.Ghost;
    }
    public bool IsNotGhost(int _Column, int _Row)
    {
        return _Row >= 0 && _Row < RowCount && _Column >= 0 && _Column < ColumnCount && Grid[_Column, _Row].Type != BlockSpaceType.Ghost;
    }

    public bool IsNormal(int _Column, int _Row)
    {
        return _Row >= 0 && _Row < RowCount && _Column >= 0 && _Column < ColumnCount && Grid[_Column, _Row].Type == BlockSpaceType.Normal;
    }

    public bool IsBlocking(int _Column, int _Row)
    {
        return _Row >= 0 && _Row < RowCount && _Column >= 0 && _Column < ColumnCount && Grid[_Column, _Row].Type == BlockSpaceType.Blocking;
    }

    public bool IsNormalAndEmpty(int _Column, int _Row)
    {
        if (_Row >= 0 && _Row < RowCount && _Column >= 0 && _Column < ColumnCount)
        {
            return Grid[_Column, _Row].Type == BlockSpaceType.Normal && Grid[_Column, _Row].Content == null;
        }
        return false;
    }

    /// <summary>
    /// Works per column from the bottom row up. With falling, an empty cell is skipped when
    /// IsHaveSolidAbove holds. Each generated cell gets a running index within its column: empties
    /// at rows 7 and 6 receive 1 and 2, and skipped cells do not advance it.
    /// </summary>
    public void GenerateNewItems(bool _Falling = true)
    {
        for (int i = 0; i < ColumnCount; i++)
        {
            int columnCount = 0;
            for (int j = RowCount - 1; j >= 0; j--)
            {
                if (IsNormalAndEmpty(i, j))
                {
                    if (_Falling && Grid[i, j].IsHaveSolidAbove())
                    {
                        continue;
                    }
                    Grid[i, j].GenerateItem(_Falling, ++columnCount);
                }
            }
        }
    }

    #region Shuffle
    /// <summary>
    /// Fewer than two shuffleable blocks ends the game. If some block has a normal-block neighbour,
    /// a repeated BlockType allows a real shuffle; with all types distinct, one block is rewritten
    /// instead. Without any normal neighbour, ResolveSpecialCase turns a neighbour into a matching
    /// type.
    /// </summary>
    public IEnumerator TryShuffle()
    {
        List<Block> shufflingBlocks = GetAllBlocks();
        shufflingBlocks.RemoveAll(T => !T.CanBeShuffled());

        if (shufflingBlocks.Count < 2)
        {
            Debug.Log("Game over 1");
            GameLoop.State = GameState.GameOver;
            yield break;
        }

        if (IsPossibleShuffle(shufflingBlocks))
        {
            if (IsPossibleMatch(shufflingBlocks))
            {
                yield return LevelManager.Instance.StartCoroutine(Shuffle(shufflingBlocks));
            }
            else
            {
                //change a block
                yield return LevelManager.Instance.StartCoroutine(ResolveNoPossibleMatch(shufflingBlocks));
            }
        }
        else
        {
            yield return LevelManager.Instance.StartCoroutine(ResolveSpecialCase(shufflingBlocks));
        }
    }

    /// <summary>
    /// True as soon as any listed block has a neighbour whose type passes
    /// NormalBlock.IsNormalBlock. The neighbours themselves need not be shuffleable.
    /// </summary>
    private bool IsPossibleShuffle(List<Block> _AllBlocks)
    {
        foreach (Block block in _AllBlocks)
        {
            List<Block> neighboors = block.Space.GetNeighboorsBlock();
            foreach (Block neighboor in neighboors)
            {
                if (NormalBlock.IsNormalBlock(neighboor.BlockType))
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// True at the first repeated BlockType, e.g. types [A, B, A] return true when the second A is
    /// reached; all distinct returns false.
    /// </summary>
    private bool IsPossibleMatch(List<Block> _AllBlocks)
    {
        List<BlockType> encounteredTypes = new List<BlockType>();
        foreach (Block block in _AllBlocks)
        {
            if (encounteredTypes.Contains(block.BlockType))
            {
                return true;
            }
            encounteredTypes.Add(block.BlockType);
        }
        return false;
    }

    /// <summary>
    /// Shrinks the first block over 0.3 s, then turns its space into the second block's type and
    /// destroys the block TransformInto returns. The two blocks then share a type. Indexes 0 and 1
    /// are safe because TryShuffle has ensured at least two blocks. The wait ends when the callback
    /// runs, so the scale-back tween may still be playing after this returns.
    /// </summary>
    IEnumerator ResolveNoPossibleMatch(List<Block> _AllBlocks)
    {
        BlockSpace space01 = _AllBlocks[0].Space;
        BlockType newType = _AllBlocks[1].BlockType;
        Block oldBlock = null;
        bool isComplete = false;
        Sequence seq = DOTween.Sequence();
        seq.Append(space01.Content.transform.DOScale(0f, 0.3f));
        seq.AppendCallback(() =>
        {
            oldBlock = space01.TransformInto(newType);
            oldBlock.Destroy();
            isComplete = true;
        });
        seq.Append(space01.Content.transform.DOScale(0.54f, 0.3f));
        yield return new WaitUntil(() =>
        {
            return isComplete == true;
        });
    }
    /// <summary>
    /// Finds the first block with any neighbour, preferring neighbours that are normal blocks and
    /// not caged; if none qualify, any neighbour is accepted. With no neighbours at all the game
    /// ends.
    /// </summary>
    IEnumerator ResolveSpecialCase(List<Block> _AllBlocks)
    {
        BlockSpace space01 = null;
        BlockSpace space02 = null;
        for (int i = 0; i < _AllBlocks.Count; i++)
        {
            List<Block> neighboors = _AllBlocks[i].Space.GetNeighboorsBlock();
            List<Block> tempNeighboors = neighboors.ToList<Block>();
            tempNeighboors.RemoveAll(T => (!NormalBlock.IsNormalBlock(T.BlockType) 
            || T.IsUnderCageEffect()));
            if (tempNeighboors.Count > 0)
            {
                neighboors = tempNeighboors;
            }

            if (neighboors.Count > 0)
            {
                space01 = _AllBlocks[i].Space;
                space02 = neighboors[0].Space;
                break;
            }
        }

        if (space01 == null)
        {
            Debug.Log("Game over 2");
            GameLoop.State = GameState.GameOver;
            yield break;
        }
        // The neighbour becomes the found block's type, giving the two a shared type, and a
        // Transform trigger is sent for the block TransformInto returns.
        BlockType newType = space01.Content.BlockType;
        Block oldBlock = null;
        bool isComplete = false;
        Sequence seq = DOTween.Sequence();
        seq.Append(space02.Content.transform.DOScale(0f, 0.3f));
        seq.AppendCallback(() =>
        {
            oldBlock = space02.TransformInto(newType);
            LevelManager.Instance.ExecuteTrigger(new TriggerContext(ETriggerContext.Transform, oldBlock));
            isComplete = true;
        });
        seq.Append(space01.Content.transform.DOScale(0.54f, 0.3f));
        yield return new WaitUntil(() =>
        {
            return isComplete == true;
        });
    }

    /// <summary>
    /// Each round starts as many random swaps as there are blocks and waits for all of them. The
    /// two indexes may be equal. Rounds repeat while LevelManager reports no possible move. The
    /// 1000th round starts its swaps, then sets GameOver and exits without waiting for them.
    /// </summary>
    IEnumerator Shuffle(List<Block> _ShufflingBlocks)
    {
        int remainingShuffles = 1000;

        do
        {
            remainingShuffles--;
            List<Coroutine> coroutines = new List<Coroutine>();

            for (int i = 0; i < _ShufflingBlocks.Count; i++)
            {
                int index1 = UnityEngine.Random.Range(0, _ShufflingBlocks.Count);
                Block block01 = _ShufflingBlocks[index1];
                int index2 = UnityEngine.Random.Range(0, _ShufflingBlocks.Count);
                Block block02 = _ShufflingBlocks[index2];
                m_SwappingBlockCount += 2;
                coroutines.Add(LevelManager.Instance.StartCoroutine(Swap(block01, block02, OnSwapFinish)));
            }

            if (remainingShuffles <= 0)
            {
                Debug.Log("Game over 3");
                GameLoop.State = GameState.GameOver;
                yield break;
            }

            foreach (var item in coroutines)
            {
                yield return item;
            }

        } while (LevelManager.Instance.NoPossibleMove());

    }

    /// <summary>
    /// Called once per finished fall; each swap hands it to two falls, matching the += 2 in
    /// Shuffle.
    /// </summary>
    void OnSwapFinish()
    {
        m_SwappingBlockCount--;
        if (m_SwappingBlockCount <= 0)
        {
            m_SwappingBlockCount = 0;
        }
    }

    /// <summary>
    /// Both blocks are detached from their spaces before either fall starts, so each moves into the
    /// other's captured space. If either block is null or cannot be shuffled, nothing happens and
    /// onSwapFinish is not passed on.
    /// </summary>
    public IEnumerator Swap(Block _BlockA, Block _BlockB, Action onSwapFinish = null)
    {

        if (_BlockA != null && _BlockB != null && _BlockA.CanBeShuffled() && _BlockB.CanBeShuffled())
        {
            BlockSpace spaceA = _BlockA.Space;
            BlockSpace spaceB = _BlockB.Space;

            _BlockA.Space = null;
            _BlockB.Space = null;

            Coroutine c1 = LevelManager.Instance.StartCoroutine(_BlockA.MakeFallToCoroutine(spaceB, onSwapFinish));
            Coroutine c2 = LevelManager.Instance.StartCoroutine(_BlockB.MakeFallToCoroutine(spaceA, onSwapFinish));

            yield return c1;
            yield return c2;

        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// With no block given, the space is set up from the level square; otherwise it is set up
    /// around the shared block of a card deck. Every space is registered in m_AllSpaces.
    /// </summary>
    private BlockSpace CreateBlockSpace(LevelSquare _Square, int _Column, int _Row, Block _Block = null)
    {
        BlockSpace space = new BlockSpace(this, _Column, _Row);

        if (_Block == null)
        {
            space.Init(_Square);
        }
        else
        {
            space.Init(_Block);
        }
        m_AllSpaces.Add(space);

        return space;
    }
    #region Outline
    /// <summary>
    /// A side gets a border segment when it is the grid edge or faces a ghost cell. Edges are
    /// tested by index because IsGhost is false off the grid.
    /// </summary>
    private void CreateOutline(int _Col, int _Row)
    {
        bool ghostUp = IsGhost(_Col, _Row - 1);
        bool ghostDown = IsGhost(_Col, _Row + 1);
        bool ghostLeft = IsGhost(_Col - 1, _Row);
        bool ghostRight = IsGhost(_Col + 1, _Row);

        bool lastLeft = (_Col == 0);
        bool lastRight = (_Col == ColumnCount - 1);
        bool lastUp = (_Row == 0);
        bool lastDown = (_Row == RowCount - 1);

        bool left = (lastLeft ? true : ghostLeft);
        bool right = (lastRight ? true : ghostRight);
        bool up = (lastUp ? true : ghostUp);
        bool down = (lastDown ? true : ghostDown);

        if (left)
        {
            SpawnSegment(Vector3.left, 0, _Col, _Row);
        }
        if (right)
        {
            SpawnSegment(Vector3.right, 180, _Col, _Row);
        }
        if (up)
        {
            SpawnSegment(Vector3.up, -90, _Col, _Row);
        }
        if (down)
        {
            SpawnSegment(Vector3.down, 90, _Col, _Row);
        }

        // An inner corner goes where the diagonal neighbour is a ghost but both adjacent sides are
        // not, the notch of an L-shaped board.
        bool ghostUpLeft = IsGhost(_Col - 1, _Row - 1);
        bool ghostUpRight = IsGhost(_Col + 1, _Row - 1);
        bool ghostDownLeft = IsGhost(_Col - 1, _Row + 1);
        bool ghostDownRight = IsGhost(_Col + 1, _Row + 1);

        Vector2 dirUpLeft = new Vector2(-1, 1);
        Vector2 dirUpRight = new Vector2(1, 1);
        Vector2 dirDownLeft = new Vector2(-1, -1);
        Vector2 dirDownRight = new Vector2(1, -1);


        if (ghostUpLeft && !ghostUp && !ghostLeft)
        {
            SpawnCorner(dirUpLeft, 0, false, _Col, _Row);
        }
        if (ghostUpRight && !ghostUp && !ghostRight)
        {
            SpawnCorner(dirUpRight, -90, false, _Col, _Row);
        }
        if (ghostDownLeft && !ghostDown && !ghostLeft)
        {
            SpawnCorner(dirDownLeft, 90, false, _Col, _Row);
        }
        if (ghostDownRight && !ghostDown && !ghostRight)
        {
            SpawnCorner(dirDownRight, 180, false, _Col, _Row);
        }

        // An outer corner goes where two adjacent sides both have borders, e.g. the top-left cell
        // of the grid gets one up-left.
        if (left)
        {
            if (up)
            {
                SpawnCorner(dirUpLeft, 0, true, _Col, _Row);
            }
            if (down)
            {
                SpawnCorner(dirDownLeft, 90, true, _Col, _Row);
            }
        }
        if (right)
        {
            if (down)
            {
                SpawnCorner(dirDownRight, 180, true, _Col, _Row);
            }
            if (up)
            {
                SpawnCorner(dirUpRight, -90, true, _Col, _Row);
            }
        }
        //Checker
        if (_Row % 2 == 0)
        {
            // Black when column and row have the same parity, i.e. column + row even: (0, 0) is
            // black and (1, 0) white.
            SpawnChecker((_Col % 2 == 0), _Col, _Row);
        }
        else
        {
            SpawnChecker((_Col % 2 == 1), _Col, _Row);
        }
    }
    /// <summary>
    /// Placed relative to the cell's Position inside BoardOutlinesRoot; the rotation is in degrees
    /// about z.
    /// </summary>
    private GameObject SpawnSegment(Vector3 dir, float rotation, int _Col, int _Row)
    {
        GameObject segment = new GameObject();
        segment.name = "segment " + "[" + _Col + "," + _Row + "]";
        segment.transform.SetParent(BoardOutlinesRoot, false);
        segment.transform.localPosition = Grid[_Col, _Row].Position + dir * BORDER_OFFSET;
        SpriteRenderer renderer = segment.AddComponent<SpriteRenderer>();
        renderer.sprite = spriteSegment;
        renderer.sortingOrder = BORDER_SORTING_ORDER;
        segment.transform.localRotation = Quaternion.Euler(0, 0, rotation);
        return segment;
    }
    /// <summary>
    /// Receives a Vector2 direction that is widened to a Vector3 with z 0, giving diagonal offsets
    /// such as (-0.4, 0.4, 0).
    /// </summary>
    private GameObject SpawnCorner(Vector3 dir, float rotation, bool outer, int _Col, int _Row)
    {
        GameObject corner = new GameObject();
        corner.name = "corner " + "[" + _Col + "," + _Row + "]";
        corner.transform.SetParent(BoardOutlinesRoot, false);
        corner.transform.localPosition = Grid[_Col, _Row].Position + dir * BORDER_OFFSET;
        SpriteRenderer renderer = corner.AddComponent<SpriteRenderer>();
        renderer.sprite = (!outer ? spriteInnerCorner : spriteOuterCorner);
        renderer.sortingOrder = BORDER_SORTING_ORDER + 1;
        corner.transform.localRotation = Quaternion.Euler(0, 0, rotation);
        return corner;
    }
    /// <summary>
    /// Centred on the cell with no offset or rotation.
    /// </summary>
    private GameObject SpawnChecker(bool black, int _Col, int _Row)
    {
        GameObject checker = new GameObject();
        checker.name = "checker " + "[" + _Col + "," + _Row + "]";
        checker.transform.SetParent(BoardOutlinesRoot, false);
        checker.transform.localPosition = Grid[_Col, _Row].Position;
        SpriteRenderer renderer = checker.AddComponent<SpriteRenderer>();
        renderer.sprite = (black ? spriteCheckerBlack : spriteCheckerWhite);
        renderer.sortingOrder = CHECKER_SORTING_ORDER;
        return checker;
    }
    #endregion
    #endregion
}

public class AnimEventReceiver : MonoBehaviour
{
    /// <summary>
    /// Has no body, so calling it has no effect.
    /// </summary>
    public void NewEvent()
    {

    }

}

public class DisableFrustumCulling : MonoBehaviour
{

    private Camera cam;

    /// <summary>
    /// Needs a Camera on the same GameObject; otherwise cam stays null and OnPreCull throws.
    /// </summary>
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void OnPreCull()
    {
        // Before each cull, the camera's volume is replaced by an orthographic box about 199998
        // units wide and tall with depth 0.001 to 99999, shifted along z by half that depth and
        // applied in camera space. Renderers within that box are not culled.
        cam.cullingMatrix =
             Matrix4x4.Ortho(-99999, 99999, -99999, 99999, 0.001f, 99999)
             * Matrix4x4.Translate(Vector3.forward * -99999 / 2f)
             * cam.worldToCameraMatrix;
    }

    void OnDisable()
    {
        // Restores the culling volume that the camera derives itself.
        cam.ResetCullingMatrix();
    }
}

public class BoosterManager : IInitializable
{
	/// <summary>
	/// Filled by Zenject injection before Initialize runs.
	/// </summary>
	[Inject]
	private PawBooster _pawBooster;
	[Inject]
	private LaserBooster _LaserBooster;
	[Inject]
	private ScoopBooster _ScoopBooster;
	[Inject]
	private DusterBooster _DusterBooster;
	[Inject]
	private SwapBooster _SwapBooster;

	Dictionary<BoostType, AbstractBooster> availableBoosters;

	public BoosterManager(){
		
	}


	/// <summary>
	/// Zenject calls this for IInitializable after injection. GetBoost throws until it has run,
	/// because the dictionary is still null.
	/// </summary>
	public void Initialize()
	{
		availableBoosters = new Dictionary<BoostType, AbstractBooster>
		{
			{ BoostType.Paw, _pawBooster },
			{ BoostType.Laser, _LaserBooster },
			{ BoostType.Scoop, _ScoopBooster },
			{ BoostType.Duster, _DusterBooster },
			{ BoostType.Swap, _SwapBooster }
		};
	}

    /// <summary>
    /// The lookup key is LevelManager.Instance.ActivatedBoost.Type, not the type argument. On a
    /// miss, boost is null and the result is false.
    /// </summary>
    public bool GetBoost(BoostType type, out AbstractBooster boost)
    {
		if (availableBoosters.TryGetValue(LevelManager.Instance.ActivatedBoost.Type, out boost))
		{
			return true;
		}
		else
			return false;
	}
}
public abstract class AbstractBooster
{


	public abstract bool CanTarget(Block target);
	public abstract TriggerContext TryExecute(Block tappedBlock, LevelManager levelManager);
	public abstract IEnumerator Finalizer( TriggerChainLink chainLink );

    protected AbstractBooster(){        

    }

    public virtual void Reset(){

    }

    /// <summary>
    /// True only for the Duster, Paw, Scoop and Laser contexts.
    /// </summary>
    public static bool IsBooster( ETriggerContext context ){
        return context == ETriggerContext.Duster ||
               context == ETriggerContext.Paw    ||
               context == ETriggerContext.Scoop  ||           
               context == ETriggerContext.Laser;
    }
}
