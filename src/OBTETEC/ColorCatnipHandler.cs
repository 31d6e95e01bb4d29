/*
 * Decides how a colour catnip block reacts to triggers. A same-colour match next to it, any listed
 * tool or power-up, or a laser removes it outright, unless a cage takes the hit first. A transform
 * collects it regardless.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC
{
	public class ColorCatnipHandler : CatnipHandler
	{
		public ColorCatnipHandler()
		{
		}

		public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
		{
			switch (_Context.Context)
			{
				case ETriggerContext.MatchNear:
					Debug.Log(_Target + " " + _Target.IsPumpkined());
					if (_Target.IsPumpkined())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						return true;
					}
					// The catnip's goal must equal Catnip_Yellow offset by the match colour's int
					// value, so a colour worth 3 needs the goal three entries past Catnip_Yellow.
					// Any other colour returns false.
					if (_Target.AsSecondaryGoal() == CollectGoal.Catnip_Yellow + (int)_Context.MatchColor)
					{
						if (_Target.IsCaged())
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
				case ETriggerContext.PowerUp:
				case ETriggerContext.Duster:
				case ETriggerContext.Scoop:
				case ETriggerContext.YarnBall:
				case ETriggerContext.DoubleYarnBall:
					if (_Target.IsUnderCageEffect())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
					}
					else
					{
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
					}
					return true;
				case ETriggerContext.Laser:
					if (_Target.IsUnderCageEffect())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
					}
					else
					{
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
					}
					return true;
				// A transform skips the cage checks.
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
