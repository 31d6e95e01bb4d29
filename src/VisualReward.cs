/*
 * Shows one reward stack as an icon and a count label. The sprite is chosen by the reward type
 * and, for cats and specific boosts, by the cat kind or boost type.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisualReward : MonoBehaviour
{
    [SerializeField]
    private Sprite cat, coin, heart, random, duster, dynamite, laser, mouse, paw, scoop, swap, yarnball, halloweenCat, welcomePackageCat;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text amount;

    public void Init(RewardStack rewardItem)
    {
        // The default label is the raw amount, for example x150 for coins; the cat and
        // infinite-lives cases overwrite it.
        amount.text = "x" + rewardItem.Amount;

        switch (rewardItem.Type)
        {
            case RewardStack.RewardType.Cat:

                // Welcome and Halloween cats replace the cat field itself, not just the icon,
                // before it is shown; other cats use the field as it stands.
                if (rewardItem.PremiumCat == PremiumCat.Welcome)
                {
                    cat = welcomePackageCat;
                }
                else if (rewardItem.PremiumCat == PremiumCat.Halloween)
                {
                    cat = halloweenCat;
                }

                icon.sprite = cat;
                // A cat shows x1 whatever Amount holds.
                amount.text = "x1";
                break;

            case RewardStack.RewardType.Coins:
                icon.sprite = coin;
                break;

            case RewardStack.RewardType.InfiniteLives:
                {
                    icon.sprite = heart;
                    // Amount is in minutes, and integer division gives whole hours, so 60 shows 1h
                    // and 90 also shows 1h.
                    amount.text = "" + (rewardItem.Amount / 60) + "h";
                    break;
                }
            case RewardStack.RewardType.RandomBooster:
                // Random boosters and random powerups share one sprite.
                icon.sprite = random;
                break;

            case RewardStack.RewardType.RandomPowerup:
                icon.sprite = random;
                break;

            case RewardStack.RewardType.SpecificPowBoost:
                 // A boost type with no branch here leaves the icon as it was.
                 if(rewardItem.PowBoostIfAny == BoostType.Duster)
                {
                    icon.sprite = duster;
                }
                else if (rewardItem.PowBoostIfAny == BoostType.Dynamite)
                {
                    icon.sprite = dynamite;

                }
                else if (rewardItem.PowBoostIfAny == BoostType.Laser)
                {
                    icon.sprite = laser;
                }
                else if (rewardItem.PowBoostIfAny == BoostType.Mouse)
                {
                    icon.sprite = mouse;
                }
                else if (rewardItem.PowBoostIfAny == BoostType.Paw)
                {
                    icon.sprite = paw;
                }
                else if (rewardItem.PowBoostIfAny == BoostType.Scoop)
                {
                    icon.sprite = scoop;
                }
                else if (rewardItem.PowBoostIfAny == BoostType.Swap)
                {
                    icon.sprite = swap;
                }
                else if (rewardItem.PowBoostIfAny == BoostType.YarnBall)
                {
                    icon.sprite = yarnball;
                }
                
                break;
        }
    }
}
