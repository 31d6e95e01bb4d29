/*
 * Moves carts sideways with the same two-phase scheme as the balloon handler, in the direction
 * given by each cart's GoRight. Hits go through CheckMove, which inspects the cart's FrontSpace,
 * queues the cart in the inherited m_PotentiallyBlockedBlocks list and raises its MoveCount.
 * OnMidTurn filters the queue through ShouldMove, orders right-going and left-going carts
 * separately and fires one Move trigger. That trigger comes back to TryTrigger, where ReachLimit
 * picks Move or Collect. Carts and rising air balloons check each other, so a cart and a balloon
 * do not both claim the same space.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

namespace OBTETEC
{

    public class CartHandler : MovingBlockHandler
    {
        public CartHandler() { }

        /// <summary>
        /// Returns true for each context it handles. All branches use Add, which throws for a cart
        /// already in the dictionary.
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

                    // Caged carts are only uncaged; other carts are checked for movement.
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
                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
            }

            return false;

        }

        /// <summary>
        /// Steps MoveCount spaces to the Right or to the Left, depending on GoRight, and returns
        /// true at the first step that has no space or a space that is not Normal. For example, a
        /// right-going cart with MoveCount 3 and only one Normal space to its right fails on the
        /// second step and is collected. MoveCount 0 gives false.
        /// </summary>
        protected bool ReachLimit(Block _Target)
        {
            CartBlock cart = _Target as CartBlock;
            var space = _Target.Space;
            if (cart.GoRight)
            {
                for (int i = 0; i < cart.MoveCount; i++)
                {
                    if (space.Right != null && space.Right.Type == BlockSpaceType.Normal)
                    {
                        space = space.Right;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < cart.MoveCount; i++)
                {
                    if (space.Left != null && space.Left.Type == BlockSpaceType.Normal)
                    {
                        space = space.Left;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A cart with no front space is at the edge and is collected instead of moving.
        /// </summary>
        protected override void CheckMove(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> outFinalActions)
        {
            CartBlock cart = _Target as CartBlock;
            var space = cart.FrontSpace();
            if (space != null)
            {

                // A balloon under the front space that will move takes precedence, so the cart is
                // neither queued nor counted.
                if (space.Under != null && space.Under.Content is AirBalloon && (space.Under.Content as AirBalloon).WillMove)
                {
                    return;
                }

                // The front space is free, so the cart is queued and gets one more step.
                if (space.Content == null)
                {
                    m_PotentiallyBlockedBlocks.Add(_Target);
                    cart.MoveCount++;
                }
                else if (cart.CanMove())
                {
                    // The cart can push into the occupant. It is queued and gets a step, and the
                    // occupant receives a MovedInto trigger, chained onto the context's output
                    // trigger when one already exists.
                    m_PotentiallyBlockedBlocks.Add(_Target);
                    cart.MoveCount++;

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
                    // A cart heading the same way is queued with a step, so both can roll together
                    // if the cart in front moves. Any other blocker makes this cart bump and stay.
                    var otherCart = space.Content as CartBlock;
                    if (otherCart != null && otherCart.GoRight == cart.GoRight)
                    {
                        m_PotentiallyBlockedBlocks.Add(_Target);
                        cart.MoveCount++;
                    }
                    else
                    {
                        cart.BumpIntoBlock();
                    }
                }
            }
            else
            {
                outFinalActions.Add(_Target, EFinalAction.Collect);
            }
        }

        /// <summary>
        /// Filters the queue through ShouldMove, then sorts right-going carts by descending Column
        /// and left-going carts by ascending Column, and puts the right-going ones first in the
        /// single Move trigger. The queue is emptied before that trigger runs.
        /// </summary>
        public override IEnumerator OnMidTurn(Board _Board, ETriggerContext _Context)
        {
            // ShouldMove may raise MoveCount and fire MovedInto triggers while filtering.
            List<Block> movingCarts = m_PotentiallyBlockedBlocks.FindAll(cart => ShouldMove(cart as CartBlock));

            List<Block> rightCarts = movingCarts.FindAll(T => ((T as CartBlock).GoRight));
            List<Block> leftCarts = movingCarts.FindAll(T => !((T as CartBlock).GoRight));

            rightCarts = rightCarts.OrderByDescending(T => T.Space.Column).ToList();
            leftCarts = leftCarts.OrderBy(T => T.Space.Column).ToList();

            movingCarts = rightCarts;
            movingCarts.AddRange(leftCarts);

            m_PotentiallyBlockedBlocks.Clear();

            if (movingCarts.Count > 0)
            {
                var ip = LevelManager.Instance.ExecuteTrigger(new TriggerContext(ETriggerContext.Move, movingCarts));

                yield return ip;
            }

        }

        /// <summary>
        /// Decides whether a queued cart moves. A null cart never moves, and a cart flagged
        /// WillMove always does. A cart whose front space holds a balloon that will move does not
        /// move.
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

            CartBlock cart = _Block as CartBlock;
            var space = cart.FrontSpace();

            if (space != null && (space.Content is AirBalloon) && (space.Content as AirBalloon).WillMove)
            {
                return false;
            }


            // For an occupied Normal front space: a cart facing the other way blocks. A cart
            // heading the same way that will move adds one step and lets this cart follow. A cart
            // heading the same way that stays falls through to false.
            if (space != null && space.Content != null && (space.Type == BlockSpaceType.Normal))
            {
                var otherCart = space.Content as CartBlock;
                if (otherCart != null)
                {
                    if (otherCart.GoRight != cart.GoRight)
                    {
                        return false;
                    }

                    if (otherCart.WillMove)
                    {
                        _Block.MoveCount++;
                        return true;
                    }
                }
                else if (cart.CanMove())
                {
                    // Content that is not a cart and that this cart can push receives MovedInto,
                    // and this cart takes one more step.
                    var triggerContext = new TriggerContext(ETriggerContext.MovedInto, space.Content);
                    LevelManager.Instance.ExecuteTrigger(triggerContext);
                    _Block.MoveCount++;
                    return true;
                }
            }
            else
            {
                // A missing, empty or non-Normal front space lets the cart move, and ReachLimit
                // then decides between Move and Collect.
                return true;
            }

            return false;
        }
    }
}
