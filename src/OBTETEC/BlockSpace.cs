/*
 * Represents one cell of the match board. It holds the block in the cell and an optional bubble
 * overlay, maps grid coordinates to local positions and back, and finds neighbouring cells through
 * the board's Grid. It also builds blocks from a BlockType through SpawnBlock, which creates the
 * GameObject, records it as Content and calls the block's Setup. The cell can also refill itself
 * from the drop manager and drop its block to the lowest free cell below. Grid is indexed [column,
 * row], with row 0 at the top and rows increasing downward.
 */
using System.Collections.Generic;
using UnityEngine;
using static Utils;

namespace OBTETEC
{
	public class BlockSpace
	{
		/// <summary>
		/// Distance in local units between neighbouring cell centres on both axes; every coordinate
		/// conversion and the spawn height of refilled blocks scale by it.
		/// </summary>
		public const float c_SpaceSize = 0.82f;
		public const int minSortingOrder = 1;

		/// <summary>
		/// Owning board; used for its grid, its row and column counts, its BoardRoot parent and its
		/// current level data.
		/// </summary>
		private Board m_Board = null;

		private GameObject m_OutLine = null;
		/// <summary>
		/// Renderer of the bubble overlay; it exists only while Effect is Bubble and is destroyed
		/// when the effect returns to None.
		/// </summary>
		private SpriteRenderer m_EffectObject = null;
		private BlockEffect m_SpaceEffect = BlockEffect.None;
		private Block m_Content = null;

		/// <summary>
		/// Position is computed once here from the coordinates, so a cell never moves after
		/// construction.
		/// </summary>
		public BlockSpace(Board _Board, int _Column, int _Row)
		{
			m_Board = _Board;
			Column = _Column;
			Row = _Row;
			Position = BoardCoordsToLocalPos(_Column, _Row);

		}

		public SpriteRenderer RendererEffect
		{
			get { return m_EffectObject; }
		}

		//Get Coordinates With reference at the grid
		public static Pair<int> LocalPosToBoardCoords(Vector2 pos)
		{
			return new Pair<int>(Mathf.RoundToInt((pos.x / c_SpaceSize)), Mathf.RoundToInt(((-pos.y / c_SpaceSize))));
		}
		/// <summary>
		/// Inverse of LocalPosToBoardCoords: column 2, row 3 gives (1.64, -2.46), which maps back
		/// to (2, 3).
		/// </summary>
		public static Vector2 BoardCoordsToLocalPos(int _Column, int _Row)
		{
			return new Vector2(_Column * c_SpaceSize, -_Row * c_SpaceSize);
		}

		public string StrPosition
		{
			get
			{
				return "(" + Column + "," + Row + ")";
			}
		}

