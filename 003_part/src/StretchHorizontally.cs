/*
 * Widens the object's scale when the main camera is wider than a reference aspect ratio, at start
 * and, if onUpdate is set, every frame.
 */
using UnityEngine;

public class StretchHorizontally : MonoBehaviour {
	public float originalAspectRatio = 9f/16f;
	public bool uniformScale = true;
	public float maxAspectRatio = 2f;
	public bool onUpdate = false;
	
	protected Vector3 originalScale;
	
	protected virtual void Stretch() {
		Camera cam = Camera.main;
		if (cam != null) {
			// The factor is the capped aspect over the reference: 0.75 against 0.5625 gives about
			// 1.33, and at or below the reference the scale is left untouched.
			float actualAspectRatio = Mathf.Min(cam.aspect, maxAspectRatio);
			if (actualAspectRatio > originalAspectRatio) {
				transform.localScale = new Vector3(originalScale.x*actualAspectRatio / originalAspectRatio, 
					                                uniformScale ? originalScale.y*actualAspectRatio / originalAspectRatio 
					                                : originalScale.y, 
					                                originalScale.z);
			}
		}
	}

	protected virtual void Start() {
		// Kept so each stretch scales from the start value instead of compounding.
		originalScale = transform.localScale;
		Stretch();
	}

	protected virtual void Update () {
		if (onUpdate) {
			Stretch();
		}
	}
}
