/*
 * Yes-or-no condition that reports its status, a reason string and status changes.
 */
using System;

namespace OBTETEC
{
    public interface ICondition
    {
        event Action<bool> OnStatusUpdate;
        bool GetStatus();
        string GetReason();
    }
}
