/// <summary>
/// How the store came up. Error is the failed start that the game reports and quits on.
/// </summary>
public enum IAPState
{
	Success,
	SuccessWithErrors,
	CriticalError,
	Error = CriticalError,
}
