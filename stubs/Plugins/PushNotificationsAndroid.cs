// Stand-in for the Pushwoosh push notification plug-in for Android: it registers the device (logged)
// and gives the push token it made for it.
using System;
using UnityEngine;

public class PushNotificationsAndroid : MonoBehaviour
{
	static string s_Token;

	public void Init()
	{
		Debug.Log("Push: registered with token " + getPushToken());
	}

	public string getPushToken()
	{
		return s_Token ?? (s_Token = Guid.NewGuid().ToString("N"));
	}
}
