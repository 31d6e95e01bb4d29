using UnityEngine;
using UnityEngine.UI;

public class JourneyStripe : MonoBehaviour
{
    #region UI_Binding

    [SerializeField]
	private RectTransform rectTransform;
	[SerializeField]
	private Text numberOfLevelsText;

	#endregion

    #region Initialization

	/// <summary>
	/// Populate the stripes width the number of levels along with the height.
	/// </summary>
	public void Populate(int numberOfLevels, float height)
    {
        numberOfLevelsText.text = numberOfLevels.ToString();
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
	}

    #endregion
}
