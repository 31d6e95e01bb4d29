/*
 * A tin block with one layer when set up as BlockType.Tin and two layers for any other type.
 * TryRemove peels one layer per call and reports when none remain. When collected it plays the tin
 * sound and the food container effect at its position, and it is handled by TinHandler.
 */
namespace OBTETEC
{
    public class Tin : Block
    {

        /// <summary>
        /// Layers left. Setup sets the value and TryRemove lowers it.
        /// </summary>
        protected int CountToDeath = 1;

        public Tin()
            : base()
        {
        }

        public override CollectGoal AsGoal()
        {
            return CollectGoal.Tin;
        }

        public override bool CanBeDestroyedByDoubleYarnBall()
        {
            return true;
        }

        public override bool CanBeDestroyedByYarnBall()
        {
            return false;
        }

        /// <summary>
        /// The laser may strip a layer only while more than one layer is left.
        /// </summary>
        public override bool CanBeLayerRemovedByLaser()
        {
            return CountToDeath > 1;
        }

        public override bool CanBeRemovedByMouse()
        {
            return true;
        }

        public override bool CanBeRemovedByScoop()
        {
            return true;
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

        public override Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None)
        {
            // The count is set before base.Setup is called, so it is already in place while the
            // base setup runs.
            CountToDeath = _Type == BlockType.Tin ? 1 : 2;

            base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);

            return this;
        }

        public bool TryRemove()
        {
            // Pre-decrement: a two-layer tin returns false and redraws on the first call, then
            // returns true on the second. Only the call that brings the count to exactly zero
            // returns true.
            if (--CountToDeath == 0)
            {
                return true;
            }
            else
            {
                RefreshSprite();
            }

            return false;
        }
        public override void FinalizeItself()
        {
            MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager.Play(SFX.foodTin);            
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.foodContainer, transform.position);
        }
              /// <summary>
              /// GetHandler and GetHandlerType must name the same handler type.
              /// </summary>
              protected override BlockHandler GetHandler()
        {
            return new TinHandler();
        }

        protected override System.Type GetHandlerType()
        {
            return typeof(TinHandler);
        }

    }
}
