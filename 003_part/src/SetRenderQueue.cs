/*
 * Sets render queues on the renderer's shared materials at start, a change seen by every object
 * sharing those materials.
 */
using UnityEngine;

[RequireComponent (typeof (Renderer))]
[AddComponentMenu("Effects/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour {
	public int queue = 1;
	public int[] queues;

	protected void Start() {
		if (!GetComponent<Renderer>() || !GetComponent<Renderer>().sharedMaterial || queues == null) {
			return;
		}

		GetComponent<Renderer>().sharedMaterial.renderQueue = queue;

		// Pairs queues with materials by index up to the shorter array; queues[0] replaces queue
		// on the first material.
		for (int i = 0; i < queues.Length && i < GetComponent<Renderer>().sharedMaterials.Length; i++) {
			GetComponent<Renderer>().sharedMaterials[i].renderQueue = queues[i];
		}
	}
}
