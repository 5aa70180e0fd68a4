/*
 * Sliding dialog with a title, a message and Retry/Close buttons that run caller-supplied actions.
 * Show sets Retry visibility from RetryAction and shows the backend URL only in debug builds. When
 * the show animation ends, click handlers are attached and an error analytics event carrying the
 * message text is sent. Hide detaches the handlers again.
 */
using System;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class UIDialogPanel : UISlidingPanel
{
    //Campos==========================================================================
    public UILabel Title;
    public UILabel Text;
    public UIButton RetryButton;
    public UIButton CloseButton;

    public Action RetryAction;
    public Action CloseAction;

    public Boolean ReleaseMode = false;

    public GameObject m_URLWrapper;
    public UILabel m_URLLabel;

    public QuizGUI m_QuizManager;

    //Funciones======================================================================
    public override void Hide(float time)
    {
        Hide_Impl(time);
        // Detaching after Hide_Impl keeps the buttons inert while the panel slides away, and
        // removing a handler that was never added does nothing for a C# delegate.
        UIEventListener.Get(RetryButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(CloseButton.gameObject).onClick -= OnClick;
    }

    public override void Show(float time)
    {
        Show_Impl(time);
        // Retry visibility is recalculated only on a fresh show, so a SetRetryButton call made
        // while the dialog is visible is kept.
        if (!_wasAlreadyVisible)
        {
            RetryButton.gameObject.SetActive(RetryAction != null);
        }

        if (!Debug.isDebugBuild)
        {
            m_URLWrapper.SetActive(false);
        }
        else
        {
            m_URLLabel.text = m_QuizManager.BackendUrl;
        }
    }

    public void SetRetryButton(Boolean retry)
    {
        RetryButton.gameObject.SetActive(retry);
    }

    protected override void OnShowFinished()
    {
        OnShowFinished_Impl();
        // Attaching only on a fresh show stops the handlers being added twice, which would run
        // each action twice per click.
        if (!_wasAlreadyVisible)
        {
            UIEventListener.Get(RetryButton.gameObject).onClick += OnClick;
            UIEventListener.Get(CloseButton.gameObject).onClick += OnClick;
        }
        var parameters = new Dictionary<string, string>();
        parameters.Add("userid", Analytics.Instance.LocalStorage.GetUserId());
        parameters.Add("num_partidas", Analytics.Instance.CurrentGames.ToString());
        parameters.Add("current_points", Analytics.Instance.CurrentPoints.ToString());
        parameters.Add("error", Text.text);

        Debug.LogError("ERROR DEL FLURRY: " + Text.text);

        Analytics.Instance.SendEvent("error_start", parameters, false);
    }

    protected virtual void OnClick(GameObject button)
    {
        // Disabled buttons are ignored. A null CloseAction is allowed, while Retry also needs
        // RetryAction to be set.
        if (CloseButton.gameObject == button && CloseButton.isEnabled)
        {
            CloseAction.ExecuteIfNotNull();
        }
        else if (RetryButton.gameObject == button && RetryButton.isEnabled && RetryAction != null)
        {
            RetryAction.Invoke();
        }
    }
}
