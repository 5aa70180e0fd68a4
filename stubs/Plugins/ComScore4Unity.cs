// Stand-in for the comScore analytics plug-in: its settings (Info, set in the inspector) and the start
// of its tracking, which it logs.
using System;
using UnityEngine;

public static class ComScore4Unity
{
	[Serializable]
	public class Info
	{
		public string CustomerC2;
		public string AppName;
	}

	public static void Start(Info info)
	{
		Debug.Log("comScore: start " + (info != null ? info.AppName + " c2=" + info.CustomerC2 : "without settings"));
	}
}
