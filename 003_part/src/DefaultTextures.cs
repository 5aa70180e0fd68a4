/*
 * Singleton holding a default avatar texture assigned in the inspector.
 */
using UnityEngine;

public class DefaultTextures : MonoBehaviourSingleton<DefaultTextures> {
	public Texture DefaultAvatar;
}
