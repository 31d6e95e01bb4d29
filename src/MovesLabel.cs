/*
 * On each enable, sets the attached Image to the first entry of sprites, which must hold at least
 * one sprite.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Zenject;

public class MovesLabel : MonoBehaviour
{
    #region Members
    public Sprite[] sprites;
    #endregion
    
    #region Engine methods
    void OnEnable()
    {
        GetComponent<Image>().sprite = sprites[0];
    }
    void Update()
    {
    }
    #endregion
}
