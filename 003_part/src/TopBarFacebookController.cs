/*
 * A component whose OnEnable and Update are empty, so it has no runtime effect.
 */
using UnityEngine;

public class TopBarFacebookController : MonoBehaviour
{
	void OnEnable()
	{
	}

	void Update()
	{
	}
}
