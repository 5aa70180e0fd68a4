/*
 * Holds the reply to a submitted quiz score: bonus entries sorted by award, plus a ranking of
 * users built from their points. FromJson reads the 'bonus' array and the 'ranking' array inside
 * 'rankingscore', then passes both lists to the constructor, which filters and sorts the bonuses.
 * Both lists are returned directly, so callers can change them.
 */
using System;
using System.Collections.Generic;
using BRANOLIO.Util.System;


public class QuizScoreResponse
{
    public QuizScoreResponse(IEnumerable<Bonus> bonus, IEnumerable<UserRanking> ranking)
    {
        this._bonus = new List<Bonus>();
        // A null collection leaves the list empty, and null entries are dropped.
        if (bonus != null)
        {
            foreach (var bonus_ in bonus)
            {
                if (bonus_ != null)
                    this._bonus.Add(bonus_);
            }
        }
        // Sorts by Award in ascending order, with bonuses that have no Award placed last; for
        // example, awards 50, null, 10 end up as 10, 50, null.
        this._bonus.Sort(ComparerGenerator.GetComparer<Bonus>((b1, b2) => 
        {
            if (b1 == null && b2 == null)
                return 0;
            if (b1 == null)
                return 1;
            if (b2 == null)
                return -1;

            int? a1 = b1.Award;
            int? a2 = b2.Award;
            if (!a1.HasValue && !a2.HasValue)
                return 0;
            if (!a1.HasValue)
                return 1;
            if (!a2.HasValue)
                return -1;

            return a1.Value.CompareTo(a2.Value);
        }));

        this._ranking = new List<UserRanking>();
        if (ranking != null)
        {
            // Ranking entries are copied as given, with no null filtering and no sorting.
            foreach (var ranking_ in ranking)
            {
                this._ranking.Add(ranking_);
            }
        }
    }

    protected List<Bonus> _bonus;

    protected List<UserRanking> _ranking;

    protected static readonly string AvatarUrlJsonProperty = "Avatar";

    protected static readonly string BonusJsonProperty = "bonus";

    protected static readonly string NicknameJsonProperty = "Username";

    protected static readonly string PointsJsonProperty = "Points";

    protected static readonly string RankingRootJsonProperty = "rankingscore";

    protected static readonly string RankingJsonProperty = "ranking";

    public List<Bonus> Bonus
    {
        get { return this._bonus; }
    }

    public List<UserRanking> Ranking
    {
        get { return this._ranking; }
    }

    /// <summary>
    /// Returns an instance that corresponds to the given JSON.
    /// </summary>
    /// <param name="json">JSON that contains the information.</param>
    /// <returns>A new instance.</returns>
    public static QuizScoreResponse FromJson(Dictionary<string, object> json)
    {
        if (json != null)
        {
            List<Bonus> bonus = new List<Bonus>();
            List<UserRanking> ranking = new List<UserRanking>();

            // A null value is skipped, but the key must exist or the dictionary indexer throws.
            var bonusResponse = (List<object>) json[BonusJsonProperty];
            if (bonusResponse != null)
            {
                for (int i = 0; i < bonusResponse.Count; i++)
                {
                    bonus.Add(global::Bonus.FromJson((Dictionary<string, object>)bonusResponse[i]));
                }
            }

            // Nothing here guards against 'rankingscore' or its 'ranking' array being missing or
            // null.
            var rankingResponse = (Dictionary<string, object>) json[RankingRootJsonProperty];
            var ranking_ = (List<object>)rankingResponse[RankingJsonProperty];
            for (int i = 0; i < ranking_.Count; i++)
            {
                var user = (Dictionary<string, object>)ranking_[i];
                string nickname;
                try { nickname = (string)user[NicknameJsonProperty]; }
                catch { nickname = string.Empty; }
                string avatarUrl;
                // Turns escaped slashes back into plain ones; a missing or non-string avatar gives
                // null.
                try { avatarUrl = ((string)user[AvatarUrlJsonProperty]).Replace("\\/", "/"); }
                catch { avatarUrl = null; }
                int points = int.Parse(user[PointsJsonProperty].ToString());
                // Uses negated points as the position, so ordering by position puts higher scores
                // first: 120 points gives -120, which sorts before 80 points at -80.
                ranking.Add(new UserRanking(nickname, avatarUrl, points, -points));
            }

            return new QuizScoreResponse(bonus, ranking);
        }
        return null;
    }
}
