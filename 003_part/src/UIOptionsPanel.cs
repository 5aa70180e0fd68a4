/*
 * Drives an account settings panel: when shown it lays out controls by account type, sends every
 * button click to one handler, and reports audio, notification, password and logout outcomes
 * through its events. OnShowFinished subscribes OnClick to each button only on a fresh show, and
 * Hide removes the same subscriptions, so the two lists must stay in step. UpdateInformation seeds
 * the fields and the saved flags that SavePassword, SaveNotificationSettings and Logout later
 * check. Backend calls run as coroutines whose success and error callbacks raise the panel's
 * events. Update checks the password fields every frame to enable or disable the save and logout
 * buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class UIOptionsPanel : UISlidingPanel
{
	public delegate void OnMusicMutedDelegate(bool muted);

	public delegate void OnSoundEffectsMutedDelegate(bool muted);

	public delegate void OnNotificationsEnabledDelegate(bool enabled);

	public delegate void OnLogoutRequestedDelegate();

	public delegate void OnPasswordChangedDelegate();

	public delegate void OnErrorDelegate(JsonError error);

	public SlideButton NotificationButton;

	public SlideButton MusicButton;

	public SlideButton SoundEffectsButton;

	public UITexture PlayerAvatar;

	public UIInput UsernameInput;

	public UIInput EmailInput;

	public GameObject PasswordRoot;

	public UILabel PasswordLabel;

	public UIInput PasswordInput;

	public UILabel RepeatPasswordLabel;

	public UIInput RepeatPasswordInput;

	public Collider FacebookButton;

	public Collider m_LinkButton;

	public UIButton LogoutButton;

	public UIButton SendButton;

	public UIButton SavePasswordButton;

	public UIButton ReportBugButton;

	public string ReportBugUrl;

	public TweenColor PasswordHighlight;

	public TweenColor RepeatPasswordHighlight;

	public GameObject m_TeamChangeButton;

	public QuizGUI m_QuizManager;

	public UISprite m_DynamicBackground;

	/// <summary>
	/// Background heights applied in OnShowFinished, one per layout: guest, email, and the
	/// HasFacebook case.
	/// </summary>
	public int m_DynamicSizeGuest;

	public int m_DynamicSizeMail;

	public int m_DynamicSizeFacebook;

	/// <summary>
	/// Notification state as last loaded by UpdateInformation; SaveNotificationSettings calls the
	/// backend only when the slide button differs from it.
	/// </summary>
	protected bool _originalNotificationsValue;

	/// <summary>
	/// Set by UpdateInformation and after a successful SavePassword; when true, Logout skips the
	/// set-a-password step.
	/// </summary>
	protected bool _hasPassword;

	/// <summary>
	/// Set only by UpdateInformation; when true, Logout raises OnLogoutRequested without asking for
	/// a password.
	/// </summary>
	protected bool _hasFacebook;

	public event OnMusicMutedDelegate OnMusicMuted;

	public event OnSoundEffectsMutedDelegate OnSoundEffectsMuted;

	public event OnNotificationsEnabledDelegate OnNotificationsEnabled;

	public event OnLogoutRequestedDelegate OnLogoutRequested;

	public event OnPasswordChangedDelegate OnPasswordChanged;

	public event OnErrorDelegate OnError;

	public QuizlyBackend Backend
	{
		get;
		set;
	}

	public bool HasPassword
	{
		get
		{
			return _hasPassword;
		}
	}

	/// <summary>
	/// Removes the OnClick subscriptions added in OnShowFinished before hiding, so a later fresh
	/// show does not attach the handler a second time and fire it twice per click.
	/// </summary>
	public override void Hide(float time)
	{
		UIEventListener.Get(SavePasswordButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(FacebookButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(m_LinkButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(LogoutButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(MusicButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(NotificationButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(SendButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(SoundEffectsButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(m_TeamChangeButton.gameObject).onClick -= OnClick;
		Hide_Impl(time);
	}

	/// <summary>
	/// Sends the start event on every show, but builds the layout and subscribes handlers only when
	/// the panel was not already visible.
	/// </summary>
	protected override void OnShowFinished()
	{
		MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Start", m_QuizManager.SetDefaultParameters());
		if (!_wasAlreadyVisible)
		{
			// Three layouts. Guests get the link button but no email, password, logout or team
			// change. HasFacebook accounts get logout and email but no password. Other accounts
			// get everything except the link button. The team change button is hidden in all
			// three.
			if (m_QuizManager.m_GuestUser)
			{
				FacebookButton.gameObject.SetActive(false);
				m_LinkButton.gameObject.SetActive(true);
				PasswordRoot.gameObject.SetActive(false);
				EmailInput.gameObject.SetActive(false);
				m_DynamicBackground.height = m_DynamicSizeGuest;
				m_TeamChangeButton.SetActive(false);
				LogoutButton.gameObject.SetActive(false);
			}
			else if (m_QuizManager.HasFacebook)
			{
				LogoutButton.gameObject.SetActive(true);
				FacebookButton.gameObject.SetActive(false);
				m_LinkButton.gameObject.SetActive(false);
				PasswordRoot.gameObject.SetActive(false);
				EmailInput.gameObject.SetActive(true);
				m_DynamicBackground.height = m_DynamicSizeFacebook;
				m_TeamChangeButton.SetActive(false);
			}
			else
			{
				LogoutButton.gameObject.SetActive(true);
				FacebookButton.gameObject.SetActive(true);
				m_LinkButton.gameObject.SetActive(false);
				PasswordRoot.gameObject.SetActive(true);
				EmailInput.gameObject.SetActive(true);
				m_DynamicBackground.height = m_DynamicSizeMail;
				m_TeamChangeButton.SetActive(false);
			}
			UIEventListener.Get(SavePasswordButton.gameObject).onClick += OnClick;
			UIEventListener.Get(FacebookButton.gameObject).onClick += OnClick;
			UIEventListener.Get(m_LinkButton.gameObject).onClick += OnClick;
			UIEventListener.Get(LogoutButton.gameObject).onClick += OnClick;
			UIEventListener.Get(MusicButton.gameObject).onClick += OnClick;
			UIEventListener.Get(NotificationButton.gameObject).onClick += OnClick;
			UIEventListener.Get(SendButton.gameObject).onClick += OnClick;
			UIEventListener.Get(SoundEffectsButton.gameObject).onClick += OnClick;
			UIEventListener.Get(m_TeamChangeButton.gameObject).onClick += OnClick;
		}
		// The collider is switched on after every show, including repeat shows that skip the
		// layout step.
		FacebookButton.enabled = true;
		OnShowFinished_Impl();
	}

	public void OpenLinkMusic()
	{
		Application.OpenURL("http://www.youtube.com/user/ExampleMusicChannel");
	}

	/// <summary>
	/// Seeds the panel from account data and clears both password fields. The email field is shown
	/// only when the string contains '@', so an empty email hides it; a null email throws on
	/// Contains. This also overrides the email visibility set by the layout when it runs later. The
	/// avatar load starts here and finishes asynchronously.
	/// </summary>
	public virtual void UpdateInformation(string username, string email, string avatar, bool hasPassword, bool hasFacebook, bool notificationsEnabled)
	{
		UsernameInput.value = username;
		EmailInput.gameObject.SetActive(email.Contains("@"));
		EmailInput.value = email;
		UpdateAvatar(avatar).BeginCoroutine();
		NotificationButton.Selected = notificationsEnabled;
		_originalNotificationsValue = notificationsEnabled;
		_hasPassword = hasPassword;
		_hasFacebook = hasFacebook;
		PasswordInput.value = string.Empty;
		RepeatPasswordInput.value = string.Empty;
	}

	/// <summary>
	/// Single dispatcher for the panel buttons. Branches are tested in order and the first match
	/// wins, each comparing the clicked object with a button's GameObject. All branches except save
	/// password log an analytics event.
	/// </summary>
	protected virtual void OnClick(GameObject button)
	{
		// Unity's overloaded != treats destroyed objects as null, so a destroyed button also
		// returns here.
		if (!(button != null))
		{
			return;
		}
		if (SendButton != null && button.Equals(SendButton.gameObject))
		{
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Back", m_QuizManager.SetDefaultParameters());
			// Leaving the panel is what commits the notification toggle; music and effect toggles
			// are reported as soon as they are clicked.
			SaveNotificationSettings().BeginCoroutine();
		}
		else if (m_LinkButton != null && button.Equals(m_LinkButton.gameObject))
		{
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_AccountLink", m_QuizManager.SetDefaultParameters());
			m_QuizManager.GoToAccountLink(null);
		}
		else if (FacebookButton != null && button.Equals(FacebookButton.gameObject))
		{
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_FBLink", m_QuizManager.SetDefaultParameters());
			m_QuizManager.GoToPopUpFBLogin();
		}
		else if (LogoutButton != null && button.Equals(LogoutButton.gameObject))
		{
			// The event name is chosen in a different order from the layout in OnShowFinished:
			// HasFacebook is checked before the guest flag, so a guest with HasFacebook true is
			// logged as the first kind.
			if (m_QuizManager.HasFacebook)
			{
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Logout_FB", m_QuizManager.SetDefaultParameters());
			}
			else if (!m_QuizManager.m_GuestUser)
			{
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Logout_Email", m_QuizManager.SetDefaultParameters());
			}
			else
			{
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Logout_Guest", m_QuizManager.SetDefaultParameters());
			}
			Logout();
		}
		else if (MusicButton != null && button.Equals(MusicButton.gameObject))
		{
			Dictionary<string, string> parameters = m_QuizManager.SetDefaultParameters();
			parameters.Add("Settings_MusicState", MusicButton.Selected.ToString());
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Music", parameters);
			// Selected means the sound is on, so the event receives the negation as the muted
			// flag; for example, Selected true sends muted false.
			if (this.OnMusicMuted != null)
			{
				this.OnMusicMuted(!MusicButton.Selected);
			}
		}
		else if (SoundEffectsButton != null && button.Equals(SoundEffectsButton.gameObject))
		{
			Dictionary<string, string> parameters = m_QuizManager.SetDefaultParameters();
			parameters.Add("Settings_EffectsState", SoundEffectsButton.Selected.ToString());
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Effects", parameters);
			if (this.OnSoundEffectsMuted != null)
			{
				this.OnSoundEffectsMuted(!SoundEffectsButton.Selected);
			}
		}
		else if (SavePasswordButton != null && button.Equals(SavePasswordButton.gameObject))
		{
			SavePassword().BeginCoroutine();
		}
		else if ((ReportBugButton == null || !button.Equals(ReportBugButton.gameObject) || string.IsNullOrEmpty(ReportBugUrl)) && button.Equals(m_TeamChangeButton.gameObject))
		{
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_ChangeTeam", m_QuizManager.SetDefaultParameters());
			m_QuizManager.GoToTeamSelection(-1);
		}
		else if (button.Equals(NotificationButton.gameObject))
		{
			Dictionary<string, string> parameters = m_QuizManager.SetDefaultParameters();
			parameters.Add("Settings_PushState", NotificationButton.Selected.ToString());
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_Push", parameters);
		}
	}

	/// <summary>
	/// Validates before any backend call. An empty password, or one that differs from the repeat,
	/// raises OnError with the matching status and logs a failure event. On backend success the
	/// fields are cleared and _hasPassword becomes true, which lets a later Logout go straight
	/// through.
	/// </summary>
	protected virtual IEnumerator SavePassword()
	{
		string password = PasswordInput.value;
		string repeatPassword = RepeatPasswordInput.value;
		if (string.IsNullOrEmpty(password))
		{
			OnError(new JsonError(JsonStatus.InvalidPassword, JsonStatus.InvalidPassword.ToString()));
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_SavePass_NotOK", m_QuizManager.SetDefaultParameters());
		}
		else if (!string.Equals(password, repeatPassword))
		{
			OnError(new JsonError(JsonStatus.PasswordsNotMatch, JsonStatus.PasswordsNotMatch.ToString()));
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_SavePass_NotOK", m_QuizManager.SetDefaultParameters());
		}
		else
		{
			yield return Backend.ChangePassword(password, delegate
			{
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Settings_SavePass_OK", m_QuizManager.SetDefaultParameters());
				_hasPassword = true;
				PasswordInput.value = string.Empty;
				RepeatPasswordInput.value = string.Empty;
				if (this.OnPasswordChanged != null)
				{
					this.OnPasswordChanged();
				}
			}, delegate(JsonError error)
			{
				if (this.OnError != null)
				{
					this.OnError(error);
				}
			}).BeginCoroutine();
		}
	}

	/// <summary>
	/// Calls the backend only when the toggle differs from the value UpdateInformation loaded;
	/// otherwise it raises OnNotificationsEnabled at once with the unchanged value. If the save
	/// fails, only OnError is raised, not OnNotificationsEnabled.
	/// </summary>
	protected virtual IEnumerator SaveNotificationSettings()
	{
		if (NotificationButton.Selected != _originalNotificationsValue)
		{
			yield return Backend.ChangeNotifications(NotificationButton.Selected, delegate
			{
				OnNotificationsEnabled(NotificationButton.Selected);
			}, delegate(JsonError error)
			{
				if (this.OnError != null)
				{
					this.OnError(error);
				}
			}).BeginCoroutine();
		}
		else
		{
			OnNotificationsEnabled(NotificationButton.Selected);
		}
	}

	/// <summary>
	/// Does nothing unless OnLogoutRequested has a subscriber. Guests, and accounts with a password
	/// or the _hasFacebook flag, log out at once. Any other account must first set a password. An
	/// empty or mismatched entry flashes both highlights and stops. A valid entry is sent to
	/// ChangePassword, and logout is raised only after that succeeds.
	/// </summary>
	public virtual void Logout()
	{
		if (this.OnLogoutRequested != null)
		{
			string password = PasswordInput.value;
			string repeatPassword = RepeatPasswordInput.value;
			if (_hasPassword || _hasFacebook || m_QuizManager.m_GuestUser)
			{
				this.OnLogoutRequested();
			}
			else if (string.IsNullOrEmpty(password) || !string.Equals(password, repeatPassword))
			{
				// ResetToBeginning before Play restarts the flash even if an earlier one is still
				// running.
				PasswordHighlight.ResetToBeginning();
				PasswordHighlight.Play(true);
				RepeatPasswordHighlight.ResetToBeginning();
				RepeatPasswordHighlight.Play(true);
			}
			else
			{
				Backend.ChangePassword(password, delegate
				{
					this.OnLogoutRequested();
				}, delegate(JsonError error)
				{
					if (this.OnError != null)
					{
						this.OnError(error);
					}
				}).BeginCoroutine();
			}
		}
	}

	/// <summary>
	/// Shows the default avatar at once, then swaps in the downloaded texture only if the request
	/// reports no error; on failure the default stays and the error is logged. An empty url keeps
	/// the default without a request, and a missing PlayerAvatar skips everything.
	/// </summary>
	protected virtual IEnumerator UpdateAvatar(string url)
	{
		if (PlayerAvatar != null)
		{
			if (!string.IsNullOrEmpty(url))
			{
				PlayerAvatar.mainTexture = MonoBehaviourSingleton<DefaultTextures>.Instance.DefaultAvatar;
				WWW w = new WWW(url);
				yield return w;
				if (string.IsNullOrEmpty(w.error))
				{
					PlayerAvatar.mainTexture = w.textureNonReadable;
				}
				else
				{
					Debug.LogError(w.error);
				}
				w.Dispose();
			}
			else
			{
				PlayerAvatar.mainTexture = MonoBehaviourSingleton<DefaultTextures>.Instance.DefaultAvatar;
			}
		}
	}

	/// <summary>
	/// Runs every frame. Placeholder labels show only while their field is empty. Save is clickable
	/// only for a non-empty matching pair, and logout only while both fields match. Two empty
	/// fields count as matching, so logout stays enabled until the user types two different values.
	/// </summary>
	protected virtual void Update()
	{
		PasswordLabel.gameObject.SetActive(string.IsNullOrEmpty(PasswordInput.value));
		RepeatPasswordLabel.gameObject.SetActive(string.IsNullOrEmpty(RepeatPasswordInput.value));
		bool passwordEmpty = string.IsNullOrEmpty(PasswordInput.value);
		bool passwordsMatch = string.Equals(PasswordInput.value, RepeatPasswordInput.value);
		SavePasswordButton.collider.enabled = !passwordEmpty && passwordsMatch;
		SavePasswordButton.UpdateColor(SavePasswordButton.collider.enabled, true);
		LogoutButton.collider.enabled = passwordsMatch;
		LogoutButton.UpdateColor(LogoutButton.collider.enabled, true);
	}
}
