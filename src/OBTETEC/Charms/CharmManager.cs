/*
 * Owns the equipped charm and its in-level progress. Zenject calls Initialize to restore or pick a
 * charm. InitializeReferences subscribes to the goal manager's collect events. InitializeForLevel
 * then picks a goal colour and resets the count. Collected blocks of that colour raise the count,
 * and TryExecute fires the charm once the count reaches the equipped charm's required block count.
 * The count setter reads the equipped charm, so it must only run while one is equipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace OBTETEC.Charms
{
    public class CharmManager : IInitializable
    {
        [Inject] CharmSaveManager _saveManager;
        [Inject] CharmView _view;
        [Inject] List<Charm> _charms;
        Charm _equippedCharm;

        BlockType _goalType;
        int _currentBlockCount;
        bool _isExecuting;

        LevelManager _levelManager;
        GoalManager _goalManager;

        public Charm Equipped => _equippedCharm;

        public void Initialize()
        {
            // Loading local data
            var equippedCharm = _saveManager.LoadEquippedCharmLocally();
            if (equippedCharm != null)
            {
                EquipCharm(equippedCharm, false);
            }
            // Loading may run the one-time reward, which can equip a charm. A null result from
            // loading, or a saved name that no charm matches, leaves nothing equipped and falls
            // back to the first unlocked charm.
            if (_equippedCharm == null)
            {
                EquipAnyCharm(true);
            }
        }

        public void InitializeReferences(LevelManager lm, GoalManager gm)
        {
            _levelManager = lm;
            _goalManager = gm;

            // Each call adds another handler to these events.
            _goalManager.OnCollect += UpdateBlockCountFromTrigger;
            _goalManager.OnManualCollect += UpdateBlockCountFromManualCollect;
        }

        public void InitializeForLevel(LevelData ld)
        {
            _view.gameObject.SetActive(_equippedCharm != null);
            if (_equippedCharm != null)
            {
                CurrentBlockCount = 0;
                // Collects every normal-block element across the level's block groups, heaviest
                // weight first.
                var goals = ld.BlockGroups.SelectMany(x => x.Elements).Where(x => NormalBlock.IsNormalBlock(x.Type)).OrderByDescending(x => x.Weight).ToArray();
                // Picks at random among the elements that share the top weight. With Red 3, Blue 3
                // and Green 1, the pick is Red or Blue. If there are no elements, the result is
                // default(BlockType).
                _goalType = goals.Where(x => x.Weight == goals.FirstOrDefault().Weight).Select(x => x.Type).OrderBy(x => Random.value).FirstOrDefault();
                // Stores the plain block of that colour so that special blocks of the same colour
                // can still be compared against it.
                _goalType = Block.ConvertToNormalBlockWithSameColor(_goalType);
                _view.Initialize(_goalType, _equippedCharm.GetRequiredBlockCount(), _equippedCharm.GetSprite(false));
            }
        }

        public void EquipCharm(Charm _charm, bool save = true)
        {
            _equippedCharm = _charm;
            if (save)
            {
                _saveManager.SaveEquippedCharm(_equippedCharm);
            }
        }

        public void EquipAnyCharm(bool save = true)
        {
            int lastLvl = GameData.GetLastUnlockedLevelUnclamped();
            // Takes the first unlocked charm in list order. If none is unlocked, nothing is
            // equipped.
            var charm = _charms.FirstOrDefault(c => c.IsUnlockedIfPlayerReached(lastLvl));

            if (charm != null)
            {
                EquipCharm(charm, save);
            }
        }

        public IEnumerable<Charm> ListUnlockedCharms(int currentLevel)
        {
            // Returns the unlocked charms ordered by their world chunk index.
            return _charms.Where(c => c.IsUnlockedIfPlayerReached(currentLevel)).OrderBy(c => c.WorldChunkIndex);
        }

        public IEnumerator TryExecute()
        {
            if (_equippedCharm != null && CurrentBlockCount >= _equippedCharm.GetRequiredBlockCount())
            {
                // The counter resets before the trigger animation plays.
                CurrentBlockCount = 0;
                yield return LevelManager.Instance.StartCoroutine(_view.Trigger());

                // The handlers are detached while the charm runs, so blocks its own effect
                // collects do not count toward the next activation. They are attached again
                // afterwards.
                _goalManager.OnCollect -= UpdateBlockCountFromTrigger;
                _goalManager.OnManualCollect -= UpdateBlockCountFromManualCollect;
                yield return _levelManager.StartCoroutine(_equippedCharm.Execute(_levelManager, _levelManager.Board));
                _goalManager.OnCollect += UpdateBlockCountFromTrigger;
                _goalManager.OnManualCollect += UpdateBlockCountFromManualCollect;
            }
        }

        private int CurrentBlockCount
        {
            get { return _currentBlockCount; }

            set
            {
                // The count is clamped to [0, required], so any extra collected blocks are
                // dropped. For example, with a requirement of 20, a count of 18 plus 5 stores 20.
                _currentBlockCount = Mathf.Clamp(value, 0, _equippedCharm.GetRequiredBlockCount());
                _view.Refresh(_currentBlockCount, _equippedCharm.GetRequiredBlockCount());
            }
        }

        private void UpdateBlockCountFromTrigger(TriggerContext trigger)
        {
            if (_equippedCharm != null)
            {
                // Counts the chain's final actions that are on normal-like blocks, whose action
                // text contains "Collect", and whose block type, directly or converted to its
                // plain colour, equals the goal.
                int count = trigger.chainLinks.SelectMany(x => x.finalActions)
                                             .Where(x => x.Key.MustBeConsideredAsNormalBlock() && x.Value.ToString().Contains("Collect") && (x.Key.BlockType == _goalType || Block.ConvertToNormalBlockWithSameColor(x.Key.BlockType) == _goalType)).Count();

                if (count > 0)
                {
                    CurrentBlockCount += count;
                }
            }
        }

        private void UpdateBlockCountFromManualCollect(Block collectedBlock)
        {
            // A manual collect adds one when the block matches the goal in the same way.
            if (_equippedCharm != null && collectedBlock.MustBeConsideredAsNormalBlock() && (collectedBlock.BlockType == _goalType || Block.ConvertToNormalBlockWithSameColor(collectedBlock.BlockType) == _goalType))
            {
                ++CurrentBlockCount;
            }
        }
    }
}
