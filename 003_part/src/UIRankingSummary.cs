/*
 * Fills the player's ranking summary from the RankingSummary it is given: group rankings, and from
 * the global ranking the nickname, position, points and avatar. The points are also handed to
 * Analytics. The avatar is downloaded in a coroutine that shows the default avatar while it waits.
 */
using UnityEngine;
using BRANOLIO.Extensions.UnityEngine;
using System.Collections;

public class UIRankingSummary : MonoBehaviour
{
    public UIGroupRankingManager GroupRankings;
    public UILabel PlayerNicknameLabel;
    public UILabel PlayerPositionLabel;
    public UIRankingPosition PlayerRanking;
    public UILabel PlayerPointsLabel;
    public UITexture PlayerTexture;

    protected RankingSummary _rankingSummary;
    // The address of the latest avatar asked for; an earlier download that ends later is dropped.
    protected string _avatarUrl;

    public RankingSummary RankingSummary
    {
        get { return _rankingSummary; }
        set
        {
            // The setter reads value's members directly, so value and its GlobalRanking must not
            // be null.
            _rankingSummary = value;

            if (GroupRankings != null)
            {
                GroupRankings.Rankings = value.GroupRankings;
            }

            if (PlayerNicknameLabel != null)
            {
                PlayerNicknameLabel.text = value.GlobalRanking.Nickname;
            }

            if (PlayerRanking != null)
            {
                PlayerRanking.Ranking = value.GlobalRanking;
            }

            if (PlayerPointsLabel != null)
            {
                PlayerPointsLabel.text = value.GlobalRanking.CurrentPoints.ToString();
                Analytics.Instance.CurrentPoints = value.GlobalRanking.CurrentPoints;
            }

            CoroutineExtensions.BeginCoroutine(UpdateAvatar(value.GlobalRanking.AvatarUrl));
        }
    }

    public virtual IEnumerator UpdateAvatar(string url)
    {
        _avatarUrl = url;
        if (PlayerTexture != null)
        {
            // An empty URL shows the default avatar without making a request.
            if (!string.IsNullOrEmpty(url))
            {
                PlayerTexture.mainTexture = DefaultTextures.Instance.DefaultAvatar;
                WWW www = new WWW(url);
                yield return www;

                // On a failed download the default avatar set above stays and the error is logged.
                if (string.IsNullOrEmpty(www.error))
                {
                    if (url == _avatarUrl)
                    {
                        PlayerTexture.mainTexture = www.textureNonReadable;
                    }
                }
                else
                {
                    Debug.LogError(www.error);
                }
                // The request is disposed on both the success and the error path once its response
                // has been read.
                www.Dispose();
            }
            else
            {
                PlayerTexture.mainTexture = DefaultTextures.Instance.DefaultAvatar;
            }
        }
    }
}
