using UnityEngine;

public class FacebookDisable : MonoBehaviour {
	void Start() {
		// Deactivates this object and its children on the first frame.
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {

	}
}
