/// <summary>
/// What a player shared, sent to the server as its number.
/// </summary>
public enum PostReason
{
	ShareScoreInFacebook = 0,
	ShareScorePredictionResultInFacebook = 1,
	ShareBonusInFacebook = 2,
}
