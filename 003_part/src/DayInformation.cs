/*
 * Builds one calendar day from a JSON entry: its score, and its date converted to device local
 * time in the same way as CalendarInformation.ServerTime.
 */
using System;
using System.Collections.Generic;
using BRANOLIO.Extensions.MiniJSON;

public class DayInformation
{
	private static readonly string ServerDateJsonProperty = "Date";
	private static readonly string ScoreJsonProperty = "Score";

	public DateTime ServerDate;
	public int Score;

	public DayInformation(DateTime serverDate, int score)
	{
		ServerDate = serverDate;
		Score = score;
	}

	public static DayInformation FromJson(Dictionary<string, object> json)
	{
		if (json != null)
		{
			DateTime serverDate = SystemJsonExtensions.ParseDatetime(json[ServerDateJsonProperty].ToString()).ToLocalTime();
			// A missing or non-integer Score gives 0, while a missing Date throws.
			int score;
			try
			{
				score = int.Parse(json[ScoreJsonProperty].ToString());
			}
			catch
			{
				score = 0;
			}

			return new DayInformation(serverDate, score);
		}
		return null;
	}
}
