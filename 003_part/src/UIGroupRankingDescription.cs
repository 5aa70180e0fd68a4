using UnityEngine;

/// <summary>
/// One group search result: name, number of members and the button to join it.
/// </summary>
public class UIGroupRankingDescription : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel MembersLabel;
	public UIButton JoinButton;

	protected GroupRankingDescription _groupRankingDescription;

	public GroupRankingDescription GroupRankingDescription
	{
		get { return _groupRankingDescription; }
		set
		{
			_groupRankingDescription = value;
			NameLabel.text = value.Name;
			MembersLabel.text = value.Members.ToString();
		}
	}
}
