/*
 * Drives a lives timer label. A coroutine refreshes it once per second with either the
 * infinite-lives countdown or the time to the next life, or the full text. Tween pauses that loop,
 * animates the label between two timer values, and then restarts it.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;
using I2.Loc;

public class LifeCounter : MonoBehaviour
{
    #region Memebers
    [SerializeField]
    Text TimerText = null;
    [SerializeField]
    private Color normalColor;

    [SerializeField]
    private Color infiniteLivesColor;

    private Color initialColor;

    private Coroutine m_refresh = null;

    /// <summary>
    /// Cached so the loop does not allocate a new wait every second.
    /// </summary>
    WaitForSeconds wait = new WaitForSeconds(1);

    [SerializeField]
    private bool m_NeedReisze = true;
    #endregion
    #region EngineMethods
    void OnEnable()
    {
        m_refresh = StartCoroutine(Refresh());
    }

    IEnumerator Refresh()
    {
        yield return null;
        while (enabled)
        {
            if (InitScript.Instance.HasInfiniteLives())
            {
                TimerText.color = infiniteLivesColor;
                int fontSize;
                // The infinite-lives text and its font size both come from InitScript; the size is
                // applied only when m_NeedReisze is set.
                TimerText.text = InitScript.Instance.GetInfiniteLivesRemainingTime(out fontSize);
                if(m_NeedReisze)
                TimerText.fontSize = fontSize;
            }
            else
            {
                if(m_NeedReisze)
                TimerText.fontSize = 29;
                TimerText.color = normalColor;
                TimerText.text = LifeTimerManager.GetCurrentLifeTimer();
                // Best fit is on only while the label shows the localized full text.
                TimerText.resizeTextForBestFit = LifeTimerManager.GetCurrentLifeTimer() == ScriptLocalization.Full;
            }
            yield return wait;
        }
    }
    public void Tween(float duration, float time, float delay, System.Action onValueNegative)
    {
        StartCoroutine(TweenCorout(duration, time, delay, onValueNegative));
    }
    IEnumerator TweenCorout(float duration, float time, float delay, System.Action onValueNegative)
    {
        // Stops the refresh loop so it cannot overwrite the tweened text; both exit paths below
        // restart it.
        if (m_refresh != null)
            StopCoroutine(m_refresh);

        float from = InitScript.RestLifeTimer;

        // Example: RestLifeTimer 120 and time -180 animate from 120 toward -60; at two thirds of
        // the duration the value reaches 0, so onValueNegative fires and the tween ends early.
        float to = InitScript.RestLifeTimer + time;
        yield return new WaitForSeconds(delay);
        TimerText.transform.DOScale(1.2f, 0.1f * duration);
        // The label grows over the first tenth of the duration and shrinks back over the last
        // tenth.
        TimerText.transform.DOScale(1f, 0.1f * duration).SetDelay(0.9f * duration);
        TimerText.color = Color.blue;
        float elapsedTime = 0;
        while (elapsedTime < duration)
        {
            TimerText.text = LifeTimerManager.GetCurrentLifeTimerLerp(from, to, elapsedTime / duration);

            if (Mathf.Lerp(from, to, elapsedTime / duration) <= 0)
            {
                onValueNegative();
                m_refresh = StartCoroutine(Refresh());
                yield break;
            }
            yield return null;
            elapsedTime += Time.deltaTime;
        }
        m_refresh = StartCoroutine(Refresh());
    }
    #endregion
}
