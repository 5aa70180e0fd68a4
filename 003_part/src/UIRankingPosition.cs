/*
 * Shows a localized label, a position number that counts from the previous ranking position to the
 * current one, and an indicator of whether the player moved up, down or stayed. Setting Ranking
 * drives the count and UpdateIcons; setting LabelLocalizationKey translates the key into Label.
 * Awake passes both properties through their own setters so the serialized key and any current
 * ranking reach the widgets.
 */
using UnityEngine;

public class UIRankingPosition : MonoBehaviour
{
    [SerializeField]
    protected string _labelLocalizationKey;

    public UILabel Label;
    public TweenNumericLabel Value;
    public UILabel RankingDifferenceLabel;
    public GameObject BetterRankingIcon;
    public GameObject EqualRankingIcon;
    public GameObject WorseRankingIcon;

    protected UserRanking _ranking;

    public UserRanking Ranking
    {
        get { return _ranking; }
        set
        {
            _ranking = value;

            if (value != null)
            {
                if (Value != null)
                {
                    int current = value.CurrentPosition;
                    // With no previous position the count runs from the current position to itself
                    // and the icons show no change.
                    int last = value.PreviousPosition.HasValue ? value.PreviousPosition.Value : value.CurrentPosition;

                    Value.From = last;
                    Value.To = current;
                    Value.ResetToBeginning();
                    Value.Play(true);
                }

                UpdateIcons(value.CurrentPosition, value.PreviousPosition.HasValue ? value.PreviousPosition.Value : value.CurrentPosition);
            }
        }
    }

    public string LabelLocalizationKey
    {
        get { return _labelLocalizationKey; }
        set
        {
            _labelLocalizationKey = value;

            if (Label != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    Label.text = string.Empty;
                }
                else
                {
                    Label.text = Localization.Get(value);
                }
            }
        }
    }

    public virtual void UpdateIcons(int currentRanking, int previousRanking)
    {
        // Lower numbers are better places, so difference is previous minus current: moving from 12
        // to 9 gives 3 and the better icon, moving from 9 to 12 gives -3.
        int difference = previousRanking - currentRanking;

        if (difference > 0)
        {
            if (RankingDifferenceLabel != null)
            {
                // The plus sign is added by hand because only negative numbers get a sign from
                // ToString.
                RankingDifferenceLabel.text = "+" + difference;
            }

            if (BetterRankingIcon != null)
            {
                // Each branch sets all three icons, skipping unassigned ones, so exactly one
                // assigned icon is active afterwards.
                BetterRankingIcon.SetActive(true);
            }

            if (EqualRankingIcon != null)
            {
                EqualRankingIcon.SetActive(false);
            }

            if (WorseRankingIcon != null)
            {
                WorseRankingIcon.SetActive(false);
            }
        }
        else if (difference == 0)
        {
            if (RankingDifferenceLabel != null)
            {
                RankingDifferenceLabel.text = string.Empty;
            }

            if (BetterRankingIcon != null)
            {
                BetterRankingIcon.SetActive(false);
            }

            if (EqualRankingIcon != null)
            {
                EqualRankingIcon.SetActive(true);
            }

            if (WorseRankingIcon != null)
            {
                WorseRankingIcon.SetActive(false);
            }
        }
        else
        {
            if (RankingDifferenceLabel != null)
            {
                RankingDifferenceLabel.text = difference.ToString();
            }

            if (BetterRankingIcon != null)
            {
                BetterRankingIcon.SetActive(false);
            }

            if (EqualRankingIcon != null)
            {
                EqualRankingIcon.SetActive(false);
            }

            if (WorseRankingIcon != null)
            {
                WorseRankingIcon.SetActive(true);
            }
        }
    }

    protected virtual void Awake()
    {
        LabelLocalizationKey = LabelLocalizationKey;
        Ranking = Ranking;
    }
}
