/*
 * Schedules local notifications through the UTNotifications manager, each with the game title and
 * a localized message from I2 ScriptLocalization. Every public method builds its text and passes
 * it, with a fixed integer id or an ENotificationID cast to int, to one of two private
 * ScheduleNotification overloads. One overload takes a delay in seconds and the other an absolute
 * DateTime. Awake initializes the shared UTNotifications.Manager.Instance that every method calls,
 * and CancelNotification removes a pending notification by the same integer id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class NotificationManager : MonoBehaviour
{

    public static string GameTitle = "Kitty Journey";
    
    // -- * -- * -- 
    void Awake()
    {
        UTNotifications.Manager.Instance.Initialize(false, 0, false);
    }

    /// <summary>
    /// Schedules the one-life message _Time seconds from now under id 1.
    /// </summary>
    public static void GetOneLife(int _Time)
    {
        string title = GameTitle;
        string message = ScriptLocalization.NotifOneLife;

        ScheduleNotification(_Time, title, message, 1);
    }
    
    public static void IsFullLife(int _Time)
    {
        string title = GameTitle;
        string message = ScriptLocalization.NotifFullLife;

        ScheduleNotification(_Time, title, message, 2);
    }
    
    public static void CanTurnTheWheel (DateTime _Time)
    {
        string title = GameTitle;
        // A non-empty InitScript.playerName is inserted as ", " followed by the name; a null or
        // empty name inserts an empty string into the format placeholder.
        string message = string.Format(ScriptLocalization.NotifWheel, (!string.IsNullOrEmpty(InitScript.playerName) ? 
            ", " + InitScript.playerName : string.Empty));

        ScheduleNotification(_Time, title, message, 3);
    }

    public static void ForgetTurnWheel()
    {
        // Fires ten minutes after the call, under id 3, which is the same id CanTurnTheWheel uses.
        DateTime date = DateTime.Now.AddMinutes(10);

        string title = GameTitle;
        string message = string.Format(ScriptLocalization.NotifForgetWheel, (!string.IsNullOrEmpty(InitScript.playerName) ? 
            " " + InitScript.playerName : string.Empty));

        ScheduleNotification(date, title, message, 3);
    }

    public static void ComeBackToPlay()
    {
        // Two reminders are set, 5 and 24 hours from now, under ids 4 and 5; their name part is a
        // space plus the name, not a comma.
        DateTime dateShort = DateTime.Now.AddHours(5);
        DateTime dateLong = DateTime.Now.AddHours(24);
        
        string messageShort = string.Format(ScriptLocalization.NotifComeBackShort, 
            (!string.IsNullOrEmpty(InitScript.playerName) ? " " + InitScript.playerName : string.Empty));

        string messageLong = string.Format(ScriptLocalization.NotifComeBackShort, 
            (!string.IsNullOrEmpty(InitScript.playerName) ? " " + InitScript.playerName : string.Empty));

        ScheduleNotification(dateShort, GameTitle, messageShort, 4);
        ScheduleNotification(dateLong, GameTitle, messageLong, 5);
    }

    public static void CatTreeChallengeAvailable (DateTime _TimeBeforeNotify, ENotificationID _ID)
    {
        string message = string.Format(ScriptLocalization.NotifCTC, ("\"" + ScriptLocalization.CatTreeClimb + "\""));

        ScheduleNotification(_TimeBeforeNotify, GameTitle, message, (int)_ID);
    }

    public static void WelcomePackageImminentExpiry(DateTime _DateTime)
    {
        string message = ScriptLocalization.PromotionEnd;

        ScheduleNotification(_DateTime, GameTitle, message, 8);
    }

    static private void ScheduleNotification (int _TriggerInSeconds, string _Title, string _Text, int _ID)
    {
    
        UTNotifications.Manager.Instance.ScheduleNotification(_TriggerInSeconds, _Title, _Text, _ID, (IDictionary<string, string>)null, "profil", -1);
    }

    static private void ScheduleNotification(DateTime _TriggerDate, string _Title, string _Text, int _ID)
    {

        UTNotifications.Manager.Instance.ScheduleNotification(_TriggerDate, _Title, _Text, _ID, (IDictionary<string, string>)null, "profil", -1);
    }

    public static void CancelNotification (ENotificationID _ID)
    {
        UTNotifications.Manager.Instance.CancelNotification((int)_ID);
    }
}
