using System.Collections.Generic;


/// <summary>
/// Representation of a ranking of groups within a ranking of groups.
/// </summary>
public class GroupRanking
{
    #region Constructors

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="groupName">The group name.</param>
    /// <param name="playerPosition">Player position.</param>
    /// <param name="rankings">Rankings. Can be <c>null</c>.</param>
    public GroupRanking(string groupName, int playerPosition, IEnumerable<UserRanking> rankings)
    {
        this.GroupName = groupName;
        this.PlayerPosition = playerPosition;

        this.Rankings = new List<UserRanking>();
        if (rankings != null)
        {
            foreach (UserRanking each in rankings)
            {
                // Inserts in order of CurrentPosition. When a position is already present, the new
                // entry goes just after that match, so duplicate positions are all kept. The list
                // stays sorted whatever the input order.
                int position = this.Rankings.BinarySearch(each);
                if (position >= 0)
                    position += 1;
                else
                    position = ~position;
                this.Rankings.Insert(position, each);
            }
        }
    }

    #endregion
    /// <summary>
    /// The group name.
    /// </summary>
    /// <value>A group name.</value>
    public string GroupName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the player's avatar URL.
    /// </summary>
    /// <value>A URL or <c>null</c>.</value>
    public string PlayerAvatarUrl
    {
        get
        {
            foreach(var ranking in Rankings)
            {
                // Finds the player by position, so another user sharing that position may be
                // returned instead.
                if (ranking.CurrentPosition == PlayerPosition)
                    return ranking.AvatarUrl;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the player's nickname.
    /// </summary>
    /// <value>A nickname or <c>null</c>.</value>
    public string PlayerNickname
    {
        get
        {
            foreach(var ranking in Rankings)
            {
                if (ranking.CurrentPosition == PlayerPosition)
                    return ranking.Nickname;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the player position.
    /// </summary>
    /// <value>An integer greater or equal to 0.</value>
    public int PlayerPosition
    {
        get;
        set;
    }

    /// <summary>
    /// Gets the player's current amount of points.
    /// </summary>
    /// <value>A value greater or equal to 0.</value>
    public int PlayerPoints
    {
        get
        {
            foreach(UserRanking aRanking in Rankings)
            {
                if (aRanking.CurrentPosition == PlayerPosition)
                    return aRanking.CurrentPoints;
            }
            // If no entry has the player's position, the result is 0.
            return 0;
        }
    }

    /// <summary>
    /// The ranking of the group.
    /// </summary>
    /// <value>A ranking value.</value>
    public List<UserRanking> Rankings
    {
        get;
        private set;
    }
}
