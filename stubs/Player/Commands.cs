// Stand-in for the player's input and screen: typed commands press buttons, fill inputs, send
// messages and keys, run frames, and "show" prints what the renderer would draw.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Commands
{
	/// <summary>Frames per second of the loop.</summary>
	public const int FrameRate = 30;

	/// <summary>Set by "quit".</summary>
	public static bool QuitRequested;

	/// <summary>Runs one frame and sleeps out the rest of its time slot.</summary>
	public static void Frame()
	{
		Stopwatch watch = Stopwatch.StartNew();
		PlayerLoop.Step();
		int rest = 1000 / FrameRate - (int)watch.ElapsedMilliseconds;
		if (rest > 0)
			Thread.Sleep(rest);
	}

	/// <summary>Executes one command line; returns what it prints ("" when nothing).</summary>
	public static string Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return "";
		try
		{
			switch (words[0])
			{
				case "click":
					Find(Arg(words, 1)).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					return "";
				case "type":
					Find(Arg(words, 1)).GetComponent<UIInput>().value = words.Length > 2 ? words[2] : "";
					return "";
				case "call":
					return Call(Find(Arg(words, 1)), Arg(words, 2));
				case "key":
					Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), Arg(words, 1), true));
					return "";
				case "show":
					return Show();
				case "wait":
					Wait(double.Parse(Arg(words, 1), CultureInfo.InvariantCulture));
					return "";
				case "quit":
					QuitRequested = true;
					return "";
				default:
					return "error: unknown command " + words[0];
			}
		}
		catch (Exception e)
		{
			return "error: " + e.Message;
		}
	}

	static string Arg(string[] words, int index)
	{
		if (words.Length <= index)
			throw new ArgumentException("missing argument");
		return words[index];
	}

	/// <summary>Keeps running frames for the given seconds of game time.</summary>
	public static void Wait(double seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (watch.Elapsed.TotalSeconds * PlayerLoop.ClockSpeed < seconds && !PlayerLoop.QuitRequested)
			Frame();
	}

	/// <summary>
	/// The active object at a path such as QuizManager/MenuPanel; "name#2" is the second child of
	/// that name (as "show" prints it).
	/// </summary>
	public static GameObject Find(string path)
	{
		string[] names = path.Split('/');
		GameObject go = GameObject.Find(names[0]);
		for (int i = 1; go != null && i < names.Length; i++)
			go = Segments(go).Where(s => s.Value == names[i]).Select(s => s.Key).FirstOrDefault();
		if (go == null)
			throw new ArgumentException("no object " + path);
		if (!go.activeInHierarchy)
			throw new ArgumentException(path + " is not active");
		return go;
	}

	static IEnumerable<GameObject> Children(GameObject go)
	{
		foreach (Transform child in go.transform)
			yield return child.gameObject;
	}

	/// <summary>The children with their path segments: the name, and "#n" on the n-th of the same name.</summary>
	static List<KeyValuePair<GameObject, string>> Segments(GameObject go)
	{
		Dictionary<string, int> seen = new Dictionary<string, int>();
		List<KeyValuePair<GameObject, string>> segments = new List<KeyValuePair<GameObject, string>>();
		foreach (GameObject child in Children(go))
		{
			int n;
			seen[child.name] = n = seen.ContainsKey(child.name) ? seen[child.name] + 1 : 1;
			segments.Add(new KeyValuePair<GameObject, string>(child, n > 1 ? child.name + "#" + n : child.name));
		}
		return segments;
	}

	/// <summary>SendMessage with the argument parsed to the parameter type of the named method.</summary>
	static string Call(GameObject go, string rest)
	{
		string[] words = rest.Split(new[] { ' ' }, 2);
		MethodInfo method = null;
		foreach (Component component in go.GetComponents<Component>())
			for (Type t = component.GetType(); method == null && t != null; t = t.BaseType)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == (words.Length > 1 ? 1 : 0));
		if (method == null)
			return "error: no method " + rest + " on " + go.name;
		if (words.Length == 1)
		{
			go.SendMessage(words[0], SendMessageOptions.DontRequireReceiver);
			return "";
		}
		Type type = method.GetParameters()[0].ParameterType;
		object value = type == typeof(string) ? words[1]
			: type.IsEnum ? Enum.Parse(type, words[1], true)
			: System.Convert.ChangeType(words[1], type, CultureInfo.InvariantCulture);
		go.SendMessage(words[0], value, SendMessageOptions.DontRequireReceiver);
		return "";
	}

	/// <summary>The components on an object and its children, by object (this adds nothing to placeholders).</summary>
	static ILookup<GameObject, Component> Components(GameObject go)
	{
		return go.GetComponentsInChildren<Component>(true).ToLookup(c => c.gameObject);
	}

	/// <summary>
	/// The screen: every panel (and pop-up of the root) active in the hierarchy by path, with the
	/// text of its active labels indented under it; labels outside any panel are listed under the root.
	/// </summary>
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		GameObject root = GameObject.Find("QuizManager");
		if (root != null)
			Show(root, "QuizManager", Components(root), sb);
		return sb.ToString().TrimEnd('\n');
	}

	static void Show(GameObject panel, string path, ILookup<GameObject, Component> all, StringBuilder sb)
	{
		sb.Append(path).Append('\n');
		List<KeyValuePair<GameObject, string>> nested = new List<KeyValuePair<GameObject, string>>();
		Labels(panel, "", all, sb, nested);
		foreach (KeyValuePair<GameObject, string> inner in nested)
			Show(inner.Key, path + "/" + inner.Value, all, sb);
	}

	static void Labels(GameObject go, string relative, ILookup<GameObject, Component> all, StringBuilder sb, List<KeyValuePair<GameObject, string>> panels)
	{
		foreach (KeyValuePair<GameObject, string> segment in Segments(go))
		{
			GameObject child = segment.Key;
			if (!child.activeSelf)
				continue;
			string path = relative.Length == 0 ? segment.Value : relative + "/" + segment.Value;
			IEnumerable<Component> components = all[child];
			if (components.Any(c => c is UISlidingPanel) || (go.transform.parent == null && Scene.IsPopUp(child.name)))
			{
				panels.Add(new KeyValuePair<GameObject, string>(child, path));
				continue;
			}
			UILabel label = components.OfType<UILabel>().FirstOrDefault();
			if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
				sb.Append("  ").Append(path).Append(": ").Append(label.text.Replace("\n", "\\n")).Append('\n');
			Labels(child, path, all, sb, panels);
		}
	}
}
