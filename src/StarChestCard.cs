/*
 * Flips a card from a question mark to a loot's sprite and text when Turn is called; the three
 * length fields are not read by this class.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StarChestCard : MonoBehaviour
{
    [SerializeField]
    Image _questionMark;
    [SerializeField]
    Image _image;
    [SerializeField]
    Text _text;

    public float AppearLength = 0.5f;
    public float MidTurnLength = 0.25f;
    public float SettleLength = 0.25f;

    public virtual void Turn(Loot loot)
    {
        _questionMark.enabled = false;
        _image.enabled = true;
        _image.sprite = loot.GetSprite();
        _text.enabled = true;
        _text.text = loot.GetText();
    }
}
