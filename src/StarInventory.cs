/*
 * Tracks stars collected toward a chest that opens at 20 stars, plus a separate count of stars
 * still to be shown on the map. The current total is saved to PlayerPrefs on each change, and to
 * remote user data when logged in and given a data manager. Load prefers the remote value and then
 * raises OnStarsLoaded. The pending count and the high-score flag are kept only in memory.
 */
using System;
using PlayFab.ClientModels;
using UnityEngine;
using Zenject;

public class StarInventory : IInitializable
{
    public Action<int> OnStarsLoaded;

    private const int _maxStars = 20;

    const string key = "StarInventory.CurrentStars";
    private int  _currentStars;
    private int  _starsToShowOnMap;
    private bool _newHighScore;

    public void AddStar(int n)
    {
        // Both counts grow. The total is not capped here, so it can exceed _maxStars.
        _starsToShowOnMap += n;
        _currentStars += n;

        Debug.Log("Adding " + n + " stars.");
        Debug.Log("Current stars : " + _currentStars);
        Debug.Log("Stars on map : " + _starsToShowOnMap);

        Save();
    }

    public int GetPendingStars()
    {
        return _starsToShowOnMap;
    }

    public void OnNewHighScoreOnLevel()
    {
        Debug.Log("New highscore");
        _newHighScore = true;
    }

    /// <summary>
    /// Read-and-clear: returns true at most once per OnNewHighScoreOnLevel call.
    /// </summary>
    public bool HasNewHighScoreOnLevel()
    {
        bool hadNewHighScore = _newHighScore;
        _newHighScore = false;
        return hadNewHighScore;
    }

    public void OpenChest()
    {
        // Subtracts one chest's worth and keeps the remainder in 0..19. Example: 23 becomes 3, 20
        // becomes 0, and 15 becomes -5, which is clamped to 0.
        _currentStars -= _maxStars;
        _currentStars = Mathf.Clamp(_currentStars, 0, _maxStars - 1);
        Save();
    }

    public int ConsumePendingStars()
    {
        int consumed        = _starsToShowOnMap;
        _starsToShowOnMap = 0;
        return consumed;
    }

    public int GetCurrentStars()
    {
        // Clamped to 0..20 for display; GetCurrentStarsUnclamped exposes any overflow.
        return Mathf.Clamp(_currentStars, 0, _maxStars);
    }
    public int GetCurrentStarsUnclamped()
    {
        return _currentStars;
    }

    public int GetMaxStars()
    {
        return _maxStars;
    }

    public bool IsFull()
    {
        return _currentStars >= _maxStars;
    }

    public void Initialize()
    {
        Load();
    }

    public void Save(IDataManager dataManager = null)
    {
        Debug.Log("Save local " + _currentStars);
        PlayerPrefs.SetInt(key, _currentStars);
        PlayerPrefs.Save();

        // Calls from within this class pass no data manager, so they save only locally.
        if (NetworkManager.Instance.IsLoggedIn && dataManager != null)
        {
            Debug.Log("Save remote " + _currentStars);
            dataManager.SetData(new System.Collections.Generic.Dictionary<string, string>()
            {
                {key, _currentStars.ToString()}
            });
        }
    }

    public void Load(GetUserDataResult result = null)
    {
        if (NetworkManager.Instance.IsLoggedIn && result != null && result.Data != null && result.Data.ContainsKey(key))
        {
            // int.Parse throws if the remote value is not a number.
            _currentStars = int.Parse(result.Data[key].Value);
        }
        else
        {
            _currentStars = PlayerPrefs.GetInt(key, 0);
        }

        if (OnStarsLoaded != null) OnStarsLoaded(_currentStars);
    }
}
