/*
 * Base handler for moving blocks. TryTrigger and ShouldMove both answer false and CheckMove does
 * nothing, so subclasses supply the behaviour, with CanBeDestroyedByMovingBlock as a shared test.
 */
using System.Collections.Generic;
using DG.Tweening;

namespace OBTETEC
{
	using System.Collections.Generic;

    public class MovingBlockHandler : BlockHandler
    {
	    protected List<Block> m_PotentiallyBlockedBlocks = new List<Block>();

	    public MovingBlockHandler()
	    {
	    }

	    protected virtual void CheckMove(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> outFinalActions)
	    {
		    // Void because it's only a lib, the children are the one who implement this method
	    }

	    /// <summary>
	    /// A block under a cage effect is never cleared; otherwise ice blocks, and anything ice can
	    /// remove, qualify.
	    /// </summary>
	    protected bool CanBeDestroyedByMovingBlock(Block block)
	    {
		    return !block.IsUnderCageEffect() && (block.CanBeRemovedByIce() || block.BlockType == BlockType.Ice);
	    }

	    protected virtual bool ShouldMove(MovingBlock _Block)
	    {
		    return false;
	    }

	    public override bool TryTrigger(Block _Target, TriggerContext _Context,
		    Dictionary<Block, EFinalAction> _OutFinalActions)
	    {
		    return false;
	    }
    }
}
