/*
 * Regenerates lives over time. While lives are below the cap and the timer is idle, Update calls
 * CheckPassedTime. It either refills all lives from the time since the stored exit date or
 * subtracts that backlog from the countdown, and after that Update subtracts frame time. When the
 * countdown reaches zero, a life is added and a full period is added back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using FormatingTools;
using Zenject;
using I2.Loc;

public class LifeTimerManager : MonoBehaviour
{
    #region Memebers
    static bool startTimer = false;

    System.DateTime templateTime;
    /// <summary>
    /// Seconds per life; Start replaces this default with InitScript's hours, minutes and seconds,
    /// e.g. 0 h 20 min 30 s gives 1230.
    /// </summary>
    float TotalTimeForRestLife = 15 * 60;

    public static bool StartTimer { set { startTimer = value; } }
    #endregion
    #region EngineMethods
    void Start()
    {
        TotalTimeForRestLife = InitScript.Instance.TotalTimeForRestLifeHours * 60 * 60 + InitScript.Instance.TotalTimeForRestLifeMin * 60 + InitScript.Instance.TotalTimeForRestLifeSec;
    }
    bool CheckPassedTime()
    {
        // An empty or default-date exit time is replaced with now, so the first check sees no
        // elapsed time.
        if (InitScript.DateOfExit == string.Empty || InitScript.DateOfExit == default(System.DateTime).ToString())
        {
            InitScript.DateOfExit = System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        System.DateTime storedDate = System.DateTime.Parse(InitScript.DateOfExit, System.Globalization.CultureInfo.InvariantCulture);

        double secondsPassed = System.DateTime.Now.Subtract(storedDate).TotalSeconds;

        // The time needed for every missing life, e.g. 1800 s per life with 2 missing is 3600;
        // 4000 s away refills at once and returns false, so the timer stays stopped.
        if (secondsPassed > TotalTimeForRestLife * (InitScript.Instance.CapOfLife - InitScript.Lifes))
        {
            InitScript.Instance.RestoreLifes(ItemSource.none);
            return false;
        }
        else
        {
            // TimeCount adds a life for each whole period of the backlog.
            TimeCount((float)secondsPassed);
            return true;
        }
    }
    void TimeCount(float tick)
    {
        if (InitScript.RestLifeTimer <= 0)
        {
            ResetTimer();
        }

        InitScript.RestLifeTimer -= tick;

        // Loops so one tick can award several lives: with 1800 s periods, timer 100 and tick 4000,
        // the timer goes -3900, -2100, -300, 1500, adding three lives unless the cap stops it.
        while (InitScript.RestLifeTimer <= 0 && (InitScript.Lifes < InitScript.Instance.CapOfLife))
        {
            InitScript.Instance.AddLife(1);
            ResetTimer();
        }
    }
    void ResetTimer()
    {
        InitScript.RestLifeTimer += TotalTimeForRestLife;
        InitScript.Instance.SetLifeTimer(true);
    }
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // The pause time lets CheckPassedTime count the time away; on resume, clearing
            // startTimer forces that check on the next Update.
            InitScript.DateOfExit = System.DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            startTimer = false;
        }
    }
    void OnEnable()
    {
        startTimer = false;
    }
    void Update()
    {

        if (!startTimer)
        {
            if ((InitScript.Lifes < InitScript.Instance.CapOfLife) && CheckPassedTime())
            {
                startTimer = true;
            }
        }
        else
        {
            TimeCount(Time.deltaTime);
        }
    }
    public static string GetCurrentLifeTimer()
    {
        if (InitScript.Lifes < InitScript.Instance.CapOfLife)
        {
            return GetTimeAsString(InitScript.Instance.TotalTimeForRestLifeHours, InitScript.RestLifeTimer);
        }
        else
        {
            return ScriptLocalization.Full;
        }
    }
    static string GetTimeAsString(float fullLifeTime, float nextLifeTime)
    {
        // A nonzero hour setting selects hh:mm:ss, otherwise mm:ss; e.g. 3725 s gives 01:02:05 or
        // 62:05.
        if (fullLifeTime > 0)
        {
            int hours = Mathf.FloorToInt(nextLifeTime / (60 * 60));
            int minutes = Mathf.FloorToInt((nextLifeTime - hours * 60 * 60) / 60);
            int seconds = Mathf.FloorToInt((nextLifeTime - hours * 60 * 60 - minutes * 60));

            return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        }
        else
        {
            int minutes = Mathf.FloorToInt(nextLifeTime / 60);
            int seconds = Mathf.FloorToInt((nextLifeTime - minutes * 60));

            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }
    }

    public static string GetCurrentLifeTimerLerp(float from, float to, float ratio)
    {
        return GetTimeAsString(InitScript.Instance.TotalTimeForRestLifeHours, Mathf.Lerp(from, to, ratio));
    }
    #endregion
}
