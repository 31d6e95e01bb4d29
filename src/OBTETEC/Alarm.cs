/*
 * A coloured normal block that carries a move countdown shown on a timer overlay. Setup stores the
 * count (25 unless the overload supplies another) and InitText attaches the overlay. Each
 * DecrementCounter call lowers the count and reports when it has run out, leaving the caller to
 * run TriggerExplodeAnimationThenDestroy. AddCount changes the count without that check.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC {
public class Alarm : NormalBlock {
    /// <summary>
    /// The explosion is reported once this value is zero or below.
    /// </summary>
    public int MoveCountToExplode;
    UnityEngine.UI.Text timerText;
    Transform alarm;

    public Alarm() {}
    public override CollectGoal AsGoal() {
        switch (BlockType) {
            case BlockType.Alarm_Yellow: return CollectGoal.Yellow;
            case BlockType.Alarm_Red: return CollectGoal.Red;
            case BlockType.Alarm_Blue: return CollectGoal.Blue;
            case BlockType.Alarm_Green: return CollectGoal.Green;
            case BlockType.Alarm_Purple: return CollectGoal.Purple;
            case BlockType.Alarm_Orange: return CollectGoal.Orange;
            default: return CollectGoal.None;
        }
    }

    public override bool IsAlarm()
    {
        return true;
    }
    
    public override bool CanBeDestroyedByYarnBall() {
        return true;
    }

    public override bool CanExplodeFreeBubble() {
        return true;
    }

    public override Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None) {
        // Base Setup runs before InitText, which parents the overlay under Renderer and then calls
        // RefreshSprite.
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        MoveCountToExplode = 25;
        InitText();
        return this;
    }

    public Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None, int _MoveCountToExplode = 25) {
        base.Setup(_Board, _Space, _Type, _SpawnFade, _Effect);
        MoveCountToExplode = _MoveCountToExplode;
        InitText();
        return this;
    }

    /// <summary>
    /// A negative argument lowers the timer, but only DecrementCounter reports an explosion, so
    /// reaching zero here triggers nothing.
    /// </summary>
    public void AddCount(int _Count) {
        MoveCountToExplode += _Count;
        UpdateText();
    }

    void InitText() {
        // Each call instantiates a new overlay and parents it under the renderer without keeping
        // its world position, so the overlay follows the block's sprite.
        alarm = Instantiate(BlockManager.Instance.Manager.GetSpecialPrefab("Alarm_Timer")).transform;
        alarm.SetParent(Renderer.transform, false);
        timerText = alarm.GetComponentInChildren<UnityEngine.UI.Text>();
        UpdateText();
        RefreshSprite();
    }

    void UpdateText() {
        timerText.text = MoveCountToExplode.ToString();
    }

    /// <summary>
    /// Returns true once the count has run out. For example, 6 becomes 5, shakes and returns false,
    /// while 1 becomes 0 and returns true.
    /// </summary>
    public bool DecrementCounter() {
        MoveCountToExplode--;
        UpdateText();
        if (MoveCountToExplode <= 5)
        {
            transform.DOShakeRotation(.6f, Vector3.forward*30, 20).OnComplete(()=>{
                // Restores the rotation after the warning shake, so repeated shakes do not leave
                // the block tilted.
                transform.rotation = Quaternion.identity;
            });
            transform.DOPunchScale(Vector3.one * .2f, .6f, 1);
        }
        return MoveCountToExplode <= 0;

    }

    public void TriggerExplodeAnimationThenDestroy() {
        transform.DOShakeRotation(1f, Vector3.forward*30, 30);
        // The effects and Destroy wait for the 0.6 s grow to 1.6x. The colour burst from
        // FinalizeItself plays before the shared explosion effect.
        transform.DOScale(transform.localScale * 1.6f, .6f).OnComplete(()=>{
            FinalizeItself();
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.powerupDynamite,transform.position);
            Destroy();
        });
    }

    /// <summary>
    /// Only the six colour alarm types have a burst; any other type plays nothing.
    /// </summary>
    public override void FinalizeItself() {
        if (BlockType == BlockType.Alarm_Blue) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.timerBlue, transform.position);
        } else if (BlockType == BlockType.Alarm_Green) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.timerGreen, transform.position);
        } else if (BlockType == BlockType.Alarm_Orange) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.timerOrange, transform.position);
        } else if (BlockType == BlockType.Alarm_Purple) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.timerPurple, transform.position);
        } else if (BlockType == BlockType.Alarm_Red) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.timerRed, transform.position);
        } else if (BlockType == BlockType.Alarm_Yellow) {
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.timerYellow, transform.position);
        }
    }

    public override void RefreshSprite() {
        // The overlay is null until InitText runs, and it is hidden while the Pumpkin1 effect
        // covers the block.
        if (alarm != null) {
            alarm.gameObject.SetActive(Effect != BlockEffect.Pumpkin1);
        }
        Renderer.sprite = GetSprite(BlockType);
    }

    protected override BlockHandler GetHandler() {
        return new AlarmHandler();
    }

    protected override Type GetHandlerType() {
        return typeof(AlarmHandler);
    }
}
}
