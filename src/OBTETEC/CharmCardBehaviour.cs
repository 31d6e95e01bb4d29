/*
 * Shows one charm as a card: name, icon, normal or premium background, a row of level pegs, and
 * the block counts needed now and at the next level. Initialize fills the static parts and stores
 * the charm, so OnEnable can refresh level state that was skipped while the card was inactive. For
 * a charm the user has not seen yet, RefreshLevel shows an "unlocked" or "upgraded" label in place
 * of the pegs. An upgrade then runs a coroutine that fades the label, brings the pegs back, plays
 * a pooled particle at the newest peg and punches the count. OnDisable stops that sequence and
 * snaps its tweens.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace OBTETEC
{
    public class CharmCardBehaviour : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField]
        Sprite LevelPegOn = null;
        [SerializeField]
        Sprite LevelPegOff = null;
        [SerializeField]
        Sprite LevelPegGlowing = null;
        [SerializeField]
        Sprite BackgroundNormal = null;
        [SerializeField]
        Sprite BackgroundPremium = null;
        [SerializeField]
        PooledParticleSystem m_levelupFx = null;

        [Header("Local refs")]
        [SerializeField]
        Text m_name = null;
        [SerializeField]
        Text m_description = null;
        [SerializeField]
        Text m_triggerBlockCount = null;
        [SerializeField]
        Text m_triggerBlockNextLevelCount = null;
        [SerializeField]
        RectTransform m_triggerBlockNextLevelGroup = null;
        [SerializeField]
        Image[] m_levelPegs = null;
        [SerializeField]
        Image m_icon = null;
        [SerializeField]
        Image m_background = null;

        [SerializeField]
        Text m_unlockedText = null;
        [SerializeField]
        Text m_upgradedText = null;

        private OBTETEC.Charms.Charm m_charm = null;
        private Coroutine m_fadeUpgradeCorout = null;

        public Image BackgroundImage { get { return m_background; } }

        private void OnEnable()
        {
            if (m_charm != null)
            {
                RefreshLevel(m_charm);
            }
        }

        /// <summary>
        /// Only does work if an upgrade sequence was started. It stops it, puts the label back to
        /// full alpha and completes the peg and count tweens, so a card disabled halfway does not
        /// keep a faded label.
        /// </summary>
        private void OnDisable()
        {
            if (m_fadeUpgradeCorout != null)
            {
                StopCoroutine(m_fadeUpgradeCorout);
                m_upgradedText.DOKill(false);
                m_upgradedText.DOFade(1f, 0f);
                foreach (var peg in m_levelPegs)
                {
                    peg.transform.DOKill(true);
                }
                m_triggerBlockCount.DOKill(true);
            }

        }

        public void Initialize(OBTETEC.Charms.Charm data)
        {
            m_name.text = I2.Loc.ScriptLocalization.Get(data.GetNameKey());
            m_icon.sprite = data.GetSprite(true);
            m_background.sprite = data.IsPremium ? BackgroundPremium : BackgroundNormal;
            if (m_description)
            {
                m_description.text = I2.Loc.ScriptLocalization.Get(data.GetDescriptionKey());
            }

            // RefreshLevel starts coroutines, which Unity refuses to start on an inactive object;
            // in that case OnEnable runs it later using the stored charm.
            if (gameObject.activeInHierarchy)
            {
                RefreshLevel(data);
            }
            // An Image with no sprite draws a solid rectangle, so the colour is cleared to hide
            // it.
            m_icon.color = (m_icon.sprite != null) ? Color.white : Color.clear;
            m_charm = data;
        }

        /// <summary>
        /// Returns the world position of the last lit peg. It returns Vector3.zero when the card
        /// has no unlocked label or no pegs, and then only the current count is written.
        /// </summary>
        public Vector3 RefreshLevel(OBTETEC.Charms.Charm charm)
        {
            var currReq = charm.GetRequiredBlockCount(charm.GetLevel());
            var nextReq = charm.GetRequiredBlockCount(charm.GetLevel() + 1);

            if (m_unlockedText && m_levelPegs.Length > 0)
            {
                var shown = charm.HasBeenShownToUser;
                // Level 0 means just obtained and a higher level means just upgraded, and either
                // case hides the pegs until the label is gone.
                var gotCharmJustNow = !shown && charm.GetLevel() == 0;
                var gotUpgradeJustNow = !shown && charm.GetLevel() > 0;
                m_unlockedText.gameObject.SetActive(gotCharmJustNow);
                m_upgradedText.gameObject.SetActive(gotUpgradeJustNow);

                foreach (var peg in m_levelPegs)
                {
                    peg.enabled = !gotCharmJustNow && !gotUpgradeJustNow;
                }


                if (!gotUpgradeJustNow)
                {
                    StartCoroutine(RefreshReqs(currReq, nextReq));
                }

                var lastVisible = m_levelPegs[0];

                for (int i = 0; i < m_levelPegs.Length; i++)
                {
                    // Pegs up to the current level light up, so level 0 lights one peg and level 2
                    // lights three.
                    var on = i <= charm.GetLevel();
                    m_levelPegs[i].sprite = on ? LevelPegOn : LevelPegOff;
                    if (on) lastVisible = m_levelPegs[i];
                }

                if (gotUpgradeJustNow)
                {
                    lastVisible.sprite = LevelPegGlowing;
                    // While the label shows, the count texts read previous→current, for example
                    // req(1)→req(2) at level 2. The coroutine later moves them to current→next.
                    var prevReq = charm.GetRequiredBlockCount(charm.GetLevel() - 1);
                    m_triggerBlockCount.text = prevReq.ToString();
                    m_triggerBlockNextLevelCount.text = currReq.ToString();

                    m_fadeUpgradeCorout = StartCoroutine(ShowPegsAfterUpgrade(currReq, nextReq, lastVisible.transform));
                }
                return lastVisible.transform.position;
            }
            else
            {
                m_triggerBlockCount.text = currReq.ToString();
            }

            return Vector3.zero;
        }

        public void SetBrightness(float brightness)
        {
            m_background.color = Color.Lerp(Color.black, Color.white, brightness);
        }



        System.Collections.IEnumerator ShowPegsAfterUpgrade(int currReq, int nextReq, Transform fxPosition)
        {
            // The fixed wait keeps the "upgraded" label on screen before it fades.
            yield return new WaitForSeconds(1.2f);
            yield return m_upgradedText.DOFade(0f, duration: 0.15f).WaitForCompletion();
            m_upgradedText.gameObject.SetActive(false);
            // Restores alpha at once, as the label is reused the next time it is activated.
            m_upgradedText.DOFade(1f, 0f);

            foreach (var peg in m_levelPegs)
            {
                peg.enabled = true;
            }

            var fxGo = m_levelupFx.GetPooledInstance<PooledParticleSystem>();
            fxGo.transform.position = fxPosition.position;
            yield return RefreshReqs(currReq, nextReq);
            m_triggerBlockCount.transform.DOPunchScale(Vector3.one * 1f, 0.35f);
        }

        System.Collections.IEnumerator RefreshReqs(int currReq, int nextReq)
        {
            // The next-level group is hidden whenever the two counts are equal.
            var showUpgradeInfo = nextReq != currReq;
            m_triggerBlockCount.text = currReq.ToString();
            m_triggerBlockNextLevelCount.text = nextReq.ToString();
            m_triggerBlockNextLevelGroup.gameObject.SetActive(showUpgradeInfo);

            yield return RefreshLayoutHackittyHack();
        }

        /// <summary>
        /// Deactivates and reactivates the counts' parent twice, one frame apart, and always ends
        /// active so the new texts are laid out again.
        /// </summary>
        System.Collections.IEnumerator RefreshLayoutHackittyHack()
        {
            m_triggerBlockCount.transform.parent.gameObject.SetActive(false);
            yield return null;
            m_triggerBlockCount.transform.parent.gameObject.SetActive(true);
            yield return null;
            m_triggerBlockCount.transform.parent.gameObject.SetActive(false);
            yield return null;
            m_triggerBlockCount.transform.parent.gameObject.SetActive(true);
        }
    }
}
