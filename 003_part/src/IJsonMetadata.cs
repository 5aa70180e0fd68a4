/// <summary>
/// The "meta" part of a backend answer.
/// </summary>
public interface IJsonMetadata
{
	JsonStatus Status { get; }

	string Error { get; }

	string IV { get; }
}
