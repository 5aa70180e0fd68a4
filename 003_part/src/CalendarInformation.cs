/*
 * Parses the server time and a list of per-day scores from a JSON calendar payload. Each day is
 * built by DayInformation.FromJson, and both are held in one object.
 */
using System;
using System.Collections.Generic;
using BRANOLIO.Extensions.MiniJSON;

public class CalendarInformation
{
	private static readonly string ServerTimeJsonProperty = "ServerTime";
	private static readonly string CalendarJsonProperty = "Calendar";

	public DateTime ServerTime;

	protected List<DayInformation> _days;

	public List<DayInformation> Days
	{
		get { return _days; }
	}


	/// <summary>
	/// Creates a calendar with no days.
	/// </summary>
	public CalendarInformation(DateTime serverTime) : this(serverTime, null)
	{
	}

	public CalendarInformation(DateTime serverTime, IEnumerable<DayInformation> days)
	{
		ServerTime = serverTime;
		_days = new List<DayInformation>();

		if (days != null)
		{
			foreach (DayInformation d in days)
			{
				if (d != null)
					_days.Add(d);
			}
		}
	}

	public static CalendarInformation FromJson(Dictionary<string, object> json)
	{
		if (json != null)
		{
			// The server time is parsed and then converted to device local time, so ServerTime is
			// local.
			DateTime serverTime = SystemJsonExtensions.ParseDatetime(json[ServerTimeJsonProperty].ToString()).ToLocalTime();
			List<DayInformation> days = new List<DayInformation>();

			List<object> listDays = (List<object>)json[CalendarJsonProperty];
			for (int i = 0; i < listDays.Count; i++)
			{
				// Entries that are not dictionaries, or that parse to null, are skipped instead of
				// failing the whole calendar. Missing ServerTime or Calendar keys still throw.
				Dictionary<string, object> dayJson = listDays[i] as Dictionary<string, object>;
				if (dayJson != null)
				{
					DayInformation day = DayInformation.FromJson(dayJson);
					if (day != null)
						days.Add(day);
				}
			}

			return new CalendarInformation(serverTime, days);
		}
		return null;
	}
}
