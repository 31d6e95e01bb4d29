using System;

namespace OBTETEC
{
    /// <summary>
    /// Base of the power-ups: tapped alone, fired by the hits they receive, never swept away by a
    /// scoop.
    /// </summary>
    public class Powerup : Block
    {
        public override bool IsPowerUp()
        {
            return true;
        }

        public override bool CanBeRemovedByScoop()
        {
            return false;
        }

        public override bool CanBeAffectedByScoop()
        {
            return true;
        }

        public virtual bool CanBeCollectedOnDynamiteMouseCombo()
        {
            return true;
        }

        public virtual bool CanBeDestroyedAlone()
        {
            return true;
        }

        protected override BlockHandler GetHandler()
        {
            return new PowerUpHandler();
        }

        protected override Type GetHandlerType()
        {
            return typeof(PowerUpHandler);
        }
    }
}
