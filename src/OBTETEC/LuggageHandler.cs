/*
 * Handles luggage blocks, which are queued to spread when hit instead of being removed. TryTrigger
 * hands a hit, uncaged luggage to Process, which queues it in m_SpreadingLuggage and empties its
 * space. OnEndTurn shows the block panel, rebuilds the shared m_AvailableBlock list and starts
 * each queued luggage. WaitAndUnlockInput then keeps the panel and the delayed-win flag up until
 * every luggage has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBTETEC
{
	public class LuggageHandler : BlockHandler
	{
		/// <summary>
		/// Holds luggage queued by Process; WaitAndUnlockInput drops each entry once its
		/// m_NeedProcessing flag turns false.
		/// </summary>
		List<LuggageBlock> m_SpreadingLuggage = new List<LuggageBlock>();

		public LuggageHandler()
		{
		}

		public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
		{
			switch (_Context.Context)
			{
				case ETriggerContext.MatchNear:
				case ETriggerContext.YarnBall:
				case ETriggerContext.DoubleYarnBall:
				case ETriggerContext.Duster:
				case ETriggerContext.Scoop:
				case ETriggerContext.PowerUp:
				case ETriggerContext.Laser:
					{
						LuggageBlock luggageBlock = _Target as LuggageBlock;
						if (_Target.IsUnderCageEffect() == true)
						{
							_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						}
						else
						{
							// During the pre-win animations the luggage spreads at once with an
							// empty list instead of waiting for the turn to end. This path records
							// no final action but still returns true.
							if (GameLoop.State == GameState.PreWinAnimations)
							{
								luggageBlock.Spread(new List<Block>());
							}
							else
							{
								Process(luggageBlock);
							}
						}
						return true;
					}
				case ETriggerContext.EndAction:
					_OutFinalActions.Add(_Target, EFinalAction.Collect);
					return true;

				case ETriggerContext.Transform:
					_OutFinalActions.Add(_Target, EFinalAction.Collect);
					return true;

				default:
					break;
			}
			return false;
		}

		public void Process(LuggageBlock luggage)
		{
			LevelManager.Instance.m_PotentialDelayedWin = true;

			m_SpreadingLuggage.Add(luggage);
			luggage.m_NeedProcessing = true;
			luggage.Space.Content = null;
			luggage.PreActivate();
		}

		public override IEnumerator OnEndTurn(Board _Board, bool _PlayerTap)
		{
			MenuManager.Instance.DisplayBlockPanel();

			//Find all the normal blocks that are Active (not under action and not under a cage).
			m_AvailableBlock = LevelManager.Instance.Board.FindBlocks((T) => { return NormalBlock.IsNormalBlock(T.BlockType); });
			m_AvailableBlock.RemoveAll((T) => { return T.IsUnderCageEffect() || T.IsUnderAction; });

			//Try to get a random block in the top row if we can't we get a random block anywhere.
			List<Block> blocksToTest = m_AvailableBlock.ToList();
			Block randomBlock = TryGetRandomBlock(blocksToTest);
			blocksToTest.Remove(randomBlock);
			// Random candidates are tried, top row first, until one has a normal-block neighbour.
			// That pair is then taken out of m_AvailableBlock; if no candidate qualifies, the list
			// stays whole.
			bool blockRemoved = false;
			//Test if the block have any ActiveNormalBlock around.
			while (!blockRemoved && randomBlock != null )
			{
				foreach (BlockSpace space in randomBlock.Space.GetNeighboors())
				{
					if (space.Content != null && NormalBlock.IsNormalBlock(space.Content.BlockType))
					{
						m_AvailableBlock.Remove(randomBlock);
						m_AvailableBlock.Remove(space.Content);
						blockRemoved = true;
						break;
					}
				}
				
				if (blockRemoved) break;
				randomBlock = TryGetRandomBlock(blocksToTest);
				blocksToTest.Remove(randomBlock);
			}
			foreach (LuggageBlock luggage in m_SpreadingLuggage.ToArray())
			{
				if (luggage.m_NeedProcessing)
				{
					luggage.m_IsProcessing = true;
					luggage.Process();
				}
			}
			// The shared list is emptied right after the queued luggage has been started.
			m_AvailableBlock.Clear();
			yield return LevelManager.Instance.StartCoroutine(WaitAndUnlockInput());
		}

		Block TryGetRandomBlock(List<Block> _AvailableBlock)
		{
			List<Block> blocks = _AvailableBlock.FindAll((b) =>
			{ return b.Space.Row == 0 && NormalBlock.IsNormalBlock(b.BlockType); });

			if (blocks.Count == 0)
			{
				blocks = _AvailableBlock.FindAll((b) =>
				{ return NormalBlock.IsNormalBlock(b.BlockType); });
			}
			if (blocks.Count == 0) { return null; }

			int randomIndex = UnityEngine.Random.Range(0, blocks.Count);
			return blocks[randomIndex];
		}

		IEnumerator WaitAndUnlockInput()
		{
			// WaitUntil checks this every frame: finished luggage is pruned from a snapshot, and
			// the wait ends when the queue is empty.
			yield return new WaitUntil(() =>
			{
				foreach (LuggageBlock luggage in m_SpreadingLuggage.ToArray())
				{
					if (!luggage.m_NeedProcessing)
					{
						m_SpreadingLuggage.Remove(luggage);
					}
				}
				return m_SpreadingLuggage.Count == 0;
			});
			LevelManager.Instance.m_PotentialDelayedWin = false;
			MenuManager.Instance.HideBlockPanel();
		}

		public override void OnStartTurn(Board _Board)
		{
			Board b = LevelManager.Instance.Board;

			// At turn start the shared list holds catnip blocks that are not under action.
			// OnEndTurn later replaces it with normal blocks.
			m_AvailableBlock = b.FindBlocks((T) => { return T.BlockType == BlockType.Catnip && !T.IsUnderAction; });
		}

		public Block GetRandomBlock()
		{
			if (m_AvailableBlock.Count == 0)
			{
				return null;
			}
			// Draws without replacement and prefers blocks below the top row. Returns null once
			// the list is empty.
			List<Block> blocks = TryRemoveBlockOnTopRow(m_AvailableBlock);
			int randomIndex = UnityEngine.Random.Range(0, blocks.Count);
			Block randomBlock = blocks[randomIndex];
			m_AvailableBlock.Remove(randomBlock);
			
			return randomBlock;
		}

		List<Block> TryRemoveBlockOnTopRow(List<Block> _NormalBlocks)
		{
			List<Block> blocks = _NormalBlocks.FindAll((b) =>
			{ return b.Space.Row > 0; });
			// With blocks on rows 0, 0 and 2, only the row-2 block is returned. If every block is
			// on row 0, the whole list is returned.
			if (blocks.Count > 0)
			{
				return blocks;
			}

			return _NormalBlocks;
		}

		/// <summary>
		/// Static, so every LuggageHandler instance reads and writes the same list.
		/// </summary>
		public static List<Block> m_AvailableBlock = new List<Block>();
	}
}
