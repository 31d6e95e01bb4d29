using UnityEngine;
using UnityEngine.UI;

public class RequestResultsWindow : Menu
{
    public Text text;
    public GameObject sun;

    /// <summary>
    /// Only the sign of mood matters. For example, 5 and 1 both show white text with the sun, and
    /// -3 shows red text without it.
    /// </summary>
    public void SetUp(string message, int mood = 0) {
        text.text = message;

        //negative mood = red text; without rays;
        //positive mood = regular text, with rays;
        //0 = regular text, without rays;
        
        if (mood == 0) {
            text.color = Color.white;
            sun.SetActive(false);
        } else if (mood > 0) {
            text.color = Color.white;
            sun.SetActive(true);
        } else if (mood < 0) {
            text.color = Color.red;
            sun.SetActive(false);
        }
    }
    public void CloseResultWindow() {        
        // Resets the text scale to one so the next opening starts at normal size.
        text.GetComponent<RectTransform>().localScale = Vector3.one;
        MenuManager.Instance.CloseMenu(this, false, false);
    }
}
