/*
 * Row view for one bonus: assigning BonusProgress fills the labels, the progress bar and the
 * completion wrappers, and FacebookBonusShare publishes a completed bonus through Facebook.
 * Sharing subscribes to the dialog callbacks. OnDialogError restores the button and the fade,
 * while OnDialogCompleted records the bonus as shared in the quiz manager, posts the share to the
 * backend and reloads the bonus list through ReloadBonus. Each callback unsubscribes both
 * handlers, so one share attempt handles one dialog result.
 */
using System.Collections.Generic;

using System;
using UnityEngine;

using BRANOLIO.Extensions.UnityEngine;

public class UIBonusProgress : MonoBehaviour
{
	///<summary>
	///Component use to select Fonts Differents to the Level Complete
	///</summary>
	public string m_LevelCompletedKey ;
	
	/// <summary>
	/// Formatting tag of the player. The first parameter will be the player's level
	/// </summary>
	public string LevelLocalizationKey = "{0}";

	public UILabel NameLabel;

	public UILabel DescriptionLabel;

	public UILabel LevelLabel;

	public UILabel PointsLabel;

	public UILabel ProgressLabel;

	public UISprite ProgressSprite;

	public UISprite ProgressSpriteBackground;
	
	public GameObject m_CompleteWrapper ;
	
	public GameObject m_IncompleteWrapper ;
	
	public QuizGUI m_QuizManager ;
	
	public UIButton m_FacebookShareButton ;

	protected BonusProgress _bonus;

	#region Properties

	public BonusProgress BonusProgress
	{
		get
		{
			return _bonus;
		}

		set
		{
			// Only a different object refreshes the view, so reassigning the same instance leaves
			// the widgets as they were, even if its data has changed.
			if (_bonus != value)
			{
				_bonus = value;
				
				Debug.LogError("El ID del bonus es: " + value.Id);
				
				if (NameLabel != null)
				{
					NameLabel.text = value.Name;
				}

				if (DescriptionLabel != null)
				{
					DescriptionLabel.text = value.Description;
				}

				if (LevelLabel != null) 
				{
					// A bonus counts as completed when Award has a value equal to 0; a null Award
					// falls through to the level text.
					if (value.Award == 0 && 
					   	value.Award != null) 
					{
						LevelLabel.text = Localization.Get(m_LevelCompletedKey);
					} else 
					{
						// The localized pattern receives the level as its first argument.
						LevelLabel.text = String.Format(Localization.Get(LevelLocalizationKey), value.Level);
					}
				}

				if (PointsLabel != null)
				{
					// A missing Award is shown as 0.
					PointsLabel.text = String.Format("{0}", value.Award.HasValue ? value.Award.Value : 0);
				}

				if (ProgressLabel != null)
				{
					ProgressLabel.text = String.Format("{0} / {1}", value.Done, value.Target);
					// The wrappers and the share button are updated only when ProgressLabel is
					// assigned. In that case m_CompleteWrapper, m_IncompleteWrapper,
					// m_FacebookShareButton and m_QuizManager are required.
					if (value.Award == 0 && 
					   	value.Award != null)
					{
						m_CompleteWrapper.SetActive(true);
						m_IncompleteWrapper.SetActive(false);
						
						// A shared bonus keeps its share button disabled; any other is enabled.
						m_FacebookShareButton.isEnabled = !m_QuizManager.m_SharedBonusId.Contains(value.Id);
					}
					else
					{
						m_CompleteWrapper.SetActive(false);
						m_IncompleteWrapper.SetActive(true);
					}
				}

				if (ProgressSprite != null && ProgressSpriteBackground != null)
				{
					// Progress scales the background width: a 300-wide background at 0.25 gives a
					// 75-wide bar.
					ProgressSprite.width = Mathf.RoundToInt(ProgressSpriteBackground.width * value.Progress);
				}
			}
		}
	}

	#endregion

	#region Events

	protected virtual void Awake()
	{
		this.BonusProgress = this.BonusProgress;
	}

