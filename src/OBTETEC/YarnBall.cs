/*
 * A power-up block that a scoop can affect but not remove, that ice removes only while it is
 * uncaged, and that cannot be shuffled.
 */
namespace OBTETEC
{
    public class YarnBall : Powerup
    {
        public YarnBall()
            : base()
        {
        }

        public override CollectGoal AsGoal()
        {
            return CollectGoal.YarnBall;
        }

        public override bool CanBeCollectedOnDynamiteMouseCombo()
        {
            return false;
        }

        public override bool CanBeDestroyedAlone()
        {
            // Whether it can be destroyed alone follows the tap rule it inherits.
            return CanBeTappedToDestroy();
        }        

        public override bool CanBeRemovedByIce()
        {
            return !IsUnderCageEffect();
        }

        public override bool CanBeShuffled()
        {
            return false;
        }

        public override bool CanExplodeFreeBubble()
        {
            return true;
        }

        public override bool IsPowerUp()
        {
            return true;
        }

        public override bool CanBeAffectedByScoop()
        {
            return true;
        }

        public override bool CanBeRemovedByScoop()
        {
            return false;
        }

        /// <summary>
        /// An inclusive range test that relies on every yarn ball block type lying between YarnBall
        /// and DoubleYarnBallInvisibleWall in the enum.
        /// </summary>
        public static bool IsYarnball(BlockType blockType) { return blockType >= BlockType.YarnBall && blockType <= BlockType.DoubleYarnBallInvisibleWall; }

    }
}
