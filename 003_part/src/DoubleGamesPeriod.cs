/// <summary>
/// How long a bought double-games pass lasts, sent to the server as its number.
/// </summary>
public enum DoubleGamesPeriod
{
	Week = 0,
	Season = 1,
	Forever = 2,
}
