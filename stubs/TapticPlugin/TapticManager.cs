// Stand-in for the TapticPlugin device plug-in (TapticPlugin): haptic calls are recorded.
using System.Collections.Generic;

namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Midium, Heavy }

    public enum NotificationFeedback { Success, Warning, Error }

    public static class TapticManager
    {
        public static readonly List<string> Calls = new List<string>();

        public static void Impact(ImpactFeedback feedback)
        {
            Calls.Add("Impact " + feedback);
        }

        public static void Notification(NotificationFeedback feedback)
        {
            Calls.Add("Notification " + feedback);
        }

        public static void Selection()
        {
            Calls.Add("Selection");
        }
    }
}
