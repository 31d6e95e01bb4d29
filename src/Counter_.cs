/*
 * Keeps a UI Text in step with a game value every frame, picking the value by the GameObject's
 * name: score, lives, spendable coins or open level.
 */
using UnityEngine;
using UnityEngine.UI;

using Zenject;

public class Counter_ : MonoBehaviour
{
    #region Members
    [Inject(Id = "InfiniteLife")]
    private Image m_InfiniteLifeImage;

    Text m_Text;
    #endregion
    #region EngineMethods
    void Start()
    {
        m_Text = GetComponent<Text>();
    }
    void Update()
    {
        // The match is on the GameObject's name, so renaming the object stops updates; any other
        // name leaves the text unchanged.
        switch (name)
        {
            case "Score":
                m_Text.text = LevelManager.Score.ToString();
                break;
            case "Lifes":
                m_Text.text = InitScript.Instance.HasInfiniteLives() ? "∞" : InitScript.Lifes.ToString();
                // The infinity icon uses the same check as the text.
                m_InfiniteLifeImage.gameObject.SetActive(InitScript.Instance.HasInfiniteLives());
                break;
            case "Coins":
                // Pending NegativeCoins are subtracted, e.g. 500 coins with 120 pending shows 380.
                m_Text.text = (InitScript.Coins - InitScript.Instance.NegativeCoins).ToString();
                break;
            case "Level":
                m_Text.text = GameData.GetOpenLevel().ToString();
                break;
        }
    }
    #endregion
}
