/*
 * Stores a maximum viewport width and height, defaulting to 1, for a required Camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class LimitViewportOnWebPlayer : MonoBehaviour
{
	public float maxViewportHeight = 1f;
	
	public float maxViewportWidth = 1f;

	protected virtual void Awake()
	{		
	}
}
