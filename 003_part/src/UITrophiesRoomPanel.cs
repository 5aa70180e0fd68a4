using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trophy room: one entry per achievement with its locked or unlocked sprite and name; clicking
/// an entry opens its detail popup.
/// </summary>
public class UITrophiesRoomPanel : UISlidingPanel
{
	public UITrophiesRoomDetailPanel Popup;

	/// <summary>
	/// Copied once per achievement under Grid; the name goes to a label inside it.
	/// </summary>
	public UISprite TrophyPrefab;
	public UIGrid Grid;

	protected List<AchievementProgress> _achievements = new List<AchievementProgress>();
	protected Dictionary<GameObject, int> _trophies = new Dictionary<GameObject, int>();

	/// <summary>
	/// Replaces the entries with the given achievements.
	/// </summary>
	public void SetAchievements(List<AchievementProgress> achievements)
	{
		foreach (GameObject trophy in _trophies.Keys)
		{
			UIEventListener.Get(trophy).onClick -= OnTrophyClicked;
			NGUITools.Destroy(trophy);
		}
		_trophies.Clear();
		_achievements = achievements;

		foreach (AchievementProgress achievement in achievements)
		{
			GameObject trophy = NGUITools.AddChild(Grid.gameObject, TrophyPrefab.gameObject);
			trophy.name = achievement.Id.ToString();
			trophy.GetComponent<UISprite>().spriteName = achievement.Achieved ? achievement.UnlockedSpriteName : achievement.LockedSpriteName;
			trophy.GetComponentInChildren<UILabel>(true).text = achievement.Name;
			UIEventListener.Get(trophy).onClick += OnTrophyClicked;
			_trophies.Add(trophy, achievement.Id);
		}
		Grid.Reposition();
	}

	/// <summary>
	/// Shows the detail of the trophy; an id that is not among the achievements does nothing.
	/// </summary>
	public void OpenPopup(int trophyId)
	{
		foreach (AchievementProgress achievement in _achievements)
		{
			if (achievement.Id == trophyId)
			{
				Popup.Achievement = achievement;
				Popup.Show();
				return;
			}
		}
	}

	public void ClosePopup()
	{
		Popup.Hide();
	}

	/// <summary>
	/// Leaving the room closes its popup too.
	/// </summary>
	public override void Hide(float time)
	{
		ClosePopup();
		this.Hide_Impl(time);
	}

	protected virtual void OnTrophyClicked(GameObject trophy)
	{
		OpenPopup(_trophies[trophy]);
	}
}