	public void FacebookBonusShare ()
	{
		Debug.LogError("FacebookBonusShare");
		// Check with Facebook
		if (m_QuizManager.HasFacebook) 
		{
			// Disabling the button blocks repeated shares until OnDialogError re-enables it or a
			// reload rebuilds the row.
			m_FacebookShareButton.isEnabled = false;
			// Fade out
			AutoFade.Instance.FadeOut().BeginCoroutine();
			
			// Iniciar sesion
			FacebookConnectionManager.Instance.ReauthorizeWithPublishPermissions(
				new string[] { "publish_actions", "publish_stream" },
				FacebookConnectionManager.DefaultAudience.Friends);
			
			// Analytics Bonus_Compartir_Facebook
			// * val1: Bonus
			Dictionary<string, string> anallyticsParameters = new Dictionary<string, string>();
			anallyticsParameters.Add("UserId", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
			anallyticsParameters.Add("NumPartidas", MonoBehaviourSingleton<Analytics>.Instance.CurrentGames.ToString());
			anallyticsParameters.Add("CurrentPoints", MonoBehaviourSingleton<Analytics>.Instance.CurrentPoints.ToString());
			anallyticsParameters.Add("BonusId", _bonus.Name);
			MonoBehaviourSingleton<Analytics>.Instance.SendEvent("BonusProgess_ShareBonus", anallyticsParameters, false);

				// Share Quiz
			Dictionary<string, string> jsonObject = 
				new Dictionary<string, string>
			{
				{ "link", "http://trivia.example/" },
				{ "name", _bonus.Name },
				{ "picture", "https://cdn.example/img/medalla-completada.png" },
				{ "caption", "TriviaApp" },
				{ "description", Localization.Get("Facebook.BonusDescription") },
			};

			FacebookConnectionManager facebookConnection = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
			// Handlers are attached before the dialog opens so its result is not missed.
			facebookConnection.OnDialogCompleted += OnDialogCompleted;
			facebookConnection.OnDialogError += OnDialogError;
			
			facebookConnection.ShowDialog( "stream.publish", jsonObject );
		} 
		else 
		{
			// Without Facebook, the user is sent to the login pop-up instead.
			m_QuizManager.GoToPopUpFBLogin();
		}
	}
	
	protected virtual void OnDialogError( JsonError error )
	{
		Debug.LogError("OnDialogErrorShareFacebook");
		// Enable OnClick
		m_FacebookShareButton.isEnabled = true;
		
		// Fade in
		AutoFade.Instance.FadeIn().BeginCoroutine();
		
		FacebookConnectionManager facebookConnection = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
		facebookConnection.OnDialogCompleted -= OnDialogCompleted;
		facebookConnection.OnDialogError -= OnDialogError;
	}
	
	/// <summary>
	/// Fetches the bonuses from the backend, then refreshes the bonus progress panel and navigates
	/// to it.
	/// </summary>
	protected void ReloadBonus ()
	{
		m_QuizManager.GetBackend().GetBonusAndAchievements(
			(bonusAndAchievements) =>
			{
				m_QuizManager.BonusProgressPanel.SetBonus(bonusAndAchievements.Bonus);
				m_QuizManager.GoToBonusProgress();
			}
		,null).BeginCoroutine();
	}
	protected virtual void OnDialogCompleted( string url )
	{
		// Unsubscribing first keeps later dialogs from calling back into this row.
		FacebookConnectionManager facebookConnection = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
		facebookConnection.OnDialogCompleted -= OnDialogCompleted;
		facebookConnection.OnDialogError -= OnDialogError;
		
		bool urlOk = true;
		Debug.LogError("url "+ url);
		Debug.LogError("literal "+ urlOk);
		
		if( urlOk )
		{
			// If the post fails, the error panel offers a way back to the bonus screen or a retry,
			// which reruns this method with the same url.
			m_QuizManager.m_SharedBonusId.Add( _bonus.Id );
			m_QuizManager.GetBackend().SetPost(PostReason.ShareBonusInFacebook,
				                                          () =>
				{
					ReloadBonus();
				}
				,
				                                          (error) =>
				{
					m_QuizManager.LoadErrorPanel(error,
						                             () => 
						{
							m_QuizManager.GoToBonusProgress();
						},
						                             () =>
						{
							OnDialogCompleted(url);
						});
				}).BeginCoroutine();
		}
		else
		{	
			// Fade in
			AutoFade.Instance.FadeIn().BeginCoroutine();	
			m_FacebookShareButton.isEnabled = true;	
		}
	}
	#endregion
}
