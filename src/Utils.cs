/*
 * Shared helpers: a pair holder, a stack of overriding values that falls back to a default, easing
 * curves over 0 to 1, time-span formatting, and small date and math helpers. The only state kept
 * between calls is each StackedVal's own list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    public class Pair<T>
    {
        public T First;
        public T Second;

        public Pair(T first, T second)
        {
            First = first;
            Second = second;
        }
    }

    /// <summary>
    /// Get returns the newest pushed value still held, or the default when none is. Removing any
    /// entry, not only the top one, lets the one below show. Disposing a pushed handle removes it,
    /// so a using block scopes an override.
    /// </summary>
    public class StackedVal<T>
    {
        class Entry : IDisposable
        {
            public T Value;
            public string Description;
            public StackedVal<T> Owner;

            public void Dispose()
            {
                Owner.Remove(this);
            }
        }

        readonly T m_Default;
        readonly List<Entry> m_Stack = new List<Entry>();

        public StackedVal(T defaultValue)
        {
            m_Default = defaultValue;
        }

        public object Push(T value, string description = null)
        {
            return PushDisposable(value, description);
        }

        public IDisposable PushDisposable(T value, string description)
        {
            var entry = new Entry { Value = value, Description = description, Owner = this };
            m_Stack.Add(entry);
            return entry;
        }

        public void Remove(object handle)
        {
            // A handle not from this stack matches nothing and leaves the stack unchanged.
            m_Stack.Remove(handle as Entry);
        }

        public T Get()
        {
            return m_Stack.Count > 0 ? m_Stack[m_Stack.Count - 1].Value : m_Default;
        }

        public IEnumerable<string> GetDescriptions()
        {
            foreach (var entry in m_Stack)
                yield return entry.Description;
        }
    }

    public static class Ease
    {
        public static float QuadEaseOut(float t)
        {
            // Quadratic out: t 0.5 gives 0.75, rising fast and then slowing toward 1.
            return -t * (t - 2f);
        }

        public static float QuadEaseInOut(float t)
        {
            return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
        }

        public static float QuartEaseOut(float t)
        {
            t -= 1f;
            return 1f - t * t * t * t;
        }

        public static float BackEaseOut(float t)
        {
            const float s = 1.70158f;
            t -= 1f;
            // Overshoots before settling: t 0.6 gives about 1.1, and t 1 gives exactly 1.
            return t * t * ((s + 1f) * t + s) + 1f;
        }
    }

    public static string FormatDuration(TimeSpan span)
    {
        // Hours are totals, not capped at 24: 26 h 5 min 9 s gives 26:05:09.
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }

    /// <summary>
    /// Picks the largest whole unit and truncates: 90 minutes gives 1 with the singular hour word.
    /// A negative span gives 0 with the plural seconds word.
    /// </summary>
    public static void FormatDurationFancy(TimeSpan span, out int amount, out string unit)
    {
        if (span.TotalDays >= 1)
        {
            amount = (int)span.TotalDays;
            unit = amount == 1 ? I2.Loc.ScriptLocalization.Day : I2.Loc.ScriptLocalization.Days;
        }
        else if (span.TotalHours >= 1)
        {
            amount = (int)span.TotalHours;
            unit = amount == 1 ? I2.Loc.ScriptLocalization.Hour : I2.Loc.ScriptLocalization.Hours;
        }
        else if (span.TotalMinutes >= 1)
        {
            amount = (int)span.TotalMinutes;
            unit = amount == 1 ? I2.Loc.ScriptLocalization.Minute : I2.Loc.ScriptLocalization.Minutes;
        }
        else
        {
            amount = Math.Max(0, (int)span.TotalSeconds);
            unit = amount == 1 ? I2.Loc.ScriptLocalization.Second : I2.Loc.ScriptLocalization.Seconds;
        }
    }

    public static int GetHashFromTicks(long ticks)
    {
        // Folds the high 32 bits into the low ones, then keeps the low 32 bits as an int.
        return (int)(ticks ^ (ticks >> 32));
    }

    public static DateTime GetPreviousWeekday(DateTime date, DayOfWeek day)
    {
        // Goes back 0 to 6 days: a Wednesday asking for Monday goes back 2, and the same weekday
        // returns the date unchanged.
        return date.AddDays(-(((int)date.DayOfWeek - (int)day + 7) % 7));
    }

    public static float ModulusReparo(float value, int modulus)
    {
        // The % operator keeps the sign of value, so -1 mod 5 is -1 here and then becomes 4.
        float r = value % modulus;
        return r < 0 ? r + modulus : r;
    }

    public static IEnumerable<float> ZeroToOne(float duration)
    {
        // Adds Time.deltaTime / duration between yields, so read once per frame it spans about
        // duration seconds. It always ends on exactly 1, and a zero duration gives 0, then 1.
        for (float t = 0f; t < 1f; t += Time.deltaTime / duration)
            yield return t;
        yield return 1f;
    }

    public static void DebugDrawRect(Rect rect, Color color)
    {
        Debug.DrawLine(new Vector3(rect.xMin, rect.yMin), new Vector3(rect.xMax, rect.yMin), color);
        Debug.DrawLine(new Vector3(rect.xMax, rect.yMin), new Vector3(rect.xMax, rect.yMax), color);
        Debug.DrawLine(new Vector3(rect.xMax, rect.yMax), new Vector3(rect.xMin, rect.yMax), color);
        Debug.DrawLine(new Vector3(rect.xMin, rect.yMax), new Vector3(rect.xMin, rect.yMin), color);
    }
}
