/*
 * Ordinary colour block that maps its type to a colour goal and always counts as a normal block.
 */
namespace OBTETEC
{
    /// <summary>
    /// Plain coloured block; its sprite shows the power-up its group would make.
    /// </summary>
    public class NormalBlock : Block
    {
        public override CollectGoal AsGoal()
        {
            return ColorGoal(BlockType);
        }

        public override bool MustBeConsideredAsNormalBlock()
        {
            return true;
        }

        public override void RefreshSprite()
        {
            // Sprite name is the type name, or the type name, "_" and the power-up name when one
            // is pending, for example "Red" or "Red_" plus that name.
            Renderer.sprite = GetSprite(PotentialBooster == PowerupType.None ? BlockType.ToString() : BlockType + "_" + PotentialBooster);
            // Hidden while under the Pumpkin1 effect.
            Renderer.enabled = Effect != BlockEffect.Pumpkin1;
        }

        public static bool IsNormalBlock(BlockType _Type)
        {
            // True only for types listed in s_Colors.
            return System.Array.IndexOf(s_Colors, _Type) >= 0;
        }
    }
}
