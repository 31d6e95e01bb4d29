/*
 * Drives a scripted tutorial as a list of steps taken from TutorialData, tracking the current step
 * by index. The game asks it what to show (action, highlight, message, block or boost) and reports
 * taps and Continue clicks back to it. A matching input completes the step, which raises
 * OnStepCompleted, logs analytics and advances; once no step is left, IsOver turns true. Boosts
 * listed for the start are unlocked and set to 3 at Initialize, and their previous counts are
 * queued for restoration. OnLevelEnd then unlocks the end boosts on a win or relocks the start
 * boosts on a loss, and runs the queued restorations once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;
using Facebook.Unity;

namespace OBTETEC
{
    public class OBTETECTutorialManager
    {
        public Action OnStepCompleted;

        // ---
        // Public Functions
        // ---

        public void Initialize (TutorialData _Data)
        {
            m_Data = _Data;
            // With no elements the current element stays null, so IsOver is true straight away.
            if (m_Data.Elements.Count > 0)
            {
                m_CurrentElement = m_Data.Elements[0];
                m_Index = 0;
            }
            
            UnlockBoostsAtTutorialStart();
        }
        
        public TutorialAction GetCurrentAction ()
        {
            // These getters need a current step; after the last step completes, m_CurrentElement
            // is null and reading it throws.
            return m_CurrentElement.ActionType;
        }
        
        public HighlightType GetCurrentHighlightType ()
        {
            return m_CurrentElement.Highlight;
        }
        
        public string GetCurrentMessage ()
        {
            int level = GameData.GetOpenLevel();
            // The key is built from the open level and the step index; for example, level 3, step
            // 0 gives Tutorial3Step0.
            return ScriptLocalization.Get("Tutorial" + level + "Step" + m_Index.ToString());
        }
        
        public Block GetCurrentBlockToTap ()
        {
            if (m_CurrentElement.ActionType == TutorialAction.TapBlock)
            {
                // The board grid is indexed column first, then row.
                return LevelManager.Instance.Board.Grid[m_CurrentElement.BlockToTap.Column, m_CurrentElement.BlockToTap.Row].Content;
            }
            return null;
        }
       
        public BoostType GetCurrentBoostToTap ()
        {
            if (m_CurrentElement.ActionType == TutorialAction.TapBoost)
            {
                return m_CurrentElement.BoostToTap;
            }
            return BoostType.None;
        }
        
        public List<Block> GetCurrentBlocksToHighlight ()
        {
            if (m_CurrentElement.Highlight != HighlightType.Blocks)
            {
                return null;
            }
            
            List<Block> Result =new List<Block>();
            foreach (TileInfo tile in m_CurrentElement.BlocksToHighlight)
            {
                Result.Add(LevelManager.Instance.Board.Grid[tile.Column, tile.Row].Content);
            }
            return Result;
        }
        
        public BoostType GetCurrentBoostToHighlight ()
        {
            if (m_CurrentElement.Highlight != HighlightType.Boost)
            {
                return BoostType.None;
            }
            return m_CurrentElement.BoostToHighlight;
        }
        
        public void OnStepComplete ()
        {
            if (OnStepCompleted != null)
                OnStepCompleted();
            
            // The funnel and AppsFlyer events run before the increment, so both report the index
            // of the step that was just finished.
            RegisterFunnelEvents();
            
            AppsFlyerManager.Instance.SendStepCompleteEvent(GameData.GetOpenLevel(), m_Index);
            m_Index++;
            // With three elements, completing index 2 moves m_Index to 3, past the last index,
            // which ends the tutorial.
            if (m_Index > m_Data.Elements.Count - 1)
            {
                m_CurrentElement = null;
            }
            else 
            {
                m_CurrentElement = m_Data.Elements[m_Index];
            }
        }
        
        void RegisterFunnelEvents()
        {
            int level = GameData.GetOpenLevel();
            string eventName = "Tutorial" + level + "Step" + m_Index +"Done";
            EventsListener.RegisterUniqueUnityEvent(eventName);
        }
        
        public void OnLevelEnd (bool playerHasWon, int levelNumber)
        {
            if (playerHasWon)
            {
                UnlockBoostsAtTutorialEnd();
                GameData.SetTutorialDone(levelNumber);

                FacebookAnalyticsEvents.LogCompletedTutorialEvent(levelNumber, playerHasWon);
            }
            else
            {
                LockBoostsAgain();
            }

            // Runs after either outcome. Each delegate added in UnlockBoostsAtTutorialStart adds
            // back that boost's pre-tutorial count, and the chain is then cleared so it cannot run
            // a second time.
            if (OnTutorialEnd != null)
            {
                OnTutorialEnd();
                OnTutorialEnd = null;
            }
        }

        public bool IsOver ()
        {
            return m_CurrentElement == null;
        }
        
        public bool CheckTapOnBlock (int _Row, int _Column)
        {
            if (m_CurrentElement.ActionType == TutorialAction.TapBoost && (int)LevelManager.Instance.ActivatedBoost.Type > 4)
                return false;

            // Only TapBlock steps accept a block tap, and only at the exact row and column.
            if (m_CurrentElement.ActionType != TutorialAction.TapBlock)
                return false;
                
            if (m_CurrentElement.BlockToTap.Row == _Row && m_CurrentElement.BlockToTap.Column == _Column)
            {
                OnStepComplete();
                return true;
            }
            
            return false;
        }
        
        public bool CheckTapOnBoost (BoostType _Boost)
        {
            if (m_CurrentElement.ActionType != TutorialAction.TapBoost)
                return false;
                
            if (m_CurrentElement.BoostToTap == _Boost)
            {
                OnStepComplete();
                return true;
            }
            
            return false;
        }

        public void OnContinueClicked ()
        {
            if (m_CurrentElement.ActionType == TutorialAction.Continue)
            {
                OnStepComplete();
            }
        }
        
        // ---
        // Boosts
        // ---
        
        void UnlockBoostsAtTutorialStart ()
        {

            foreach (BoostType boost in m_Data.BoostsToUnlockAtStart)
            {
                // The count is read before SetBoost(boost, 3) overwrites it. Each delegate
                // captures its own boost and count, so a player who held 2 gets 2 added back when
                // the tutorial ends.
                int initialBoostCount = GameData.GetBoosterCount(boost);

                OnTutorialEnd += delegate
                {
                    InitScript.Instance.AddBoost(ItemSource.none, boost, initialBoostCount);
                };

                GameData.UnlockBooster(boost, true, true);

                InitScript.Instance.SetBoost(boost, 3);                               

            }
        }
        
        void LockBoostsAgain ()
        {
            foreach (BoostType boost in m_Data.BoostsToUnlockAtStart)
            {
                GameData.UnlockBooster(boost, false, true);

                // Losing relocks the start boosts and sets them to zero; the queued delegates then
                // add the earlier counts back.
                InitScript.Instance.SetBoost(boost, 0);
            }
        }
        
        void UnlockBoostsAtTutorialEnd ()
        {
            foreach (BoostType boost in m_Data.BoostsToUnlockAtEnd)
            {
                GameData.UnlockBooster(boost, true, true);

                InitScript.Instance.SetBoost(boost, 3);
            }
        }

        // ---
        // Util
        // ---

        public bool IsBlockUsedInTutorial (int _Column, int _Row)
        {
            foreach (TutorialElement element in m_Data.Elements)
            {
                // Checks the BlockToTap of every element, whatever its action type, as well as
                // every highlighted tile.
                if (element.BlockToTap.Column == _Column && element.BlockToTap.Row == _Row)
                {
                    return true;
                }
                foreach (TileInfo tile in element.BlocksToHighlight)
                {
                    if (tile.Column == _Column && tile.Row == _Row)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        // ---
        // Private Attributes
        // ---
        private TutorialData m_Data;
        /// <summary>
        /// Index of the current step in m_Data.Elements; it also feeds the message keys and the
        /// analytics events.
        /// </summary>
        private int m_Index;
        private TutorialElement m_CurrentElement;
        /// <summary>
        /// One-shot delegate chain that is filled at Initialize and emptied in OnLevelEnd.
        /// </summary>
        private Action OnTutorialEnd;
    }
}
