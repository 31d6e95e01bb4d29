/*
 * Shows one quest row and keeps it in sync with the quest's events. SetQuest stores the quest,
 * wires both buttons and subscribes to the condition, text, claim and completion events. It then
 * runs the status handler once to draw the initial state. The status handler picks which of the
 * start button, claim button and disabled overlay is visible and then refreshes the texts. Start
 * closes the quests menu before running the supplied action, and claim forwards to the quest.
 */
using UnityEngine.Events;
using I2.Loc;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

namespace OBTETEC
{
    public class QuestMenuItem : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Text title;
        [SerializeField] private Text desc;

        [SerializeField] private Button startButton;
        [SerializeField] private Button claimButton;
        [SerializeField] private Text buttonText;
        [SerializeField] private Graphic chestIcon;
        [SerializeField] private Graphic disabledOverlay;
        [SerializeField] private Text disabledText;

        private IQuest quest;
        private UnityAction onClickStart;

        public void SetQuest(IQuest quest, UnityAction onClickStart, Sprite icon)
        {
            this.onClickStart = onClickStart;
            this.quest = quest;
            this.icon.sprite = icon;

            // Listeners accumulate on each call, so calling SetQuest again on the same row adds
            // them a second time.
            startButton.onClick.AddListener(HandleStartButtonClick);
            claimButton.onClick.AddListener(HandleClaimButtonClick);

            quest.OnConditionsStatusUpdate += Quest_OnConditionsStatusUpdate;
            quest.OnTextChange += Quest_OnTextChange;
            quest.OnRewardsClaimed += Quest_OnRewardsClaimedOnComplete;
            quest.OnComplete += Quest_OnRewardsClaimedOnComplete;

            Quest_OnConditionsStatusUpdate(quest.AreAllConditionsMet());
        }

        private void Quest_OnTextChange()
        {
            // While rewards are unclaimed, the row shows a capitalized "Complete" title and no
            // description. Otherwise it shows the quest's own title and description.
            if (!quest.RewardsClaimed)
            {
                title.text = ScriptLocalization.Complete.Capitalized();
                desc.text = string.Empty;
            }
            else
            {
                title.text = quest.Title;
                desc.text = quest.Description;
            }

            disabledText.text = quest.GetReasonForFirstUnmetCondition();
        }

        private void Quest_OnConditionsStatusUpdate(bool activeStatus)
        {
            // The three states follow the claim status. Unclaimed rewards show the claim button
            // and chest icon. Claimed rewards with all conditions met show start. Claimed rewards
            // with any unmet condition show the overlay and its reason.
            bool canStart = activeStatus && quest.RewardsClaimed;
            bool canClaim = !quest.RewardsClaimed;
            bool disabled = !activeStatus && quest.RewardsClaimed;

            startButton.gameObject.SetActive(canStart);
            claimButton.gameObject.SetActive(canClaim);
            chestIcon.enabled = canClaim;
            disabledOverlay.enabled = disabled;
            disabledText.enabled = disabled;

            disabledText.text = quest.GetReasonForFirstUnmetCondition();

            Quest_OnTextChange();
        }

        private void Quest_OnRewardsClaimedOnComplete()
        {
            // Both claiming and completing can change which state applies, so the conditions are
            // re-read from the quest.
            Quest_OnConditionsStatusUpdate(quest.AreAllConditionsMet());
        }

        private void HandleStartButtonClick()
        {
            MenuManager.Instance.CloseMenu<MenuQuests>();

            onClickStart.Invoke();
        }

        private void HandleClaimButtonClick()
        {
            quest.ClaimRewards();
        }
    }
}
