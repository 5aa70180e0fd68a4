/*
 * One row of a ranking list. Setting Ranking writes the nickname, the points with a "pt" suffix
 * and the position; the avatar is set either from a texture or by downloading from a URL in a
 * coroutine, with the default avatar as placeholder and fallback. Awake passes Ranking through its
 * own setter so the widgets match it.
 */
using UnityEngine;
using BRANOLIO.Extensions.UnityEngine;
using System.Collections;

public class UIUserRanking : MonoBehaviour
{
    public UILabel NicknameLabel;
    public TweenNumericLabel RankingLabel;
    public UILabel PointsLabel;
    public UITexture Avatar;
    public UISprite Background;
    public UISprite GeneralBackground;
    public UISprite NicknameBackground;

    public UISprite FlagColor1;
    public UISprite FlagColor2;

    protected UserRanking _ranking;

    public UserRanking Ranking
    {
        get { return _ranking; }
        set
        {
            _ranking = value;

            if (value != null)
            {
                if (NicknameLabel != null)
                {
                    NicknameLabel.text = value.Nickname;
                }

                if (PointsLabel != null)
                {
                    PointsLabel.text = value.CurrentPoints.ToString() + "pt";
                }

                if (RankingLabel != null)
                {
                    int currentPosition = value.CurrentPosition;

                    // From and To are both the current position, so after the reset the label
                    // shows that position with no counting.
                    RankingLabel.From = currentPosition;
                    RankingLabel.To = currentPosition;

                    RankingLabel.ResetToBeginning();
                }
            }
        }
    }

    /// <summary>
    /// A null texture falls back to the default avatar.
    /// </summary>
    public virtual void UpdateAvatar(Texture avatar)
    {
        if (avatar != null)
        {
            Avatar.mainTexture = avatar;
        }
        else
        {
            Avatar.mainTexture = DefaultTextures.Instance.DefaultAvatar;
        }
    }

    public IEnumerator UpdateAvatar(string url)
    {
        // Without an Avatar widget the coroutine does nothing, not even the download.
        if (Avatar != null)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // The default avatar shows while the download is in flight; on error it stays and
                // the URL and error are logged.
                UpdateAvatar(DefaultTextures.Instance.DefaultAvatar);

                WWW www = new WWW(url);
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    UpdateAvatar(www.textureNonReadable);
                }
                else
                {
                    Debug.LogError(url + "\n" + www.error);
                }
                www.Dispose();
            }
            else
            {
                UpdateAvatar(DefaultTextures.Instance.DefaultAvatar);
            }
        }
    }

    protected virtual void Awake()
    {
        Ranking = Ranking;
    }
}
