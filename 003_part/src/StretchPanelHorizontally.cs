/*
 * Scales the panel's clip width by camera aspect over the reference ratio before the base Awake;
 * 0.75 against 0.5625 widens it by about a third.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class StretchPanelHorizontally : LimitClippingAreaOnWebPlayer {

	public float originalAspectRatio = 9f/16f;

	protected override void Awake() {
		UIPanel panel = GetComponent<UIPanel>();
		
		float actualAspectRatio = Camera.main.aspect;
		panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, panel.clipRange.z*actualAspectRatio/originalAspectRatio, panel.clipRange.w);

		base.Awake();
	}
}
