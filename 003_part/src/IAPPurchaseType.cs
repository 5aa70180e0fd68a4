/// <summary>
/// Whether a store item is used up, kept, or renewed.
/// </summary>
public enum IAPPurchaseType
{
	Consumable,
	NonConsumable,
	Subscription,
}
