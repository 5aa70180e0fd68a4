/*
 * Stores a maximum clipping width and height, defaulting to 9999, for a required UIPanel.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class LimitClippingAreaOnWebPlayer : MonoBehaviour
{
	public float maxClippingHeight = 9999f;

	public float maxClippingWidth = 9999f;

	protected virtual void Awake()
	{
	}
}
