using UnityEngine;

public class TargetHolder : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Keeps this component's object alive across scene loads.
        DontDestroyOnLoad(this);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

   
}
