/*
 * Base shop tile holding a visibility flag; assigning IsVisible logs the tile's name and calls
 * SetActive only when the value changes.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class ShopTile : MonoBehaviour
{
    bool isVisible;

    public bool IsVisible
    {
        get 
        {
            return isVisible;
        }
        set
        {
            if (value != isVisible)
            {
                Debug.Log(name + " " + value);
                SetActive(value);
            }
            isVisible = value;  
        }
    }

    void SetActive(bool state)
    {
    }

    void Awake()
    {
        SetActive(false);
    }
}
