/*
 * Runs the hint as one coroutine on LevelManager.Instance: StartHighlightCombo replaces any
 * running hint, waits five seconds, then pulses the largest colour group once per second while the
 * game stays in the Playing state. StopHighlightCombo halts it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace OBTETEC
{
    /// <summary>
    /// Hint: after a pause without a tap, the biggest playable group pulses until the next tap.
    /// </summary>
    public class AI
    {
        const float c_HintDelay = 5f;
        const float c_PulsePeriod = 1f;

        static AI s_Instance;

        MonoBehaviour m_Runner;
        Coroutine m_Hint;

        public static AI Instance
        {
            // Created lazily on first access and kept for the rest of the session.
            get { return s_Instance ?? (s_Instance = new AI()); }
        }

        public void StartHighlightCombo()
        {
            // Stopping first ensures only one hint coroutine runs at a time.
            StopHighlightCombo();
            m_Runner = LevelManager.Instance;
            m_Hint = m_Runner.StartCoroutine(Highlight());
        }

        public void StopHighlightCombo()
        {
            if (m_Hint != null && m_Runner != null)
            {
                m_Runner.StopCoroutine(m_Hint);
            }
            m_Hint = null;
        }

        IEnumerator Highlight()
        {
            yield return new WaitForSeconds(c_HintDelay);
            while (GameLoop.State == GameState.Playing)
            {
                List<BlockSpace> biggest = null;
                foreach (List<BlockSpace> group in ComboManager.GetColorMatches())
                {
                    // Strict comparison keeps the first of equally sized groups.
                    if (biggest == null || group.Count > biggest.Count)
                    {
                        biggest = group;
                    }
                }
                if (biggest == null)
                {
                    // With no playable group the hint ends for good until started again.
                    yield break;
                }
                foreach (BlockSpace space in biggest)
                {
                    // Punch of 10% over half a second, one vibration.
                    space.Content.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 1);
                }
                yield return new WaitForSeconds(c_PulsePeriod);
            }
        }
    }
}
