/// <summary>
/// Name and number of members of a ranking group.
/// </summary>
public class GroupRankingDescription
{
    public GroupRankingDescription(string name, int members)
    {
        Name = name;
        Members = members;
    }

    /// <summary>
    /// Gets the ranking group name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the number of members in this ranking group.
    /// </summary>
    /// <value>The number of members.</value>
    public int Members
    {
        get;
        set;
    }
}
