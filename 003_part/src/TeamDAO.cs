/*
 * Read-only lookup of teams: one list for ordered access and a dictionary keyed by Id for direct
 * lookup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class TeamDAO : IReadOnlyDAO<TeamDBO>
{
	protected Dictionary<int, TeamDBO> _dict;

	protected ReadOnlyCollection<TeamDBO> _list;

	public TeamDAO(List<TeamDBO> teams = null)
    {
        List<TeamDBO> list = teams ?? new List<TeamDBO>();
		// ReadOnlyCollection wraps the same list, so later edits to the caller's list appear in
		// GetAll but not in the dictionary.
		this._list = new ReadOnlyCollection<TeamDBO>(list);
		this._dict = new Dictionary<int, TeamDBO>();
		for (int i = 0; i < list.Count; i++)
		{
			TeamDBO teamDBO = list[i];
			// With duplicate Ids, the later team wins in the dictionary, while the list keeps
			// both.
			this._dict[teamDBO.Id] = teamDBO;
		}
	}

	public ReadOnlyCollection<TeamDBO> GetAll()
	{
		return this._list;
	}

	public TeamDBO GetById(int id)
	{
		TeamDBO result;
		if (this._dict.TryGetValue(id, out result))
		{
			return result;
		}
		// An unknown id gives null.
		return null;
	}
}
