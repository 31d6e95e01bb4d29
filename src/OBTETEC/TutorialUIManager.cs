/*
 * Follows one OBTETECTutorialManager at a time. Starting subscribes to its step-completed event
 * and shows the current step. Each completion only sets a flag, and Update turns that flag into a
 * fresh ShowStep on the next frame. Showing a step first returns every block behind the mask, then
 * lifts the block to tap and the highlighted blocks above it. Stop unsubscribes and drops the
 * tutorial, which makes IsRunning false, then hides the mask and button. Update calls Stop once
 * the game leaves playing, pause or level regeneration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OBTETEC
{
    /// <summary>
    /// Shows a level's tutorial: a mask over the board with the step's message, the blocks the step
    /// names drawn above it, and a continue button on continue steps. It stops when the steps run
    /// out or play ends.
    /// </summary>
    public class TutorialUIManager : MonoBehaviourSingleton<TutorialUIManager>
    {
        /// <summary>
        /// Offset added to a block's normal row order to lift it before the mask.
        /// </summary>
        const int c_AboveMaskSortingOrder = 50;

        [SerializeField] GameObject m_Mask;
        [SerializeField] Text m_Message;
        [SerializeField] GameObject m_ContinueButton;

        OBTETECTutorialManager m_Tutorial;
        bool m_StepChanged;

        public bool IsRunning
        {
            get { return m_Tutorial != null; }
        }

        public void OnTutorialStart(OBTETECTutorialManager _Tutorial)
        {
            // Ends any tutorial already running, so its handler is removed and its blocks are
            // lowered.
            Stop();
            m_Tutorial = _Tutorial;
            m_Tutorial.OnStepCompleted += OnStepCompleted;
            ShowStep();
        }

        public void OnContinueClicked()
        {
            if (IsRunning)
            {
                m_Tutorial.OnContinueClicked();
            }
        }

        public static void MakeBlocksAppearBeforeMask(Predicate<Block> _Predicate)
        {
            if (Instance.IsRunning)
            {
                foreach (Block block in LevelManager.Instance.Board.FindBlocks(_Predicate))
                {
                    // Row order plus 50: a block whose row order is 3 gets 53.
                    block.Renderer.sortingOrder = c_AboveMaskSortingOrder + BlockSpace.GetCorrectSortingOrder(block.Board, block.Space.Row);
                }
            }
        }

        public static void MakeBlocksAppearBehindMask(Predicate<Block> _Predicate)
        {
            if (Instance.IsRunning)
            {
                LevelManager.Instance.Board.FindBlocks(_Predicate).ForEach(b => b.SortRendererOrder());
            }
        }

        // The manager moves to the next step only after this call, so the step is shown next frame.
        void OnStepCompleted()
        {
            m_StepChanged = true;
        }

        void Update()
        {
            if (IsRunning && GameLoop.State != GameState.Playing && GameLoop.State != GameState.Pause && GameLoop.State != GameState.RegenLevel)
            {
                Stop();
            }
            else if (m_StepChanged)
            {
                ShowStep();
            }
        }

        void ShowStep()
        {
            m_StepChanged = false;
            // Lowers the blocks raised by the previous step before this step raises its own.
            MakeBlocksAppearBehindMask(b => true);
            if (m_Tutorial.IsOver())
            {
                Stop();
                return;
            }
            SetActive(m_Mask, true);
            SetActive(m_ContinueButton, m_Tutorial.GetCurrentAction() == TutorialAction.Continue);
            if (m_Message != null)
            {
                m_Message.text = m_Tutorial.GetCurrentMessage();
            }
            // A null highlight list is replaced with an empty one, so the block to tap can still
            // be added.
            List<Block> shown = m_Tutorial.GetCurrentBlocksToHighlight() ?? new List<Block>();
            shown.Add(m_Tutorial.GetCurrentBlockToTap());
            MakeBlocksAppearBeforeMask(shown.Contains);
        }

        void Stop()
        {
            if (IsRunning)
            {
                MakeBlocksAppearBehindMask(b => true);
                m_Tutorial.OnStepCompleted -= OnStepCompleted;
                m_Tutorial = null;
            }
            m_StepChanged = false;
            SetActive(m_Mask, false);
            SetActive(m_ContinueButton, false);
        }

        static void SetActive(GameObject _Object, bool _Active)
        {
            if (_Object != null)
            {
                _Object.SetActive(_Active);
            }
        }
    }
}
