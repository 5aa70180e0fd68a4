using System;
using System.Collections;
using UnityEngine;

namespace DGP.Extensions.UnityEngine
{
	/// <summary>
	/// Runs coroutines and delayed actions without a MonoBehaviour of the caller's own (older name of
	/// BRANOLIO's helper; both share the same runner).
	/// </summary>
	public static class CoroutineExtensions
	{
		/// <summary>
		/// Starts the routine; yielding the result waits until it ends.
		/// </summary>
		public static Coroutine BeginCoroutine(this IEnumerator routine)
		{
			return BRANOLIO.Extensions.UnityEngine.CoroutineExtensions.BeginCoroutine(routine);
		}

		/// <summary>
		/// Starts the routine and calls back once it has ended.
		/// </summary>
		public static Coroutine BeginCoroutine(this IEnumerator routine, Action callback)
		{
			return BeginCoroutine(WaitThen(BeginCoroutine(routine), callback));
		}

		/// <summary>
		/// Invokes the action on the next frame.
		/// </summary>
		public static void DelayOneFrame(Action action)
		{
			BeginCoroutine(WaitThen(null, action));
		}

		/// <summary>
		/// Invokes the action after the given seconds.
		/// </summary>
		public static void Delay(Action action, float seconds)
		{
			BeginCoroutine(WaitThen(new WaitForSeconds(seconds), action));
		}

		private static IEnumerator WaitThen(object wait, Action action)
		{
			yield return wait;
			action();
		}
	}
}