		public Block Content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		/// <summary>
		/// The setter is private; AddEffect, PopBubble and Init are the ways in. Only None and
		/// Bubble are handled, and any other value leaves both the stored effect and the overlay
		/// unchanged.
		/// </summary>
		public BlockEffect Effect
		{
			get { return m_SpaceEffect; }
			private set

			{
				switch (value)
				{
				case BlockEffect.None:
					// Clearing the effect destroys the overlay object and drops the reference, so
					// a later Bubble builds a fresh one.
					if (m_EffectObject != null)
					{
						GameObject.Destroy(m_EffectObject.gameObject);
						m_EffectObject = null;
					}
					m_SpaceEffect = value;
					break;
				case BlockEffect.Bubble:
					// The overlay is created only once, so setting Bubble again just reassigns the
					// sprite.
					if (m_EffectObject == null)
					{
						GameObject effectGo = new GameObject("Effect");
						effectGo.transform.SetParent(m_Board.BoardRoot, false);
						// The overlay sits 0.4 back on z, further than the block's 0.2 offset in
						// CreateBlockObject, and is scaled to 1.25 times a block.
						effectGo.transform.localPosition = Position + Vector3.back * 0.4f;
						effectGo.transform.localScale = new Vector3(Block.c_Scale, Block.c_Scale, 1) * 1.25f;
						m_EffectObject = effectGo.AddComponent<SpriteRenderer>();
						// Adding 20 puts the overlay above the row-based orders of the rows below
						// it, which go down in steps of 2.
						m_EffectObject.sortingOrder = GetCorrectSortingOrder(m_Board, Row) + 20;
					}

					m_SpaceEffect = value;
					m_EffectObject.sprite = Block.GetEffectSprite(m_SpaceEffect);
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Upper rows get higher orders: with 9 rows, row 0 gives 18 and row 8 gives 2. The step of
		/// 2 leaves a free value between rows.
		/// </summary>
		public static int GetCorrectSortingOrder(Board board, int row)
		{
			return (board.RowCount - row) * 2;
		}

		/// <summary>
		/// The neighbour properties below return null past a board edge instead of reading outside
		/// Grid. They do not filter by space type, so ghost and blocking cells are returned like
		/// any other.
		/// </summary>
		public BlockSpace Left
		{
			get
			{
				if (Column > 0)
				{
					return m_Board.Grid[Column - 1, Row];
				}
				else
				{
					return null;
				}
			}
		}

		public BlockSpace Over
		{
			get
			{
				if (Row > 0)
				{
					return m_Board.Grid[Column, Row - 1];
				}
				else
				{
					return null;
				}
			}
		}

		public BlockSpace OverLeft
		{
			get
			{
				if (Row > 0 && Column > 0)
				{
					return m_Board.Grid[Column - 1, Row - 1];
				}
				else
				{
					return null;
				}
			}
		}

		public BlockSpace OverRight
		{
			get
			{
				if (Row > 0 && Column < m_Board.ColumnCount - 1)
				{
					return m_Board.Grid[Column + 1, Row - 1];
				}
				else
				{
					return null;
				}
			}
		}

		public Vector3 Position
		{
			get;
			private set;
		}
		/// <summary>
		/// Converts the local position through the level's game field transform, and gives
		/// Vector3.zero when there is no level manager or game field.
		/// </summary>
		public Vector3 WorldPosition
		{
			get
			{
				if ((LevelManager.Instance != null) && (LevelManager.Instance.gameField != null))
				{
					return LevelManager.Instance.gameField.transform.TransformPoint (Position);
				}
				return Vector3.zero;
			}
		}

		public int Column
		{
			get;
			private set;
		}
		public int Row
		{
			get;
			private set;
		}

		public BlockSpace Right
		{
			get
			{
				if (Column < m_Board.ColumnCount - 1)
				{
					return m_Board.Grid[Column + 1, Row];
				}
				else
				{
					return null;
				}
			}
		}

		public BlockSpaceType Type
		{
			get;
			protected set;
		}

		public BlockSpace Under
		{
			get
			{
				if (Row < m_Board.RowCount - 1)
				{
					return m_Board.Grid[Column, Row + 1];
				}
				else
				{
					return null;
				}
			}
		}

		public BlockSpace UnderLeft
		{
			get
			{
				if (Row < m_Board.RowCount - 1 && Column > 0)
				{
					return m_Board.Grid[Column - 1, Row + 1];
				}
				else
				{
					return null;
				}
			}
		}

		public BlockSpace UnderRight
		{
			get
			{
				if (Row < m_Board.RowCount - 1 && Column < m_Board.ColumnCount - 1)
				{
					return m_Board.Grid[Column + 1, Row + 1];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Offsets are in grid steps, with a positive yOffset pointing down. The call returns null
		/// if the target falls outside the board: from (0, 0), an offset of (-1, 0) gives null.
		/// </summary>
		public BlockSpace GetSpaceWithOffset(int xOffset, int yOffset)
		{
			int x = Column + xOffset;
			int y = Row + yOffset;

			if (y >= 0 && y < m_Board.RowCount && x >= 0 && x < m_Board.ColumnCount)
			{
				return m_Board.Grid[Column + xOffset, Row + yOffset];
			}

			return null;
		}

		/// <summary>
		/// Destroys only the block's GameObject; the Content field and any bubble overlay are not
		/// touched here.
		/// </summary>
		public void ClearFromBoard()
		{    
			if (Content != null)
			{
				GameObject.Destroy(Content.gameObject);
			}
		}

		/// <summary>
		/// A bubble in the level data goes on the cell, and the block under it is spawned with no
		/// effect. Any other effect from the level square is handed to the block itself.
		/// </summary>
		public void Init(LevelSquare _Square)
		{
			BlockEffect bubblePacifier = _Square.Effect;
			switch (_Square.Effect)
			{
			case BlockEffect.Bubble:
				{
					Effect = _Square.Effect;
					bubblePacifier = BlockEffect.None;
				}
				break;
			default:
				break;
			}

			// Level setup spawns without the fade-in that refills use.
			SpawnBlock(_Square.BlockType, bubblePacifier, _Square.IntParam, false);

		}

		/// <summary>
		/// Copies the space type and content of the cell that the given block currently points to.
		/// </summary>
		public void Init(Block _Block)
		{
			Type = _Block.Space.Type;
			Content = _Block.Space.Content;
		}

		public bool HasBubble()
		{
			switch (Effect)
			{
			case BlockEffect.Bubble:
				{
					return true;
				}
			default:
				break;
			}
			return false;
		}

		public void AddEffect(BlockEffect _Effect)
		{
			Effect = _Effect;
		}

		public void PopBubble()
		{
			switch (Effect)
			{
			case BlockEffect.Bubble:
				{
					Effect = BlockEffect.None;
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Walks upward from the cell directly above to row 0. It stops with true at the first
		/// Blocking cell or at any block that IsMoveable reports as not moveable. It returns false
		/// for row 0 or for an open column.
		/// </summary>
		public bool IsHaveSolidAbove()
		{
			for (BlockSpace spaceIte = Over; spaceIte != null ; spaceIte = spaceIte.Over)
			{
				if (spaceIte.Type == BlockSpaceType.Blocking)
					return true;
				if (spaceIte.Content != null && spaceIte.Content.IsMoveable() == false)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Refills this cell. The drop manager's queued next block is tried first; BlockType.Empty
		/// from it means nothing is queued. In that case a falling refill draws from the weighted
		/// list for this column and row, which may also yield a parameter. A non-falling refill
		/// reuses the block type stored in the level's grid data for this cell.
		/// </summary>
		public void GenerateItem(bool _Falling, int _CountAlreadySpawned)
		{
			BlockType newBlockType = ItemDropManager.Instance != null ? ItemDropManager.Instance.GetNextBlockToSpawn() : (BlockType)(-1);
			int newBlockParam = 0;

			if (newBlockType == BlockType.Empty)
			{
				if (_Falling)
				{
					newBlockType = ItemDropManager.Instance.GetItemFromWeightedList(Column, Row, out newBlockParam);
				}
				else
				{
					newBlockType = m_Board.CurrentLevel.GridData[Column, Row].BlockType;
				}
			}
			// Refills always spawn with the fade flag set and no effect.
			SpawnBlock(newBlockType, BlockEffect.None, newBlockParam, true);


			// The new block is placed above the board before it falls. The count of blocks already
			// spawned in this refill stacks them upward: with 2 already spawned, it starts at y =
			// 1.64 and falls to this cell.
			if (_Falling && Content != null)
			{
				// Ghost or unhandled types create no block, so Content may be null and nothing
				// falls.
				Content.transform.localPosition =
					new Vector2(Column * c_SpaceSize, _CountAlreadySpawned * c_SpaceSize);

				Content.MakeFallTo(this, false, null);

			}
		}

		/// <summary>
		/// Flood-fills through the four orthogonal neighbours, adding every connected cell that
		/// satisfies the predicate to _List. It returns false at once if this cell fails. With an
		/// empty starting list, true means at least one other cell joined the group.
		/// </summary>
		public bool FindInNeighboors(ref List<BlockSpace> _List, System.Predicate<BlockSpace> _Predicate)
		{
			if (_Predicate.Invoke(this) == false)
				return false;
			
			_List.Add(this);
			List<BlockSpace> neighboors = GetNeighboors();
			foreach (BlockSpace it in neighboors)
			{
				it.FindAroundInternal(ref _List, this, _Predicate);
			}

			// Count > 1 relies on the list holding only this cell before the search; entries
			// already in the list from the caller count too.
			return _List.Count > 1;
		}

		/// <summary>
		/// Matches if any of the block's three goal views equals the goal. A block carrying the
		/// Pumpkin1 effect never counts.
		/// </summary>
		public bool ContentIsMatchingGoal(CollectGoal _Goal)
		{
			return Content != null && (Content.AsGoal() == _Goal || Content.AsSecondaryGoal() == _Goal || Content.AsEffectGoal() == _Goal) && Content.Effect != BlockEffect.Pumpkin1;
		}

		/// <summary>
		/// Order is Over, Right, Under, Left, and cells off the board are skipped. _Except drops
		/// the cell the flood fill just came from.
		/// </summary>
		public List<BlockSpace> GetNeighboors(BlockSpace _Except = null)
		{
			List<BlockSpace> result = new List<BlockSpace>();
			if (Over != null && Over != _Except)
			{
				result.Add(Over);
			}

			if (Right != null && Right != _Except)
			{
				result.Add(Right);
			}

			if (Under != null && Under != _Except)
			{
				result.Add(Under);
			}

			if (Left != null && Left != _Except)
			{
				result.Add(Left);
			}
			return result;
		}

		/// <summary>
		/// Same order as GetNeighboors, but returns the blocks held by the neighbour cells and
		/// skips empty ones.
		/// </summary>
		public List<Block> GetNeighboorsBlock()
		{
			List<Block> result = new List<Block>();
			if (Over != null && Over.Content != null)
			{
				result.Add(Over.Content);
			}

			if (Right != null && Right.Content != null)
			{
				result.Add(Right.Content);
			}

			if (Under != null && Under.Content != null)
			{
				result.Add(Under.Content);
			}

			if (Left != null && Left.Content != null)
			{
				result.Add(Left.Content);
			}
			return result;
		}

		/// <summary>
		/// True only for the four orthogonal neighbours: for a cell at (3, 5), (3, 4) and (2, 5)
		/// return true, while the diagonal (4, 4) and (3, 5) itself return false.
		/// </summary>
		public bool IsNeighbourSpace(int _Col, int _Row)
		{
			if ((_Row - 1) == Row || (_Row + 1) == Row)
			{
				if (_Col == Column)
				{
					return true;
				}
			}

			if ((_Col - 1) == Column || (_Col + 1) == Column)
			{
				if (_Row == Row)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The power-ups here are the six yarn balls, dynamite, and both mouse orientations.
		/// </summary>
		public bool ContainsPowerUp()
		{
			if (Content != null)
			{
				BlockType type = Content.BlockType;
				switch (type)
				{
				case BlockType.YarnBall_Yellow:
				case BlockType.YarnBall_Red:
				case BlockType.YarnBall_Blue:
				case BlockType.YarnBall_Green:
				case BlockType.YarnBall_Purple:
				case BlockType.YarnBall_Orange:
				case BlockType.Dynamite:
				case BlockType.Mouse:
				case BlockType.MouseVertical:
					return true;
				default:
					break;
				}
			}

			return false;
		}

		/// <summary>
		/// A cell counts as not replaceable if it is not Normal, holds a power-up, is empty, or its
		/// block reports that it cannot be replaced before a win.
		/// </summary>
		public bool ContainsPreWinNotReplaceableBlock()
		{
			return Type != BlockSpaceType.Normal || ContainsPowerUp() || Content == null || Content.IsPreWinReplaceableBlock() == false;
		}

		/// <summary>
		/// Moves a moveable block down to the lowest reachable empty cell. The walk stops at an
		/// occupied cell, a Blocking cell or the bottom row.
		/// </summary>
		public void MakeBlockFallIfPossible()
		{
			if (Content != null && Content.IsMoveable())
			{
				BlockSpace lowestSpaceAvailable = this;
				BlockSpace currentspace = this;
				while (currentspace.Under != null && currentspace.Under.Content == null)
				{
					if (currentspace.Under.Type == BlockSpaceType.Blocking) {
						break;
					}
					// Ghost cells are passed through but never chosen as the landing spot, so a
					// block can drop across a ghost gap onto a Normal cell below it.
					if (currentspace.Under.Type == BlockSpaceType.Normal) {
						lowestSpaceAvailable = currentspace.Under;
						currentspace = currentspace.Under;
					}
					else if (currentspace.Under.Type == BlockSpaceType.Ghost) {
						currentspace = currentspace.Under;
					}
				}

				// If the block cannot move even one cell, no fall is started.
				if (lowestSpaceAvailable != this)
				{
					Content.MakeFallTo(lowestSpaceAvailable, false, null);
				}
			}
		}

		/// <summary>
		/// Replaces the content with a new block of the given type, which keeps the old block's
		/// effect and gets parameter 0 and no fade. The old block is detached from this cell (Space
		/// = null) and returned so the caller can finish it. Its GameObject is not destroyed here.
		/// </summary>
		public Block TransformInto(BlockType _BlockType)
		{
			Block block = Content;
			BlockEffect eff = BlockEffect.None;
			if (block != null)
			{
				eff = block.Effect;
				block.Space = null;

			}
			SpawnBlock(_BlockType, eff, 0, false);
			return block;
		}

		/// <summary>
		/// Recursive step of FindInNeighboors. The Contains check on _List stops cycles, and _From
		/// skips the cell just left. A cell that fails the predicate is not added and ends that
		/// branch.
		/// </summary>
		private void FindAroundInternal(ref List<BlockSpace> _List, BlockSpace _From, System.Predicate<BlockSpace> _Predicate)
		{
			if (_List.Contains(this))
				return;
			if (_Predicate.Invoke(this))
			{
				_List.Add(this);
				List<BlockSpace> neighboors = GetNeighboors(_From);
				foreach (BlockSpace it in neighboors)
				{
					it.FindAroundInternal(ref _List, this, _Predicate);
				}
			}
		}	

		/// <summary>
		/// Instantiates the shared block prefab under the board root at this cell, 0.2 back on z.
		/// It adds the block component and records it as Content before the caller runs Setup.
		/// </summary>
		TBlock CreateBlockObject<TBlock>(BlockType _Type) where TBlock : Block
		{
			GameObject obj = GameObject.Instantiate(BlockManager.Instance.Manager.BlockPrefab);
			obj.transform.SetParent(m_Board.BoardRoot, false);
			obj.transform.localPosition = Position + Vector3.back * 0.2f;

			TBlock newBlock = obj.AddComponent<TBlock>();
			if (_Type == BlockType.StarBlock) {
				// StarBlock gets a new material built from the Unlit/DiagonalShine shader,
				// replacing the prefab's material on its first child renderer.
				obj.GetComponentInChildren<Renderer> ().material = new Material (Shader.Find ("Unlit/DiagonalShine"));
			}

			if (_Type == BlockType.CardDeck) {
				//Hack to offset gift box since the it's sprite has an offset inside of its png
				obj.transform.localPosition = obj.transform.localPosition + new Vector3(0.41f,-0.41f,0);
			}

			Content = newBlock;
			return newBlock;
		}

		/// <summary>
		/// Creates the block for a BlockType and sets the cell's space type. Most cases mark the
		/// cell Normal and call Setup on a new component. Ghost cells get no block, and unlisted
		/// types only mark the cell Normal without creating anything.
		/// </summary>
		void SpawnBlock(BlockType _Type, BlockEffect _Effect = BlockEffect.None, int _OptionnalParam = 0, bool _SpawnFade = false)
		{
			switch (_Type)
			{
			case BlockType.Yellow:
			case BlockType.Red:
			case BlockType.Blue:
			case BlockType.Green:
			case BlockType.Purple:
			case BlockType.Orange:
				{
					Type = BlockSpaceType.Normal;
					NormalBlock newBlock = CreateBlockObject<NormalBlock>(_Type);

					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.YarnBall_Yellow:
			case BlockType.YarnBall_Red:
			case BlockType.YarnBall_Blue:
			case BlockType.YarnBall_Green:
			case BlockType.YarnBall_Purple:
			case BlockType.YarnBall_Orange:
				{
					Type = BlockSpaceType.Normal;
					YarnBall newBlock = CreateBlockObject<YarnBall>(_Type);

					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			// A colour bomb is the yarn ball of its colour; both families follow the colour order.
			case BlockType.BombColor0: case BlockType.BombColor1: case BlockType.BombColor2:
			case BlockType.BombColor3: case BlockType.BombColor4: case BlockType.BombColor5:
				// Offset arithmetic on the enum: BombColor2 gives YarnBall_Yellow + 2, the third
				// yarn ball.
				SpawnBlock(BlockType.YarnBall_Yellow + (_Type - BlockType.BombColor0), _Effect, _OptionnalParam, _SpawnFade);
				break;
			case BlockType.Group1: case BlockType.Group2: case BlockType.Group3: case BlockType.Group4: case BlockType.Group5:
			case BlockType.Group6: case BlockType.Group7: case BlockType.Group8: case BlockType.Group9: case BlockType.Group10:
			case BlockType.Group11:
				{
					// Group types resolve to a concrete block and spawn again. Those recursive
					// calls pass no fade flag, so the spawned block never fades in.
					Type = BlockSpaceType.Normal;

					if (GameDirector.Instance != null)
					{
						// The director picks the block for this group and supplies its own
						// parameter, which replaces _OptionnalParam.
						BlockGroupElement groupElement = GameDirector.Instance.GetBlockTypeForSpawn(_Type);
						SpawnBlock(groupElement.Type, _Effect, groupElement.BlockIntParameter);
					}
					else
					{
						// Without a director, a random colour is picked. Random.Range with ints
						// excludes its upper bound, so the +1 keeps Orange in range.
						SpawnBlock((BlockType)UnityEngine.Random.Range((int)BlockType.Yellow, (int)BlockType.Orange + 1), _Effect, _OptionnalParam);
					}
				}
				break;
			case BlockType.Ghost:
				{
					Type = BlockSpaceType.Ghost;
				}
				break;

			case BlockType.Catnip:
				{
					Type = BlockSpaceType.Normal;
					Catnip newBlock = CreateBlockObject<Catnip>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Catnip_Yellow:
			case BlockType.Catnip_Red:
			case BlockType.Catnip_Blue:
			case BlockType.Catnip_Green:
			case BlockType.Catnip_Purple:
			case BlockType.Catnip_Orange:
				{
					Type = BlockSpaceType.Normal;
					ColorCatnip newBlock = CreateBlockObject<ColorCatnip>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Luggage:
				{
					Type = BlockSpaceType.Normal;
					LuggageBlock newBlock = CreateBlockObject<LuggageBlock>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Bowl_Yellow:
			case BlockType.Bowl2_Yellow:
			case BlockType.Bowl3_Yellow:
			case BlockType.Bowl4_Yellow:
			case BlockType.Bowl5_Yellow:
				{
					Type = BlockSpaceType.Normal;
					ColorBowl newBlock = CreateBlockObject<ColorBowl>(_Type);
					// All yellow bowl sizes are set up as Bowl_Yellow, with the size as the last
					// argument, 1 plus the offset from Bowl_Yellow: Bowl_Yellow gives 1 and
					// Bowl5_Yellow gives 5, provided the values are consecutive. The other colour
					// bowls, plain bowls and cannisters below work the same way.
					newBlock.Setup(m_Board, this, BlockType.Bowl_Yellow, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Bowl_Yellow);
				}
				break;
			case BlockType.Bowl_Red:
			case BlockType.Bowl2_Red:
			case BlockType.Bowl3_Red:
			case BlockType.Bowl4_Red:
			case BlockType.Bowl5_Red:
				{
					Type = BlockSpaceType.Normal;
					ColorBowl newBlock = CreateBlockObject<ColorBowl>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Bowl_Red, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Bowl_Red);
				}
				break;
			case BlockType.Bowl_Blue:
			case BlockType.Bowl2_Blue:
			case BlockType.Bowl3_Blue:
			case BlockType.Bowl4_Blue:
			case BlockType.Bowl5_Blue:
				{
					Type = BlockSpaceType.Normal;
					ColorBowl newBlock = CreateBlockObject<ColorBowl>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Bowl_Blue, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Bowl_Blue);
				}
				break;
			case BlockType.Bowl_Green:
			case BlockType.Bowl2_Green:
			case BlockType.Bowl3_Green:
			case BlockType.Bowl4_Green:
			case BlockType.Bowl5_Green:
				{
					Type = BlockSpaceType.Normal;
					ColorBowl newBlock = CreateBlockObject<ColorBowl>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Bowl_Green, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Bowl_Green);
				}
				break;
			case BlockType.Bowl_Purple:
			case BlockType.Bowl2_Purple:
			case BlockType.Bowl3_Purple:
			case BlockType.Bowl4_Purple:
			case BlockType.Bowl5_Purple:
				{
					Type = BlockSpaceType.Normal;
					ColorBowl newBlock = CreateBlockObject<ColorBowl>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Bowl_Purple, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Bowl_Purple);
				}
				break;
			case BlockType.Bowl_Orange:
			case BlockType.Bowl2_Orange:
			case BlockType.Bowl3_Orange:
			case BlockType.Bowl4_Orange:
			case BlockType.Bowl5_Orange:
				{
					Type = BlockSpaceType.Normal;
					ColorBowl newBlock = CreateBlockObject<ColorBowl>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Bowl_Orange, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Bowl_Orange);
				}
				break;
			case BlockType.Ice:
				{
					Type = BlockSpaceType.Normal;
					IceBlock newBlock = CreateBlockObject<IceBlock>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Bowl:
			case BlockType.Bowl2:
			case BlockType.Bowl3:
			case BlockType.Bowl4:
			case BlockType.Bowl5:
				{
					Type = BlockSpaceType.Normal;
					Bowl newBlock = CreateBlockObject<Bowl>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Bowl, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Bowl);
				}
				break;
			case BlockType.Alarm_Yellow:
			case BlockType.Alarm_Red:
			case BlockType.Alarm_Blue:
			case BlockType.Alarm_Green:
			case BlockType.Alarm_Purple:
			case BlockType.Alarm_Orange:
				{
					Type = BlockSpaceType.Normal;
					Alarm newBlock = CreateBlockObject<Alarm>(_Type);
					// A zero parameter means the level gave no value, so the alarm gets 10.
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect, _OptionnalParam != 0 ? _OptionnalParam : 10);
				}
				break;
			case BlockType.Tin:
				{
					Type = BlockSpaceType.Normal;
					Tin newBlock = CreateBlockObject<Tin>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Mouse:
			case BlockType.MouseVertical:

			{
					Type = BlockSpaceType.Normal;
					Mouse newBlock = CreateBlockObject<Mouse>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Dynamite:
				{
					Type = BlockSpaceType.Normal;
					Dynamite newBlock = CreateBlockObject<Dynamite>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;

			case BlockType.Toy1:
			case BlockType.Toy2:
			case BlockType.Toy3:
			case BlockType.Toy4:
				{
					Type = BlockSpaceType.Normal;
					ToyBlock newBlock = CreateBlockObject<ToyBlock>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.CartR:
			case BlockType.CartL:
				{
					Type = BlockSpaceType.Normal;
					CartBlock newBlock = CreateBlockObject<CartBlock>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.CartR_Yellow:
			case BlockType.CartR_Red:
			case BlockType.CartR_Blue:
			case BlockType.CartR_Green:
			case BlockType.CartR_Purple:
			case BlockType.CartR_Orange:
			case BlockType.CartL_Yellow:
			case BlockType.CartL_Red:
			case BlockType.CartL_Blue:
			case BlockType.CartL_Green:
			case BlockType.CartL_Purple:
			case BlockType.CartL_Orange:
				{
					Type = BlockSpaceType.Normal;
					ColorCartBlock newBlock = CreateBlockObject<ColorCartBlock>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Stone_Yellow:
			case BlockType.Stone_Red:
			case BlockType.Stone_Blue:
			case BlockType.Stone_Green:
			case BlockType.Stone_Purple:
			case BlockType.Stone_Orange:
				{
					Type = BlockSpaceType.Normal;
					StoneBlock newBlock = CreateBlockObject<StoneBlock>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Cannister:
			case BlockType.Cannister1:
				{
					Type = BlockSpaceType.Normal;
					Cannister newBlock = CreateBlockObject<Cannister>(_Type);
					// Cannister gives 1 and Cannister1 gives 2, counted from Cannister.
					newBlock.Setup(m_Board, this, BlockType.Cannister, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Cannister);
				}
				break;
			case BlockType.Cannister_Yellow:
			case BlockType.Cannister1_Yellow:
				{
					Type = BlockSpaceType.Normal;
					ColorCannister newBlock = CreateBlockObject<ColorCannister>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Cannister_Yellow, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Cannister_Yellow);
				}
				break;
			case BlockType.Cannister_Red:
			case BlockType.Cannister1_Red:
				{
					Type = BlockSpaceType.Normal;
					ColorCannister newBlock = CreateBlockObject<ColorCannister>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Cannister_Red, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Cannister_Red);
				}
				break;
			case BlockType.Cannister_Purple:
			case BlockType.Cannister1_Purple:
				{
					Type = BlockSpaceType.Normal;
					ColorCannister newBlock = CreateBlockObject<ColorCannister>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Cannister_Purple, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Cannister_Purple);
				}
				break;
			case BlockType.Cannister_Orange:
			case BlockType.Cannister1_Orange:
				{
					Type = BlockSpaceType.Normal;
					ColorCannister newBlock = CreateBlockObject<ColorCannister>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Cannister_Orange, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Cannister_Orange);
				}
				break;
			case BlockType.Cannister_Green:
			case BlockType.Cannister1_Green:
				{
					Type = BlockSpaceType.Normal;
					ColorCannister newBlock = CreateBlockObject<ColorCannister>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Cannister_Green, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Cannister_Green);
				}
				break;
			case BlockType.Cannister_Blue:
			case BlockType.Cannister1_Blue:
				{
					Type = BlockSpaceType.Normal;
					ColorCannister newBlock = CreateBlockObject<ColorCannister>(_Type);
					newBlock.Setup(m_Board, this, BlockType.Cannister_Blue, _SpawnFade, _Effect, 1 + (int)_Type - (int)BlockType.Cannister_Blue);
				}
				break;
			case BlockType.Slot:
				{
					Type = BlockSpaceType.Normal;
					SlotMachine newBlock = CreateBlockObject<SlotMachine>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.Slot_Yellow:
			case BlockType.Slot_Red:
			case BlockType.Slot_Blue:
			case BlockType.Slot_Green:
			case BlockType.Slot_Purple:
			case BlockType.Slot_Orange:
				{
					Type = BlockSpaceType.Normal;
					ColorSlotMachine newBlock = CreateBlockObject<ColorSlotMachine>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.TikkiMask:
				{
					Type = BlockSpaceType.Normal;
					TikkiMask newBlock = CreateBlockObject<TikkiMask>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.AirBalloon:
				{
					Type = BlockSpaceType.Normal;
					AirBalloon newBlock = CreateBlockObject<AirBalloon>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.AirBalloon_Yellow:
			case BlockType.AirBalloon_Red:
			case BlockType.AirBalloon_Blue:
			case BlockType.AirBalloon_Green:
			case BlockType.AirBalloon_Purple:
			case BlockType.AirBalloon_Orange:
				{
					Type = BlockSpaceType.Normal;
					ColorAirBalloon newBlock = CreateBlockObject<ColorAirBalloon>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.AirPlane_Yellow:
			case BlockType.AirPlane_Red:
			case BlockType.AirPlane_Blue:
			case BlockType.AirPlane_Green:
			case BlockType.AirPlane_Purple:
			case BlockType.AirPlane_Orange:
				{
					Type = BlockSpaceType.Normal;
					AirPlane newBlock = CreateBlockObject<AirPlane>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.CardDeck:
				{
					Type = BlockSpaceType.Normal;
					CardDeck newBlock = CreateBlockObject<CardDeck>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.SurpriseGift_Yellow:
			case BlockType.SurpriseGift_Red:
			case BlockType.SurpriseGift_Blue:
			case BlockType.SurpriseGift_Green:
			case BlockType.SurpriseGift_Purple:
			case BlockType.SurpriseGift_Orange:
				{
					Type = BlockSpaceType.Normal;
					SurpriseGift newBlock = CreateBlockObject<SurpriseGift>(_Type);
					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			case BlockType.StarBlock:
				{
					Type = BlockSpaceType.Normal;
					StarBlock newBlock = CreateBlockObject<StarBlock>(_Type);

					newBlock.Setup(m_Board, this, _Type, _SpawnFade, _Effect);
				}
				break;
			default:
				{
					// Unlisted types, including Empty, create no block, so Content keeps whatever
					// it held before.
					Type = BlockSpaceType.Normal;
				}
				break;

			}
		}
	} // class

} // namespace
