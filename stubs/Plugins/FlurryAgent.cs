// Stand-in for the Flurry analytics plug-in (FlurryAgent.Instance). It logs the sessions and events it
// is given; on the Windows Phone 8 platform it hands them to the Flurry WP8 library (FlurryWP8SDK.Api).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FlurryWP8SDK;
using FlurryWP8SDK.Models;

public class FlurryAgent
{
	static FlurryAgent s_Instance;

	public static FlurryAgent Instance
	{
		get { return s_Instance ?? (s_Instance = new FlurryAgent()); }
	}

	public bool debug_mode { get; set; }

	static bool OnWP8
	{
		get { return Application.platform == RuntimePlatform.WP8Player; }
	}

	public void onStartSession(string apiKey)
	{
		Debug.Log("Flurry: start session " + apiKey);
		if (OnWP8)
			Api.StartSession(apiKey);
	}

	public void onEndSession()
	{
		Debug.Log("Flurry: end session");
		if (OnWP8)
			Api.EndSession();
	}

	public void setReportLocation(bool reportLocation)
	{
		Debug.Log("Flurry: report location " + reportLocation);
	}

	public void logEvent(string eventId, Dictionary<string, string> parameters)
	{
		Debug.Log("Flurry: event " + eventId + (parameters != null ? " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value).ToArray()) : ""));
		if (OnWP8)
			Api.LogEvent(eventId, parameters != null ? parameters.Select(p => new Parameter(p.Key, p.Value)).ToList() : new List<Parameter>());
	}
}
