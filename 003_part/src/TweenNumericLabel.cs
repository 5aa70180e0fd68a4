/// <summary>
/// Counts the number on the UILabel of the same object from From to To while the tween plays.
/// </summary>
public class TweenNumericLabel : UITweener
{
	public float From;

	public float To;

	protected float _currentValue;

	/// <summary>
	/// The number shown; setting it writes it, rounded, into the label at once.
	/// </summary>
	public float CurrentValue
	{
		get
		{
			return _currentValue;
		}
		set
		{
			_currentValue = value;
			GetComponent<UILabel>().text = string.Format("{0:n0}", value);
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		CurrentValue = From + (To - From) * factor;
	}
}
