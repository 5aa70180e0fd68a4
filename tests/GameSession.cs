using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GameServerStandIn;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>
/// The game as a player runs it: the server stand-in on a free loopback port, the scene loaded by
/// the player stand-in with a fresh PlayerPrefs file, and typed commands between frames.
/// </summary>
public sealed class GameSession : IDisposable
{
	static readonly string s_Dir = AppDomain.CurrentDomain.BaseDirectory;

	public readonly GameServer Server;
	public readonly string Url;
	readonly string _prefs = Path.GetTempFileName();

	/// <summary>Starts the server and the game on a new device (no Facebook session); the game runs until its main menu is shown.</summary>
	public GameSession(bool toMenu = true)
	{
		Server = new GameServer(Path.Combine(s_Dir, "Data"));
		Url = "http://127.0.0.1:" + Server.Start(0);
		FacebookAndroid.logout();
		Start();
		if (toMenu)
			Until(() => Active("MenuPanel"), "the main menu");
	}

	/// <summary>Starts the game again on the same PlayerPrefs file, as a second start of the app.</summary>
	public void Start()
	{
		PlayerLoop.Reset();
		ClearStaticEvents(typeof(Unibiller), typeof(IAP));
		PlayerLoop.ClockSpeed = 4;
		PlayerLoop.PrefsFile = _prefs;
		Scene.Load(Path.Combine(s_Dir, "Settings.json"), Url);
	}

	/// <summary>Starts the game on another device: a new PlayerPrefs file, the same server.</summary>
	public void StartOnNewDevice()
	{
		File.Delete(_prefs);
		Start();
	}

	/// <summary>Empties the static events of these types, as a new process of the app starts them.</summary>
	static void ClearStaticEvents(params Type[] types)
	{
		foreach (Type type in types)
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
				if (typeof(Delegate).IsAssignableFrom(field.FieldType))
					field.SetValue(null, null);
	}

	public QuizGUI Game
	{
		get { return Scene.Root; }
	}

	/// <summary>Runs one typed command; fails the test when the player answers with an error.</summary>
	public string Do(string command)
	{
		string output = Commands.Execute(command);
		Assert.False(output.StartsWith("error:"), command + ": " + output);
		return output;
	}

	/// <summary>What the screen shows (the player's "show").</summary>
	public string Screen
	{
		get { return Commands.Show(); }
	}

	/// <summary>True when the object at that path under the root (a panel, or a path inside one) is active.</summary>
	public bool Active(string panel)
	{
		GameObject go = GameObject.Find("QuizManager/" + panel);
		return go != null && go.activeInHierarchy;
	}

	/// <summary>Waits until the root's panel is shown and its slide-in (which hooks its buttons) is over.</summary>
	public void Shown(string panel, string what = null)
	{
		Until(() => Active(panel), what ?? panel);
		Wait(1);
	}

	/// <summary>Runs frames until the condition holds; fails after 30 s of real time.</summary>
	public void Until(Func<bool> condition, string what)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "not reached: " + what + "\n" + Screen);
			PlayerLoop.Step();
			Thread.Sleep(2);
		}
	}

	/// <summary>The posts on the player's Facebook feed, oldest first, as the graph API answers them.</summary>
	public static List<Dictionary<string, object>> FacebookPosts()
	{
		P31Facebook facebook = P31Facebook.instance;
		object feed = null;
		facebook.graphRequest("me/feed", HTTPVerb.GET, new Dictionary<string, object> { { "access_token", facebook.accessToken } }, (error, result) => feed = result);
		return ((List<object>)((Dictionary<string, object>)feed)["data"]).Cast<Dictionary<string, object>>().ToList();
	}

	/// <summary>Runs frames for the given seconds of game time.</summary>
	public void Wait(double seconds)
	{
		Commands.Wait(seconds);
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		PlayerLoop.ClockSpeed = 1;
		Server.Stop();
		File.Delete(_prefs);
	}
}
