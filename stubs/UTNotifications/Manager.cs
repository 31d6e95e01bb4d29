// Stand-in for the UTNotifications plug-in (UTNotifications.Manager): local notifications are kept in a list instead of being posted to the device; the on/off switch is kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class ScheduledNotification
    {
        public int Id;
        public DateTime TriggerTime;
        public string Title;
        public string Text;
        public IDictionary<string, string> UserData;
        public string Profile;
        public int BadgeNumber;
    }

    public class Manager
    {
        static Manager s_Instance;

        public static Manager Instance { get { return s_Instance ?? (s_Instance = new Manager()); } }

        public readonly List<ScheduledNotification> ScheduledNotifications = new List<ScheduledNotification>();
        const string c_EnabledKey = "UTNotifications Enabled";

        /// <summary>
        /// Always returns true and ignores every argument; the plug-in's Initialize sets up the
        /// platform backend and can report failure by returning false.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            return true;
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            ScheduleNotification(DateTime.Now.AddSeconds(triggerInSeconds), title, text, id, userData, notificationProfile, badgeNumber);
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            if (!NotificationsEnabled())
            {
                return;
            }
            CancelNotification(id);
            ScheduledNotifications.Add(new ScheduledNotification { Id = id, TriggerTime = triggerDateTime, Title = title, Text = text, UserData = userData, Profile = notificationProfile, BadgeNumber = badgeNumber });
        }

        public void CancelNotification(int id)
        {
            ScheduledNotifications.RemoveAll(n => n.Id == id);
        }

        public void SetNotificationsEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(c_EnabledKey, enabled ? 1 : 0);
            if (!enabled)
            {
                ScheduledNotifications.Clear();
            }
        }

        public bool NotificationsEnabled()
        {
            return PlayerPrefs.GetInt(c_EnabledKey, 1) == 1;
        }
    }
}
