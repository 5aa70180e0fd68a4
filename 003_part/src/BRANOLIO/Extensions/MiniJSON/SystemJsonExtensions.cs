using System;
using System.Globalization;

namespace BRANOLIO.Extensions.MiniJSON
{
	/// <summary>
	/// Conversions of system types to and from the server's JSON values.
	/// </summary>
	public static class SystemJsonExtensions
	{
		/// <summary>
		/// The server's date format; its dates are in UTC.
		/// </summary>
		private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// Parses a server date into a UTC DateTime.
		/// </summary>
		public static DateTime ParseDatetime(this string value)
		{
			return DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		/// <summary>
		/// Formats a UTC DateTime as a server date.
		/// </summary>
		public static string ToString(DateTime value)
		{
			return value.ToString(DateFormat, CultureInfo.InvariantCulture);
		}
	}
}
