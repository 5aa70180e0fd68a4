using UnityEngine;

/// <summary>
/// Goals of one team in the score prediction; the value is shown on its label.
/// </summary>
public class UIDragScore : MonoBehaviour
{
	public UILabel GoalsLabel;

	protected int _goals;

	/// <summary>
	/// Kept within 0..MaxScore by the prediction panel; a match without a prediction (-1) starts at 0.
	/// </summary>
	public int Goals
	{
		get { return _goals; }
		set
		{
			_goals = Mathf.Max(0, value);
			GoalsLabel.text = _goals.ToString();
		}
	}
}
