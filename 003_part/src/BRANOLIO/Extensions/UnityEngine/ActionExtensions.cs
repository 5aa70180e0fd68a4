using System;

namespace BRANOLIO.Extensions.UnityEngine
{
	/// <summary>
	/// Delegate helpers.
	/// </summary>
	public static class ActionExtensions
	{
		/// <summary>
		/// Invokes the action when there is one.
		/// </summary>
		public static void ExecuteIfNotNull(this Action action)
		{
			if (action != null)
			{
				action();
			}
		}
	}
}
