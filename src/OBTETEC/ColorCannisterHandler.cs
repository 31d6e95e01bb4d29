/*
 * Decides what a colour canister block does when something triggers it, writing one final action
 * per target into the caller's dictionary and returning whether the canister reacted. A nearby
 * match counts only when its colour lines up with the canister's goal. The listed tool and
 * power-up contexts always hit it, and a transform always collects it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC
{
	public class ColorCannisterHandler : BlockHandler
	{
		public ColorCannisterHandler()
		{
		}

		public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
		{
			switch (_Context.Context)
			{
				case ETriggerContext.MatchNear:
					// A pumpkined canister only loses its cover, whatever the colour. Otherwise
					// its goal must equal Cannister_Yellow offset by the match colour's int value,
					// so a colour worth 2 needs the goal two entries past Cannister_Yellow.
					if (_Target.IsPumpkined())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						return true;
					}
					else if (_Target.AsSecondaryGoal() == CollectGoal.Cannister_Yellow + (int)_Context.MatchColor)
					{
						if (_Target.IsCaged())
						{
							_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						}
						else
						{
							var canister = _Target as ColorCannister;
							// A canister may need several hits; TryRemove reporting false leaves
							// it on the board, one charge less.
							_OutFinalActions.Add(_Target, canister.TryRemove() ? EFinalAction.Collect : EFinalAction.RemoveCharge);
						}
						return true;
					}
					// A match of another colour ends here and the method returns false.
					break;
				case ETriggerContext.YarnBall:
				case ETriggerContext.DoubleYarnBall:
				case ETriggerContext.Duster:
				case ETriggerContext.Scoop:
				case ETriggerContext.PowerUp:
				case ETriggerContext.Laser:
					// A cage effect absorbs the hit first, and only an uncovered canister spends a
					// charge.
					if (_Target.IsUnderCageEffect())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
					}
					else
					{
						var canister = _Target as ColorCannister;
						_OutFinalActions.Add(_Target, canister.TryRemove() ? EFinalAction.Collect : EFinalAction.RemoveCharge);
					}
					return true;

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
