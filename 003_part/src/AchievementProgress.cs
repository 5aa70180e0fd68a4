/*
 * Turns one parsed JSON achievement entry into an achievement with achieved and popup flags,
 * besides the id, name and description read under keys from the base class; a null dictionary
 * gives null.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementProgress : Achievement
{
	protected static readonly string AchievedJsonProperty = "Achieved";
	protected static readonly string ShowPopupJsonProperty = "Popup";

	public bool Achieved { get; set; }

	public bool ShowPopup { get; set; }

	public AchievementProgress(int id, string name, string description, bool achieved, bool showPopup) : base(id, name, description)
	{
		Achieved = achieved;
		ShowPopup = showPopup;
	}

	public static AchievementProgress FromJson(Dictionary<string, object> json)
	{
		if (json != null)
		{
			int id = int.Parse(json[IdJsonProperty].ToString());
			string name = (string)json[NameJsonProperty];
			string description = (string)json[DescriptionJsonProperty];
			// Achieved and Popup come as integers where anything above zero means true. A missing
			// key or a non-integer value falls back to false, while id, name and description are
			// read with no fallback.
			bool achieved;
			try
			{
				achieved = int.Parse(json[AchievedJsonProperty].ToString()) > 0;
			}
			catch
			{
				achieved = false;
			}
			bool popup;
			try
			{
				popup = int.Parse(json[ShowPopupJsonProperty].ToString()) > 0;
			}
			catch
			{
				popup = false;
			}

			return new AchievementProgress(id, name, description, achieved, popup);
		}
		return null;
	}
}
