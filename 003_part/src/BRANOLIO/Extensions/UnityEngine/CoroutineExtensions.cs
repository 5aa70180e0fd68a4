using System.Collections;
using UnityEngine;

namespace BRANOLIO.Extensions.UnityEngine
{
	/// <summary>
	/// Runs coroutines without a MonoBehaviour of the caller's own.
	/// </summary>
	public static class CoroutineExtensions
	{
		/// <summary>
		/// Starts the routine on the hidden runner; yielding the result waits until it ends.
		/// </summary>
		public static Coroutine BeginCoroutine(this IEnumerator routine)
		{
			return MonoBehaviourExtensions.Runner.StartCoroutine(routine);
		}
	}
}
