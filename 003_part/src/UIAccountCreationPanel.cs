using UnityEngine;
using BRANOLIO.Extensions.UnityEngine;

/// <summary>
/// Account screen: registers a new guest account, or links the e-mail typed here to the current
/// account.
/// </summary>
public class UIAccountCreationPanel : UISlidingPanel
{
	public delegate void OnLoginDelegate(string nickname, string avatarUrl, int teamId, bool hasFacebook, bool enableNotifications, bool guest);
	public delegate void OnAccountCreationCancelledDelegate();
	public delegate void OnAccountCreationErrorDelegate(string email, JsonError error);

	public event OnLoginDelegate OnLogin;
	public event OnAccountCreationCancelledDelegate OnAccountCreationCancelled;
	public event OnAccountCreationErrorDelegate OnAccountCreationError;

	public QuizlyBackend Backend;
	public QuizGUI QuizManager;

	public UIInput EmailInput;
	public UIButton OkButton;
	public UIButton CancelButton;

	/// <summary>
	/// A guest account is registered through the backend and reported by OnLogin or
	/// OnAccountCreationError. An e-mail is linked to the current account as the Facebook token of
	/// the login screen is; the quiz manager reports that result itself.
	/// </summary>
	public virtual void CreateAccount(string email, bool guest)
	{
		if (!guest)
		{
			QuizManager.AccountLink(string.Empty, email, string.Empty);
			return;
		}
		CoroutineExtensions.BeginCoroutine(Backend.CreateAccount(
			email,
			(nickname, avatarUrl, teamId, hasFacebook, enableNotifications, isGuest) =>
			{
				if (this.OnLogin != null)
				{
					this.OnLogin(nickname, avatarUrl, teamId, hasFacebook, enableNotifications, isGuest);
				}
			},
			(mail, error) =>
			{
				if (this.OnAccountCreationError != null)
				{
					this.OnAccountCreationError(mail, error);
				}
			}));
	}

	public override void Hide(float time)
	{
		UIEventListener.Get(this.OkButton.gameObject).onClick -= this.OnClick;
		UIEventListener.Get(this.CancelButton.gameObject).onClick -= this.OnClick;
		this.Hide_Impl(time);
	}

	protected override void OnShowFinished()
	{
		// Hooked only on a fresh show, pairing with the removal in Hide.
		if (!this._wasAlreadyVisible)
		{
			UIEventListener.Get(this.OkButton.gameObject).onClick += this.OnClick;
			UIEventListener.Get(this.CancelButton.gameObject).onClick += this.OnClick;
		}
		this.OnShowFinished_Impl();
	}

	protected virtual void OnClick(GameObject button)
	{
		if (button == this.OkButton.gameObject)
		{
			// An empty e-mail would be sent as a Facebook link, so it is not sent.
			if (!string.IsNullOrEmpty(this.EmailInput.value))
			{
				CreateAccount(this.EmailInput.value, false);
			}
		}
		else if (button == this.CancelButton.gameObject)
		{
			if (this.OnAccountCreationCancelled != null)
			{
				this.OnAccountCreationCancelled();
			}
		}
	}
}
