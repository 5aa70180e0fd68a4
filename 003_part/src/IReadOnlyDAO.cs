using System.Collections.ObjectModel;

/// <summary>
/// Read-only access to a set of records by id.
/// </summary>
public interface IReadOnlyDAO<T>
{
	ReadOnlyCollection<T> GetAll();

	T GetById(int id);
}
