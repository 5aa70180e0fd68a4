/*
 * Holds a player's bonus and achievement progress, built from a server JSON payload, and derives
 * from it the next bonus to work toward and the achievements waiting to show a popup. FromJson
 * parses each entry with BonusProgress.FromJson and AchievementProgress.FromJson. The constructor
 * then copies both sequences into fresh lists and drops null entries. NextBonus and
 * PopupAchievements are recomputed on every read from the current lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonusAndAchievementsProgress
{
	protected static readonly string BonusJsonProperty = "Bonus";
	protected static readonly string AchievementsJsonProperty = "Achievements";
	protected static readonly string AchievedTrophiesJsonProperty = "AchievedTrophies";
	protected static readonly string PopupTrophiesJsonProperty = "PopupTrophies";

	protected List<BonusProgress> _bonus;

	public List<BonusProgress> Bonus
	{
		get { return _bonus; }
	}

	protected List<AchievementProgress> _achievements;

	public List<AchievementProgress> Achievements
	{
		get { return _achievements; }
	}

	public BonusProgress NextBonus
	{
		get
		{
			// Throws when Bonus is empty. Picks the highest progress below complete; a complete
			// first entry is kept only when every other one is complete too.
			BonusProgress nextBonus = Bonus[0];
			int nextTarget = int.MaxValue;
			if (nextBonus.Progress == 0)
				nextTarget = nextBonus.Target;
			for (int i = 1; i < Bonus.Count; i++)
			{
				BonusProgress bonus = Bonus[i];
				// Example: progresses 1.0, 0.4, 0.7 start with the complete first entry. 0.4
				// replaces it because the current pick is complete, then 0.7 replaces 0.4 as
				// higher, so 0.7 is returned. A null entry after the first is skipped.
				if (bonus != null && !Mathf.Approximately(bonus.Progress, 1) && (bonus.Progress > nextBonus.Progress || Mathf.Approximately(nextBonus.Progress, 1)))
				{
					nextBonus = bonus;
				}
			}
			return nextBonus;
		}
	}

	/// <summary>
	/// A new list is built on every read, in stored order, so adding to or removing from the
	/// returned list leaves Achievements unchanged.
	/// </summary>
	public List<AchievementProgress> PopupAchievements
	{
		get
		{
			List<AchievementProgress> popup = new List<AchievementProgress>();

			if (_achievements != null)
			{
				foreach (AchievementProgress achievement in _achievements)
				{
					if (achievement != null && achievement.ShowPopup)
					{
						popup.Add(achievement);
					}
				}
			}

			return popup;
		}
	}


	/// <summary>
	/// Either argument may be null and then gives an empty list; null entries are dropped here.
	/// </summary>
	public BonusAndAchievementsProgress(IEnumerable<BonusProgress> bonus, IEnumerable<AchievementProgress> achievements)
	{
		_bonus = new List<BonusProgress>();
		_achievements = new List<AchievementProgress>();

		if (bonus != null)
		{
			foreach (BonusProgress b in bonus)
			{
				if (b != null)
					_bonus.Add(b);
			}
		}

		if (achievements != null)
		{
			foreach (AchievementProgress a in achievements)
			{
				if (a != null)
					_achievements.Add(a);
			}
		}
	}

	public static BonusAndAchievementsProgress FromJson(Dictionary<string, object> json)
	{
		if (json != null)
		{
			List<BonusProgress> bonus = new List<BonusProgress>();
			List<AchievementProgress> achievements = new List<AchievementProgress>();

			// The Bonus and Achievements keys must both be present and hold lists, or the lookup
			// or cast throws. Entries whose parser returns null are dropped later by the
			// constructor.
			List<object> listBonus = (List<object>)json[BonusJsonProperty];
			for (int i = 0; i < listBonus.Count; i++)
			{
				bonus.Add(BonusProgress.FromJson((Dictionary<string, object>)listBonus[i]));
			}

			List<object> listAchievements = (List<object>)json[AchievementsJsonProperty];
			for (int i = 0; i < listAchievements.Count; i++)
			{
				achievements.Add(AchievementProgress.FromJson((Dictionary<string, object>)listAchievements[i]));
			}

			return new BonusAndAchievementsProgress(bonus, achievements);
		}
		return null;
	}
}
