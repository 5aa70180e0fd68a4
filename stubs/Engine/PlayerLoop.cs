// Stand-in for Unity's player loop (the frame: Start, FixedUpdate, Update, coroutines, LateUpdate,
// end of frame, Destroy), its clock (Time), coroutines and the yield instructions, and the
// player's settings (platform, language, debug build, the PlayerPrefs file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();

		/// <summary>Multiplies the real clock (tests may speed the game up).</summary>
		public static float ClockSpeed = 1f;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;

		/// <summary>The URLs Application.OpenURL was given.</summary>
		public static List<string> OpenedUrls = new List<string>();

		/// <summary>Called when a placeholder object adds a component it was asked for (before its Awake).</summary>
		public static Action<Component> PlaceholderComponentAdded;

		static RuntimePlatform? s_Platform;
		static SystemLanguage? s_Language;
		static bool? s_DebugBuild;
		static string s_PrefsFile;

		public static RuntimePlatform Platform
		{
			get { return (s_Platform ?? (s_Platform = Env("UNITY_PLATFORM", RuntimePlatform.Android))).Value; }
			set { s_Platform = value; }
		}

		public static SystemLanguage Language
		{
			get { return (s_Language ?? (s_Language = Env("UNITY_LANGUAGE", SystemLanguage.English))).Value; }
			set { s_Language = value; }
		}

		public static bool IsDebugBuild
		{
			get
			{
				if (s_DebugBuild == null)
				{
					string v = Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD");
					s_DebugBuild = v != null && (v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase));
				}
				return s_DebugBuild.Value;
			}
			set { s_DebugBuild = value; }
		}

		public static string PrefsFile
		{
			get { return s_PrefsFile ?? (s_PrefsFile = Environment.GetEnvironmentVariable("UNITY_PREFS_FILE") ?? "PlayerPrefs.txt"); }
			set { s_PrefsFile = value; PlayerPrefs.s_Prefs = null; }
		}

		static T Env<T>(string name, T fallback) where T : struct
		{
			T value;
			string text = Environment.GetEnvironmentVariable(name);
			return text != null && Enum.TryParse(text, true, out value) ? value : fallback;
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.Advance();
			Input.BeginFrame();
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.isActiveAndEnabled) b.RunStart();
			for (int n = 0; Time.s_FixedTime + Time.fixedDeltaTime <= Time.time; n++)
			{
				Time.s_FixedTime = n < 10 ? Time.s_FixedTime + Time.fixedDeltaTime : Time.time;
				Run("FixedUpdate");
			}
			Run("Update");
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.ReadyThisFrame()) c.Resume();
			Run("LateUpdate");
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Wait is WaitForEndOfFrame && !c.m_Done) c.Resume();
			Input.EndFrame();
			ProcessDestroy(false);
		}

		static void Run(string message)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.isActiveAndEnabled)
				{
					b.RunStart();
					if (b.isActiveAndEnabled) Messages.Call(b, message);
				}
		}

		static void ProcessDestroy(bool all)
		{
			foreach (KeyValuePair<Object, float> d in s_DestroyQueue.ToArray())
				if (all || d.Value <= Time.time)
				{
					s_DestroyQueue.Remove(d);
					Object.DestroyImmediate(d.Key);
				}
			s_Objects.RemoveAll(o => o.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		/// <summary>
		/// Destroys every object (OnDisable/OnDestroy run), drops coroutines and input, sets the clock
		/// back to 0 and reloads PlayerPrefs on next use, for a fresh scene in the same process.
		/// </summary>
		public static void Reset()
		{
			for (int i = 0; i < 10 && s_Objects.Count > 0; i++)
			{
				foreach (GameObject go in s_Objects.ToArray())
					if (go.transform.parent == null) Object.DestroyImmediate(go);
				ProcessDestroy(true);
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_DestroyQueue.Clear();
			Input.Clear();
			Time.Restart();
			PlayerPrefs.s_Prefs = null;
			QuitRequested = false;
			OpenedUrls.Clear();
		}
	}

	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_ClockAtStep;
		static float s_RealAtStep;
		internal static float s_FixedTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount { get; private set; }

		/// <summary>Seconds of the (ClockSpeed-multiplied) real clock since the start or the last Reset.</summary>
		public static float realtimeSinceStartup
		{
			get { return s_RealAtStep + (float)(s_Clock.Elapsed.TotalSeconds - s_ClockAtStep) * PlayerLoop.ClockSpeed; }
		}

		internal static void Advance()
		{
			float real = realtimeSinceStartup;
			deltaTime = real - s_RealAtStep;
			s_RealAtStep = real;
			s_ClockAtStep = s_Clock.Elapsed.TotalSeconds;
			time += deltaTime;
			frameCount++;
		}

		internal static void Restart()
		{
			s_ClockAtStep = s_Clock.Elapsed.TotalSeconds;
			s_RealAtStep = s_FixedTime = time = deltaTime = 0f;
			frameCount = 0;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// A running routine of a MonoBehaviour. Yields: null or anything else (next frame),
	/// WaitForSeconds, WaitForEndOfFrame, a Coroutine (until it ends), an IEnumerator (run nested),
	/// a WWW (until done).
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		float m_Until;
		int m_Frame;
		internal bool m_Done;
		readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}

		internal bool ReadyThisFrame()
		{
			if (m_Done || m_Frame >= Time.frameCount) return false;
			if (m_Wait is WaitForSeconds) return Time.time >= m_Until;
			if (m_Wait is WaitForEndOfFrame) return false;
			if (m_Wait is Coroutine) return ((Coroutine)m_Wait).m_Done;
			if (m_Wait is WWW) return ((WWW)m_Wait).isDone;
			return true;
		}

		/// <summary>Runs on up to the next yield that waits.</summary>
		internal void Resume()
		{
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (!more)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) Finish();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					m_Stack.Push((IEnumerator)y);
					continue;
				}
				Coroutine other = y as Coroutine;
				if (other != null && other.m_Done) continue;
				if (other != null) other.m_Waiters.Add(this);
				if (y is WaitForSeconds) m_Until = Time.time + ((WaitForSeconds)y).m_Seconds;
				m_Wait = y;
				m_Frame = Time.frameCount;
				return;
			}
		}

		void Finish()
		{
			m_Done = true;
			foreach (Coroutine waiter in m_Waiters.ToArray())
				if (!waiter.m_Done && waiter.m_Wait == this && waiter.m_Owner) waiter.Resume();
			m_Waiters.Clear();
		}

		/// <summary>Ends it without running on; coroutines waiting for it go on next frame.</summary>
		internal void Stop()
		{
			m_Done = true;
			m_Waiters.Clear();
		}
	}
}
