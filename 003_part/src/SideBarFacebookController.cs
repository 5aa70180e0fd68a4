/*
 * A component whose OnEnable method is empty, so it has no runtime effect.
 */
using UnityEngine;

public class SideBarFacebookController : MonoBehaviour
{
	void OnEnable()
	{
	}
}
