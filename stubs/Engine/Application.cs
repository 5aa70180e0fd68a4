// Stand-in for Unity's Application, Debug, PlayerPrefs, SystemInfo, Screen, SleepTimeout, Input
// and the Android bridge (AndroidJavaObject/AndroidJavaClass): the device's part is not here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer,
		Android, LinuxPlayer, WP8Player, BB10Player, MetroPlayerX86, MetroPlayerX64, MetroPlayerARM,
		// The Windows Store players' later names.
		WSAPlayerX86 = MetroPlayerX86, WSAPlayerX64 = MetroPlayerX64, WSAPlayerARM = MetroPlayerARM,
	}

	public enum SystemLanguage { English, Spanish, Basque, Catalan, French, German, Italian, Portuguese, Unknown }

	public static class Application
	{
		public static RuntimePlatform platform { get { return PlayerLoop.Platform; } }
		/// <summary>
		/// Fixed at false in this stub, unlike Unity, where isEditor is true while the game runs
		/// inside the Editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return platform == RuntimePlatform.OSXWebPlayer || platform == RuntimePlatform.WindowsWebPlayer; } }
		public static SystemLanguage systemLanguage { get { return PlayerLoop.Language; } }
		public static bool runInBackground { get; set; }

		public static void OpenURL(string url)
		{
			PlayerLoop.OpenedUrls.Add(url);
			// The URL is only recorded in PlayerLoop.OpenedUrls and printed here, whereas Unity
			// hands it to the system to open.
			Console.Out.WriteLine("OpenURL " + url);
		}

		public static void Quit() { PlayerLoop.QuitRequested = true; }
	}

	/// <summary>The log goes to standard error (standard output is kept for the player's answers).</summary>
	public static class Debug
	{
		public static bool isDebugBuild { get { return PlayerLoop.IsDebugBuild; } }
		public static void Log(object message, Object context = null) { Console.Error.WriteLine(message); }
		public static void LogError(object message, Object context = null) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception exception, Object context = null) { Console.Error.WriteLine("Exception: " + exception); }
	}

	/// <summary>Kept in the file PlayerLoop.PrefsFile, one "key TAB value" line each, written on every change.</summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> s_Prefs;

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (s_Prefs != null) return s_Prefs;
				s_Prefs = new Dictionary<string, string>();
				if (File.Exists(PlayerLoop.PrefsFile))
					foreach (string line in File.ReadAllLines(PlayerLoop.PrefsFile))
					{
						string[] f = line.Split('\t');
						if (f.Length == 2) s_Prefs[Unescape(f[0])] = Unescape(f[1]);
					}
				return s_Prefs;
			}
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { string v; return Prefs.TryGetValue(key, out v) ? v : defaultValue; }

		public static void SetString(string key, string value)
		{
			Prefs[key] = value ?? "";
			// Each change rewrites the whole file at once here, whereas Unity keeps changes in
			// memory until PlayerPrefs.Save or quitting.
			Save();
		}

		public static void DeleteKey(string key)
		{
			if (Prefs.Remove(key)) Save();
		}

		static void Save()
		{
			File.WriteAllLines(PlayerLoop.PrefsFile, Prefs.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}

	public static class SystemInfo
	{
		/// <summary>The largest texture side the (stand-in) device takes.</summary>
		public static int maxTextureSize { get { return 4096; } }

		/// <summary>Stable for the machine: a hash of its name.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (SHA1 sha = SHA1.Create())
					return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Select(b => b.ToString("x2")));
			}
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Settable in this stub, from 640 by 960, while Unity's width and height are read-only and
		/// come from the display.
		/// </summary>
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 960;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
	}

	/// <summary>Keys come from PressKey: GetKeyDown is true for them during the next frame only.</summary>
	public static class Input
	{
		static HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>();

		public static void PressKey(KeyCode key) { s_Pressed.Add(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		internal static void BeginFrame()
		{
			s_Down = s_Pressed;
			s_Pressed = new HashSet<KeyCode>();
		}

		internal static void EndFrame() { s_Down.Clear(); }

		internal static void Clear()
		{
			s_Pressed.Clear();
			s_Down.Clear();
		}
	}

	/// <summary>A Java object on the device: the calls it is given are printed; they answer default values.</summary>
	public class AndroidJavaObject : IDisposable
	{
		protected string m_ClassName;

		protected AndroidJavaObject() { }

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
			Print("new", args);
		}

		void Print(string member, object[] args)
		{
			Console.Error.WriteLine("Java: " + m_ClassName + "." + member
				+ (args == null ? "" : "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()).ToArray()) + ")"));
		}

		public void Call(string methodName, params object[] args) { Print(methodName, args); }
		/// <summary>
		/// Nothing reaches Java here: the call is printed and default(T) (null, 0 or false) comes
		/// back, where Unity runs the Java method and converts its result.
		/// </summary>
		public T Call<T>(string methodName, params object[] args) { Print(methodName, args); return default(T); }
		public void CallStatic(string methodName, params object[] args) { Print(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { Print(methodName, args); return default(T); }
		public T GetStatic<T>(string fieldName) { Print(fieldName, null); return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { m_ClassName = className; }
	}
}
