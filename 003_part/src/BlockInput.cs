/*
 * Full-screen input blocker: Init ensures a large box collider on layer 31 and starts disabled,
 * and enabling or disabling the component switches that collider on or off.
 */
using UnityEngine;

public class BlockInput : MonoBehaviourSingleton<BlockInput>
{
	protected override void Init ()
	{
		base.Init();
		
		if (collider == null)
		{
			var boxCollider = gameObject.AddComponent<BoxCollider>();
			boxCollider.center = Vector3.zero;
			boxCollider.size = 1000f * Vector3.one;
		}
		
		gameObject.layer = 31;
		
		enabled = false;
	}
	
	protected virtual void OnEnable()
	{
		collider.enabled = true;
	}
	
	protected virtual void OnDisable()
	{
		collider.enabled = false;
	}
}
