/*
 * Extends a bonus definition with the player's done count parsed from a server JSON entry. It
 * exposes that count as a fraction of the target, which BonusAndAchievementsProgress.NextBonus
 * compares.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonusProgress : Bonus
{
	protected static readonly string DoneJsonProperty = "done";

	public int Done { get; set; }

	public float Progress
	{
		// Example: Done 3 of Target 5 gives 0.6, and Done 7 of Target 5 is clamped to 1.
		get { return Mathf.Clamp01(Done / (float)(Target)); }
	}

	public BonusProgress(int id, int? achievementId, int? award, string name, string description, int level, int target, int done) : base(id, achievementId, award, name, description, level, target)
	{
		Done = done;
	}

	public new static BonusProgress FromJson(Dictionary<string, object> json)
	{
		if (json != null)
		{
			object id;
			int bonusId;
			// The id is read under the base id key, otherwise under "bonusID". If neither key
			// exists or the value is null, an ArgumentException is thrown.
			if ((json.TryGetValue(IdJsonProperty, out id) || json.TryGetValue("bonusID", out id)) && id != null) bonusId = int.Parse(id.ToString());
			else throw new System.ArgumentException();

			string name = (string)json[NameJsonProperty];
			string description = (string)json[DescriptionJsonProperty];
			int target = int.Parse(json[TargetJsonProperty].ToString());
			int done;
			try
			{
				done = int.Parse(json[DoneJsonProperty].ToString());
			}
			catch
			{
				done = 0;
			}
			// Achievement id and award stay null when their keys are absent. Done defaults to 0
			// and level to 1 when either is missing or not an integer.
			int? achievementId = null;
			if (json.TryGetValue(AchievementIdJsonProperty, out id)) achievementId = int.Parse(id.ToString());
			int? award = null;
			if (json.TryGetValue(AwardJsonProperty, out id)) award = int.Parse(id.ToString());
			int level;
			try
			{
				level = int.Parse(json[LevelJsonProperty].ToString());
			}
			catch
			{
				level = 1;
			}


			return new BonusProgress(bonusId, achievementId, award, name, description, level, target, done);
		}
		return null;
	}
}
