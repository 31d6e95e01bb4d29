/*
 * A toy block that most tools cannot destroy directly. GetBlockToTargetToCollectThis chooses the
 * block a collector should aim at instead, walking down the column from the toy. Caged toys are
 * the exception: they can be targeted, hit by a laser and scooped themselves.
 */
namespace OBTETEC
{
    public class ToyBlock : Block
    {
        public ToyBlock()
            : base()
        {
        }

        public override ToyGoal AsToyGoal()
        {
            // Relies on the toy block types following ToyBuuble in the same order as ToyGoal. For
            // example, a type three places after ToyBuuble maps to ToyGoal value 3.
            return (ToyGoal)(BlockType - BlockType.ToyBuuble);
        }

        public override bool IsToy() { return true; }

        public override Block GetBlockToTargetToCollectThis(bool isAllowedToDisruptPowerups)
        {
            if (IsUnderCageEffect())
            {
                return this;
            }
            else
            {
                var space = Space.Under;
                // Walks downward past ghost spaces, spaces holding another toy and, while
                // disruption is not allowed, power-up spaces whose content is not under a cage
                // effect. The first space that passes none of these tests supplies the target.
                while (space != null && (space.Type == BlockSpaceType.Ghost || (space.Content != null && space.Content is ToyBlock)
                    || (space.ContainsPowerUp() && (!space.Content.IsUnderCageEffect() && !isAllowedToDisruptPowerups))
                    ))
                {
                    space = space.Under;
                }

                // On the retry the power-up test is off; if the walk still finds nothing the toy
                // itself is the target, so the recursion goes at most one level deep.
                if (space == null)
                {
                    if (isAllowedToDisruptPowerups)
                    {
                        return this;
                    }
                    // Found Nothing, allow powerup disruption
                    return GetBlockToTargetToCollectThis(true);
                }
                else
                {
                    return space.Content;
                }
            }
        
        }

        public override bool CanBeAffectedByLaser()
        {
            return IsUnderCageEffect();
        }

        public override bool CanBeDestroyedByLaser()
        {
            return false;
        }

        public override bool CanBeDestroyedByYarnBall()
        {
            return false;
        }

        /// <summary>
        /// Calls the base CanBeTappedToDestroy, not this class's override, which returns false.
        /// </summary>
        public override bool CanBeDestroyedOnGroundTouch()
        {
            return base.CanBeTappedToDestroy();
        }

        public override bool CanBeRemovedByMouse()
        {
            return false;
        }

        /// <summary>
        /// Only a caged toy can be scooped, because CanBeRemovedByScoop returns false here.
        /// </summary>
        public override bool CanBeAffectedByScoop()
        {
            if (IsUnderCageEffect())
                return true;

            return CanBeRemovedByScoop();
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

        public override bool CanBeDestroyByMovingBlock()
        {
            return false;
        }

        public override void FinalizeItself()
        {
            MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.PlayToyCollect();
        }

        protected override BlockHandler GetHandler()
        {
            return new ToyHandler();
        }

        protected override System.Type GetHandlerType()
        {
            return typeof(ToyHandler);
        }
     
    }
}
