using System;
using System.Collections;
using System.Collections.Generic;
using BRANOLIO.Extensions.MiniJSON;


/// <summary>
/// Representation of a general ranking.
/// </summary>
public class RankingSummary
{
    #region Constructors

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="groupRankings">Collection of instances that represent the groups. Can be <c>null</c>.</param>
    public RankingSummary(UserRanking globalRanking, IEnumerable<GroupRanking> groupRankings)
    {
        this.GlobalRanking = globalRanking;
        this.GroupRankings = new List<GroupRanking>();
        if (groupRankings != null)
        {
            foreach (GroupRanking each in groupRankings)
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
    /// Name of the property in the JSON ojbect that corresponds to the global position
    /// </summary>
    private static readonly string GlobalRankingJsonProperty = "Position";

    /// <summary>
    /// Name of the property in the JSON ojbect that corresponds to the global points
    /// </summary>
    private static readonly string GlobalPointsJsonProperty = "Points";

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
    /// Shared by all parsing calls. Its stored username, avatar and position are used for the
    /// player's global entry.
    /// </summary>
    static LocalStorage _localStorage = new LocalStorage();

    /// <summary>
    /// The global ranking.
    /// </summary>
    public UserRanking GlobalRanking
    {
        get;
        set;
    }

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
    public static RankingSummary FromJson(Dictionary<string, object> json)
    {
        if (json != null)
        {
            var ranking = (Dictionary<string, object>)json[RootJsonProperty];
            if (ranking != null)
            {
                var rankings = new List<UserRanking>();
                string groupName = (string)ranking[GroupNameJsonProperty];
                int playerPosition;
                // The "Position" key is read three times, for the group position, the
                // stored-position fallback and the global position. This works because all three
                // constants hold the same name.
                try { playerPosition = int.Parse(ranking[PlayerPositionJsonProperty].ToString()); }
                catch { playerPosition = 0; }

                // A locally stored position takes priority. It becomes PreviousPosition, so the
                // server's position is compared against it.
                int? localPosition = _localStorage.GetPosition();
                if (!localPosition.HasValue)
                    try { localPosition = int.Parse(ranking[GlobalRankingJsonProperty].ToString()); }
                    catch { localPosition = null; }
                
                UserRanking globalRanking;
                // Any parse error is logged and leaves GlobalRanking null, while the group list is
                // still built.
                try { globalRanking = new UserRanking(_localStorage.GetUsername(), _localStorage.GetAvatarUrl(), int.Parse(ranking[GlobalPointsJsonProperty].ToString()), int.Parse(ranking[GlobalRankingJsonProperty].ToString()),localPosition.Value); }
                catch (Exception e) { UnityEngine.Debug.LogError(e.Message+"\n"+e.StackTrace); globalRanking = null; }

                var groupRankings = new List<GroupRanking>();
                List<object> userRankingList = (List<object>)ranking[GroupRankingJsonProperty];
                for (int i = 0; i < userRankingList.Count; i++)
                {
                    var recordObj = (Dictionary<string, object>)userRankingList[i];
                    string nickname;
                    try { nickname = (string)recordObj[UserNameJsonProperty]; }
                    catch { nickname = string.Empty; }
                    string avatarUrl;
                    try { avatarUrl = ((string)recordObj[AvatarUrlJsonProperty]).Replace("\\/", "/"); }
                    catch { avatarUrl = string.Empty; }
                    int points = int.Parse(recordObj[UserPointsJsonProperty].ToString());
                    int currentPosition = (int)(long)recordObj[UserRankingJsonProperty];
                    rankings.Add(new UserRanking(nickname, avatarUrl, points, currentPosition));
                }
                // Builds exactly one group, named by "Tag", from the flat "Ranking" list.
                groupRankings.Add(new GroupRanking(groupName, playerPosition, rankings));

                return new RankingSummary(globalRanking, groupRankings);
            }
        }

        return null;
    }
}
