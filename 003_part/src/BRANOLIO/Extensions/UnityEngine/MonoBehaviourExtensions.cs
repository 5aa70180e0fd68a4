using System;
using UnityEngine;

namespace BRANOLIO.Extensions.UnityEngine
{
	/// <summary>
	/// Per-frame and pause events for classes that are not MonoBehaviours, raised by a hidden runner
	/// object that also runs their coroutines.
	/// </summary>
	public static class MonoBehaviourExtensions
	{
		/// <summary>
		/// Raised every frame with the frame's delta time.
		/// </summary>
		public static event Action<float> OnUpdate;

		/// <summary>
		/// Raised when the application is paused (true) or resumed (false).
		/// </summary>
		public static event Action<bool> OnApplicationPauseEvent;

		private static CoroutineRunner s_Runner;

		/// <summary>
		/// The hidden runner, created on first use and again after its object was destroyed.
		/// </summary>
		internal static MonoBehaviour Runner
		{
			get
			{
				if (s_Runner == null)
				{
					GameObject runner = new GameObject("CoroutineRunner");
					GameObject.DontDestroyOnLoad(runner);
					s_Runner = runner.AddComponent<CoroutineRunner>();
				}
				return s_Runner;
			}
		}

		/// <summary>
		/// The runner's behaviour: raises the events above.
		/// </summary>
		internal sealed class CoroutineRunner : MonoBehaviour
		{
			private void Update()
			{
				Action<float> handler = OnUpdate;
				if (handler != null)
				{
					handler(Time.deltaTime);
				}
			}

			private void OnApplicationPause(bool paused)
			{
				Action<bool> handler = OnApplicationPauseEvent;
				if (handler != null)
				{
					handler(paused);
				}
			}
		}
	}
}
