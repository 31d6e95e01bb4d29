/*
 * Handles ice blocks, which spread to one neighbouring space in a turn where no ice was cleared.
 * OnStartTurn sets m_Propagate when any ice is on the board, and TryTrigger clears it whenever an
 * uncaged ice is collected. In the passive phase, OnMidTurn launches the spread on the
 * LevelManager without waiting for it. The spread picks one eligible space at random, turns it
 * into ice, raises the ice goal by one and plays the appearance effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBTETEC
{
	public class IceHandler : BlockHandler
	{
		/// <summary>
		/// Shared between turn phases: true means ice exists and none has been collected since the
		/// turn started.
		/// </summary>
		bool m_Propagate;

		public IceHandler()
		{
		}

		public override void OnStartTurn(Board _Board)
		{
			m_Propagate = _Board.FindBlocks((T) => { return T.BlockType == BlockType.Ice; }).Count > 0;
		}

		public override IEnumerator OnMidTurn(Board _Board, ETriggerContext _Context)
		{
			if (_Context == ETriggerContext.Passive && m_Propagate)
			{
				LevelManager.Instance.StartCoroutine(PropagateOnNeighbour(_Board));
			}
			yield break;
		}

		IEnumerator PropagateOnNeighbour(Board _Board)
		{
			List<Block> icedBlocks = _Board.FindBlocks((T) => { return T.BlockType == BlockType.Ice; });
			// Caged ice cannot spread.
			icedBlocks.RemoveAll((T) => { return T.IsUnderCageEffect(); });


			List<BlockSpace> targetableSpaces = new List<BlockSpace>();
			foreach (Block currentIce in icedBlocks)
			{
				foreach (BlockSpace currentNeighboor in currentIce.Space.GetNeighboors())
				{
					// A space is listed once even when several ice blocks border it. Ghost spaces
					// and contents that ice cannot replace are skipped.
					if (targetableSpaces.Contains(currentNeighboor) == false
						&& currentNeighboor.Type != BlockSpaceType.Ghost
						&& (currentNeighboor.Content == null || currentNeighboor.Content.CanBeRemovedByIce()))
					{
						targetableSpaces.Add(currentNeighboor);
					}
				}
			}

			List<BlockSpace> targetableSpacesOnTopRow = targetableSpaces.FindAll((T) => { return T.Row == 0; });
			// Top-row spaces are dropped only when a lower candidate exists. With 4 candidates and
			// 1 of them on row 0, three remain; if both of 2 candidates are on row 0, both stay.
			if (targetableSpacesOnTopRow.Count < targetableSpaces.Count)
			{
				targetableSpaces.RemoveAll((T) => { return T.Row == 0; });
			}


			if (targetableSpaces.Count > 0)
			{
				int iceIndex = UnityEngine.Random.Range(0, targetableSpaces.Count);
				BlockSpace randomSpace = targetableSpaces[iceIndex];

				// The first neighbour that holds ice serves as the effect's origin.
				Block originIce = randomSpace.GetNeighboors().Find((T) => { return T.Content != null && T.Content.BlockType == BlockType.Ice; }).Content;
				Block icedBlock = randomSpace.TransformInto(BlockType.Ice);

				LevelManager.GoalManager.AddGoalObjective(CollectGoal.Ice, 1);

				yield return MonoBehaviourSingleton<FXDatabase>.Instance.StartCoroutine(MonoBehaviourSingleton<FXDatabase>.Instance.PlayIceAppearanceFX(originIce, randomSpace, icedBlock));

				// The block that TransformInto returned is destroyed only after the effect
				// coroutine finishes.
				if (icedBlock != null)
				{
					icedBlock.Destroy();
				}
			}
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
					if (_Target.IsUnderCageEffect() == true)
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
					}
					else
					{
						m_Propagate = false;
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
					}
					return true;

				case ETriggerContext.MovedInto:
					if (_Target.IsUnderCageEffect() == false)
					{
						m_Propagate = false;
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
						return true;
					}
					break;

				case ETriggerContext.Transform:
					_OutFinalActions.Add(_Target, EFinalAction.Collect);
					return true;

				default:
					break;
			}
			return false;
		}
	}
}
