/*
 * An obstacle that holds ten cards. Each TryRemove takes one card, plays the effect for the new
 * count and reports when the deck is empty. The removal queries open up only at zero, and the
 * sprite is looked up by a name built from the count.
 */
using System;
using UnityEngine;

namespace OBTETEC {
public class CardDeck : Block {
    public int CardCount;

    public CardDeck() {}
    public override CollectGoal AsGoal() {
        return CollectGoal.CardDeck;
    }

    public override bool CanBeDestroyedByDoubleYarnBall() {
        return CardCount <= 0;
    }

    public override bool CanBeDestroyedByLaser() {
        return true;
    }

    public override bool CanBeDestroyedByYarnBall() {
        return false;
    }

    public override bool CanBeLayerRemovedByLaser() {
        return CardCount > 1;
    }

    public override bool CanBeRemovedByMouse() {
        return CardCount <= 0;
    }

    public override bool CanBeAffectedByScoop() {
        return true;
    }

    public override bool CanBeRemovedByScoop() {
        return CardCount <= 0;
    }

    public override bool CanBeShuffled() {
        return false;
    }

    public override bool CanBeTappedToDestroy() {
        return false;
    }

    public override bool CanBeTriggeredMultipleTime()
    {
        return CardCount > 0;
    }

    public override bool CanBeDestroyByMovingBlock()
    {
        return false;
    }
    
    public override bool IsMoveable()
    {
        return false;
    }

    public override Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None) {
        // Always ten cards; unlike Bowl there is no overload for another count.
        CardCount = 10;
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        return this;
    }

    public bool TryRemove() {
        CardCount--;
        // The effect index follows the count after the decrement, so going from 10 to 9 plays
        // cardDeck0 + 9 and the last card plays cardDeck0. Ten consecutive FX values are needed.
        MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.cardDeck0 + CardCount, transform.position);
        return CardCount <= 0;
    }

    public override void RemoveCharge() {
        MonoBehaviourSingleton<FXDatabase>.Instance.Shake(this);
        RefreshSprite();
    }

    public override void RefreshSprite() {
        // Here BlockType + string concatenates the type name. One card uses the bare name, and ten
        // cards use the name followed by 9.
        var spriteIndex = CardCount == 1 ? string.Empty : (CardCount-1).ToString();
        Renderer.sprite = GetSprite(BlockType + spriteIndex);
        Renderer.enabled = Effect != BlockEffect.Pumpkin1;
    }

    protected override BlockHandler GetHandler() {
        return new CardDeckHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(CardDeckHandler);
    }

    /// <summary>
    /// Empty, so emptying the deck adds no finishing effect beyond what TryRemove played.
    /// </summary>
    public override void FinalizeItself() {
    }
}
}
