/*
 * Drives the account-creation screen, where the user picks Facebook, email or staying a guest.
 * Show clears the two check flags, and on a first appearance it fades in, sends the start event
 * and rewinds the splash and logo tweens. OnShowFinished then attaches one OnClick handler to all
 * five buttons, and Hide detaches it. OnClick sends an analytics event for each button and lets
 * Facebook or email creation go ahead only when the age toggle is selected; otherwise it replays
 * the warning tween. The Facebook flows subscribe to FacebookConnectionManager before OpenSession
 * and unsubscribe in their callbacks. Results leave through this panel's events or QuizGUI.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;

public class UILoginPanel : UISlidingPanel
{
    public delegate void OnAccountCreationRequestedDelegate();
    public delegate void OnFacebookConnectionRequestedDelegate(string oAuth);
    public delegate void OnLoginErrorDelegate(JsonError error);
    
    /// <summary>
    /// Raised by RequestAccountCreation after the logo animation, which runs only when email
    /// creation passed the age check.
    /// </summary>
    public event OnAccountCreationRequestedDelegate OnAccountCreationRequested;
    /// <summary>
    /// Raised from OnFacebookLogin with the token the connection manager returned to
    /// ConnectWithFacebook.
    /// </summary>
    public event OnFacebookConnectionRequestedDelegate OnFacebookConnectionRequested;
    /// <summary>
    /// Raised by OnFacebookLoginError, the error callback shared by both Facebook flows.
    /// </summary>
    public event OnLoginErrorDelegate OnLoginError;

    public UIButton CreateAccountWithFacebookButton;
    public UIButton CreateAccountEmailButton;
    
    public UIButton m_RemainAsGuestButton;
    
    public QuizGUI QuizManager;

    public TweenColor SplashScreen;
    public TweenPosition Logo;

    /// <summary>
    /// Both flags are reset to false on every Show.
    /// </summary>
    public bool m_Checked1 = false;
    public bool m_Checked2 = false;

    public SlideButton m_AgeButton;
    public SlideButton m_AddsButton;

    public TweenColor m_Warning;

    public UIAtlas m_Atlas;

    protected float _transitionTime;

    /// <summary>
    /// URL opened by OnClickTerms.
    /// </summary>
    protected string m_Website;

    /// <summary>
    /// The check flags are cleared on every call, but the fade, the start event and the tween
    /// rewind happen only when the panel was not already visible.
    /// </summary>
    override public void Show (float time) {
        Show_Impl(time);

        m_Checked1 = false;
        m_Checked2 = false;

        if (!_wasAlreadyVisible) {
            AutoFade autoFade = MonoBehaviourSingleton<AutoFade>.Instance;
            CoroutineExtensions.BeginCoroutine(autoFade.FadeIn());

            Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
            analytics.SendEvent("Login_Start", QuizManager.SetDefaultParameters(), false);

            // Setting each tween's value to its from value snaps the splash and logo back to their
            // starting state, so they animate from the beginning again.
            SplashScreen.value = SplashScreen.from;
            Logo.value = Logo.from;

        }
    }

    public void OnClickTerms() {
        Application.OpenURL(m_Website);
    }

    /// <summary>
    /// Login path that reports through OnFacebookConnectionRequested, unlike the Facebook button in
    /// OnClick, which links the account through QuizGUI instead.
    /// </summary>
    public virtual void ConnectWithFacebook() {
        Debug.LogError("Connect del login");

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("Login", "Facebook");
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("openlogin_start", parameters, false);
        // Connect with Facebook.        
        FacebookConnectionManager facebookConnectionManager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
        // The handlers are attached before OpenSession, so a result raised during that call still
        // reaches them. Each handler removes both subscriptions, so they last for one attempt.
        facebookConnectionManager.OnConnectionSuccessful += OnFacebookLogin;
        facebookConnectionManager.OnConnectionError += OnFacebookLoginError;
        facebookConnectionManager.OpenSession();
    }

    /// <summary>
    /// Detaches both handlers first, ending the subscription that ConnectWithFacebook made. It then
    /// logs success and forwards the token to OnFacebookConnectionRequested when it has listeners.
    /// </summary>
    public virtual void OnFacebookLogin(string oAuth) {
        FacebookConnectionManager facebookConnectionManager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
        facebookConnectionManager.OnConnectionSuccessful -= OnFacebookLogin;
        facebookConnectionManager.OnConnectionError -= OnFacebookLoginError;

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("Login", "Facebook");
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("openLogin_success", parameters, false);

        if (OnFacebookConnectionRequested != null) {
            OnFacebookConnectionRequested(oAuth);
        }
    }

    /// <summary>
    /// Error callback for both Facebook paths. It removes the ConnectWithFacebook subscriptions,
    /// then passes the error to OnLoginError when that event has listeners.
    /// </summary>
    public virtual void OnFacebookLoginError(JsonError error) {
        FacebookConnectionManager facebookConnectionManager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
        facebookConnectionManager.OnConnectionSuccessful -= OnFacebookLogin;
        facebookConnectionManager.OnConnectionError -= OnFacebookLoginError;

        if (OnLoginError != null) {
            OnLoginError(error);
        }
    }

    /// <summary>
    /// Removes the OnClick handlers that OnShowFinished added, so a later show does not attach a
    /// second copy and fire each click twice.
    /// </summary>
    public override void Hide(float time) {
        UIEventListener.Get(this.CreateAccountEmailButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(this.m_RemainAsGuestButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(this.CreateAccountWithFacebookButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(this.m_AgeButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(this.m_AddsButton.gameObject).onClick -= OnClick;
        Hide_Impl(time);
    }

    /// <summary>
    /// Handlers are attached only on a first appearance, which keeps them matched with the removals
    /// in Hide. Both toggles are deselected, so the age toggle has to be ticked again each time.
    /// </summary>
    protected override void OnShowFinished() {
        if (!_wasAlreadyVisible) {
            UIEventListener.Get(this.CreateAccountEmailButton.gameObject).onClick += OnClick;
            UIEventListener.Get(this.m_AgeButton.gameObject).onClick += OnClick;
            UIEventListener.Get(this.m_AddsButton.gameObject).onClick += OnClick;
            UIEventListener.Get(this.m_RemainAsGuestButton.gameObject).onClick += OnClick;
            UIEventListener.Get(this.CreateAccountWithFacebookButton.gameObject).onClick += OnClick;
            
            //validate
            m_Warning.ResetToBeginning();
            this.m_AddsButton.Selected = false;
            this.m_AgeButton.Selected = false;
        }
        OnShowFinished_Impl();
    }

    /// <summary>
    /// Success callback for the Facebook button in OnClick. It detaches itself and the error
    /// handler, then links the token through QuizGUI.AccountLink with two empty strings.
    /// </summary>
    protected void OnFacebookConnected(string facebookToken) {
        Debug.LogError("Link con la cuenta de facebook");
        FacebookConnectionManager facebookConnectionManager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
        facebookConnectionManager.OnConnectionSuccessful -= OnFacebookConnected;
        facebookConnectionManager.OnConnectionError -= OnFacebookLoginError;

        AutoFade autoFade = MonoBehaviourSingleton<AutoFade>.Instance;
        Color previousColor = autoFade.Color;
        QuizManager.AccountLink(facebookToken, string.Empty, string.Empty);
    }
    
    /// <summary>
    /// One handler serves all five buttons, which are told apart by comparing GameObjects. Any
    /// object that matches none of the first four reaches the last branch, and of the subscribed
    /// buttons that is the guest button.
    /// </summary>
    protected virtual void OnClick(GameObject button) {
        if (button == this.CreateAccountWithFacebookButton.gameObject) {
            //Si no se ha seleccionado el checkbox mostrar mensaje de error
            if (!m_AgeButton.Selected) {
                Dictionary<string, string> parameters = QuizManager.SetDefaultParameters();
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Login_FB_Failed", parameters, false);
                m_Warning.ResetToBeginning();
                m_Warning.Play();
            } else {
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Login_FB", QuizManager.SetDefaultParameters(), false);
                // Connect with Facebook.
                FacebookConnectionManager facebookConnectionManager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
                facebookConnectionManager.OnConnectionSuccessful += OnFacebookConnected;
                facebookConnectionManager.OnConnectionError += OnFacebookLoginError;
                facebookConnectionManager.OpenSession();
            }
        } else if (button == this.m_AgeButton.gameObject) {
            Debug.LogError("AgeButton");
            string valor = string.Empty;
            // The event name gets a suffix from the toggle's current state: selected sends
            // Login_Politica_Yes, otherwise Login_Politica_No.
            if (m_AgeButton.Selected) {
                valor = "_Yes";
            } else {
                valor = "_No";
            }
            Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
            analytics.SendEvent("Login_Politica" + valor, QuizManager.SetDefaultParameters(), false);
        } else if (button == this.m_AddsButton.gameObject) {
            Debug.LogError("AddsButton");
            string valor = string.Empty;
            if (m_AddsButton.Selected) {
                valor = "_Yes";
            } else {
                valor = "_No";
            }
            Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
            analytics.SendEvent("Login_Politica" + valor, QuizManager.SetDefaultParameters(), false);
            QuizManager.SetAdds(m_AddsButton.Selected);
        } else if (button == this.CreateAccountEmailButton.gameObject) {
            //Si no se ha seleccionado el checkbox mostrar mensaje de error
            if (!m_AgeButton.Selected) {
                Dictionary<string, string> parameters = QuizManager.SetDefaultParameters();
                
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Login_Email_Failed", parameters, false);
                Debug.LogError("Warning Play");
                m_Warning.ResetToBeginning();
                m_Warning.Play();
            } else {
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Login_Email", QuizManager.SetDefaultParameters(), false);
                //Empieza autenticacion
                CoroutineExtensions.BeginCoroutine(RequestAccountCreation());
            }
        } else {
            // Guest choice: sends the stay-guest event and returns to the previous screen.
            Debug.LogError("GoToPrevious");
            Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
            analytics.SendEvent("Login_StayGuest", QuizManager.SetDefaultParameters(), false);
            QuizManager.GoToPrevious();
        }
    }

    /// <summary>
    /// Blocks input while the logo plays from its start with its delay forced to 0 and its duration
    /// to 0.5 s. After the zero-second wait it plays the logo audio if there is any. After another
    /// 0.5 s it unblocks input and raises OnAccountCreationRequested, so the event arrives about
    /// half a second after the click.
    /// </summary>
    protected virtual IEnumerator RequestAccountCreation() {
        MonoBehaviourSingleton<BlockInput>.Instance.enabled = true;
        this.Logo.delay = 0.0f;
        this.Logo.duration = 0.5f;
        this.Logo.ResetToBeginning();
        this.Logo.Play(true);
        yield return new WaitForSeconds(this.Logo.delay);
        if (this.Logo.audio != null) {
            this.Logo.audio.Play();
        }
        yield return new WaitForSeconds(this.Logo.duration);
        MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
        if (this.OnAccountCreationRequested != null) {
            this.OnAccountCreationRequested();
        }
    }
}
