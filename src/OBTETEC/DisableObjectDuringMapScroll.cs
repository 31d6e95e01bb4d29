/*
 * Hides a target object while the world map scrolls and shows it again when scrolling stops. The
 * scroller is looked up again on each enable. If the scene has none, nothing is subscribed and the
 * target is left as it is.
 */
using UnityEngine;
using PRIRATRO;

namespace OBTETEC
{
    public class DisableObjectDuringMapScroll : MonoBehaviour {

        [SerializeField]
        private GameObject m_Target;

        private WorldMapScrolling m_MapScrolling;

        void OnEnable() {
            m_MapScrolling = FindObjectOfType<WorldMapScrolling>();
            if( m_MapScrolling) {
                m_MapScrolling.OnScrollChange += HandleOnScrollChange;
            }
        }

        void OnDisable() {
            if( m_MapScrolling) {
                m_MapScrolling.OnScrollChange -= HandleOnScrollChange;
            }
        }

        void HandleOnScrollChange( bool scrolling) {
            m_Target.SetActive( !scrolling);
        }
    }
}
