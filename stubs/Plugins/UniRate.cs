// Stand-in for the UniRate rating prompt plug-in: it logs the events it is given.
using UnityEngine;

public class UniRate : MonoBehaviour
{
	static UniRate s_Instance;

	public static UniRate Instance
	{
		get { return s_Instance != null ? s_Instance : (s_Instance = new GameObject("UniRate").AddComponent<UniRate>()); }
	}

	void Awake()
	{
		s_Instance = this;
	}

	public void LogEvent(bool canPromptForRating)
	{
		Debug.Log("UniRate: event" + (canPromptForRating ? ", may prompt for a rating" : ""));
	}
}
