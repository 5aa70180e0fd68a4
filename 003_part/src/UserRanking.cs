/*
 * Holds one user's place in a ranking, with nickname, avatar URL, points, current position and an
 * optional previous position.
 */
using System;


public class UserRanking: IEquatable<UserRanking>, IComparable<UserRanking>
{
    public UserRanking(string nickname, string avatarUrl, int currentPoints, int currentPosition)
    {
        Nickname = nickname;
        AvatarUrl = avatarUrl;
        CurrentPoints = currentPoints;
        CurrentPosition = currentPosition;
        PreviousPosition = null;
    }

    /// <summary>
    /// The chained constructor sets PreviousPosition to null first, and this body then overwrites
    /// it.
    /// </summary>
    public UserRanking(string nickname, string avatarUrl, int currentPoints, int currentPosition, int previousPosition)
        : this(nickname, avatarUrl, currentPoints, currentPosition)
    {
        PreviousPosition = previousPosition;
    }

    public string Nickname
    {
        get;
        set;
    }

    public string AvatarUrl
    {
        get;
        set;
    }
    public int CurrentPosition
    {
        get;
        set;
    }

    public int CurrentPoints
    {
        get;
        set;
    }

    public int? PreviousPosition
    {
        get;
        set;
    }

    /// <summary>
    /// Equality, ordering and the hash code all use CurrentPosition alone, so they stay consistent;
    /// two different users at the same position count as equal.
    /// </summary>
    public bool Equals(UserRanking other)
    {
        return this.CurrentPosition == other.CurrentPosition;
    }

    /// <summary>
    /// Orders by ascending position, so 1 comes before 2 and -120 comes before -80.
    /// </summary>
    public int CompareTo(UserRanking other)
    {
        return this.CurrentPosition.CompareTo(other.CurrentPosition);
    }

    public override bool Equals(object obj)
    {
        return obj is UserRanking && this.Equals((UserRanking)obj);
    }

    public override int GetHashCode()
    {
        return this.CurrentPosition.GetHashCode();
    }
}
