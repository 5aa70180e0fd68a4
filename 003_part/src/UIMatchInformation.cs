/*
 * Writes both teams' scores into their labels when match information is set, and blanks both
 * labels when it is set to null; the crest sprites are not changed here.
 */
using UnityEngine;

public class UIMatchInformation : MonoBehaviour
{
    public UILabel Team1Score;
    public UISprite Team1Crest;
    public UILabel Team2Score;
    public UISprite Team2Crest;

    protected MatchInformation _matchInformation;

    public MatchInformation MatchInformation
    {
        get { return _matchInformation; }
        set
        {
            _matchInformation = value;

            if (value != null)
            {
                Team1Score.text = value.LocalScore.ToString();
                Team2Score.text = value.VisitingScore.ToString();
            }
            else
            {
                Team1Score.text = string.Empty;
                Team2Score.text = string.Empty;
            }
        }
    }
}
