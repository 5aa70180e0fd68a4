/*
 * Password step of the login, for the address held in Email. Update watches the password input and
 * enables OK only while it is not empty. OK calls Login, which runs Backend.Login inside an
 * AutoFade fade with a clear colour and reports through OnLogin or OnLoginError. The
 * forgotten-password button requests a reset with input blocked and shows the outcome in the text
 * area, while Cancel raises OnLoginCancelled. Buttons are wired in OnShowFinished on a first
 * appearance and unwired in Hide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BRANOLIO.Extensions.UnityEngine;

public class UIManualLoginPanel : UISlidingPanel
{
    public delegate void OnLoginDelegate(string nickname, string avatarUrl, int teamId, bool hasFacebook, bool enableNotifications, bool guest);
    public delegate void OnLoginCancelledDelegate();
    public delegate void OnLoginErrorDelegate(string email, string password, JsonError error);
    
    public event OnLoginDelegate OnLogin;
    public event OnLoginCancelledDelegate OnLoginCancelled;
    public event OnLoginErrorDelegate OnLoginError;
    
    public QuizlyBackend Backend;
    
    public UILabel TextArea;
    public UIInput PasswordInput;
    public UIButton OkButton;
    public UIButton CancelButton;
    public UIButton ForgottenPasswordButton;
    
    public string ForgottenPasswordLocalizationKey;

    public QuizGUI m_QuizManager;
    
    public string Email;
   
    /// <summary>
    /// Last password value seen, so Update revalidates only when the input changes.
    /// </summary>
    protected string _password;

    /// <summary>
    /// Re-enables the forgotten-password button and clears the message. SetText with an empty
    /// string also hides the message's container.
    /// </summary>
    override public void Show ( float time ) {
        this.ForgottenPasswordButton.gameObject.SetActive(true);
        this.SetText(string.Empty);
        Show_Impl(time);
    }

    /// <summary>
    /// Saves the fade colour and sets it to clear for the login. The last callback given to Fade
    /// puts the saved colour back.
    /// </summary>
    public virtual void Login(string email, string password) {
        Debug.LogError("Login del password");
        Color previousColor = MonoBehaviourSingleton<AutoFade>.Instance.Color;
        MonoBehaviourSingleton<AutoFade>.Instance.Color = Color.clear;
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(Backend.Login(
           email, 
           password,
           (nickname, avatarUrl, teamId, hasFacebook, enableNotifications, guest) => {
                // The success event is sent only when OnLogin has a listener. It includes the
                // email, and the backend's user data is passed to the listener.
                if (this.OnLogin != null) {
                    Debug.LogError("OnLogin");
                    Dictionary<string, string> parameters = m_QuizManager.SetDefaultParameters();
                    parameters.Add("Email", email);
                    Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                    analytics.SendEvent("Pass_Next_Success", parameters, false);
                    this.OnLogin(nickname, avatarUrl, teamId, hasFacebook, enableNotifications, guest);
                }
           },
           (error) => {
                // The failure event is sent whether or not anyone listens. The listener then gets
                // the entered email and password along with the error.
                Debug.LogError("MalPassword");
                Dictionary<string, string> parameters = m_QuizManager.SetDefaultParameters();
                parameters.Add("Email", email);
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Pass_Next_Failed", parameters, false);
                if (this.OnLoginError != null) {
                    this.OnLoginError(email, password, error);
                }
           }),
           () => {
                MonoBehaviourSingleton<AutoFade>.Instance.Color = previousColor;
           }
        ));
    }
    
    /// <summary>
    /// Removes the handlers added in OnShowFinished, so a later show does not fire each click
    /// twice.
    /// </summary>
    public override void Hide(float time) {
        UIEventListener.Get(this.CancelButton.gameObject).onClick -= this.OnClick;
        UIEventListener.Get(this.OkButton.gameObject).onClick -= this.OnClick;
        UIEventListener.Get(this.ForgottenPasswordButton.gameObject).onClick -= this.OnClick;
        this.Hide_Impl(time);
    }   
    
    protected override void OnShowFinished() {
        Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
        // This event is sent on every completed show, while the button handlers are attached only
        // on a first appearance.
        analytics.SendEvent("password_introduction");
        if (!_wasAlreadyVisible) {
            UIEventListener.Get(this.CancelButton.gameObject).onClick += this.OnClick;
            UIEventListener.Get(this.OkButton.gameObject).onClick += this.OnClick;
            UIEventListener.Get(this.ForgottenPasswordButton.gameObject).onClick += this.OnClick;
        }
        OnShowFinished_Impl();
    }
    
    /// <summary>
    /// Each branch rechecks isEnabled, so a click on a disabled button does nothing.
    /// </summary>
    protected virtual void OnClick(GameObject button) {
        if (this.ForgottenPasswordButton.gameObject == button) {           
            if (this.ForgottenPasswordButton.isEnabled) {
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Pass_Remind", this.m_QuizManager.SetDefaultParameters(), false);
                // Input stays blocked until either reset callback runs. Success shows the
                // localized confirmation and failure shows the server's error text.
                MonoBehaviourSingleton<BlockInput>.Instance.enabled = true;
                CoroutineExtensions.BeginCoroutine(this.Backend.ResetPassword(
                    this.Email,
                    (email) => {
                        MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
                        this.SetText(Localization.Get(this.ForgottenPasswordLocalizationKey));
                    },
                    (email, error) => {
                        MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
                        Debug.LogError(error.Error);
                        this.SetText(error.Error);
                }));           
            }
        } else if (this.OkButton.gameObject == button) {
            if (this.OkButton.isEnabled) {
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Pass_Next_Clicked", m_QuizManager.SetDefaultParameters(), false);
                this.Login(this.Email, this.PasswordInput.value);
            }
        } else if (this.CancelButton.gameObject == button) {
            // Cancel does nothing, not even the analytics event, unless OnLoginCancelled has a
            // listener.
            if (this.OnLoginCancelled != null) {
                Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
                analytics.SendEvent("Pass_Cancel", this.m_QuizManager.SetDefaultParameters(), false);
                this.OnLoginCancelled();
            }
        }
    }
    
    /// <summary>
    /// A null or empty text both clears the label and hides its parent container, and any other
    /// text shows it.
    /// </summary>
    protected void SetText(string text) {
        this.TextArea.text = text;
        this.TextArea.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(text));
    }

    protected virtual void Validate() {
        // OK is usable only while the password field has text.
        this.OkButton.isEnabled = !string.IsNullOrEmpty(this.PasswordInput.value);
    }

    /// <summary>
    /// Every enable starts with an empty password and the placeholder label, so OK begins disabled.
    /// </summary>
    protected virtual void OnEnable() {
        this.PasswordInput.value = this._password = string.Empty;
        this.PasswordInput.label.text = this.PasswordInput.defaultText;
        this.Validate();
    }

    protected virtual void Update() {
        // Compares against the cached value so Validate runs only when the input text changes.
        if (!string.Equals(this.PasswordInput.value, this._password)) {
            this._password = this.PasswordInput.value;
            this.Validate();
        }
    }
}
