/*
 * Resolves triggers on plain coloured blocks. A player tap gathers the tapped block's same-colour
 * group and collects it. It then packs the ring of spaces around the group into a MatchNear
 * context, which is handed on as the output trigger. For groups of five or more, the tapped space
 * turns into a reward block. Other contexts collect or uncage a single block, popping a bubble on
 * its space first where the context checks for one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OBTETEC
{
	public class NormalBlockHandler : BlockHandler
	{
		public NormalBlockHandler()
		{
		}

		public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
		{
			switch (_Context.Context)
			{
				case ETriggerContext.PlayerTap:
					// A caged block does not react to a tap.
					if (_Target.IsUnderCageEffect() == true)
					{
						return false;
					}

					List<BlockSpace> matchedSpaces = new List<BlockSpace>();
					if (_Target.Space == null)
					{
						Debug.LogError("Weird thing here");
						return false;
					}
					// FindInNeighboors fills matchedSpaces with spaces whose content matches the
					// tapped goal and can be matched by colour. The tap counts only when it
					// reports a match.
					if (_Target.Space.FindInNeighboors(ref matchedSpaces, (T) => { return T.ContentIsMatchingGoal(_Target.AsGoal()) && T.Content.CanBeMatchedWithSameColor(); }))
					{
						List<Block> foundBlocks = matchedSpaces.ToBlocks();
						List<BlockSpace> spaces = new List<BlockSpace>();
						foreach (Block block in foundBlocks)
						{
							spaces.Add(block.Space);
							if (block.Space.HasBubble())
							{
								// Dictionary.Add throws if a block is already a key, so each block
								// gets one action per call.
								_OutFinalActions.Add(block, EFinalAction.PopBubbleAndCollect);
							}
							else
							{
								_OutFinalActions.Add(block, EFinalAction.Collect);
							}
						}

						// The ring excludes the group itself and lists each space once, so a
						// neighbour shared by two matched blocks appears only once.
						List<BlockSpace> neighboors = new List<BlockSpace>();
						foreach (BlockSpace space in matchedSpaces)
						{
							foreach (BlockSpace neighboor in space.GetNeighboors())
							{
								if (matchedSpaces.Contains(neighboor) == false
									&& neighboors.Contains(neighboor) == false)
								{
									neighboors.Add(neighboor);
								}
							}
						}

						TriggerContext matchNearCtx = new TriggerContext(ETriggerContext.MatchNear, neighboors.ToBlocks());
						_Context.MatchCount = foundBlocks.Count;
						_Context.MatchColor = _Target.AsGoal();
						matchNearCtx.MatchCount = _Context.MatchCount;
						matchNearCtx.MatchColor = _Context.MatchColor;
						_Context.OutputTrigger = matchNearCtx;
						_Context.OutputTrigger.NormalMatchesPosition = spaces;
						// Reads the first chain link, so the context must hold at least one.
						if (matchedSpaces.Count >= 5)
						{
							TriggerChainLink Link = _Context.chainLinks[0];
							Link.Finalizer = MonoBehaviourSingleton<FXDatabase>.Instance.PowerupCreation;
							Link.SetSource(_Target.BlockType, _Target.Space);
						}

						if (matchedSpaces.Count >= 5)
						{
							SceneRef.Get<CatAnimController>().SetBoardTrigger("GreatMatch");
						}

						// The largest threshold wins. Nine or more spaces give the bomb of the
						// tapped colour (BombColor0 offset by its int value), 7 or 8 give
						// dynamite, and 5 or 6 a random mouse type, so 8 matched spaces produce
						// dynamite.
						if (matchedSpaces.Count >= 9)
						{
							_Target.Space.TransformInto(BlockType.BombColor0 + (int)_Target.AsGoal());
						}
						else if (matchedSpaces.Count >= 7)
						{
							_Target.Space.TransformInto(BlockType.Dynamite);
						}
						else if (matchedSpaces.Count >= 5)
						{
							_Target.Space.TransformInto(ItemDropManager.Instance.GetRandomMouseType());
						}
						return true;
					}
					break;
				case ETriggerContext.YarnBall:
				case ETriggerContext.DoubleYarnBall:
				case ETriggerContext.Duster:
				case ETriggerContext.Scoop:
				case ETriggerContext.PowerUp:
				case ETriggerContext.MovedInto:
					// The cage takes the hit before a bubble. A block without a space skips the
					// bubble test and is collected.
					if (_Target.IsUnderCageEffect() == true)
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
					}
					else if (_Target.Space != null && _Target.Space.HasBubble() == true)
					{
						_OutFinalActions.Add(_Target, EFinalAction.PopBubbleAndCollect);
					}
					else
					{
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
					}
					return true;

				case ETriggerContext.PreWin:
					_OutFinalActions.Add(_Target, EFinalAction.Collect);
					return true;

				case ETriggerContext.Laser:
					if (_Target.IsUnderCageEffect() == true)
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
					}
					else if (_Target.Space.HasBubble() == true)
					{
						_OutFinalActions.Add(_Target, EFinalAction.PopBubbleAndCollect);
					}
					else
					{
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
					}
					return true;

				// A paw checks the bubble first, and on a caged block it clears the cage and the
				// block in one action.
				case ETriggerContext.Paw:
					if (_Target.Space.HasBubble() == true)
					{
						_OutFinalActions.Add(_Target, EFinalAction.PopBubbleAndCollect);
					}
					else if (_Target.IsUnderCageEffect() == true)
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCageAndCollect);
					}
					else
					{
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
					}
					return true;

				case ETriggerContext.MatchNear:
					// A pumpkined block only loses its cover, whatever the colour. Otherwise only
					// blocks of the match colour react, and the rest return false.
					if (_Target.IsPumpkined())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						return true;
					}

					if (_Target.AsGoal() == _Context.MatchColor)
					{
						if (_Target.IsCaged() == true)
						{
							_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						}
						else
						{
							_OutFinalActions.Add(_Target, EFinalAction.Collect);
						}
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
