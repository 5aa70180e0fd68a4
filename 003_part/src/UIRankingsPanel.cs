/*
 * Sliding panel holding a ranking summary; setting RankingSummary stores it and, when
 * GroupRankings is assigned, hands its group rankings to that manager.
 */
using UnityEngine;

public class UIRankingsPanel : UISlidingPanel
{
    public UIGroupRankingManager GroupRankings;
    
    protected RankingSummary _rankingSummary;
    
    public RankingSummary RankingSummary
    {
        get
        {
            return _rankingSummary;
        }
        set
        {
            _rankingSummary = value;

            if (GroupRankings != null)
            {
                GroupRankings.Rankings = value.GroupRankings;
            }
        }
    }
}
