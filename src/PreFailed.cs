/*
 * Offers extra moves for coins before a level is lost. On open it chooses between two bonuses. The
 * infinite-life bonus applies when lives are zero, the cooldown has passed and infinite lives are
 * not already active. Otherwise, the lose-streak bonus supplies power-ups and a price from
 * m_LoseStreakRewards. BuyExtraMoves pays the matching price and closes with boughtExtraMoves set.
 * CloseWindowInternal then applies the bonus, removes the alarm, adds 5 moves, increments the
 * streak and resumes play. Any other close ends the game.
 */
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PreFailed : Menu
{
    [SerializeField] private Button m_BuyButton;
    [SerializeField] private Text m_BuyPrice;
    [SerializeField] private GameObject[] m_PowerUps;
    [SerializeField] private Sprite[] m_PowerUpSprites;
    [SerializeField] private GameObject m_PowerUpRoot;

    [Inject] CatAnimController i_CatAnimController;
    /// <summary>
    /// Set to 25 and shown on open, but the price text is then overwritten by whichever bonus
    /// branch runs.
    /// </summary>
    private int FailedCost;
    private bool boughtExtraMoves;

    [Header("Infinite life bonus")]
    [SerializeField]
    private Transform InfiniteLifeContainer;
    [SerializeField]
    private Text duration;
    private bool isInfiniteLifeAvailable;
    [SerializeField]
    private int minutesOfInfiniteLives = 15;
    [SerializeField]
    private int cost = 25;
    [SerializeField]
    private int hoursOfCooldown = 4;

    /// <summary>
    /// Indexed by the current lose streak. Streaks beyond the last entry reuse that last entry, so
    /// the list needs at least one entry.
    /// </summary>
    [SerializeField]
    private System.Collections.Generic.List<LoseStreakRewards> m_LoseStreakRewards = new System.Collections.Generic.List<LoseStreakRewards>();

    [System.Serializable]
    private struct LoseStreakRewards
    {
        /// <summary>
        /// Boosts placed on the board when extra moves are bought on this tier; an empty array
        /// hides the power-up row.
        /// </summary>
        public BoostType[] PowerUps;
        public int Price;
    }

    public virtual void OnPreLose()
    {
        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<PreFailed>();
    }

    protected override void OpenWindowInternal()
    {
        base.OpenWindowInternal();
        boughtExtraMoves = false;
        isInfiniteLifeAvailable = false;
        // Per-opening state is reset, so a purchase or bonus from a previous opening does not
        // carry over.
        m_BuyButton.interactable = true;
        FailedCost = 25;
        m_BuyPrice.text = FailedCost.ToString();

        // For example, with a 4-hour cooldown, a bonus last given 5 hours ago passes and one given
        // 3 hours ago does not.
        if (InitScript.Lifes == 0 && (System.DateTime.Now - GameData.GetLastTimeInfiniteLivesAsPowerUpWasGiven()).TotalHours >= hoursOfCooldown && !InitScript.Instance.HasInfiniteLives())
        {
            isInfiniteLifeAvailable = true;
        }

        if (isInfiniteLifeAvailable)
        {
            InitWindowElements();
        }
        else
        {
            InitStreakBonus();
        }
    }

    private void InitWindowElements()
    {
        InfiniteLifeContainer.gameObject.SetActive(isInfiniteLifeAvailable);
        // Shows the bonus length in minutes, and the buy price is replaced with the infinite-life
        // cost.
        duration.text = string.Format(I2.Loc.ScriptLocalization.XMins, minutesOfInfiniteLives.ToString());
        m_BuyPrice.text = cost.ToString();
    }

    private void InitStreakBonus()
    {
        InfiniteLifeContainer.gameObject.SetActive(false);
        foreach(GameObject obj in m_PowerUps)
        {
            obj.SetActive(false);
        }

        // Clamps the streak to the last tier. With 3 tiers, a streak of 5 uses index 2.
        int streak = Mathf.Min(LevelManager.Instance.LoseStreak, m_LoseStreakRewards.Count - 1);
        m_PowerUpRoot.SetActive(m_LoseStreakRewards[streak].PowerUps.Length > 0);
        for(int i = 0; i < m_LoseStreakRewards[streak].PowerUps.Length; i++)
        {
            BoostType powerUp = m_LoseStreakRewards[streak].PowerUps[i];
            // m_PowerUps needs at least as many slots as the tier has power-ups.
            m_PowerUps[i].SetActive(true);
            // The sprite index is the boost's enum value minus 5, so a boost with value 5 uses
            // sprite 0.
            m_PowerUps[i].GetComponentInChildren<Image>().sprite = m_PowerUpSprites[(int)powerUp - 5];
        }
        m_BuyPrice.text = m_LoseStreakRewards[streak].Price.ToString();
    }

    protected override void CloseWindowInternal()
    {
        if(boughtExtraMoves)
        {
            if (isInfiniteLifeAvailable)
            {
                isInfiniteLifeAvailable = false;
                InfiniteLifeContainer.gameObject.SetActive(false);
                // The timestamp starts the cooldown that OpenWindowInternal checks before offering
                // this bonus again.
                GameData.SetLastTimeInfiniteLivesAsPowerUpWasGiven(System.DateTime.Now);
                InitScript.Instance.SetInfiniteLivesEndTime(ItemSource.none, minutesOfInfiniteLives);
            }
            else
            {
                // The streak has not changed since opening, so this gives the same tier whose
                // power-ups were displayed.
                int streak = Mathf.Min(LevelManager.Instance.LoseStreak, m_LoseStreakRewards.Count - 1);
                LevelManager.Instance.ReplaceRandomNormalBlock(m_LoseStreakRewards[streak].PowerUps);
            }

            RemoveAlarm();
            LevelManager.Instance.RemainingMoves += 5;
            // The streak is incremented after this tier's power-ups are used, so the next offer in
            // the level moves up a tier.
            LevelManager.Instance.LoseStreak += 1;
            i_CatAnimController.StartLevel();
            OBTETEC.GameLoop.State = GameState.Playing;
        }
        else
        {
            // Closing without a purchase, including through GiveUp, ends the level.
            OBTETEC.GameLoop.State = GameState.GameOver;
        }
        base.CloseWindowInternal();
    }

    private void RemoveAlarm()
    {
        Board board = LevelManager.Instance.Board;
        board.RemoveAlarmBlock();
    }

    public void GiveUp()
    {
        Elastic elastic = MonoBehaviourSingleton<Elastic>.Instance;
        elastic.OnGiveUp(LevelManager.GoalManager.GetGoalsCounts());
        MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this, false);
    }

    public void BuyExtraMoves()
    {
        int streak = Mathf.Min(LevelManager.Instance.LoseStreak, m_LoseStreakRewards.Count - 1);
        // Charges the same price the window displayed for whichever bonus is active.
        int price = isInfiniteLifeAvailable ? cost : m_LoseStreakRewards[streak].Price;
        if(InitScript.Coins >= price)
        {
            InitScript.Instance.SpendCoins("extra_moves", price);
            // The button is disabled at once, so a second tap cannot pay twice.
            m_BuyButton.interactable = false;
            ExtraMovesBought();
        }
        else
        {
            // When coins fall short, the shop opens and the window stays up.
            ShopManager.Instance.ShowShopMenu();
        }
    }

    /// <summary>
    /// Setting boughtExtraMoves before closing makes CloseWindowInternal apply the bonus instead of
    /// ending the game.
    /// </summary>
    public void ExtraMovesBought()
    {
        Elastic elastic = MonoBehaviourSingleton<Elastic>.Instance;
        elastic.OnExtraMoveBought();
        boughtExtraMoves = true;
        MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this, true, false);
    }
}
