/*
 * Shows one day of the reward strip. Initialize switches the collected and not-collected looks
 * from the status, puts the collect effect on today's cell, and writes the day number and the star
 * or chest label.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardCell : MonoBehaviour
{
    public enum CollectStatus
    {
        AlreadyCollected,
        CollectNow,
        CollectabledTomorrow,
        CollectableAfterTomorrow
    }

    [SerializeField]
    private GameObject _cellCollected;
    [SerializeField]
    private GameObject _cellNotCollected;

    [SerializeField]
    private GameObject _getItTomorrow;

    [SerializeField]
    private Image _image;

    [SerializeField]
    private Text _dayNumber;

    [SerializeField]
    private Text _starCount;

    [SerializeField]
    private GameObject _flow;
    
    [SerializeField]
    private GameObject _flowBG;

    [SerializeField]
    private Transform _collectFX;

    public void Initialize(int day, int numberOfStars, CollectStatus status)
    {
        _getItTomorrow.SetActive(status == CollectStatus.CollectabledTomorrow);

        // CollectNow counts as collected, so today's cell already shows the collected look; of the
        // later days, only the tomorrow cell gets the extra marker.
        var cellIsCollected = status == CollectStatus.AlreadyCollected || status == CollectStatus.CollectNow;
        _cellCollected.SetActive(cellIsCollected);
        _cellNotCollected.SetActive(!cellIsCollected);

        // Day 1 never shows the flow connector. _flowBG follows _flow and reads activeInHierarchy,
        // so it also stays off while the cell's hierarchy is inactive.
        _flow.SetActive(day == 1 ? false : cellIsCollected);
        _flowBG.SetActive(!_flow.activeInHierarchy ? false : cellIsCollected);

        if (status == CollectStatus.CollectNow)
        {
           _collectFX.position = _dayNumber.transform.position; 
        }

        _dayNumber.text = string.Empty + day;

        // Zero stars marks the chest reward, which is labelled as one chest.
        if (numberOfStars == 0)
            _starCount.text = 1.ToString() + " Chest";
        else
            _starCount.text = numberOfStars + " Stars";
    }
}
