/// <summary>
/// Store errors as the game groups them.
/// </summary>
public enum IAPError
{
	BillingServiceNotInitialized,
	BillingServiceUnavailable,
	BillingServiceConfigurationError,
	ProductAlreadyPurchased,
	AttemptingToPurchaseUnknownProduct,
	AttemptingToRetrieveUnknownProduct,
	MissingProduct,
	NoProductReturned,
	CriticalError,
}
