using UnityEngine;
using UnityEngine.UI;


public class SelectLevels : MonoBehaviour
{

	/// <summary>
	/// Start and Update are empty, so this behaviour does nothing at run time.
	/// </summary>
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
