/*
 * Models a block that advances into the space returned by FrontSpace, which the base class leaves
 * as null for subclasses to supply. CanMove allows a move when that space is missing, is empty, or
 * holds content whose CanBeDestroyByMovingBlock accepts it. CanMove also decides swap eligibility
 * and which block a collector should aim at. The block refuses nearly every removal route (laser,
 * yarn ball, scoop, mouse, tap, shuffle, ground touch), yet still reports that lasers and scoops
 * affect it.
 */
namespace OBTETEC
{
	using UnityEngine;

    public class MovingBlock : Block
    {
        protected int m_MoveCount   = 0;
        protected bool m_WillTriggerPowerUp = false;

        public int MoveCount { get { return m_MoveCount; }  set { m_MoveCount = value; } }
        /// <summary>
        /// True for any positive count; zero or a negative count means no move is pending.
        /// </summary>
        public bool WillMove { get { return m_MoveCount > 0; } }
        /// <summary>
        /// When blocked, aims at the block in front instead, passing false so that block may not
        /// disrupt power-ups. FrontSpace is non-null on this path, because a null front space makes
        /// CanMove true.
        /// </summary>
        public override Block GetBlockToTargetToCollectThis(bool isAllowedToDisruptPowerups)
        {
            if (CanMove()) return this;
            else return FrontSpace().Content.GetBlockToTargetToCollectThis(false);
        }

        public override bool CanBeAffectedByLaser()
        {
            return true;
        }

        public override bool CanBeDestroyedByLaser()
        {
            return false;
        }

        public override bool CanBeDestroyedByYarnBall()
        {
            return false;
        }

        public override bool CanBeDestroyedOnGroundTouch()
        {
            return false;
        }

        public override bool CanBeRemovedByMouse()
        {
            return false;
        }

        public override bool CanBeAffectedByScoop()
        {
            return true;
        }

        public override bool CanBeRemovedByScoop()
        {
            return false;
        }

        public override bool CanBeShuffled()
        {
            return false;
        }

        public override bool CanBeTappedToDestroy()
        {
            return false;
        }

        public override bool IsMoveable()
        {
            return false;
        }

        /// <summary>
        /// Returning false keeps one moving block from clearing another moving block that stands in
        /// its path, so CanMove stays false behind it.
        /// </summary>
        public override bool CanBeDestroyByMovingBlock()
        {
            return false;
        }

        public override bool CanBeAffectedBySwap()
        {
            return CanMove();
        }

        public virtual bool CanMove()
        {
            return FrontSpaceNull() || FrontSpace().Content.CanBeDestroyByMovingBlock();
        }

        private bool FrontSpaceNull()
        {
            return          FrontSpace() == null
                    || (    FrontSpace() != null    &&  FrontSpace().Content == null    );
        }

        public override void Move()
        {
        }

        public virtual BlockSpace FrontSpace()
        {
            return null;
        }
        
        protected virtual void EffectivelyMove(Block _Neighbour)
        {
            MakeFallTo(_Neighbour.Space, false);
        }

        protected override BlockHandler GetHandler() {
            return null;
        }

        protected override System.Type GetHandlerType() {
            return null;
        }
    }
}
