// Stand-in for the Mixpanel analytics plug-in: a token, super properties sent with every event, and
// events, which it logs (when EnableLogging is on) instead of sending.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Mixpanel
{
	public static string Token;
	public static bool EnableLogging { get; set; }
	public static SuperPropertyTable SuperProperties = new SuperPropertyTable();

	public static void SendEvent(string eventName, IDictionary<string, object> properties)
	{
		if (!EnableLogging)
			return;
		var all = new Dictionary<string, object>(SuperProperties);
		if (properties != null)
			foreach (var property in properties)
				all[property.Key] = property.Value;
		Debug.Log("Mixpanel (" + Token + "): " + eventName + " " + string.Join(", ", all.Select(p => p.Key + "=" + p.Value).ToArray()));
	}

	/// <summary>
	/// Registering a super property again replaces its value.
	/// </summary>
	public class SuperPropertyTable : Dictionary<string, object>
	{
		public new void Add(string key, object value)
		{
			this[key] = value;
		}
	}
}
