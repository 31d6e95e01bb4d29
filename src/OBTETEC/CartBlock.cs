/*
 * A moving block that travels along its row in one fixed direction, chosen at Setup from its block
 * type. Move attempts up to MoveCount steps; each step enters the neighbouring space only when
 * that space is empty, and the move stops at a missing neighbour. Collision and move effects are
 * mirrored for carts going left.
 */
using System;
using UnityEngine;

namespace OBTETEC {
public class CartBlock : MovingBlock {
    /// <summary>
    /// Set in Setup and only read afterwards. Subclasses may overwrite it after base Setup.
    /// </summary>
    protected bool goRight;

    public CartBlock() {}
    public bool GoRight {
        get {
            return goRight;
        }
    }

    public void BumpIntoBlock() {
        MonoBehaviourSingleton<FXDatabase>.Instance.Shake(this);
        PooledObject fx = MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.cartCollision, transform.position);
        CorrectFxScale(fx.transform);
    }

    void CorrectFxScale(Transform t) {
        // Flips the effect horizontally for carts going left.
        t.localScale = new Vector3(t.localScale.x * (GoRight ? 1 : -1), t.localScale.y, t.localScale.z);
    }

    public override BlockSpace FrontSpace() {
        return GoRight ? Space.Right : Space.Left;
    }

    public override CollectGoal AsGoal() {
        return CollectGoal.Cart;
    }

    public override void Move() {
        // Each iteration attempts one step. An occupied neighbour makes EffectivelyMove do
        // nothing, so later iterations try the same space again.
        for (int i=0; i<MoveCount; i++) {
            if (goRight) {
                if (Space.Column > Board.ColumnCount) {
                    continue;
                }
                if (Space.Right == null) {
                    // A missing neighbour ends the move at the board edge.
                    return;
                }
                Block target = Space.Right.Content;
                EffectivelyMove(target);
            } else {
                if (Space.Column < 0) {
                    continue;
                }
                if (Space.Left == null) {
                    return;
                }
                Block target = Space.Left.Content;
                EffectivelyMove(target);
            }
        }

        MoveCount = 0;
    }

    protected override void EffectivelyMove(Block _Neighbour) {
        // Only an empty neighbour is entered. The move effect is attached to the cart with its
        // world position kept, so it starts where the cart was and then travels with it.
        if (_Neighbour == null) {
            PooledObject moveFx = MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.cartMove, transform.position);
            moveFx.transform.SetParent(transform, true);
            CorrectFxScale(moveFx.transform);
            MakeFallTo(goRight ? Space.Right : Space.Left, false);
        }
    }

    public override Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None) {
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        // Only CartR goes right. ColorCartBlock sets the direction for its colour types after this
        // runs.
        goRight = _Type == BlockType.CartR;
        return this;
    }

    protected override BlockHandler GetHandler() {
        return new CartHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(CartHandler);
    }

    public override void FinalizeItself() {
        // Base finalization runs first, then the extra effect plays at the cart's position.
        base.FinalizeItself();
        MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.activeLevel, transform.position);
    }
}
}
