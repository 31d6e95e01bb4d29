/*
 * Displays one leaderboard row: place, name, background color, level, star count and avatar. Data
 * that has not arrived yet is awaited by coroutines, which fill the row once it appears. When the
 * level and stars arrive late, the row calls back so the owner can re-rank.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GlobalLeaderboardCell : MonoBehaviour
{
    [SerializeField] private Text place;
    [SerializeField] private Image avatar;
    [SerializeField] private Text friendName;
    [SerializeField] private Text level;
    [SerializeField] private Text starCount;

    [Header("background"), SerializeField] private Image background;

    public string FriendName { get { return friendName.text; } }

    public void InitLeaderboardCell(int _Place, string _FriendName, Color _BackgroundColor, FriendData _Data, Action _OnDataLoaded)
    {
        friendName.text = _FriendName;
        background.color = _BackgroundColor;
        UpdateCellPlace(_Place);
        CheckFriendData(_Data, _OnDataLoaded);
    }

    #region UpdateCell
    public void UpdateCellPlace(int _Place)
    {
        place.text = _Place.ToString();
    }
    #endregion

    #region Loading Coroutine
    private void CheckFriendData(FriendData _Data, Action _OnDataLoaded)
    {
        // A lastUnlockedLevel of -1 marks level data that has not been loaded yet.
        if (_Data.lastUnlockedLevel == -1)
        {
            StartCoroutine(WaitFriendData(_Data, _OnDataLoaded));
        }
        else
        {
            starCount.text = _Data.StarCount.ToString();
            // The shown level is one less than the stored value, so 15 displays as 14.
            level.text = (_Data.lastUnlockedLevel - 1).ToString();
        }
        
        // The picture is checked independently of the level data, so either one can arrive first.
        if (_Data.picture == null)
        {
            StartCoroutine(WaitFriendPicture(_Data));
        }
        else
        {
            avatar.sprite = _Data.picture;
        }
    }

    private IEnumerator WaitFriendData(FriendData _Data, Action _OnDataLoaded)
    {
        yield return new WaitUntil(() => _Data.lastUnlockedLevel != -1);
        starCount.text = _Data.StarCount.ToString();
        level.text = (_Data.lastUnlockedLevel - 1).ToString();
        // This callback fires only on the delayed path. Rows whose data was present at init do not
        // trigger a re-sort.
        _OnDataLoaded();
    }

    private IEnumerator WaitFriendPicture(FriendData _Data)
    {
        yield return new WaitUntil(() => _Data.picture != null);
        avatar.sprite = _Data.picture;
    }
    #endregion
}
