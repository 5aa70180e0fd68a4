/// <summary>
/// The double-games pass a player holds, as the server's "state" number.
/// </summary>
public enum DoubleGamesStatus
{
	Disabled = 0,
	EnabledOneWeek = 1,
	EnabledOneSeason = 2,
	EnabledForever = 3,
}
