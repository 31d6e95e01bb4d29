/*
 * Keeps the score for one level and turns each board trigger into points. OnSubmit picks a formula
 * by trigger context and adds the result to CurrentScore. The CurrentScore setter raises
 * OnScoreChanged and rechecks the three star thresholds of the current LevelData, raising
 * OnStarUnlock once per star. StarBonusScore counts toward the thresholds without being part of
 * the score. Setup must run first for each level, since every score change reads m_CurrentLevel;
 * point values come from a ScoreConfigData that is loaded on first use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace OBTETEC
{
    public class ScoreManager
    {
        // ---
        // Public properties
        // ---
        public int CurrentScore {
            get {
                return m_Score; 
            }
            private set {
                m_Score = value;
                // Listeners receive (score, star bonus, Star3 threshold); UpdateStarUnlocks raises
                // the same event again, so each change reaches them twice.
                if (OnScoreChanged != null)
                    OnScoreChanged(m_Score, m_StarScore, m_CurrentLevel.Star3);
                // Runs after every score change, so stars can unlock mid-level as points arrive.
                UpdateStarUnlocks();
            }
        }

        public int StarBonusScore
        {
            get
            {
                return m_StarScore;
            }
            private set
            {
                m_StarScore = value;
                if (OnScoreChanged != null)
                    OnScoreChanged(m_Score, m_StarScore, m_CurrentLevel.Star3);
                UpdateStarUnlocks();
            }

        }
        
        public int PerfectScore {
            get {
                // Equals the three-star threshold of the current level.
                return m_CurrentLevel.Star3;
            }
        }
        
        public bool Star1Unlock { get; private set; }
        public bool Star2Unlock { get; private set; }
        public bool Star3Unlock { get; private set; }

        public int StarCount
        {
            get
            {
                // Returns at least 1, because with no star unlocked the count is still 1.
                if (Star3Unlock)
                {
                    return 3;
                }
                else
                if (Star2Unlock)
                {
                    return 2;
                }
                else if (Star1Unlock)
                {
                    return 1;
                }
                else
                {
                    return 1;
                }
            }
        }

        // ---
        // Public delegates
        // ---
        public event Action<int, int, int> OnScoreChanged;
        /// <summary>
        /// Receives 0, 1 or 2 for the first, second or third star.
        /// </summary>
        public event Action<int> OnStarUnlock;

        // ---
        // Public functions
        // ---
        public int OnSubmit (TriggerContext _Trigger)
        {
            // Points added by this trigger; the value is returned and also added to CurrentScore.
            int ScoreAdd = 0;
            
            if (_Trigger.Context == ETriggerContext.Submit)
            {
                // Combo Score
                ScoreAdd += CalculateCombo(_Trigger.MatchCount);
            }

            // For Submit, the match combo is counted first, then bonuses for special blocks that
            // the match created on the board.
            if (_Trigger.Context == ETriggerContext.Submit)
            {
                // Every created block of every chain link is inspected, in link order.
                foreach (TriggerChainLink chainLink in _Trigger.chainLinks)
                {
                    foreach (KeyValuePair<Block, EFinalAction> finalAction in chainLink.finalActions)
                    {
                        if (finalAction.Value == EFinalAction.CreateOnBoard)
                        {
                            switch (finalAction.Key.BlockType)
                            {
                                case BlockType.Toy1:
                                case BlockType.Toy2:
                                case BlockType.Toy3:
                                case BlockType.Toy4:
                                    // A created toy adds ToyScore minus BaseItemScore on top of
                                    // the combo.
                                    ScoreAdd += Config.ToyScore - Config.BaseItemScore;
                                    break;

                                case BlockType.YarnBall_Blue:
                                case BlockType.YarnBall_Green:
                                case BlockType.YarnBall_Orange:
                                case BlockType.YarnBall_Purple:
                                case BlockType.YarnBall_Red:
                                case BlockType.YarnBall_Yellow:
                                case BlockType.Mouse:
                                case BlockType.MouseVertical:
                                    // A created yarn ball or mouse sets the running total to zero,
                                    // which drops the combo and any earlier toy bonus; toys found
                                    // later in the loop still add to it.
                                    ScoreAdd = 0;
                                    break;
                            }
                        }
                    }
                }
            }
            else if (_Trigger.Context == ETriggerContext.PreWin)
            {
                // For PreWin, every created or collected block is scored by type: toys get
                // ToyScore, yarn balls and mice get PowerUpScore, and all others get
                // BaseItemScore. Links with no final actions are skipped.
                foreach (TriggerChainLink chainLink in _Trigger.chainLinks)
                {
                    if (chainLink.finalActions == null)
                    {
                        continue;
                    }
                    foreach (KeyValuePair<Block, EFinalAction> finalAction in chainLink.finalActions)
                    {
                        if (finalAction.Value == EFinalAction.CreateOnBoard || finalAction.Value == EFinalAction.PopBubbleAndCollect)
                        {
                            switch (finalAction.Key.BlockType)
                            {
                                case BlockType.Toy1:
                                case BlockType.Toy2:
                                case BlockType.Toy3:
                                case BlockType.Toy4:
                                    ScoreAdd += Config.ToyScore;
                                    break;

                                case BlockType.YarnBall_Blue:
                                case BlockType.YarnBall_Green:
                                case BlockType.YarnBall_Orange:
                                case BlockType.YarnBall_Purple:
                                case BlockType.YarnBall_Red:
                                case BlockType.YarnBall_Yellow:
                                case BlockType.Mouse:
                                case BlockType.MouseVertical:
                                    ScoreAdd += Config.PowerUpScore;
                                    break;

                                default:
                                    ScoreAdd += Config.BaseItemScore;
                                    break;
                            }
                        }

                    }
                }
                // After that, one more BaseItemScore is added if at least one link exists, and
                // RemainingMovesScore is added on every PreWin trigger.
                if (_Trigger.chainLinks != null && _Trigger.chainLinks.Count > 0)
                {
                    ScoreAdd += Config.BaseItemScore;
                }
                ScoreAdd += Config.RemainingMovesScore;

            }
            else if (IsPowerOrBoosterTrigger(_Trigger.Context))
            {
                if (_Trigger.chainLinks != null)
                {
                    // Power-up and booster contexts score each link as a combo. The count starts
                    // at 1, and each created or collected block adds 1, except yarn balls,
                    // dynamite and mice.
                    foreach (TriggerChainLink chainLink in _Trigger.chainLinks)
                    {
                        // Combo
                        int ConboCount = 1;
                        foreach (KeyValuePair<Block, EFinalAction> finalAction in chainLink.finalActions)
                        {
                            if (finalAction.Value == EFinalAction.CreateOnBoard || finalAction.Value == EFinalAction.PopBubbleAndCollect)
                            {
                                switch (finalAction.Key.BlockType)
                                {
                                    case BlockType.Toy1:
                                    case BlockType.Toy2:
                                    case BlockType.Toy3:
                                    case BlockType.Toy4:
                                        ConboCount += 1;
                                        break;

                                    case BlockType.YarnBall_Yellow:
                                    case BlockType.YarnBall_Red:
                                    case BlockType.YarnBall_Blue:
                                    case BlockType.YarnBall_Green:
                                    case BlockType.YarnBall_Purple:
                                    case BlockType.YarnBall_Orange:
                                    case BlockType.Dynamite:
                                    case BlockType.Mouse:
                                    case BlockType.MouseVertical:
                                        break;

                                    default:
                                        ConboCount += 1;
                                        break;
                                }
                            }

                        }
                        // A count of 1 is handled separately because the triangular formula gives
                        // 1*2/2-1 = 0; instead it scores one BaseItemScore.
                        if (ConboCount <= 1)
                        {
                            ScoreAdd += ConboCount * Config.BaseItemScore;
                        }
                        else
                        {
                            // A count of n scores (n(n+1)/2 - 1) base items, so n = 3 gives 5 and
                            // n = 4 gives 9.
                            ScoreAdd += ((ConboCount) * (ConboCount + 1) / 2 - 1) * Config.BaseItemScore;
                        }

                        if (_Trigger.Context == ETriggerContext.DoubleYarnBall || _Trigger.Context == ETriggerContext.Swap)
                        {
                            // For DoubleYarnBall and Swap, the running total, including earlier
                            // links, is capped at 50000 after each link.
                            ScoreAdd = Mathf.Min(ScoreAdd, 50000);                                
                        }             
                    }
                }
            }
            else
            {
                // All remaining contexts score only blocks created on the board, using the same
                // type table as PreWin.
                foreach (TriggerChainLink chainLink in _Trigger.chainLinks)
                {
                    foreach (KeyValuePair<Block, EFinalAction> finalAction in chainLink.finalActions)
                    {
                        if (finalAction.Value == EFinalAction.CreateOnBoard)
                        {
                            switch (finalAction.Key.BlockType)
                            {
                                case BlockType.Toy1:
                                case BlockType.Toy2:
                                case BlockType.Toy3:
                                case BlockType.Toy4:
                                    ScoreAdd += Config.ToyScore;
                                    break;

                                case BlockType.YarnBall_Blue:
                                case BlockType.YarnBall_Green:
                                case BlockType.YarnBall_Orange:
                                case BlockType.YarnBall_Purple:
                                case BlockType.YarnBall_Red:
                                case BlockType.YarnBall_Yellow:
                                case BlockType.Mouse:
                                case BlockType.MouseVertical:
                                    ScoreAdd += Config.PowerUpScore;
                                    break;

                                default:
                                    ScoreAdd += Config.BaseItemScore;
                                    break;
                            }
                        }
                    }
                }
            }
            
            // Goes through the setter, so the score and star events fire before the delta is
            // returned.
            CurrentScore += ScoreAdd;
            return ScoreAdd;
        }

        private bool IsPowerOrBoosterTrigger(ETriggerContext _Context)
        {
            // Eight contexts count as power-up or booster triggers; every other context falls
            // through to false.
            switch (_Context)
            {

                case ETriggerContext.PowerUp:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:
                case ETriggerContext.Laser:
                case ETriggerContext.Scoop:
                case ETriggerContext.Duster:
                case ETriggerContext.Paw:
                case ETriggerContext.Swap:
                    return true;

                default:
                    return false;

            }
        }

        public void Setup (LevelData _Level, int starBonus)
        {
            // The level is assigned before the setters run, since they read its thresholds. Stars
            // are cleared first so the new level can unlock and announce them again. Setting
            // StarBonusScore last lets the bonus alone unlock stars; for example, a bonus at or
            // above Star1 unlocks star 1 at once.
            m_CurrentLevel = _Level;
            Star1Unlock = false;
            Star2Unlock = false;
            Star3Unlock = false;
            CurrentScore = 0;
            StarBonusScore = starBonus;
        }
        
        // ---
        // Private functions
        // ---
        void UpdateStarUnlocks ()
        {
            if (OnScoreChanged != null)
                OnScoreChanged(m_Score, m_StarScore, m_CurrentLevel.Star3);

            // Each star unlocks once per Setup, when score plus bonus reaches its threshold, and
            // OnStarUnlock receives its 0-based index. All three stars are checked in one call, so
            // a single large gain can unlock several in order: with thresholds 1000, 2000 and
            // 3000, going from 0 to 2500 raises 0 and then 1.
            if (!Star1Unlock && (m_Score + StarBonusScore >= m_CurrentLevel.Star1))
            {
                Star1Unlock = true;
                if (OnStarUnlock != null)
                    OnStarUnlock(0);
            }

            if (!Star2Unlock && (m_Score + StarBonusScore >= m_CurrentLevel.Star2))
            {
                Star2Unlock = true;
                if (OnStarUnlock != null)
                    OnStarUnlock(1);
            }

            if (!Star3Unlock && (m_Score + StarBonusScore >= m_CurrentLevel.Star3))
            {
                Star3Unlock = true;
                if (OnStarUnlock != null)
                    OnStarUnlock(2);
            }
        }

        int CalculateCombo (int _ItemCount)
        {
            // Match combo: 0 items score 0, 1 item scores one BaseItemScore, and n items score
            // (n(n+1)/2 - 1) times BaseItemScore, so 2 items give 2 and 5 items give 14.
            switch (_ItemCount)
            {
                case 0:
                    return 0;
                
                case 1:
                    return Config.BaseItemScore;
                
                default:
                    return ((_ItemCount) * (_ItemCount + 1) / 2 - 1) * Config.BaseItemScore;
            }
        }

        // ---
        // Private attributes
        // ---
        private ScoreConfigData Config {
            get {
                // Created and loaded once on first access, then reused for the manager's lifetime.
                if (m_Config == null) {
                    m_Config = new ScoreConfigData();
                    m_Config.Load();
                }
                return m_Config;
            }
        }
        
        private ScoreConfigData m_Config;
        private LevelData m_CurrentLevel;
        private int m_Score;
        /// <summary>
        /// Bonus that counts toward the star thresholds but not toward CurrentScore.
        /// </summary>
        private int m_StarScore;
    }
}
