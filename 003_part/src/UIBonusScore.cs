/*
 * Shows a bonus's name and animates its award as a count from 0 to the award value. Setting Bonus
 * fills the name and stores the count range; PlayAnimation then plays the tween and waits out its
 * delay plus duration, so a caller can yield on it to run bonuses one after another.
 */
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;
using System.Collections;

public class UIBonusScore : MonoBehaviour
{
    public UILabel NameLabel;
    public TweenNumericLabel AwardLabel;

    protected Bonus _bonus;
    protected int _initialPoints;
    protected int _targetPoints;

    public Bonus Bonus
    {
        get
        {
            return _bonus;
        }
        set
        {
            _bonus = value;

            if (value != null)
            {
                if (NameLabel != null)
                {
                    NameLabel.text = value.Name;
                }

                if (AwardLabel != null)
                {
                    _initialPoints = 0;
                    // A bonus without an award counts to 0; the range is only stored when
                    // AwardLabel is assigned.
                    _targetPoints = value.Award.HasValue ? value.Award.Value : 0;
                }
            }
        }
    }

    public IEnumerator PlayAnimation()
    {
        AwardLabel.ResetToBeginning();
        AwardLabel.From = _initialPoints;
        AwardLabel.To = _targetPoints;
        AwardLabel.Play(true);

        yield return new WaitForSeconds(AwardLabel.delay + AwardLabel.duration);
    }
}
