/*
 * Popup that links the player's account to Facebook. Enabling it sends an analytics event and
 * calls QuizManager.SetPreviousFB. The Facebook button fades the screen, subscribes to the
 * connection manager's success and error events and opens a session. On success the OAuth token
 * goes to Backend, whose result either raises OnLinkedToFacebook and returns to the previous
 * screen or raises OnError. Backend and QuizManager must be assigned before the panel is enabled.
 */
using System;
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class UIFBLogInPopUpPanel : UISlidingPanel
{
    public delegate void OnErrorDelegate(JsonError error);

    public delegate void OnLinkedToFacebookDelegate(String username, String email, String avatarUrl);

    public event OnErrorDelegate OnError;
    public event OnLinkedToFacebookDelegate OnLinkedToFacebook;

    public QuizlyBackend Backend { get; set; }
    public QuizGUI QuizManager { get; set; }

    private void OnEnable()
    {
        Analytics.Instance.SendEvent("PopUpFB_Start", QuizManager.SetDefaultParameters(), false);
        QuizManager.SetPreviousFB();
    }

    public void OnFacebookButton()
    {
        Analytics.Instance.SendEvent("PopUpFB_FBButton", QuizManager.SetDefaultParameters(), false);
        AutoFade.Instance.FadeOut().BeginCoroutine();

        var facebookConnectionManager = FacebookConnectionManager.Instance;
        // The handlers are added on each button press and removed by whichever connection callback
        // fires first, so each attempt handles exactly one outcome.
        facebookConnectionManager.OnConnectionSuccessful += OnFacebookConnected;
        facebookConnectionManager.OnConnectionError += OnFacebookError;
        facebookConnectionManager.OpenSession();
    }
    
    protected virtual void OnFacebookConnected(string oAuth)
    {
        /* Unsubscribe */
        var facebookConnectionManager = FacebookConnectionManager.Instance;
        facebookConnectionManager.OnConnectionSuccessful -= OnFacebookConnected;
        facebookConnectionManager.OnConnectionError -= OnFacebookError;

        // The request runs as a coroutine, and fbToken is not used in either callback.
        Backend.SetFacebookAccount(oAuth, (fbToken, username, email, avatarUrl) =>
        {
            if (OnLinkedToFacebook != null)
            {
                OnLinkedToFacebook(username, email, avatarUrl);
            }
            QuizManager.GoToPrevious();

        }, (fbToken, error) =>
        {
            Debug.LogError("OnError del OnFacebookConnected");
            if (OnError != null)
            {
                OnError(error);
            }
        }).BeginCoroutine();
    }

    protected virtual void OnFacebookError(JsonError error)
    {
        /* Unsubscribe */
        var facebookConnectionManager = FacebookConnectionManager.Instance;
        facebookConnectionManager.OnConnectionSuccessful -= OnFacebookConnected;
        facebookConnectionManager.OnConnectionError -= OnFacebookError;

        // OnError is raised for both connection failures and backend failures, so a single
        // subscriber covers both.
        if (OnError != null)
        {
            OnError(error);
        }
    }
}
