using System;
using System.Collections.Generic;

namespace BRANOLIO.Util.System
{
	/// <summary>
	/// Makes comparers from delegates.
	/// </summary>
	public static class ComparerGenerator
	{
		/// <summary>
		/// Returns a comparer that calls the comparison.
		/// </summary>
		public static IComparer<T> GetComparer<T>(Comparison<T> comparison)
		{
			return Comparer<T>.Create(comparison);
		}
	}
}
