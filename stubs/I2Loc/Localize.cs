// Stand-in for I2 Localization's Localize component (I2.Loc.Localize): shows its term's translation, with parameters, in the sibling Text.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize(true);
        }

        void OnEnable()
        {
            OnLocalize();
        }

        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy))
            {
                return;
            }
            string translation = LocalizationManager.GetTermTranslation(mTerm);
            // Only a Text on this object is written; I2's Localize also drives other targets such
            // as TextMeshPro.
            var text = GetComponent<Text>();
            if (translation == null || text == null)
            {
                return;
            }
            LocalizationManager.ApplyLocalizationParams(ref translation, gameObject);
            text.text = translation;
        }
    }
}
