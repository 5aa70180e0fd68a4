using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Representation of a general ranking.
/// </summary>
public class GeneralRanking
{
    #region Constructors

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="groupRankings">Collection of instances that represent the groups. Can be <c>null</c>.</param>
    public GeneralRanking(IEnumerable<GroupRanking> groupRankings)
    {
        // Null groups are dropped.
        this.GroupRankings = new List<GroupRanking>();
        if (groupRankings != null)
        {
            foreach(GroupRanking each in groupRankings)
            {
                if (each != null)
                    this.GroupRankings.Add(each);
            }
        }
    }

    #endregion

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the avatar URL.
    /// </summary>
    private static readonly string AvatarUrlJsonProperty = "Avatar";

    /// <summary>
    /// Name of the property in the JSON ojbect that corresponds to the group name
    /// </summary>
    private static readonly string GroupNameJsonProperty = "Tag";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the player ranking.
    /// </summary>
    private static readonly string PlayerPositionJsonProperty = "Position";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the groups collection.
    /// </summary>
    private static readonly string GroupRankingJsonProperty = "Ranking";

    /// <summary>
    /// Name of the groups property for a JSON object that corresponds to a ranking.
    /// </summary>
    private static readonly string RootJsonProperty = "ranking";

    /// <summary>
    /// Name of the property in the JSON ojbect that corresponds to the nickname.
    /// </summary>
    private static readonly string UserNameJsonProperty = "Name";

    /// <summary>
    /// Name of the property in the JSON object that corresponds to the total number of points.
    /// </summary>
    private static readonly string UserPointsJsonProperty = "Points";

    /// <summary>
    /// Name of the property in the JSON ojbect that corresponds to userrankings.
    /// </summary>
    private static readonly string UserRankingJsonProperty = "Position";

    /// <summary>
    /// List of groups associated with this ranking.
    /// </summary>
    /// <value>A list of group ranking.</value>
    public List<GroupRanking> GroupRankings
    {
        get;
        set;
    }

    /// <summary>
    /// Returns an instance that corresponds to the given JSON.
    /// </summary>
    /// <param name="json">JSON that contains the information.</param>
    /// <returns>A new instance.</returns>
    public static GeneralRanking FromJson(Dictionary<string, object> json)
    {
        if (json == null)
            throw new ArgumentNullException("json");

        // A missing "ranking" key throws KeyNotFoundException, while a null value throws
        // ArgumentException.
        List<object> rankingObject = (List<object>)json[RootJsonProperty];
        if (rankingObject == null)        
            throw new ArgumentException();
        
        List<GroupRanking> groupRankings = new List<GroupRanking>();
        for (int j = 0; j < rankingObject.Count; j++)
        {
            var group = (Dictionary<string, object>)rankingObject[j];
            var rankings = new List<UserRanking>();
            string groupName = (string)group[GroupNameJsonProperty];
            int playerPosition;
            // The player's position must be a JSON whole number, read as a long. Anything else,
            // including a missing key, gives 0.
            try { playerPosition = (int)(long)group[PlayerPositionJsonProperty]; }
            catch { playerPosition = 0; }

            List<object> userRankingList = (List<object>)group[GroupRankingJsonProperty];
            for (int i = 0; i < userRankingList.Count; i++)
            {
                var ranking = (Dictionary<string, object>)userRankingList[i];
                string nickname;
                try { nickname = (string)ranking[UserNameJsonProperty]; }
                catch { nickname = string.Empty; }
                string avatarUrl;
                // A missing avatar becomes an empty string here, not null.
                try { avatarUrl = ((string)ranking[AvatarUrlJsonProperty]).Replace("\\/", "/"); }
                catch { avatarUrl = string.Empty; }
                int points = int.Parse(ranking[UserPointsJsonProperty].ToString());
                // Unlike points, the position must be a whole number in the JSON; a string or a
                // decimal makes the cast throw.
                int currentPosition = (int)(long)ranking[UserRankingJsonProperty];
                rankings.Add(new UserRanking(nickname, avatarUrl, points, currentPosition));
            }
            groupRankings.Add(new GroupRanking(groupName, playerPosition, rankings));
        }

        return new GeneralRanking(groupRankings);
    }

}
