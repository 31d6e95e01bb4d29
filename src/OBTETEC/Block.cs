/*
 * Holds one board piece: its board space, colour type, optional overlay effect such as a cage or
 * pumpkin, and sprites. Setup fills it in, MakeFallTo moves it by taking the new space at once and
 * animating afterwards, and Destroy frees the space. Virtual rule and goal methods give plain
 * coloured-block answers that subclasses override, and TryTrigger passes the piece to the single
 * handler per type stored in LevelManager.Handlers. Collect events queued per goal run when the
 * effect is removed or the block is collected or destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC
{
    /// <summary>
    /// Base of every board piece. The defaults are those of a plain coloured block; pieces override
    /// their goals, rules and handler.
    /// </summary>
    public class Block : MonoBehaviour
    {
        /// <summary>
        /// Resting scale, restored by StopAnimations and reached by the spawn tween.
        /// </summary>
        public const float c_Scale = 0.54f;
        const float c_SpawnDuration = 0.2f;
        /// <summary>
        /// Falls start at 4 units per second and gain 40 per second each second.
        /// </summary>
        const float c_FallStartSpeed = 4f;
        const float c_FallAcceleration = 40f;
        const int c_AtopSortingOrder = 100;

        /// <summary>
        /// Parallel to s_ColorGoals: the same index is the same colour, so their orders must match.
        /// </summary>
        protected static readonly BlockType[] s_Colors = { BlockType.Yellow, BlockType.Red, BlockType.Blue, BlockType.Green, BlockType.Purple, BlockType.Orange };
        static readonly CollectGoal[] s_ColorGoals = { CollectGoal.Yellow, CollectGoal.Red, CollectGoal.Blue, CollectGoal.Green, CollectGoal.Purple, CollectGoal.Orange };

        public bool AlreadyTriggered;
        public bool IsUnderAction;
        public bool shouldFinalizeItself = true;
        public PowerupType PotentialBooster = PowerupType.None;

        BlockSpace m_Space;
        Coroutine m_Fall;
        /// <summary>
        /// Goal and action pairs in the order added; the same action may be queued for several
        /// goals.
        /// </summary>
        readonly List<KeyValuePair<CollectGoal, Action>> m_CollectEvents = new List<KeyValuePair<CollectGoal, Action>>();

        public Board Board { get; private set; }
        public BlockType BlockType { get; protected set; }
        public BlockEffect Effect { get; private set; }
        public SpriteRenderer Renderer { get; private set; }
        public SpriteRenderer RendererEffect { get; private set; }
        /// <summary>
        /// Keeps the last non-null space, so sorting still works after Space is cleared.
        /// </summary>
        public BlockSpace LastKnowSpace { get; private set; }
        public bool IsFalling { get; private set; }
        public bool IsStuck { get { return !IsMoveable(); } }
        public bool HasBeenFilled { get { return m_Space != null && !IsFalling; } }

        public BlockSpace Space
        {
            get { return m_Space; }
            set
            {
                m_Space = value;
                // Clearing Space to null leaves LastKnowSpace pointing at the old space.
                if (value != null)
                {
                    LastKnowSpace = value;
                }
            }
        }

        /// <summary>
        /// Order matters: Renderer must be fetched and Space set before SetEffect, because
        /// SetEffect refreshes the sprite and sorts by LastKnowSpace's row.
        /// </summary>
        public virtual Block Setup(Board _Board, BlockSpace _Space, BlockType _Type, bool _SpawnFade, BlockEffect _Effect = BlockEffect.None)
        {
            Board = _Board;
            Space = _Space;
            BlockType = _Type;
            Renderer = GetComponent<SpriteRenderer>();
            SetEffect(_Effect);
            // Registering the handler now lets its turn hooks run before the piece is first hit.
            FindHandler();
            if (_SpawnFade)
            {
                // Grows from nothing to c_Scale over 0.2 seconds.
                transform.localScale = Vector3.zero;
                transform.DOScale(c_Scale, c_SpawnDuration);
            }
            return this;
        }

        #region Goals
        public virtual CollectGoal AsGoal() { return CollectGoal.None; }
        public virtual CollectGoal AsSecondaryGoal() { return CollectGoal.None; }
        public virtual ToyGoal AsToyGoal() { return ToyGoal.None; }
        public virtual BlockType GetBlockSecondaryType() { return BlockType.Empty; }

        /// <summary>
        /// The goal named after the block's effect, such as a cage; None when the goal set has no
        /// such name.
        /// </summary>
        public CollectGoal AsEffectGoal() { return GoalNamed(Effect.ToString()); }

        public virtual Block GetBlockToTargetToCollectThis(bool isAllowedToDisruptPowerups = false) { return this; }
        #endregion

        #region Rules
        public virtual bool IsPowerUp() { return false; }
        public virtual bool IsToy() { return false; }
        public virtual bool IsAlarm() { return false; }
        public virtual bool IsMoveable() { return !IsUnderCageEffect(); }
        public virtual bool IsValidToTouch() { return true; }
        public virtual bool MustBeConsideredAsNormalBlock() { return false; }
        /// <summary>
        /// Several rules below default to this: a normal block that is neither caged nor pumpkined.
        /// </summary>
        public bool CanBeMatchedWithSameColor() { return MustBeConsideredAsNormalBlock() && !IsUnderCageEffect(); }
        public bool IsPreWinReplaceableBlock() { return CanBeMatchedWithSameColor(); }
        public virtual bool CanBeTappedToDestroy() { return CanBeMatchedWithSameColor(); }
        public virtual bool CanBeShuffled() { return CanBeMatchedWithSameColor(); }
        public virtual bool CanBeTriggeredMultipleTime() { return false; }
        public virtual bool CanBeAffectedByLaser() { return true; }
        public virtual bool CanBeDestroyedByLaser() { return true; }
        public virtual bool CanBeLayerRemovedByLaser() { return false; }
        public virtual bool CanBeRemovedByScoop() { return true; }
        public virtual bool CanBeAffectedByScoop() { return CanBeRemovedByScoop(); }
        public virtual bool CanBeAffectedBySwap() { return true; }
        public virtual bool CanBeRemovedByMouse() { return true; }
        public virtual bool CanBeRemovedByIce() { return CanBeMatchedWithSameColor(); }
        public virtual bool CanBeDestroyByMovingBlock() { return true; }
        public virtual bool CanBeDestroyedByYarnBall() { return MustBeConsideredAsNormalBlock(); }
        public virtual bool CanBeDestroyedByDoubleYarnBall() { return true; }
        public virtual bool CanBeDestroyedOnGroundTouch() { return false; }
        public virtual bool CanExplodeFreeBubble() { return false; }

        /// <summary>
        /// Compares colours across families laid out in the same order, e.g. a red plane against a
        /// red block.
        /// </summary>
        public bool IsSameColor(BlockType _FamilyFirst, BlockType _NormalFirst, BlockType _Other)
        {
            // Works on enum offsets: a type two entries past _FamilyFirst matches _Other only if
            // it sits two entries past _NormalFirst.
            return BlockType - _FamilyFirst == _Other - _NormalFirst;
        }
        #endregion

        #region Effects
        public bool IsCaged() { return Effect == BlockEffect.Cage; }
        /// <summary>
        /// Both pumpkin stages count as a cage for movement and matching.
        /// </summary>
        public bool IsPumpkined() { return Effect == BlockEffect.Pumpkin || Effect == BlockEffect.Pumpkin1; }
        public bool IsUnderCageEffect() { return IsCaged() || IsPumpkined(); }

        /// <summary>
        /// Removes the effect and runs the collect events queued for its goal.
        /// </summary>
        public void UnCage()
        {
            // The goal is read before the effect is cleared, since afterwards AsEffectGoal would
            // look up the name None.
            CollectGoal goal = AsEffectGoal();
            SetEffect(BlockEffect.None);
            FireCollectEvents(goal);
        }

        void SetEffect(BlockEffect _Effect)
        {
            Effect = _Effect;
            // The effect child is created once, on the first real effect, and is then only hidden
            // or shown.
            if (Effect != BlockEffect.None && RendererEffect == null)
            {
                GameObject effect = new GameObject("Effect");
                effect.transform.SetParent(transform, false);
                RendererEffect = effect.AddComponent<SpriteRenderer>();
            }
            if (RendererEffect != null)
            {
                RendererEffect.sprite = GetEffectSprite(Effect);
                RendererEffect.enabled = Effect != BlockEffect.None;
            }
            RefreshSprite();
            SortRendererOrder();
        }
        #endregion

        #region Actions
        public virtual void Move() { }
        public virtual void Active() { }
        public virtual void FinalizeItself() { }

        public virtual void RemoveCharge()
        {
            RefreshSprite();
        }

        public virtual void RefreshSprite()
        {
            Renderer.sprite = GetSprite(BlockType);
            // The Pumpkin1 stage hides the block's own sprite, leaving only the effect sprite
            // visible.
            Renderer.enabled = Effect != BlockEffect.Pumpkin1;
        }

        public void AddCollectEvent(Action _Event, CollectGoal _Goal)
        {
            m_CollectEvents.Add(new KeyValuePair<CollectGoal, Action>(_Goal, _Event));
        }

        public void OnCollected()
        {
            // Runs every queued event whatever its goal.
            FireCollectEvents(null);
        }

        void FireCollectEvents(CollectGoal? _Goal)
        {
            // Iterates a copy so events may change the list; each entry is removed before it runs,
            // so it fires only once.
            foreach (KeyValuePair<CollectGoal, Action> collectEvent in m_CollectEvents.ToArray())
            {
                // A null goal matches every event.
                if (_Goal == null || collectEvent.Key == _Goal)
                {
                    m_CollectEvents.Remove(collectEvent);
                    collectEvent.Value();
                }
            }
        }

        /// <summary>
        /// Frees the space only if it still holds this block, and runs the collect events left,
        /// so a block collected by hand still updates its goals.
        /// </summary>
        public void Destroy()
        {
            FireCollectEvents(null);
            // Another block may already have taken the space, so it is emptied only if it still
            // holds this one.
            if (Space != null && Space.Content == this)
            {
                Space.Content = null;
            }
            GameObject.Destroy(gameObject);
        }

        public void StopAnimations()
        {
            transform.DOKill();
            // Kills tweens mid-way, so scale and rotation are reset by hand.
            transform.localScale = Vector3.one * c_Scale;
            transform.rotation = Quaternion.identity;
        }

        public void SortRendererOrder()
        {
            // Sorting follows the row of the last known space, so it still works while Space is
            // null.
            SetSortingOrder(BlockSpace.GetCorrectSortingOrder(Board, LastKnowSpace.Row));
        }

        public void DisplayAtopOtherBlocks()
        {
            SetSortingOrder(c_AtopSortingOrder);
        }

        void SetSortingOrder(int _Order)
        {
            Renderer.sortingOrder = _Order;
            if (RendererEffect != null)
            {
                // The effect is drawn one order above the block so it stays on top.
                RendererEffect.sortingOrder = _Order + 1;
            }
        }
        #endregion

        #region Falling
        /// <summary>
        /// Takes the space at once, then moves there: a gravity fall ending in a squish, or with
        /// _Tween the one-second tween used by swaps.
        /// </summary>
        public void MakeFallTo(BlockSpace _Space, bool _Tween, Action _OnArrived = null)
        {
            // The board sees the new occupancy at once, before any animation; a fall already
            // running is stopped so only one move coroutine exists.
            Attach(_Space);
            if (m_Fall != null)
            {
                StopCoroutine(m_Fall);
            }
            m_Fall = StartCoroutine(_Tween ? MakeFallToCoroutine(_Space, _OnArrived) : Fall(_Space, _OnArrived));
        }

        public IEnumerator MakeFallToCoroutine(BlockSpace _Space, Action _OnArrived)
        {
            // Attaching again to the same space changes nothing, since the old space is cleared
            // only when it differs; this lets the coroutine be started on its own.
            Attach(_Space);
            bool arrived = false;
            MonoBehaviourSingleton<FXDatabase>.Instance.TweenToCorrectSpace(this, () => arrived = true);
            yield return new WaitUntil(() => arrived);
            Arrive(_OnArrived);
        }

        IEnumerator Fall(BlockSpace _Space, Action _OnArrived)
        {
            // Aims 0.2 units along Vector3.back from the space's position.
            Vector3 target = _Space.Position + Vector3.back * 0.2f;
            float distance = Vector3.Distance(transform.localPosition, target);
            // Each frame speed grows by 40 times deltaTime, and the lerp fraction moves exactly
            // speed times deltaTime toward the target. At 60 fps the first step is about 4.67 /
            // 60, roughly 0.078 units.
            for (float speed = c_FallStartSpeed; ; )
            {
                yield return null;
                speed += c_FallAcceleration * Time.deltaTime;
                float left = Vector3.Distance(transform.localPosition, target);
                // Once the remaining distance fits in one step the loop ends and the block snaps
                // to the target.
                if (left <= speed * Time.deltaTime)
                {
                    break;
                }
                transform.localPosition = Vector3.Lerp(transform.localPosition, target, speed * Time.deltaTime / left);
            }
            transform.localPosition = target;
            // The squish is given the whole distance fallen, measured before the first step.
            MonoBehaviourSingleton<FXDatabase>.Instance.PlaySquish(this, distance);
            Arrive(_OnArrived);
        }

        void Attach(BlockSpace _Space)
        {
            // The old space is emptied only if this block still holds it.
            if (Space != null && Space != _Space && Space.Content == this)
            {
                Space.Content = null;
            }
            Space = _Space;
            _Space.Content = this;
            // Stays true until Arrive, so HasBeenFilled is false during the move.
            IsFalling = true;
        }

        void Arrive(Action _OnArrived)
        {
            IsFalling = false;
            // Re-sorting gives the block its new row's draw order.
            SortRendererOrder();
            if (_OnArrived != null)
            {
                _OnArrived();
            }
        }
        #endregion

        #region Handler
        protected virtual BlockHandler GetHandler() { return new NormalBlockHandler(); }
        protected virtual Type GetHandlerType() { return typeof(NormalBlockHandler); }

        /// <summary>
        /// One handler per type for the level, kept in LevelManager.Handlers.
        /// </summary>
        protected BlockHandler FindHandler()
        {
            Type type = GetHandlerType();
            // Without a LevelManager there is no handler, and TryTrigger returns false.
            Dictionary<Type, BlockHandler> handlers = LevelManager.Instance != null ? LevelManager.Instance.Handlers : null;
            if (type == null || handlers == null)
            {
                return null;
            }
            BlockHandler handler;
            // Created on first use and shared by every block of that handler type in the level.
            if (!handlers.TryGetValue(type, out handler))
            {
                handler = GetHandler();
                handlers.Add(type, handler);
            }
            return handler;
        }

        public bool TryTrigger(TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
        {
            BlockHandler handler = FindHandler();
            return handler != null && handler.TryTrigger(this, _Context, _OutFinalActions);
        }
        #endregion

        #region Colours and sprites
        /// <summary>
        /// Index 0 to 5 of the colour a type carries, by value or by name (Alarm_Red is red); -1
        /// when it has none.
        /// </summary>
        protected static int ColorIndex(BlockType _Type)
        {
            // An exact colour match wins; otherwise the name is searched, and the loop stops at
            // the first colour found in s_Colors order.
            int index = Array.IndexOf(s_Colors, _Type);
            for (int i = 0; index < 0 && i < s_Colors.Length; i++)
            {
                if (_Type.ToString().Contains(s_Colors[i].ToString()))
                {
                    index = i;
                }
            }
            return index;
        }

        protected static CollectGoal ColorGoal(BlockType _Type)
        {
            int index = ColorIndex(_Type);
            // Colourless types map to CollectGoal.None.
            return index < 0 ? CollectGoal.None : s_ColorGoals[index];
        }

        /// <summary>
        /// The goal named after a family and this block's colour, e.g. Catnip_Red.
        /// </summary>
        protected CollectGoal ColorGoalNamed(string _Family)
        {
            int index = ColorIndex(BlockType);
            return index < 0 ? CollectGoal.None : GoalNamed(_Family + s_Colors[index]);
        }

        protected static CollectGoal GoalNamed(string _Name)
        {
            CollectGoal goal;
            // A name absent from CollectGoal yields None rather than throwing.
            return Enum.TryParse(_Name, out goal) ? goal : CollectGoal.None;
        }

        public static BlockType ConvertToNormalBlockWithSameColor(BlockType _Type)
        {
            int index = ColorIndex(_Type);
            // Types with no colour come back unchanged.
            return index < 0 ? _Type : s_Colors[index];
        }

        /// <summary>
        /// 0 to 5 for the colour goals, 6 for any other goal.
        /// </summary>
        public static int GetGradientIndex(object _Goal)
        {
            // Example: CollectGoal.Blue gives 2; a non-colour goal, or a value that is not a
            // CollectGoal, gives 6.
            int index = Array.IndexOf(s_ColorGoals, _Goal);
            return index < 0 ? s_ColorGoals.Length : index;
        }

        public static Sprite GetSprite(BlockType _Type) { return GetSprite(_Type.ToString()); }
        /// <summary>
        /// Every sprite name is prefixed with "Block_", so effects are looked up as "Block_Effect_"
        /// plus the effect name.
        /// </summary>
        public static Sprite GetSprite(string _Name) { return BlockManager.Instance.Manager.GetBlockSprite("Block_" + _Name); }
        public static Sprite GetCollectSprite(CollectGoal _Goal) { return GetSprite(_Goal.ToString()); }
        public static Sprite GetToySprite(ToyGoal _Goal) { return GetSprite(_Goal.ToString()); }
        public static Sprite GetEffectSprite(BlockEffect _Effect) { return GetSprite("Effect_" + _Effect); }
        #endregion
    }
}
