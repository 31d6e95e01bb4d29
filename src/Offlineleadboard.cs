/*
 * Shows the open level's score in the Slot/Score text while enabled and clears it when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Offlineleadboard : MonoBehaviour
{

	private Text label;
	void OnEnable ()
	{
		label = transform.Find ("Slot").Find ("Score").GetComponent<Text> ();
		label.text = GameData.GetOpenLevelScore ().ToString ();
	}

	void OnDisable ()
	{
		label.text = string.Empty;
	}
}
