using UnityEngine;

/// <summary>
/// Goals of one team in the score prediction; the value is shown on its label.
/// </summary>
public class UIDragScore : MonoBehaviour
{
	public UILabel GoalsLabel;

	protected int _goals;

	/// <summary>
	/// Kept within 0..MaxScore by the prediction panel, not here.
	/// </summary>
	public int Goals
	{
		get { return _goals; }
		set
		{
			_goals = value;
			GoalsLabel.text = value.ToString();
		}
	}
}
