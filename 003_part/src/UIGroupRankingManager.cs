using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List of the player's group rankings, one row per group with the player's position in it and,
/// under it, the group's first three players; clicking a row raises OnRankingSelected.
/// </summary>
public class UIGroupRankingManager : MonoBehaviour
{
	public delegate void OnRankingSelectedDelegate(GroupRanking ranking);

	public event OnRankingSelectedDelegate OnRankingSelected;

	/// <summary>
	/// Copied once per group under Grid.
	/// </summary>
	public UILabel RowPrefab;
	public UIGrid Grid;

	protected Dictionary<GameObject, GroupRanking> _rows = new Dictionary<GameObject, GroupRanking>();

	/// <summary>
	/// Replaces the rows; a null list only clears them.
	/// </summary>
	public List<GroupRanking> Rankings
	{
		set
		{
			foreach (GameObject row in _rows.Keys)
			{
				UIEventListener.Get(row).onClick -= OnRowClicked;
				NGUITools.Destroy(row);
			}
			_rows.Clear();

			if (value != null)
			{
				foreach (GroupRanking ranking in value)
				{
					GameObject row = NGUITools.AddChild(Grid.gameObject, RowPrefab.gameObject);
					row.name = ranking.GroupName;
					row.GetComponent<UILabel>().text = string.Format("{0}. {1}", ranking.PlayerPosition, ranking.GroupName);
					foreach (UserRanking user in ranking.Rankings)
					{
						if (user.CurrentPosition <= 3)
						{
							NGUITools.AddChild(row, RowPrefab.gameObject).GetComponent<UILabel>().text = string.Format("{0}. {1} {2}", user.CurrentPosition, user.Nickname, user.CurrentPoints);
						}
					}
					UIEventListener.Get(row).onClick += OnRowClicked;
					_rows.Add(row, ranking);
				}
			}
			Grid.Reposition();
		}
	}

	protected virtual void OnRowClicked(GameObject row)
	{
		GroupRanking ranking;
		if (OnRankingSelected != null && _rows.TryGetValue(row, out ranking))
		{
			OnRankingSelected(ranking);
		}
	}
}
