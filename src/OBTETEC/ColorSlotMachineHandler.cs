/*
 * Maps triggers on a colour slot machine to final actions. A match of its own colour, or any
 * listed tool or power-up, activates the machine rather than removing it, and only a transform
 * collects it. Unlike the other colour handlers here, it has no cage or pumpkin checks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OBTETEC
{
	public class ColorSlotMachineHandler : SlotMahcineHandler
	{
		public ColorSlotMachineHandler()
		{
		}

		public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
		{
			switch (_Context.Context)
			{
				case ETriggerContext.MatchNear:
					if (_Target.AsSecondaryGoal() == CollectGoal.SlotMachine_Yellow + (int)_Context.MatchColor)
					{
						_OutFinalActions.Add(_Target, EFinalAction.Active);
						return true;
					}
					break;
				case ETriggerContext.YarnBall:
				case ETriggerContext.DoubleYarnBall:
				case ETriggerContext.Duster:
				case ETriggerContext.Scoop:
				case ETriggerContext.PowerUp:
				case ETriggerContext.Laser:
					_OutFinalActions.Add(_Target, EFinalAction.Active);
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
