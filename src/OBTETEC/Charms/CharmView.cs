/*
 * HUD widget for charm progress. Initialize sets the goal block sprite, the charm icon and the
 * colours for that block type. Refresh sets a target fill ratio and the "current/max" text. Each
 * frame, Update eases the bar toward that target and moves a particle effect around the ring.
 * Trigger plays the full-bar celebration that CharmManager waits on before executing the charm.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace OBTETEC.Charms {
    public class CharmView : MonoBehaviour
    {
        #region Injections
        [Inject] FXManager _fxManager;
        [Inject] CatAnimController _cat;
        #endregion

        #region Public Attributes
        public Image RequiredBlock;
        public Image CharmIcon;
        public Image ProgressBar;
        public Text Progression;

        public Image Outline;
        public Image Center;
        #endregion

        public ParticleSystem ProgressBarFX;

        /// <summary>
        /// Only these six block types have colours. Any other type makes the Initialize dictionary
        /// lookups throw KeyNotFoundException.
        /// </summary>
        Dictionary<BlockType, Color> _frameColors = new Dictionary<BlockType, Color>()
        {
            { BlockType.Red, new Color32(238, 29, 49, 255) },
            { BlockType.Blue, new Color32(0, 139, 237, 255) },
            { BlockType.Green, new Color32(84, 176, 2, 255) },
            { BlockType.Yellow, new Color32(253, 162, 3, 255) },
            { BlockType.Purple, new Color32(154, 21, 239, 255) },
            { BlockType.Orange, new Color32(255, 55, 159, 255) },
        };

        Dictionary<BlockType, Color> _outlineColor = new Dictionary<BlockType, Color>()
        {
            { BlockType.Red, new Color32(122, 27, 35, 255) },
            { BlockType.Blue, new Color32(2, 86, 141, 255) },
            { BlockType.Green, new Color32(16, 88, 14, 255) },
            { BlockType.Yellow, new Color32(182, 69, 0, 255) },
            { BlockType.Purple, new Color32(111, 2, 121, 255) },
            { BlockType.Orange, new Color32(143, 2, 85, 255) },
        };

        #region Utils
        public void Initialize(BlockType blockType, int max, Sprite sprite)
        {
            // The sprite is looked up by "Block_" plus the enum name.
            RequiredBlock.sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + blockType.ToString());
            CharmIcon.sprite = sprite;
            ProgressBar.color = _frameColors[blockType];
            Center.color = _frameColors[blockType];
            ProgressBar.fillAmount = 0;
            Outline.color = _outlineColor[blockType];

            Refresh(0, max);
        }

        public IEnumerator Trigger()
        {
            _cat.PlayCharm();
            _fxManager.Play(FX.charm_hud_progress_full, CharmIcon.transform.position);
            // Punches the scale by half its current value over 0.5 seconds and waits for the tween
            // to finish.
            yield return transform.DOPunchScale(transform.localScale * 0.5f, 0.5f).WaitForCompletion();
            // The scale is set back to one after the punch, then a further 0.5 seconds pass before
            // the charm runs.
            transform.localScale = Vector3.one * 1f;
            yield return new WaitForSeconds(0.5f);
        }

        private void Update()
        {
            if (!Mathf.Approximately(ProgressBar.fillAmount, _desiredFillRatio))
            {
                bool increasing = _desiredFillRatio > ProgressBar.fillAmount;

                // Fills at 0.15 per second and drains at 0.7, so going from empty to full takes
                // about 6.7 seconds and draining takes about 1.4.
                ProgressBar.fillAmount = Mathf.MoveTowards(ProgressBar.fillAmount, _desiredFillRatio, Time.deltaTime * (increasing ? 0.15f : 0.7f));
                // The fill maps to an angle from 270 degrees at 0 to -90 degrees at 1, which is
                // one full clockwise turn. A fill of 0.5 gives 90 degrees.
                float angle = Mathf.Lerp(270, -90f, ProgressBar.fillAmount) * Mathf.Deg2Rad;
                // The effect keeps its current distance from the centre and only moves around it.
                float r = Vector2.Distance(ProgressBarFX.transform.position, Center.transform.position);
                float x = r * Mathf.Cos(angle);
                float y = r * Mathf.Sin(angle);
                ProgressBarFX.transform.position = Center.transform.position + new Vector3(x, y, 0);
                // The centre image is shown only while the bar drains.
                Center.enabled = !increasing;

                if (!ProgressBarFX.isPlaying && increasing)
                {
                    ProgressBarFX.Play();
                }
                else if (ProgressBarFX.isPlaying && !increasing)
                {
                    ProgressBarFX.Stop();
                }
            }
            else
            {
                // Once the bar has settled, the effect stops and the centre image is hidden.
                if (ProgressBarFX.isPlaying)
                {
                    ProgressBarFX.Stop();
                }
                Center.enabled = false;
            }
        }

        float _desiredFillRatio;

        public void Refresh(int current, int max)
        {
            // For example, 9 of 20 gives a target of 0.45 and the text "9/20".
            _desiredFillRatio = current / (float)max;

            Progression.text = current + "/" + max;
        }
        #endregion
    }
}
