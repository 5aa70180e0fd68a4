/*
 * Starts and ends a Flurry analytics session with an API key chosen for the current platform, and
 * sends named events with optional string parameters. In the Unity editor no call reaches the
 * Flurry agent: sessions are skipped and events are written to the log instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class FlurryManager : MonoBehaviourSingleton<FlurryManager>
{
	/// <summary>
	/// Empty until StartSession finds a matching platform. On any other platform the previous key
	/// is kept and passed to onStartSession.
	/// </summary>
	protected string _key = string.Empty;

	public virtual void EndSession()
	{
		if (Application.isEditor)
			return;

		FlurryAgent.Instance.onEndSession();
	}

	public virtual void StartSession(ApiKeys keys)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			_key = keys.IOS;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			_key = keys.Android;
		}
		else if (Application.platform == RuntimePlatform.WP8Player || Application.platform == RuntimePlatform.WSAPlayerARM || Application.platform == RuntimePlatform.WSAPlayerX64 || Application.platform == RuntimePlatform.WSAPlayerX86)
		{
			_key = keys.WindowsPhone;
		}

		// The key is picked even in the editor, but no session is started there.
		if (Application.isEditor)
			return;

		FlurryAgent.Instance.debug_mode = true;
		FlurryAgent.Instance.onStartSession(_key);
		FlurryAgent.Instance.setReportLocation(true);
	}

	[System.Serializable]
	public class ApiKeys
	{
		public string Android;
		public string IOS;
		public string WindowsPhone;

		public ApiKeys(string android, string ios, string windowsPhone)
		{
			this.Android = android;
			this.IOS = ios;
			this.WindowsPhone = windowsPhone;
		}
	}

	public void SendEvent(string eventName)
	{
		SendEvent(eventName, null);
	}

	public virtual void SendEvent(string eventName, Dictionary<string, string> parameters)
	{
		// In the editor, the event is written to the log and not sent.
		if (Application.isEditor)
		{
			// Example: event "Win" with level=3 logs the FLURRY EVENT: Win header, then a
			// Parameters line, then an indented level=3 line.
			StringBuilder logMsg = new StringBuilder();
			logMsg.Append("FLURRY\t\tEVENT: ").Append(eventName);
			if (parameters != null)
			{
				logMsg.Append("\n\t\tParameters:");
				foreach (KeyValuePair<string, string> p in parameters)
				{
					logMsg.Append("\n\t\t\t").Append(p.Key).Append("=").Append(p.Value);
				}
			}
			Debug.Log(logMsg.ToString());
			return;
		}

		FlurryAgent.Instance.logEvent(eventName, parameters);
	}
}
