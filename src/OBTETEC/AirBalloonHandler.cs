/*
 * Moves air balloons upward in two phases. TryTrigger reacts to hits, and CheckMove checks whether
 * the space above lets the balloon rise, adding it to the inherited m_PotentiallyBlockedBlocks
 * list and raising its MoveCount. OnMidTurn then filters that list through ShouldMove, which can
 * carry along balloons stacked under a moving one, and fires one Move trigger for those that
 * remain. That Move trigger comes back through TryTrigger, where ReachLimit turns each balloon's
 * MoveCount into a Move or a Collect action. The queue is state shared between the hit phase and
 * the mid-turn phase, and every mid-turn pass empties it.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

namespace OBTETEC
{

    public class AirBalloonHandler : MovingBlockHandler
    {
        public AirBalloonHandler() { }

        /// <summary>
        /// Returns true for each context it handles and false for any other. Every branch uses
        /// Dictionary.Add, which throws if the target already has an action in _OutFinalActions.
        /// </summary>
        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
        {

            switch (_Context.Context)
            {

                case ETriggerContext.MatchNear:
                case ETriggerContext.PowerUp:
                case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:

                    // A caged balloon only loses its cage on this hit; it is not queued and its
                    // MoveCount is not raised.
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
                    // Move is the context OnMidTurn fires for the queued balloons. The MoveCount
                    // already raised by CheckMove or ShouldMove decides whether the climb leaves
                    // the run of Normal spaces.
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


        /// <summary>
        /// Walks upward through Over for MoveCount steps and returns true at the first step that
        /// has no space or a space that is not Normal. For example, with MoveCount 2, a Normal
        /// space above and nothing above that, the second step returns true. With MoveCount 0 the
        /// loop never runs and the result is false.
        /// </summary>
        protected bool ReachLimit(Block _Target)
        {
            AirBalloon b = _Target as AirBalloon;
            var space = _Target.Space;
            for (int i = 0; i < b.MoveCount; i++)
            {
                if (space.Over != null && space.Over.Type == BlockSpaceType.Normal)
                {
                    space = space.Over;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at the single space directly above the target. A balloon with no space above
        /// is collected at once instead of being queued.
        /// </summary>
        protected override void CheckMove(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> outFinalActions)
        {
            AirBalloon b = _Target as AirBalloon;
            var space = _Target.Space.Over;
            if (space != null)
            {

                // A cart on the left heading right, or on the right heading left, that will move
                // is about to enter this space. The balloon yields to it and is neither queued nor
                // counted.
                if ((space.Left != null && space.Left.Content is CartBlock && (space.Left.Content as CartBlock).GoRight && (space.Left.Content as CartBlock).WillMove) ||
                    (space.Right != null && space.Right.Content is CartBlock && !(space.Right.Content as CartBlock).GoRight && (space.Right.Content as CartBlock).WillMove))
                {
                    return;
                }

                

                // The space above is empty, so the balloon is queued and gets one more step up.
                if (space.Content == null)
                {
                    m_PotentiallyBlockedBlocks.Add(_Target);
                    b.MoveCount++;
                }
                else if (b.CanMove())
                {
                    // The balloon may push into the occupant. Besides being queued, it hands the
                    // occupant a MovedInto trigger, either as a new output trigger or chained onto
                    // the one the context already carries, so several balloons hit in one pass
                    // share one output trigger.
                    m_PotentiallyBlockedBlocks.Add(_Target);
                    b.MoveCount++;

                    if (_Context.OutputTrigger == null)
                    {
                        _Context.OutputTrigger = new TriggerContext(ETriggerContext.MovedInto, space.Content);
                    }
                    else
                    {
                        _Context.OutputTrigger.AddChainLink(new List<Block>() { space.Content });
                    }

                }
                else
                {
                    // A balloon under another balloon is queued without a step. ShouldMove adds
                    // the step later, and only if the balloon above turns out to move.
                    var slotBlocker = space.Content as AirBalloon;
                    if (slotBlocker != null)
                    {
                        m_PotentiallyBlockedBlocks.Add(_Target);
                        return;
                    }

                    // Anything else blocks the climb, so the balloon shakes and stays where it is.
                    MonoBehaviourSingleton<FXDatabase>.Instance.Shake(_Target);
                }
            }
            else
            {
                outFinalActions.Add(_Target, EFinalAction.Collect);
            }
        }

        /// <summary>
        /// Runs on each mid-turn pass. It keeps only the queued balloons for which ShouldMove
        /// holds, sorts them by ascending Row and empties the queue. If any balloons remain, it
        /// fires one Move trigger for all of them and waits on it.
        /// </summary>
        public override IEnumerator OnMidTurn(Board _Board, ETriggerContext _Context)
        {
            // ShouldMove has side effects here: for each queued block it may raise MoveCount and
            // fire a MovedInto trigger.
            List<Block> movingBallons = m_PotentiallyBlockedBlocks.FindAll(balloon => ShouldMove(balloon as AirBalloon));

            movingBallons = movingBallons.OrderBy(T => T.Space.Row).ToList();

            // The queue is cleared before the Move trigger runs, so the next pass sees only blocks
            // queued after this point.
            m_PotentiallyBlockedBlocks.Clear();

            if (movingBallons.Count > 0)
            {
                var ip = LevelManager.Instance.ExecuteTrigger(new TriggerContext(ETriggerContext.Move, movingBallons));

                yield return ip;
            }

        }

        /// <summary>
        /// Decides whether a queued balloon really moves. A null block, which is what the as-cast
        /// yields for a block that is not a balloon, never moves. A block already flagged WillMove
        /// always moves.
        /// </summary>
        protected override bool ShouldMove(MovingBlock _Block)
        {
            if (_Block == null)
            {
                return false;
            }

            if (_Block.WillMove)
            {
                return true;
            }

            var space = _Block.Space.Over;
            // Over a Normal space, a balloon above carries this one along only if that balloon
            // will move, and this one gains a step. A balloon above that stays put blocks it, and
            // the method falls through to false.
            if (space != null && (space.Type == BlockSpaceType.Normal))
            {
                var blockAbove = space.Content as AirBalloon;
                if (blockAbove != null)
                {
                    if (blockAbove.WillMove)
                    {
                        _Block.MoveCount++;
                        return true;
                    }
                }
                else
                {
                    // Any content above that is not a balloon receives MovedInto, and this balloon
                    // takes one more step.
                    var triggerContext = new TriggerContext(ETriggerContext.MovedInto, space.Content);
                    LevelManager.Instance.ExecuteTrigger(triggerContext);
                    _Block.MoveCount++;
                    return true;
                }
            }
            else
            {
                // With no Normal space above, the balloon moves, and in the Move pass ReachLimit
                // can then mark it for collection.
                return true;
            }

            return false;
        }
    }
}
