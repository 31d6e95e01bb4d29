/*
 * Extends the air balloon handler with colour rules and keeps its CheckMove, ReachLimit and
 * mid-turn handling. A power-up hit moves any uncaged balloon. A neighbouring match moves it only
 * when the match colour maps to this balloon's goal.
 */
using DG.Tweening;
using System.Collections.Generic;

namespace OBTETEC
{
    public class ColorAirBalloonHandler : AirBalloonHandler
    {
        public ColorAirBalloonHandler() { }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
        {

            switch (_Context.Context)
            {

                case ETriggerContext.PowerUp:
                case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:

                    AirBalloon target = _Target as AirBalloon;


                    // A balloon already flagged WillMove gets a Move action at once instead of
                    // being checked and counted again by CheckMove.
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                    }else if(target.WillMove)
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.Move);
                    }
                    else
                    {
                        CheckMove(_Target, _Context, _OutFinalActions);
                    }
                    return true;

                case ETriggerContext.MatchNear:

                    // The pumpkin effect is lifted by a match of any colour.
                    if (_Target.IsPumpkined())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                    }else if(_Target.AsSecondaryGoal() == CollectGoal.AirBalloon_Yellow + (int)_Context.MatchColor)
                    {
                        // The colour test relies on the balloon goals following AirBalloon_Yellow
                        // in the same order as the match colours. For example, a MatchColor whose
                        // value is 2 needs the goal two places after AirBalloon_Yellow.
                        AirBalloon colorTarget = _Target as AirBalloon;

                        if (_Target.IsCaged())
                        {
                            _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        }else if (colorTarget.WillMove)
                        {
                            _OutFinalActions.Add(_Target, EFinalAction.Move);
                        }
                        else
                        {
                            CheckMove(_Target, _Context, _OutFinalActions);
                        }
                    }

                    // A match of another colour records nothing but still reports the trigger as
                    // handled.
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
                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
            }

            return false;

        }

    }
}
