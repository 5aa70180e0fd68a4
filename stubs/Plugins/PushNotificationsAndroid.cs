// Stand-in for the Pushwoosh push notification plug-in for Android: it registers the device (logged),
// gives the push token it made for it, and turns the device's notifications on and off.
using System;
using UnityEngine;

public class PushNotificationsAndroid : MonoBehaviour
{
	static string s_Token;

	/// <summary>True while the device receives notifications: from Init until unregistered.</summary>
	public bool Registered { get; private set; }

	public void Init()
	{
		Registered = true;
		Debug.Log("Push: registered with token " + getPushToken());
	}

	public void registerForPushNotifications()
	{
		Registered = true;
		Debug.Log("Push: notifications on");
	}

	public void unregisterForPushNotifications()
	{
		Registered = false;
		Debug.Log("Push: notifications off");
	}

	public string getPushToken()
	{
		return s_Token ?? (s_Token = Guid.NewGuid().ToString("N"));
	}
}
