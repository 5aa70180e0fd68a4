/// <summary>
/// Status of a backend answer. Positive values are the server's own; the HTTP codes that
/// BackendRPC maps onto it keep their numbers; the codes the client makes itself are at or
/// below -9999, so the error panel shows its default texts for them.
/// </summary>
public enum JsonStatus
{
	FacebookDialogCancelled = -10004,
	FacebookApiError = -10003,
	InAppPurchaseError = -10002,
	MetadataNotFound = -10001,
	UnknownError = -9999,
	Ok = 0,
	InvalidPassword = 1,
	PasswordsNotMatch = 2,
	UserInformationNotFound = 3,
	UserAlreadyExist = 4,
	EmailAlreadyExistNoPasswordAssigned = 5,
	NoAvailableGames = 6,
	VersionError = 7,
	InvalidFacebookToken = 8,
	PageNotFound = 404,
	GatewayTimeout = 504,
}
