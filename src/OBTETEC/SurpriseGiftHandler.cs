/*
 * Handles surprise gift blocks. When a gift is removed during a turn, TryTrigger records its world
 * position. At the end of the turn, OpenGifts sends a trail from each recorded position to a
 * distinct normal block, which becomes a weighted random special block. _openedGifts fills while
 * triggering and is cleared in OpenGifts, together with _pickedSpaces, which stops two gifts
 * opened in the same turn from choosing the same space. Yellow-family results are recoloured to
 * one of the default block types before the space is transformed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using OBTETEC.LevelDesigner;
using OBTETEC.Scrolling;
using UnityEngine;

namespace OBTETEC
{
    public class SurpriseGiftHandler : BlockHandler
    {
        /// <summary>
        /// Relative odds per spawned type; they need not sum to 1. The total is 1.92, so Catnip at
        /// 0.5 comes up about 26% of the time and YarnBall_Yellow at 0.05 about 3%.
        /// </summary>
        private readonly Dictionary<BlockType, float> _weights;
        private List<Vector3> _openedGifts;
        private HashSet<BlockSpace> _pickedSpaces; 

        public SurpriseGiftHandler()
        {
            _weights = new Dictionary<BlockType, float>
            {
                {BlockType.Mouse, 0.1f},
                {BlockType.MouseVertical, 0.1f},
                {BlockType.Dynamite, 0.1f},
                {BlockType.Catnip, 0.5f},
                {BlockType.Tin, 0.1f},
                {BlockType.Cannister, 0.2f},
                {BlockType.Alarm_Yellow, 0.07f},
                {BlockType.Catnip_Yellow, 0.2f},
                {BlockType.Stone_Yellow, 0.5f},
                {BlockType.YarnBall_Yellow, 0.05f},
            };
            
            _openedGifts = new List<Vector3>();
            _pickedSpaces = new HashSet<BlockSpace>();
        }
        
        public override bool TryTrigger(Block _Target, TriggerContext _Context, Dictionary<Block, EFinalAction> _OutFinalActions)
        {
            switch (_Context.Context)
            {
                // Power-up style hits open the gift, unless IsUnderCageEffect holds; in that case
                // the only action queued is UnCage.
                case ETriggerContext.PowerUp:
                case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                {
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }

                    var gift = ((SurpriseGift) _Target);
                    // TryRemove decides whether this hit opens the gift. A false result still
                    // records the block, with EFinalAction.None, so TryExecute still marks it as
                    // triggered.
                    var eFinalAction = gift.TryRemove() ? EFinalAction.Collect : EFinalAction.None;
                    _OutFinalActions.Add(_Target, eFinalAction);

                    if (eFinalAction == EFinalAction.Collect)
                    {
                        // The position is stored rather than the block, so the trail can start
                        // there even after the gift has been collected.
                        _openedGifts.Add(gift.transform.position);
                    }
                    return true;
                }

                case ETriggerContext.MatchNear:
                {
                    // A pumpkin is broken by any adjacent match, whatever the gift's colour.
                    if (_Target.IsPumpkined())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }
                    // Only trigger by the corresponding color
                    if (_Target.AsSecondaryGoal() == (CollectGoal.SurpriseGift_Yellow + (int)_Context.MatchColor))
                    {
                        // A cage, unlike the pumpkin above, is only broken by a match of the
                        // gift's own colour.
                        if (_Target.IsCaged())
                        {
                            _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                            return true;
                        }
                        
                        var gift = ((SurpriseGift) _Target);
                        var eFinalAction = gift.TryRemove() ? EFinalAction.Collect : EFinalAction.None;
                        _OutFinalActions.Add(_Target, eFinalAction);

                        if (eFinalAction == EFinalAction.Collect)
                        {
                            _openedGifts.Add(gift.transform.position);
                        }
                        return true;
                    }
                    // A match of another colour leaves the gift untouched, and TryTrigger returns
                    // false.
                    break;
                }
                case ETriggerContext.Transform:
                {
                    // A transformation collects the gift directly without TryRemove, so no
                    // position is recorded and nothing spawns from it.
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
                }
            }

            return false;
        }

        public override IEnumerator OnEndTurn(Board board, bool isPlayerTap)
        {
            yield return LevelManager.Instance.StartCoroutine(OpenGifts(board));
        }

        private IEnumerator OpenGifts(Board board)
        {
            // Returns at once when no gift opened this turn; both collections are already empty
            // then, so skipping the clears changes nothing.
            if (_openedGifts.Count == 0)
            {
                yield break;
            }

            Coroutine routine = null;
            // Every gift's routine starts at once so the trails fly together. Only the last
            // started routine is kept and awaited, with the block panel shown meanwhile.
            foreach (var giftPosition in _openedGifts)
            {
                routine = LevelManager.Instance.StartCoroutine(OpenSingleGift(board, giftPosition));
            }

            if (routine != null)
            {
                MonoBehaviourSingleton<MenuManager>.Instance.DisplayBlockPanel();
                yield return routine;
                MonoBehaviourSingleton<MenuManager>.Instance.HideBlockPanel();
            }

            ComboManager.CheckComboBooster();
            
            // Both collections are cleared only after the openings, so each reserved space stays
            // excluded while every gift of the turn picks its target.
            _openedGifts.Clear();
            _pickedSpaces.Clear();
        }

        /// <summary>
        /// Runs synchronously up to the trail jump, so the chosen space is added to _pickedSpaces
        /// before the next gift's routine starts choosing.
        /// </summary>
        private IEnumerator OpenSingleGift(Board board, Vector3 giftPosition)
        {
            // Search among the blocks present on board the one that can be replaced (neither power up, nor protected,
            // nor empty).
            var potentialTarget = board.GetAllBlocks().FindAll(b => 
                NormalBlock.IsNormalBlock(b.BlockType) && !b.IsUnderCageEffect() && !_pickedSpaces.Contains(b.Space));

            // No candidate present on the board (ex: only bubbles, empties, power-ups, cages ...).
            if (potentialTarget.Count == 0)
            {
                potentialTarget = board.GetAllBlocks().FindAll(b => 
                    NormalBlock.IsNormalBlock(b.BlockType) && !b.IsUnderCageEffect() && !_pickedSpaces.Contains(b.Space));
            }
            // The board is speechless :(
            if (potentialTarget.Count == 0)
            {
                yield break;
            }

            // Take the one that is not on the top row if possible 
            var notTopRow = potentialTarget.FindAll(b => b.Space.Row > 0 && !_pickedSpaces.Contains(b.Space));

            // Falls back to the full list when every candidate sits on row 0.
            if (notTopRow.Count > 0)
            {
                potentialTarget = notTopRow;
            }
            
            // The integer overload of Range excludes its maximum, so index is always a valid
            // position in the list.
            int index = UnityEngine.Random.Range(0, potentialTarget.Count);
            var replacedBlock = potentialTarget[index];
            
            _pickedSpaces.Add(replacedBlock.Space);

            Vector3 offset = -10f * Vector3.forward;
            var trail = MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.GiftTrail, giftPosition + offset);
            SFXManagerExtension.PlayShootPowerup(MonoBehaviourSingleton<SFXManagerSingletonAdapter>.Instance.SFXManager);
            // Casting to Vector2 drops the z of the target, so the trail lands at z 0. The jump
            // has height 1, a single bounce, and lasts one second.
            yield return trail.transform.DOJump((Vector2)replacedBlock.transform.position, 1f, 1, 1f).WaitForCompletion();
            
            MonoBehaviourSingleton<FXManagerSingletonAdapter>.Instance.FXManager.Play(FX.powerupCreation, replacedBlock.transform.position);
                   
            var randomBlock = GetRandomBlock();
            // Four of the ten weighted types have Yellow in their name; those are recoloured to a
            // random default colour.
            if (randomBlock.ToString().Contains("Yellow"))
            {
                randomBlock = GetRandomColorFromYellowBlock(randomBlock);
            }
            
            // The space is turned into the new type first, and only then is the old block object
            // destroyed.
            replacedBlock.Space.TransformInto(randomBlock);
            replacedBlock.Destroy();
        }

        private BlockType GetRandomBlock()
        {
            List<KeyValuePair<BlockType, float>> weightsCumul = new List<KeyValuePair<BlockType, float>>();
            float accumulate = 0;
            foreach (var kvp in _weights)
            {
                accumulate += kvp.Value;
                weightsCumul.Add(new KeyValuePair<BlockType, float>(kvp.Key, accumulate));
            }

            // Draws a float between 0 and the total, then returns the first type, in the
            // dictionary's enumeration order, whose running total exceeds it. With running totals
            // 0.1, 0.2 and 0.3, a draw of 0.25 picks the third type.
            float index = UnityEngine.Random.Range(0, accumulate);

            {
                var match = weightsCumul.FindIndex(x => index < x.Value);
                return weightsCumul[match].Key;
            }
        }

        private BlockType GetRandomColorFromYellowBlock(BlockType yellowBlockType)
        {
            var normalBlockTypes = ItemDropManager.Instance.GetDefaultBlockTypes();
            var normalBlockType = normalBlockTypes[UnityEngine.Random.Range(0, normalBlockTypes.Count)];
            return GetColor(yellowBlockType, normalBlockType);
        }

        private BlockType GetColor(BlockType yellowBlock, BlockType normalBlock)
        {
            // Assumes each coloured family has the same layout as the default block types, offset
            // from Yellow. For example, Alarm_Yellow combined with normal type Yellow + 2 gives
            // Alarm_Yellow + 2.
            return (BlockType)((int)yellowBlock + (int)normalBlock - (int)BlockType.Yellow);
        }
    }
}
