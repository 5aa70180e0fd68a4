/*
 * Sliding panel that sends a bonus-start analytics event each time it is enabled and passes bonus
 * progress reads and writes straight through to its list component.
 */
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;

public class UIBonusProgressPanel : UISlidingPanel
{
    public UIBonusProgressList BonusProgress;

    public QuizGUI m_QuizManager;

    //Funciones======================================================================
    public void OnEnable()
    {
        // m_QuizManager must be assigned before the panel is enabled, because the event parameters
        // are built from it here.
        Analytics.Instance.SendEvent("Bonus_Start", m_QuizManager.SetDefaultParameters(), false);
    }

    public ReadOnlyCollection<BonusProgress> GetBonus()
    {
        return BonusProgress.GetBonus();
    }

    public void SetBonus(IEnumerable<BonusProgress> bonus)
    {
        BonusProgress.SetBonus(bonus);
    }
}
