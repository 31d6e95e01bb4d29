/*
 * Contract for a quest: title and editable description, a persist id, conditions added through
 * AddCondition and checked together with the first unmet one's reason, a Begin/End lifecycle and a
 * reward claim, with events for text changes, completion, claiming, renewal, start clicks and
 * condition status.
 */
using System;

namespace OBTETEC
{
    public interface IQuest
    {
        string Title { get; }
        string Description { get; set; }
        bool RewardsClaimed { get; }

        event Action OnTextChange;
        event Action OnComplete;
        event Action OnRewardsClaimed;
        event Action OnRenew;
        event Action OnClickStart;
        event Action<bool> OnConditionsStatusChange;
        event Action<bool> OnConditionsStatusUpdate;

        string GetPersistId();
        void AddCondition(ICondition condition);
        bool AreAllConditionsMet();
        string GetReasonForFirstUnmetCondition();
        void Begin();
        void End();
        void ClaimRewards();
    }
}
