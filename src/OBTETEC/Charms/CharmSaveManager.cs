/*
 * Persists each charm's duplicate count under "Charms.<name>" and the equipped charm's name.
 * Values go to PlayerPrefs and, when logged in, are also sent through IDataManager. Remote PlayFab
 * user data can overwrite the local state, and the local state can be pushed to the remote store
 * in full. Loading with no saved equipped charm, and every remote override, also runs the one-time
 * reward check.
 */
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
namespace OBTETEC.Charms
{
    public class CharmSaveManager : IInitializable
    {
        [Inject] List<Charm> _charms;
        [Inject] CharmOneTimeRewardOldUser _oneTimeReward;
        [Inject] CharmManager _equipManager;
        [Inject] IDataManager _dataManager;

        const string KEY_PREFIX = "Charms.";
        const string EQUIPPED_CHARM_KEY = "EquippedCharm";

        public void Initialize()
        {
            LoadDuplicateCountsLocally();
        }

        private string GetKeyFor(Charm charm)
        {
            return KEY_PREFIX + charm.GetName();
        }

        void LoadDuplicateCountsLocally()
        {
            foreach (var c in _charms)
            {
                var key = GetKeyFor(c);
                // A missing key yields 0 duplicates.
                c.DuplicateCount = PlayerPrefs.GetInt(key, 0);
            }
        }

        public Charm LoadEquippedCharmLocally()
        {
            var equippedCharmName = PlayerPrefs.GetString(EQUIPPED_CHARM_KEY, string.Empty);
            // When nothing is saved, the reward check may equip a charm itself. The method still
            // returns null in that case.
            if (string.IsNullOrEmpty(equippedCharmName))
            {
                _oneTimeReward.TryReward();
                return null;
            }
            // Returns null if the saved name matches no charm.
            var charm = _charms.Find(x => x.GetName() == equippedCharmName);
            return charm;
        }

        public void OverrideLocalDataWithRemote(GetUserDataResult result)
        {
            foreach (var charm in _charms)
            {
                var key = GetKeyFor(charm);
                if (result.Data.ContainsKey(key))
                {
                    // Only keys present in the remote data replace local counts. int.Parse throws
                    // on a non-numeric value, which stops the rest of the override.
                    charm.DuplicateCount = int.Parse(result.Data[key].Value);
                }
            }

            if (result.Data.ContainsKey(EQUIPPED_CHARM_KEY))
            {
                var equippedCharmName = result.Data[EQUIPPED_CHARM_KEY].Value;
                var charm = _charms.Find(x => x.GetName() == equippedCharmName);
                // An unknown remote name makes Find return null, so nothing is equipped. The
                // reward check that follows can then apply.
                _equipManager.EquipCharm(charm, false);
            }

            _oneTimeReward.TryReward();
        }

        public void OverrideRemoteDataWithLocal()
        {
            var dat = new Dictionary<string, string>();
            foreach (var charm in _charms)
            {
                // The count is converted to text through string concatenation.
                dat[GetKeyFor(charm)] = string.Empty + charm.DuplicateCount;
            }

            // The equipped key is written only when a charm is equipped.
            if (_equipManager.Equipped != null)
                dat[EQUIPPED_CHARM_KEY] = _equipManager.Equipped.GetName();

            _dataManager.SetData(dat);
        }

        public void SaveDuplicateCountFor(Charm charm)
        {
            string key = GetKeyFor(charm);
            PlayerPrefs.SetInt(key, charm.DuplicateCount);
            // The change is flushed to disk before the remote write.
            PlayerPrefs.Save();

            if (NetworkManager.Instance.IsLoggedIn)
            {
                // Sends only the changed key.
                _dataManager.SetData(new Dictionary<string, string>() { { key, charm.DuplicateCount.ToString() } });
            }
        }

        /// <summary>
        /// Saves the tag message returned from GetName()
        /// Use EquipManager to get the correct charm instance
        /// </summary>
        public void SaveEquippedCharm(Charm charm)
        {
            // Calls GetName, so the charm must not be null.
            string name = charm.GetName();
            PlayerPrefs.SetString(EQUIPPED_CHARM_KEY, name);
            if (NetworkManager.Instance.IsLoggedIn)
            {
                _dataManager.SetData(new Dictionary<string, string>() { { EQUIPPED_CHARM_KEY, name } });
            }
        }
    }
}
