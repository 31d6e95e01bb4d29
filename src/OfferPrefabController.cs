/*
 * Sets up one shop offer tile. The caption sprite is chosen by string index, the image sprite is
 * chosen by pack, and clicking the button opens the coins shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfferPrefabController : MonoBehaviour
{
    [SerializeField] Image m_String;
    [SerializeField] Image m_Image;
    [SerializeField] Button m_Button;
    [SerializeField] Sprite[] m_StringSprites;
    [SerializeField] Sprite[] m_ImageSprites;
    public int m_PackID;

    public void Init(int _StringID, int _PackID)
    {
        // Each Init call adds another listener to the button.
        m_Button.onClick.AddListener(()=>
        {
            MenuManager.Instance.DisplayCoinsShop();
        });

        m_PackID = _PackID;
        // _StringID must be a valid index into m_StringSprites, or the array access throws.
        m_String.sprite = m_StringSprites[_StringID];

        m_Image.sprite = m_ImageSprites[GetImageIndex(_PackID)];
    }

    int GetImageIndex(int _PackID)
    {
        // Pack 8 maps to the second image sprite. Every other pack, including unknown ones, uses
        // the first.
        switch(_PackID)
        {
            case 8:
            {
                return 1;
            }

            default:
            {
                return 0;
            }
        }
    }


}
