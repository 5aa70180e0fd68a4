using System.Collections.Generic;
using BRANOLIO.Util;

namespace BRANOLIO.Extensions.System.Collections.ObjectModel
{
	/// <summary>
	/// Collection helpers.
	/// </summary>
	public static class ReadOnlyCollectionExtensions
	{
		/// <summary>
		/// Returns the items in a random order (Fisher-Yates), leaving the source as it is.
		/// </summary>
		public static List<T> Randomize<T>(this IEnumerable<T> source, IRandom random)
		{
			List<T> result = new List<T>(source);
			for (int i = result.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T item = result[i];
				result[i] = result[j];
				result[j] = item;
			}
			return result;
		}
	}
}
