using UnityEngine;

/// <summary>
/// The largest texture the device can take, for choosing the atlas resolution.
/// </summary>
public class MaxTextureSize : MonoBehaviourSingleton<MaxTextureSize>
{
	public int GetMaxTextureSize()
	{
		return SystemInfo.maxTextureSize;
	}
}
