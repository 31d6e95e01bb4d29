/*
 * Decides how a colour cart block reacts to a trigger and adds its final action to the shared
 * dictionary. A hit on an uncovered cart goes through CheckMove from the cart base class. A later
 * Move trigger either advances the cart or, once ReachLimit reports true, collects it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC
{
	public class ColorCartHandler : CartHandler
	{
		public ColorCartHandler()
		{
		}

		public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
		{
			switch (_Context.Context)
			{
				case ETriggerContext.MatchNear:
					if (_Target.IsPumpkined())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						return true;
					}
					// The cart's goal must equal Cart_Yellow offset by the match colour's int
					// value, so a colour worth 1 needs the goal one step after Cart_Yellow. Other
					// colours fall through to return false.
					if (_Target.AsSecondaryGoal() == CollectGoal.Cart_Yellow + (int)_Context.MatchColor)
					{
						if (_Target.IsCaged())
						{
							_OutFinalActions.Add(_Target, EFinalAction.UnCage);
						}
						else
						{
							CheckMove(_Target, _Context, _OutFinalActions);
						}
						return true;
					}
					break;
				case ETriggerContext.YarnBall:
				case ETriggerContext.DoubleYarnBall:
				case ETriggerContext.Duster:
				case ETriggerContext.Scoop:
				case ETriggerContext.PowerUp:
				case ETriggerContext.Laser:
					if (_Target.IsUnderCageEffect())
					{
						_OutFinalActions.Add(_Target, EFinalAction.UnCage);
					}
					else
					{
						CheckMove(_Target, _Context, _OutFinalActions);
					}
					return true;
				case ETriggerContext.Move:
					if (ReachLimit(_Target))
					{
						_OutFinalActions.Add(_Target, EFinalAction.Collect);
					}
					else
					{
						_OutFinalActions.Add(_Target, EFinalAction.Move);
					}
					return true;
				// A transform collects the cart without any cage check.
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
