using UnityEngine;

namespace OBTETEC
{
    // The cat shown on the HUD; in front of the menus' overlay its canvas sorts above it.
    public class HUDCat : MonoBehaviour
    {
        [SerializeField] int m_FrontSortingOrder = 100;

        public void ActiveHUDCat(bool _Show, bool _InFront)
        {
            gameObject.SetActive(_Show);
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.overrideSorting = _InFront;
                canvas.sortingOrder = _InFront ? m_FrontSortingOrder : 0;
            }
        }
    }
}
