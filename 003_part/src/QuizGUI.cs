/*
 * Runs the front end of a quiz app: it holds every UI panel, builds the backend client, binds
 * panel events to its own handlers in Awake, and moves the user between screens. Almost every
 * screen change goes through ShowPanel, a coroutine that hides the other panels, waits for the
 * current panel to finish hiding, records it in _previousPanel and the back list, and then shows
 * the target and waits for it to appear before running a callback. Backend calls are coroutines:
 * their success callbacks show a panel, and their error callbacks call LoadErrorPanel with a close
 * action and, for page-not-found or gateway-timeout errors, a retry action. Login is started from
 * Update once _automaticLoginRequested is set, runs through OnLogin to the splash screen, and ends
 * at team selection or the menu. The coin balance lives in m_NumberOfCoins and is animated on a
 * label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Prime31;using System;
using DGP.Extensions.UnityEngine;

public class QuizGUI : MonoBehaviour
{

    /// <summary>
    /// Base URL handed to QuizlyBackend by SetBackend. In debug builds Awake may replace it with
    /// the last stored URL, and SetURL may replace it with the debug input field.
    /// </summary>
    public string BackendUrl;
    /// <summary>
    /// Passed to the BackendRPC built in SetBackend.
    /// </summary>
    public string BackendPublicKey;
    /// <summary>
    /// Passed to QuizlyBackend as its system version argument.
    /// </summary>
    public string m_SystemVersion;

    /// <summary>
    /// Its m_DAO resolves team ids to TeamDBO objects in OnLogin and OnTeamUpdated. Its
    /// m_DefaulTeam supplies the team that OnSplashScreenHidden assigns to guests.
    /// </summary>
    public SkinManager m_SkinManager;
    public UISlidingPanel AboutPanel;	
	public UIAccountCreationPanel AccountCreationPanel;
	public UIBonusProgressPanel BonusProgressPanel;
    public UIDialogPanel DialogPanel;
    public UISlidingPanel HelpPanel;	
	public MessageManager MessagesPanel;	
	public UILoginPanel LoginPanel;	
	public UIMainMenuPanel MenuPanel;	
	public UIManualLoginPanel ManualLoginPanel;	
	public UIOptionsPanel OptionsPanel;	
	public UISplashScreenPanel SplashScreenPanel;	
	public UITeamSelectionPanel TeamSelectionPanel;	
	public UIQuizLoadingPanel QuizLoadingPanel;	
	public UIQuizPanel QuizPanel;	
	public UIGeneralRankingPanel RankingsPanel;
	public UIScorePanel ScorePanel;
	public UIFBLogInPopUpPanel PopUpFBLogIn;
	public UIScorePredictionPanel ScorePredictionPanel;
    public UIGetMoreGamesPanel GetMoreGamesPanel;
    public UIGetCoinsPanel GetCoinsPanel;
    public UIGetProductsPanel GetProductsPanel;
    public UIGetMoreGamesBar GetMoreGamesBar;
    public UIScorePredictionResultPanel ScorePredictionResultPanel;
    public UITrophiesRoomPanel TrophiesRoomPanel;     
    public UITrophiesRoomDetailPanel TrophiesRoomPanelPopUp;    
    public UISideBarPanel m_SideBar;    
    public UITitleBar TitleBar;	
	public UITexture BackgroundTexture;	
	public TweenPosition Logo;	
	public BackgroundInformation DayBackground;	
	public BackgroundInformation AfternoonBackground;	
	public BackgroundInformation NightBackground;	
	public MuteAudioSource Jukebox;
	public UISprite[] FlagPrimaryColor;	
	public UISprite[] FlagSecondaryColor;	

	/// <summary>
	/// Transition time passed to most ShowPanel calls. The splash screen and HideAllPanels pass 0
	/// instead.
	/// </summary>
	public float PanelTransitionTime = .5f;
	/// <summary>
	/// Copied into AutoFade.Time in Awake.
	/// </summary>
	public float FadeTime = .5f;

	public Color FadeColor = Color.black;
	/// <summary>
	/// Fallback flag colours that UpdateFlagColors uses while Team is null.
	/// </summary>
	public Color DefaultPrimaryColor = new Color32(0x09, 0x49, 0x93, 0xff);	
	public Color DefaultSecondaryColor = new Color32(0xff, 0x00, 0x30, 0xff);	
    /// <summary>
    /// Set by OnLogin, AccountLink, OnFacebookConnectionSuccessful and OnLinkedToFacebook. It
    /// decides whether AskFriends and GoToMessages proceed and whether LoadMenu queries pending app
    /// requests.
    /// </summary>
    public bool HasFacebook = false;   	
    /// <summary>
    /// One-shot flag. GoToQuizError sets it on NoAvailableGames, and the next ShowPanel that runs
    /// with a current panel opens the games popup and clears the flag.
    /// </summary>
    public bool m_ShouldLoadGamesPopUpOnMenu = false;   	

    public string m_UserEmail = string.Empty;


    /// <summary>
    /// Created in Awake before SetBackend runs, because SetBackend and QuizlyBackend both use it.
    /// </summary>
    protected LocalStorage _localStorage;
	protected QuizlyBackend _backend;
	/// <summary>
	/// Queue of trophy popups. LoadMenu fills it, and NextPopup removes and shows entries from the
	/// front, one at a time.
	/// </summary>
	protected List<Achievement> _popupAchievements = new List<Achievement>();
	/// <summary>
	/// The panel shown before the current one, rewritten by every ShowPanel. When no close action
	/// is given, the error dialog returns here.
	/// </summary>
	public UISlidingPanel _previousPanel = null;
	/// <summary>
	/// The screen ShowPanel treats as visible. It stays null until the first ShowPanel, and
	/// ShowPanel(null) sets it back to null.
	/// </summary>
	public UISlidingPanel _currentPanel = null;
    /// <summary>
    /// Return target for the login and Facebook flows. GoToAccountLink and SetPreviousFB set it,
    /// GoToPrevious and several error handlers read it, and LogOut clears it.
    /// </summary>
    public UISlidingPanel _previousFB = null;
	/// <summary>
	/// Mirrors the music setting stored in _localStorage. LoadMenu and GoToAccountLink skip the
	/// jukebox fade-in while it is true.
	/// </summary>
	protected bool _muteMusic;
	protected bool _muteSoundEffects;
	/// <summary>
	/// Push token, captured on Android, iPhone and WP8 in OnLogin and cleared by LogOut.
	/// </summary>
	protected string _deviceId;
	/// <summary>
	/// Polled by Update. When it is true, and either SetURL has been pressed or this is not a debug
	/// build, Update clears it and calls LoginAutomatically once.
	/// </summary>
	protected bool _automaticLoginRequested;
	/// <summary>
	/// Last Facebook token sent to the backend. OnFacebookConnectionSuccessful ignores a repeat of
	/// the same token, and the error path resets it to null so the same token can be sent again.
	/// </summary>
	protected string _fbToken;
	/// <summary>
	/// Filled from MatchInformation.BetUrl whenever match information is loaded, and opened by both
	/// bet provider buttons.
	/// </summary>
	protected string _betProviderUrl;


    public GameObject Push_Woosh_Manager;
    public UISlidingPanel Credits_Panel;
    public UISlidingPanel Prizes_Panel;

    public GameObject m_DebugURLWrapper = null;
    public UIInput m_DebugURLInput = null;

    /// <summary>
    /// Navigation flags reset by LoadMenu and Awake. Of these, only m_ReloadedGetMoreGames is
    /// changed elsewhere, by GetMoreGames and ReloadGetMoreGames.
    /// </summary>
    public bool m_CanRealoadGetMoreGames = false;
    public bool m_ReloadedGetMoreGames = false;
    public bool m_CanReloadMainPanel = false;
    /// <summary>
    /// Set by SetURL. In debug builds Update holds back the automatic login until this flag is
    /// true, then resets it.
    /// </summary>
    public bool m_SetURL = false;
    /// <summary>
    /// True only for a guest account without Facebook. Guests are sent to the account link screen
    /// instead of the Facebook popup and the score prediction.
    /// </summary>
    public bool m_GuestUser = false;
    public AutomaticAtlasSelection m_AtlasSelection;
    public TeamDBO Team { get; set;}
    public List<TeamDBO> m_Teams;
    public TeamDBO TEAM;

    public AudioClip TrophyAchievedSound;

    public string ErrorTitleDefaultLocalizationKey;
    public string ErrorDescriptionDefaultLocalizationKey;
    public string ConnectionLostDefaultLocalizationKey;

    public UIButton m_URLButton;
    public PurchaseManager m_PurchaseManager;

    public UILabel m_DebugCoinsLabel;
    public UILabel m_CoinsLabel;
    public TweenNumericLabel m_TweenCoinLabel;
    /// <summary>
    /// Local coin balance. SetCoins overwrites it from the backend, AddCoins and RemoveCoins change
    /// it and animate the label, and CheckCoins tests it.
    /// </summary>
    public int m_NumberOfCoins;

    /// <summary>
    /// Makes sure ClosePopup logs the UniRate event at most once between two GoToMenu calls.
    /// </summary>
    protected bool m_TrophiesFirstRate = false;

    /// <summary>
    /// Set when NextPopup actually shows a trophy, so ClosePopup only logs the rate event after at
    /// least one popup. GoToMenu resets it.
    /// </summary>
    protected bool m_PopUpExisted = false;

    public GameObject m_JalmetraLogo;

    public GameObject m_NoCoinsPopUp;
    public GameObject m_GamesPopup;

    public GameObject m_PrizesPopup;
    public GameObject m_AutoFadeRoot;

    public ComScore4Unity.Info ComScore;
    public FlurryManager.ApiKeys Flurry;

    /// <summary>
    /// Cleared on every GoToMenu.
    /// </summary>
    public List<int> m_SharedBonusId;

    public QuizlyBackend GetBackend()
    {
        return _backend;
    }

    /// <summary>
    /// Builds a new backend client for URL and gives it to every panel that holds one. Awake calls
    /// it after _localStorage exists, and SetURL calls it again in debug builds. The stored URL
    /// settings are deleted and URL is saved as the last URL before the client is created.
    /// </summary>
    public void SetBackend(string URL)
    {
        Debug.LogError("SetBackend: this._deviceId "+this._deviceId);
        this.BackendUrl = URL;
        _localStorage.DeleteURLSettings();
        _localStorage.SetLastURL(URL);      

        // Each panel below keeps its own Backend reference, so a panel left out of this list would
        // keep the client it was given earlier.
        _backend = new QuizlyBackend(URL, _localStorage, new BackendRPC(BackendPublicKey), this.m_SystemVersion ,string.Empty);
        AccountCreationPanel.Backend = _backend;
        PopUpFBLogIn.Backend = _backend;
        SplashScreenPanel.Backend = _backend;
        ManualLoginPanel.Backend = _backend;
        TeamSelectionPanel.Backend = _backend;
        QuizLoadingPanel.Backend = _backend;
        RankingsPanel.Backend = _backend;
        ScorePanel.Backend = _backend;
        ScorePredictionPanel.Backend = _backend;
        MessagesPanel.Backend = _backend;
        GetMoreGamesPanel.Backend = _backend;
        GetMoreGamesBar.Backend = _backend;
        OptionsPanel.Backend = _backend;
        TrophiesRoomPanelPopUp.Backend = _backend;
        ScorePredictionResultPanel.Backend = _backend;
        // Hands the push manager's current token to the new client.
        SetBackendDeviceId(Push_Woosh_Manager.GetComponent<PushNotificationsAndroid>().getPushToken());
    }

    public Vector3 GetFlyToTransform()
    {
        // World position of the currency icon on GetMoreGamesBar.
        return GetMoreGamesBar.m_CurrencyIcon.transform.position;
    }

    /// <summary>
    /// Stops the numeric tween, then writes the count straight to the label with group separators.
    /// For example, 12345 is shown as 12,345 under an English number format, because "n0" depends
    /// on the culture.
    /// </summary>
    public void SetCoins( int coins )
    {

        m_TweenCoinLabel.enabled = false;
        m_NumberOfCoins = coins;
        m_CoinsLabel.text = string.Format("{0:n0}", m_NumberOfCoins);
    }

    /// <summary>
    /// Animates the label from the old balance to the new one. For example, a balance of 100 plus
    /// 50 tweens from 100 to 150. There is no bound check, so a negative amount lowers the balance.
    /// </summary>
    public void AddCoins( int coinsToAdd )
    {
        m_TweenCoinLabel.From = m_NumberOfCoins;
        m_TweenCoinLabel.ResetToBeginning();
        m_NumberOfCoins += coinsToAdd;
        m_TweenCoinLabel.To = m_NumberOfCoins;
        m_TweenCoinLabel.PlayForward();
    }

    /// <summary>
    /// Only tests the balance and changes nothing. With 30 coins, a cost of 30 returns true and a
    /// cost of 31 returns false after logging.
    /// </summary>
    public bool CheckCoins( int coinsToRemove )
    {
        if (m_NumberOfCoins - coinsToRemove < 0)
        {
            Debug.LogError("Error: RemoveCoins would remove more coins than actual ammount");
            return false;
        }

        return true;
    }

    /// <summary>
    /// When CheckCoins fails, it returns after the log and leaves the balance and the label
    /// unchanged. Otherwise it animates downward, like AddCoins.
    /// </summary>
    public void RemoveCoins(int coinsToRemove)
    {

        if (!CheckCoins(coinsToRemove)) return;

        m_TweenCoinLabel.From = m_NumberOfCoins;
        m_TweenCoinLabel.ResetToBeginning();
        m_NumberOfCoins -= coinsToRemove;
        m_TweenCoinLabel.To = m_NumberOfCoins;
        m_TweenCoinLabel.PlayForward();
    }

    public void SetBackendDeviceId(string deviceId){
        _backend.SetDeviceId(deviceId);
    }

    public void SetAdds(bool Enabled)
    {
        _localStorage.SetAddsSettings(Enabled);
    }

    /// <summary>
    /// Fades the screen while ShowPanel swaps to the About panel.
    /// </summary>
    public void GoToAbout(){
    	CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( ShowPanel(AboutPanel, PanelTransitionTime, null) ) );
    }

    /// <summary>
    /// Copies _previousPanel into _previousFB unless it is the error dialog, so a return from the
    /// login flow does not land on an old dialog.
    /// </summary>
    public void SetPreviousFB()
    {
        if (_previousPanel != DialogPanel)
        {
            _previousFB = _previousPanel;
        }
    }

    /// <summary>
    /// Back stack of screens. ShowPanel pushes the outgoing panel through AddPreviousList,
    /// GoToPreviousList pops from the end, and GoToMenu clears it.
    /// </summary>
    public List<UISlidingPanel> m_PreviousPanelList;


    /// <summary>
    /// Ignores a push that repeats the last entry. QuizLoadingPanel is stored as MenuPanel, so
    /// going back never re-enters quiz loading. For example, with the list [Menu], pushing Menu
    /// leaves it unchanged.
    /// </summary>
    public void AddPreviousList( UISlidingPanel panel)
    {      
            if (m_PreviousPanelList.Count > 0 && panel == m_PreviousPanelList[m_PreviousPanelList.Count - 1])
            {              
                return;
            }
            if (panel == QuizLoadingPanel)
            {
                m_PreviousPanelList.Add(MenuPanel);
                return;
            }

            
            m_PreviousPanelList.Add( panel );
        
    }

    public void GoToPreviousListIndex1()
    {
        GoToPreviousList(1);
    }

    /// <summary>
    /// Cuts the list down to length index. i never advances, because RemoveAt shifts the next entry
    /// into slot i. For example, with four entries and index 2, two are removed. An index at or
    /// past Count removes nothing.
    /// </summary>
    public void RemoveFromIndex(int index)
    {
        Debug.Log("Remove from index " + index);
        for (int i = index; i < m_PreviousPanelList.Count; )
        {
            Debug.Log("Remuevo el: " + m_PreviousPanelList[i]+ " con indice i: "+i);

            m_PreviousPanelList.RemoveAt(i);
        }
    }

    /// <summary>
    /// index counts back from the end, so 1 is the last entry, and it is valid when 0 &lt; index
    /// &lt;= Count. A Menu target truncates the list there and goes through GoToMenu. Any other
    /// target is shown, and then the list is truncated in the callback. ShowPanel has already
    /// pushed the outgoing panel by then, so the callback reads the larger Count. Trace: list
    /// [Menu, Coins], current Products, index 1. The target is Coins, the push gives [Menu, Coins,
    /// Products], and RemoveFromIndex(3-1-1=1) leaves [Menu].
    /// </summary>
    public void GoToPreviousList( int index )
    {
        Debug.Log("GoToPreviousList index " + index);
        Debug.Log("this.m_PreviousPanelList.Count " + m_PreviousPanelList.Count);

        if ( (m_PreviousPanelList.Count - index) >= 0 && index > 0)
        {
            if (m_PreviousPanelList[m_PreviousPanelList.Count - index] == MenuPanel)
            {
                RemoveFromIndex(m_PreviousPanelList.Count - index);
                GoToMenu();               
                return;
            }
                           
                Debug.Log("GoTo " + m_PreviousPanelList[m_PreviousPanelList.Count - index]);
            
                CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( ShowPanel(m_PreviousPanelList[m_PreviousPanelList.Count - index],
                    PanelTransitionTime, () => 
                {
                    RemoveFromIndex(m_PreviousPanelList.Count - index - 1);
                    
                })));
            
        }
        else
            Debug.LogError("Error del go to previous list");
    }


    /// <summary>
    /// Returns to _previousFB after the login or Facebook popup. Menu and options go through their
    /// own loaders, so their data is fetched again. Any other panel is shown directly, and a null
    /// _previousFB reaches ShowPanel(null), which only hides the current panel.
    /// </summary>
    public void     GoToPrevious()
    {
        HideLogoAndSplash();
        // Coming back to the score screen or quiz loading fades the music out, matching the
        // silence those screens started with.
        if(_previousFB == ScorePanel || _previousFB == QuizLoadingPanel)
        {
        	CoroutineExtensions.BeginCoroutine( Jukebox.FadeOut( 1.0f ) );
        }//esto es por si pones la musica o no en el final quiz o te revive con el quiz
        if (_previousFB == MenuPanel)
        {
            GoToMenu();
        }
        else if (_previousFB == OptionsPanel)
        {
                GoToOptions();
        }
        else{
       
        Debug.LogError("No entre al go to options: El previous es "+_previousFB);
        		CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( ShowPanel(_previousFB, PanelTransitionTime, null) ) );
        }

    }
        
    /// <summary>
    /// Builds a new dictionary on every call, so callers can add keys without touching other
    /// events.
    /// </summary>
    public Dictionary<string, string> SetDefaultParameters()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("UserID", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
        parameters.Add("UserName", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUsername());
        parameters.Add("NumGames", MonoBehaviourSingleton<Analytics>.Instance.CurrentGames.ToString());
        parameters.Add("CurrentPoints", MonoBehaviourSingleton<Analytics>.Instance.CurrentPoints.ToString());
        parameters.Add("Language", Application.systemLanguage.ToString());
        return parameters;

    }

    public void GoToAccountLinkEditor()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("MainMenu_Login", SetDefaultParameters());
        GoToAccountLink();
    }

    /// <summary>
    /// Remembers where to come back to: the explicit panel if one is given, otherwise the current
    /// one. The music fades back in unless it is muted.
    /// </summary>
    public void GoToAccountLink(UISlidingPanel panel = null)
    {
        if ( !_muteMusic )
            CoroutineExtensions.BeginCoroutine( Jukebox.FadeIn( 1.0f ) );

        if( panel != null)
        {
            _previousFB = panel;
        }
        else
            _previousFB = _currentPanel;

        Debug.LogError("this._previousFB: "+_currentPanel);
		CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( ShowPanel(LoginPanel, PanelTransitionTime, null) ) );
    }

    public void GoToPopUpFBLogin()
    {
        
        // Guests get the full account link screen, and everyone else gets the Facebook popup.
        if (m_GuestUser)
        {
            GoToAccountLink();
        }
            else
            { 
                CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(ShowPanel(PopUpFBLogIn, PanelTransitionTime, null)));
            }

        
        // Hides the title bar when the popup is opened from one of the store panels, which use the
        // store title bar layout.
        if(_currentPanel == GetCoinsPanel || _currentPanel == GetProductsPanel)
            TitleBar.Hide();

    }

    /// <summary>
    /// Moves the splash logo and splash tween to their end values, so neither animation replays
    /// when leaving the login popups.
    /// </summary>
    public void HideLogoAndSplash()
    {			        		
		this.SplashScreenPanel.Logo.gameObject.transform.position = this.SplashScreenPanel.Logo.to;
		this.SplashScreenPanel.SplashScreen.value = this.SplashScreenPanel.SplashScreen.to;
    }

    public void GoToAccountCreation()
    {
    	CoroutineExtensions.BeginCoroutine( ShowPanel(AccountCreationPanel, PanelTransitionTime, null) );
    }

    public void GoToBonusProgress()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickBonus", SetDefaultParameters());
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(ShowPanel(BonusProgressPanel, PanelTransitionTime, null)));
    }

    /// <summary>
    /// "Email exists" and "user exists" errors open manual login with the email filled in. Other
    /// errors show the dialog, with retry only for network failures. Closing goes to GoToLogin when
    /// there is no return target, otherwise back to account link. A null error returns to account
    /// creation.
    /// </summary>
    public void GoToAccountCreationError(string email, JsonError error)
    {
        if (error != null)
            Debug.LogError("Error.Status" + error.Status);
    	if (error != null)
        {
            if( error.Status == JsonStatus.EmailAlreadyExistNoPasswordAssigned || error.Status == JsonStatus.UserAlreadyExist)
            {
                Debug.LogError("LOGIN");
                this.ManualLoginPanel.Email = email;
                CoroutineExtensions.BeginCoroutine(ShowPanel(this.ManualLoginPanel, PanelTransitionTime, null));
            }
            else
            {
                Debug.LogError("NO LLOGIN");
                Action retryAction = null;

                if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
                    retryAction = () =>
                    {
                        AccountCreationPanel.CreateAccount(email, false);
                    };

                LoadErrorPanel(error,
                    () =>
                    {
                        if (_previousFB == null)
                            GoToLogin();
                        else
                            GoToAccountLink(_previousFB);
                    },
                    retryAction);
            }

        }
        else
        { 
                GoToAccountCreation();
        }



    }


    public void GoToHelp(){
    	CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( ShowPanel(HelpPanel, PanelTransitionTime, null) ) );
    }

    public void GoToLoginPanel()
    {
        Debug.LogError("ShowPanelAccountCreation");
        CoroutineExtensions.BeginCoroutine(ShowPanel(LoginPanel, PanelTransitionTime, null));
    }

    /// <summary>
    /// Calls CreateAccount with an empty email and a true flag, then clears the first-guest flag in
    /// storage. It serves as the fallback when automatic login reports an invalid password or
    /// missing user information.
    /// </summary>
    public void GoToLogin()
    {
        AccountCreationPanel.CreateAccount(string.Empty, true);
        _localStorage.SetFirstGuest(false);
    }

    /// <summary>
    /// Retry repeats the same login for network errors only. Closing returns to the manual login
    /// panel without a fade.
    /// </summary>
    public void GoToManualLoginError(string email, string password, JsonError error)
    {
        Action retryAction = null;
        if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
            retryAction = () => { ManualLoginPanel.Login(email, password); };
        Action closeAction = () =>
        {
            CoroutineExtensions.BeginCoroutine(ShowPanel(ManualLoginPanel, PanelTransitionTime, null));
        };

		LoadErrorPanel(error, closeAction, retryAction);
    }

    /// <summary>
    /// error is dereferenced without a null check. Closing the dialog reopens account link with the
    /// stored return target.
    /// </summary>
    public void GoToLoginError(JsonError error)
    {
        Debug.LogError("LoginError");
        Debug.LogError(error.Error);
		LoadErrorPanel(error, () => { GoToAccountLink(_previousFB); });
    }

    /// <summary>
    /// Fades in, preselects teamId and shows team selection. Callers pass -1 from the splash and
    /// error paths.
    /// </summary>
    public void GoToTeamSelection(int teamId)
    {

        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeIn());
        TeamSelectionPanel.SelectTeam(teamId);
        CoroutineExtensions.BeginCoroutine( ShowPanel(TeamSelectionPanel, PanelTransitionTime, null) );
    }



    public void GoToMenuGetMoreGames()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_Back", SetDefaultParameters());
        GoToMenu();
    }

    public void GoToMenuTrophies()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Trophies_Back", SetDefaultParameters());
        GoToMenu();
    }
    public void GoToMenuBonus()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Bonus_Back", SetDefaultParameters());
        GoToMenu();
    }
    public void GoToMenuMessages()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Messages_Back", SetDefaultParameters());
        GoToMenu();
    }
    public void GoToMenuCredits()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Credits_Back", SetDefaultParameters());
        GoToMenu();
    }

    /// <summary>
    /// Resets the per-visit popup state, the shared bonus ids and the back stack, then reports the
    /// event. From team selection or the splash screen the fade colour is made clear for the
    /// transition and restored afterwards. From the score panel every panel is hidden in a first
    /// fade, then the same clear-colour load runs. Otherwise it is a plain fade into LoadMenu.
    /// </summary>
    public void GoToMenu()
    {
        Debug.Log("GoToMenu");
        m_TrophiesFirstRate = false;
        m_PopUpExisted = false;
        m_SharedBonusId.Clear();

        m_PreviousPanelList.Clear();

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("UserId", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
        parameters.Add("UserName", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUsername());
        string firts = string.Empty;
        if (!_localStorage.GetFirstGame())
        {
            firts = "First_";
        }      
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("MainMenu_Start", parameters, true);

        if (_currentPanel == TeamSelectionPanel || _currentPanel == this.SplashScreenPanel)
        {
            this.MenuPanel.MountScreen = true;
            // The colour is captured before it is cleared, so the completion lambda can restore
            // whatever was set before.
            var previousColor = MonoBehaviourSingleton<AutoFade>.Instance.Color;
            MonoBehaviourSingleton<AutoFade>.Instance.Color = Color.clear;
            CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( LoadMenu(),() => MonoBehaviourSingleton<AutoFade>.Instance.Color = previousColor ) );
        }
        else if (_currentPanel == ScorePanel)
        {
            // Only once HideAllPanels has finished does the second fade with the clear colour
            // start.
            CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(HideAllPanels(), () =>
            {
                this.MenuPanel.MountScreen = true;
                var previousColor = MonoBehaviourSingleton<AutoFade>.Instance.Color;
                MonoBehaviourSingleton<AutoFade>.Instance.Color = Color.clear;
                CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(LoadMenu(), () => MonoBehaviourSingleton<AutoFade>.Instance.Color = previousColor));
            }));
        }
        else
        {
            Debug.Log("GoToMenu tercer if");
            CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(LoadMenu()));
        }
    }

    /// <summary>
    /// Fades into LoadOptions, which fetches the user data before showing the panel.
    /// </summary>
    public void GoToOptions(){
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickSettings", SetDefaultParameters());
       CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( LoadOptions() ) );
    }

    /// <summary>
    /// Closing the dialog reshows the Facebook login popup.
    /// </summary>
    public void PopUpFBError(JsonError error)
    {
        LoadErrorPanel(error, () => { CoroutineExtensions.BeginCoroutine(ShowPanel(PopUpFBLogIn, PanelTransitionTime, null)); });
    }
    /// <summary>
    /// Retry reopens options for network errors. Closing goes to the menu.
    /// </summary>
    public void GoToOptionsError(JsonError error)
    {
        Action retryAction = null;
        if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
            retryAction = () => { GoToOptions(); };
        LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
    }

    public void GoToGetMoreGamesSideBar()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickMoreGames", SetDefaultParameters());
        GetMoreGames();
    }

    public void GoToGetMoreGames()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("MainMenu_ClickMoreGames", SetDefaultParameters());
        GetMoreGames();
    }

    public void ActivateGamesPopupTopBar()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("TopBar_Lifes",SetDefaultParameters());
        ActivateGamesPopup();
    }

    public void ActivateGamesPopup()
    { 
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Lifes_Start", SetDefaultParameters());
        m_GamesPopup.SetActive(true);
    }

    public void DeactivateGamesPopup()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Lifes_Close", SetDefaultParameters());
        m_GamesPopup.SetActive(false);
    }

    public void ActivateNoCoinsPopUp()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("NoCoins_Start", SetDefaultParameters());
        m_NoCoinsPopUp.SetActive(true);
    }

    public void DeactivateNoCoinsPopUp()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("NoCoins_Close", SetDefaultParameters());
        m_NoCoinsPopUp.SetActive(false);
    }

    public void ActivatePrizesPopUp()
    {
        m_PrizesPopup.SetActive(true);
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_Prizes", SetDefaultParameters());
    }

    public void DeactivatePrizesPopUp()
    {
        m_PrizesPopup.SetActive(false);
    }

    /// <summary>
    /// Store layout: the title bar is shown without its top bar, and the games bar is placed at its
    /// purchase position and activated.
    /// </summary>
    public void SetGetGamesBarActive()
    {
        TitleBar.Show();
        TitleBar.m_TopBar.SetActive(false);
        GetMoreGamesBar.gameObject.transform.localPosition = GetMoreGamesBar.m_PurchasePos;
        GetMoreGamesBar.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reverses SetGetGamesBarActive. The games bar returns to the end position of its
    /// TweenPosition and is hidden.
    /// </summary>
    public void SetGetGamesBarRegular()
    {
        TitleBar.Hide();
        TitleBar.m_TopBar.SetActive(true);
        GetMoreGamesBar.gameObject.transform.localPosition = GetMoreGamesBar.GetComponent<TweenPosition>().to;
        GetMoreGamesBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// With Facebook, it opens an app request dialog whose localized title and message come from
    /// the MoreGames keys and whose data is "ask". Without Facebook, it falls back to the login
    /// popup.
    /// </summary>
    public virtual void AskFriends()
    {

        if (this.HasFacebook)
        {
            MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Lifes_AskFB", SetDefaultParameters());
            string title = Localization.Get("MoreGames.RequestTitle");
            string message = Localization.Get("MoreGames.RequestMessage");
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"title", title},
                {"data", "ask"},
                {"message", message}
            };
            MonoBehaviourSingleton<FacebookConnectionManager>.Instance.ShowDialog("apprequests", parameters);

        }
        else
        {
            GoToPopUpFBLogin();
        }
    }

    public void GoToGetCoins()
    {        
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(LoadCoins()));
    }

    public void GoToGetCoinsTopBar()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("TopBar_Coins", SetDefaultParameters());
        GoToGetCoins();
    }
    public void GoToGetCoinsSidebar()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_Coins", SetDefaultParameters());
        GoToGetCoins();
    }

    public void GoToGetCoinsNoCoins()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("NoCoins_Coins", SetDefaultParameters());
        GoToGetCoins();
    }

    /// <summary>
    /// Fire-and-forget refresh of the coin balance. Failures are dropped (the error callback is
    /// null), and success overwrites the local count through SetCoins.
    /// </summary>
    private void GetCoinsInfo()
    {
        CoroutineExtensions.BeginCoroutine(
            this._backend.GetNumberOfCoins((int coinsTotal) =>
            {
                this.SetCoins(coinsTotal);
            },
            null)
            );
    }

	/// <summary>
	/// The coin balance refresh is not awaited. The games information is awaited, with errors
	/// ignored, before the coin offers are requested. On success the purchase manager gets the
	/// data, the coins panel is shown, and then the store layout is applied and the right title
	/// background is tinted yellow.
	/// </summary>
	public IEnumerator LoadCoins()
    {
        GetCoinsInfo();
        yield return CoroutineExtensions.BeginCoroutine( this._backend.GetAvailableGamesInformation(GetMoreGamesBar.UpdateAvailableGamesInformation, (JsonError error) => { }) );

        yield return CoroutineExtensions.BeginCoroutine( _backend.GetCoinsInfo((object data) =>
            {
                m_PurchaseManager.FillInapDataFromBackend(data);
                CoroutineExtensions.BeginCoroutine(ShowPanel(GetCoinsPanel, PanelTransitionTime, () =>
                    {
                        SetGetGamesBarActive();
                        TitleBar.m_RightBackground.color = Color.yellow;
                    }));
            },
            (error) =>
            {
                Debug.LogError("Error en la carga de las coins");
                LoadErrorPanel(error, null);
            }));
	}

	/// <summary>
	/// Success passes the product and response to the purchase manager. Any error fades in and
	/// opens the no-coins popup instead of the error dialog.
	/// </summary>
	public void PurchaseProduct(PurchasableProduct product)
    {
        CoroutineExtensions.BeginCoroutine( _backend.PurchaseProduct( product.m_Id, ( object data ) => {
            m_PurchaseManager.PurchaseSuccesfulProduct(product, data);
        },
        (JsonError error) => {  
            CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeIn());
            m_NoCoinsPopUp.SetActive(true);
        })
        );

    }

    /// <summary>
    /// The backend returns the new total, and AddCoins receives the difference so the label
    /// animates up to it. For example, a local balance of 200 and a total of 700 give +500.
    /// </summary>
    public void SendPurchaseInfo(string purchaseId, string receipt)
    {
        CoroutineExtensions.BeginCoroutine(_backend.SendPurchaseInfo(purchaseId, receipt, (coinsTotal) =>
        {
            CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeIn());
            this.AddCoins(coinsTotal - m_NumberOfCoins);
        },
                                                    ( error ) =>
                                                    {
                                                        LoadErrorPanel(error, null);
                                                    } ) );
         
    }

	public void GoToGetProducts()
	{
	
	    CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(LoadProducts()));
	}

    public void GoToGetProductsTopBar()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("TopBar_Products", SetDefaultParameters());
        GoToGetProducts();
    }
    public void GoToGetProductsSidebar()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_Products", SetDefaultParameters());
        GoToGetProducts();
    }
    public void GoToGetProductsLifesPopUp()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Lifes_Products", SetDefaultParameters());
        GoToGetProducts();
    }

    /// <summary>
    /// Old product prefabs are deleted before the request, so entries from an earlier visit do not
    /// remain if the list changes. Otherwise it follows the same sequence as LoadCoins, tinting the
    /// centre title background instead.
    /// </summary>
    public IEnumerator LoadProducts()
    {
       
        GetCoinsInfo();
        m_PurchaseManager.DeletePrefabsProducts();
        yield return CoroutineExtensions.BeginCoroutine(this._backend.GetAvailableGamesInformation(GetMoreGamesBar.UpdateAvailableGamesInformation, (JsonError error) => { }));
        yield return CoroutineExtensions.BeginCoroutine(_backend.GetProductsInfo((object data) =>
        {
            m_PurchaseManager.FillProductDataFromBackend(data);

            CoroutineExtensions.BeginCoroutine(ShowPanel(GetProductsPanel, PanelTransitionTime, () =>
            {
                Debug.Log("GetProductsPanel");
                SetGetGamesBarActive();
                TitleBar.m_CenterBackground.color = Color.yellow;
            }));
        },
            (error) =>
            {
                Debug.LogError("Error en la carga de las coins");
                LoadErrorPanel(error, null);
            }));
    }

    /// <summary>
    /// Refreshes the product list in place, without a panel transition. Prefabs are only deleted
    /// once new data has arrived.
    /// </summary>
    public IEnumerator ReloadProducts()
    {
        Debug.Log("ReloadProducts");

        yield return CoroutineExtensions.BeginCoroutine(_backend.GetProductsInfo((object data) =>
        {
            m_PurchaseManager.DeletePrefabsProducts();
            m_PurchaseManager.FillProductDataFromBackend(data);
            GetProductsPanel.ShowAux();
        },
            (error) =>
            {
                Debug.LogError("Error en la carga de las coins");
                LoadErrorPanel(error, null);
            }));
    }

    /// <summary>
    /// Clears the reload flag and opens the products store.
    /// </summary>
    public void GetMoreGames()
    {
            m_ReloadedGetMoreGames = false;
            GoToGetProducts();
    }

    public void ReloadGetMoreGames()
    {
        m_ReloadedGetMoreGames = true;
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(LoadGetMoreGamesPanel()));
    }

    /// <summary>
    /// Overridable hook. This version only yields one frame, so ReloadGetMoreGames produces just a
    /// fade.
    /// </summary>
    protected virtual IEnumerator LoadGetMoreGamesPanel()
    {
        
        yield return null;
    }

    /// <summary>
    /// Only Spanish selects the Spanish credits sprite, and every other language gets the English
    /// one. Scrolling starts before the fade begins.
    /// </summary>
    public void GoToCredits()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickCredits", SetDefaultParameters());
        if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            Credits_Panel.GetComponent<PanelCreditManager>().SetEnableEnglishSprite(false);
            Credits_Panel.GetComponent<PanelCreditManager>().SetEnableSpanishSprite(true);
        }else
        {
            Credits_Panel.GetComponent<PanelCreditManager>().SetEnableEnglishSprite(true);
            Credits_Panel.GetComponent<PanelCreditManager>().SetEnableSpanishSprite(false);
        }
        Credits_Panel.GetComponent<PanelCreditManager>().StartScrolling();
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(ShowPanel(this.Credits_Panel, PanelTransitionTime, null)));
    }

    /// <summary>
    /// Only English and Spanish change the sprites. For any other language the panel keeps
    /// whichever sprite state it already had.
    /// </summary>
    public void GoToPrizes()
    {
        if (Application.systemLanguage == SystemLanguage.English)
        {
            Prizes_Panel.GetComponent<PanelPrizesManager>().SetEnableEnglishSprite(true);
            Prizes_Panel.GetComponent<PanelPrizesManager>().SetEnableSpanishSprite(false);
        }
        if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            Prizes_Panel.GetComponent<PanelPrizesManager>().SetEnableEnglishSprite(false);
            Prizes_Panel.GetComponent<PanelPrizesManager>().SetEnableSpanishSprite(true);
        }
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(ShowPanel(this.Prizes_Panel, PanelTransitionTime, null)));
    }
    /// <summary>
    /// Without Facebook, it opens the login popup instead of the messages panel.
    /// </summary>
    public void GoToMessages()
    {
        if (this.HasFacebook)
        {
        	MonoBehaviourSingleton<Analytics>.Instance.SendEvent("TopBar_ClickMessages", SetDefaultParameters());
        	CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( ShowPanel(MessagesPanel, PanelTransitionTime, null) ) );
        }	
        else
        {
            GoToPopUpFBLogin();
        }
    }

    public void GoToPredictionError(JsonError error)
    {
        Action retryAction = null;
        if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
            retryAction = () => { GoToScorePrediction(); };
        LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
    }

    /// <summary>
    /// Question count and repository are set before the panel is shown.
    /// </summary>
    public void GoToQuiz(IQuestionRepository repository, int questions)
    {
        this.QuizPanel.NumberOfQuestions = questions;
        this.QuizPanel.Repository = repository;
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(ShowPanel(this.QuizPanel, PanelTransitionTime, null)));
    }

    /// <summary>
    /// NoAvailableGames is not treated as an error dialog. It sets the popup flag and goes to the
    /// menu, and the next ShowPanel opens the games popup.
    /// </summary>
    public void GoToQuizError(JsonError error)
    {

        if (error != null && error.Status == JsonStatus.NoAvailableGames)
        {
            m_ShouldLoadGamesPopUpOnMenu = true;
            GoToMenu();
        }
        else
        {
            Action retryAction = null;
            if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
                retryAction = () => { GoToQuizLoadingPanel(); };
            LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
        }
    }

    /// <summary>
    /// Disables the side bar buttons and fades the music out. Once the screen fade-out finishes, it
    /// shows the loading panel. The fade-in is left to later screens.
    /// </summary>
    public void GoToQuizLoadingPanel()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("MainMenu_ClickPlay", SetDefaultParameters());
        m_SideBar.SetButtonState(false);
        CoroutineExtensions.BeginCoroutine( Jukebox.FadeOut( 1.0f ) );

        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeOut(), () =>
        {
            CoroutineExtensions.BeginCoroutine(ShowPanel(QuizLoadingPanel, PanelTransitionTime, null));
        });
    }


    public void GoToRankings()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_GoToRanking", SetDefaultParameters());
        GoToRankings(null);       
    }

    /// <summary>
    /// Fades out, loads the rankings, shows the panel and then fades in. On error the dialog fades
    /// in with retry for any status, and the retry calls this method again with the same argument.
    /// </summary>
    public void GoToRankings( GroupRanking selectedRanking )
    {
		CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.FadeOut( () =>
            {
                CoroutineExtensions.BeginCoroutine(RankingsPanel.LoadRankings((GeneralRanking ranking) =>
                {
                    CoroutineExtensions.BeginCoroutine(ShowPanel(RankingsPanel, PanelTransitionTime, () =>
                    {
                        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeIn());
                    }));


                }, 
                (JsonError error) =>
                {
                    
                    LoadErrorPanel(error, ()=>{GoToMenu();},
                    ()=>{GoToRankings(selectedRanking);});
                    CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeIn());
                }));
            } ) );
    }


    public void GoToScorePredictionSidebar()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickPoll", SetDefaultParameters());
        GoToScorePrediction();
    }

    public void GoToScorePrediction()
    {
        Debug.Log("GoToScorePrediction");
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("MainMenu_ClickPoll", SetDefaultParameters());
        if (m_GuestUser)
        {
            GoToAccountLink();
        }
        else
        {
            Debug.Log("Else");
            CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(LoadScorePredictionPanel()));
        }
    }

    /// <summary>
    /// Marks the result scene for mounting, then fades into the result loader with no callback.
    /// </summary>
    public void GoToScorePredictionResult()
    {        
        ScorePredictionResultPanel.MountScene = true;
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(LoadScorePredictionResultPanel(null)));       
    }

    /// <summary>
    /// Shortcut with neither a close action nor a retry action.
    /// </summary>
    public void LoadErrorPanel(JsonError error)
    {
        LoadErrorPanel(error, null, null);
    }

    public void LoadErrorPanel(JsonError error, Action closeAction)
    {
        
        LoadErrorPanel(error, closeAction, null);
    }
    /// <summary>
    /// Shared error dialog. The title and text start from the default localization keys. Network
    /// errors show the raw status and message. Statuses ordered after UnknownError look up "Error."
    /// keys. VersionError hides retry, and close defaults to reshowing _previousPanel. The URL
    /// button is re-enabled and the screen fades in so the dialog is visible.
    /// </summary>
    public void LoadErrorPanel(JsonError error, Action closeAction, Action retryAction)    {

        m_URLButton.isEnabled = true;
        if (error != null)
            Debug.LogError("El titulo es " + error.Status.ToString() + " y el error es " + error.Error);
        CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.FadeIn() );

        
        DialogPanel.Title.text = Localization.Get(ErrorTitleDefaultLocalizationKey);
        DialogPanel.Text.text = Localization.Get(ErrorDescriptionDefaultLocalizationKey);
        if (error != null)
        {
          

           // Network failures skip localization and show the enum name and server message as they
           // are.
           if(error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout){
               DialogPanel.Title.text = error.Status.ToString();
               DialogPanel.Text.text = error.Error;

           }else if(error.Status > JsonStatus.UnknownError)
            {
                string title = Localization.Get("Error."+error.Status.ToString());
                string description = Localization.Get("Error."+error.Error);

				Debug.LogError("El status del error es: " + title);
				Debug.LogError("El contenido del error es: " + error.Error);

                // A lookup that comes back equal to its key is treated as missing. For example, a
                // status with no "Error.X" entry gets the title X itself.
                if (("Error." + error.Status.ToString()) == title)
                {
                    DialogPanel.Title.text = error.Status.ToString();
                }
                else
                {
                    DialogPanel.Title.text = Localization.Get("Error." + error.Status.ToString());
                }
                // The message is looked up the same way, under "Error." plus the server text, and
                // the raw text is used when no translation exists.
                if (("Error." + error.Error) == description)
                {
                    DialogPanel.Text.text = error.Error;
                }
                else
                {
                    DialogPanel.Text.text = description;
                }
            }
            Debug.LogError("Current Panel: " + _currentPanel + "\n" + error.Status + ": " + error.Error);
        }
        else
        {
            Debug.LogError("Current Panel: " + _currentPanel
                + "\n" + DialogPanel.Title.text + ": " + DialogPanel.Text.text);    
        }

        // A version error offers no retry button, so the user can only close.
        if (error != null && error.Status == JsonStatus.VersionError)
        {
            Debug.LogError("Me llega en el error el contenido " + error.Error);
            DialogPanel.RetryAction = null;
            DialogPanel.SetRetryButton(false);
        }
        else
        {
            DialogPanel.RetryAction = retryAction;
        }
        // _previousPanel is read when the dialog closes. By then ShowPanel(DialogPanel) has set it
        // to the panel under the dialog.
        DialogPanel.CloseAction = () =>
        {
            if (closeAction != null)
                closeAction();
            else
                CoroutineExtensions.BeginCoroutine(ShowPanel(_previousPanel, PanelTransitionTime, null));
        };

        // Shown without a fade. The FadeIn above makes sure it is visible.
        CoroutineExtensions.BeginCoroutine( ShowPanel(DialogPanel, PanelTransitionTime, null) );
    }

    /// <summary>
    /// Reports the click with the user id, then opens the bet provider URL from the last match
    /// information.
    /// </summary>
    public void OnBetProviderClicked()
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("userid", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("poll_betPrediction",parameters);
        OpenURL(this._betProviderUrl);
    }

    public void OnBetProviderResultClicked()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("userid", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("pollResults_betPrediction", parameters);
        Application.OpenURL(this._betProviderUrl);
    }

    /// <summary>
    /// Resolves the team and flag colours and stores the Facebook and guest flags; a user counts as
    /// a guest only without Facebook. Notifications follow the account setting. On mobile platforms
    /// it captures the push token, then starts the splash transition.
    /// </summary>
    protected virtual void OnLogin(string nickname, string avatarUrl, int teamId, bool hasFacebook, bool enableNotifications, bool isGuest)
    {
        Debug.LogError("OnLogin. Nick "+ nickname);
        Team = m_SkinManager.m_DAO.GetById(teamId);
        UpdateFlagColors();

        HasFacebook = hasFacebook;
        m_GuestUser = isGuest && !HasFacebook;
        SetNotifications(enableNotifications);

        Debug.LogError("IsGuest: "+isGuest);
        // Removing the handlers before adding them keeps a single subscription when login runs
        // more than once.
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.OnConnectionSuccessful -= OnFacebookConnectionSuccessful;
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.OnConnectionError -= OnFacebookConnectionError;
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.OnConnectionSuccessful += OnFacebookConnectionSuccessful;
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.OnConnectionError += OnFacebookConnectionError;
		
		if (Application.platform == RuntimePlatform.Android
		   	|| Application.platform == RuntimePlatform.IPhonePlayer
		   	|| Application.platform == RuntimePlatform.WP8Player)
        {
			_deviceId = Push_Woosh_Manager.GetComponent<PushNotificationsAndroid>().getPushToken();
        }
		
        SplashScreenTransition();
    }

    /// <summary>
    /// Loads the new team, repaints the flags and goes to the menu.
    /// </summary>
    public void OnTeamUpdated(int teamId)
    {
        Debug.LogError("On Team Updated");
        Team = m_SkinManager.m_DAO.GetById(teamId);
        Debug.LogError("El team tiene id " + teamId + " y nombre " + Team.Name);
        UpdateFlagColors();
        GoToMenu();
    }

    /// <summary>
    /// Retry reselects the same team for network errors. Closing reopens team selection with no
    /// preselection.
    /// </summary>
    public void OnTeamUpdatedError(int team, JsonError error)
    {
        Debug.LogError("OnTeamUpdatedError");
        Action retryAction = null;
        if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
            retryAction = () => { TeamSelectionPanel.SelectTeam(team); };
        LoadErrorPanel(error, () => { GoToTeamSelection( -1 ); }, retryAction);
    }



    public void GoToTrophiesRoom()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickTrophies", SetDefaultParameters());
        GoToTrophiesRoom(null);
    }

    /// <summary>
    /// An achievement is reported to analytics and its detail popup is opened before the trophies
    /// room fades in. A null achievement skips both.
    /// </summary>
    public void GoToTrophiesRoom( Achievement achievement )
    {
        if (achievement != null)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("userid", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId());
            parameters.Add("num_partidas", MonoBehaviourSingleton<Analytics>.Instance.CurrentGames.ToString());
            parameters.Add("current_points", MonoBehaviourSingleton<Analytics>.Instance.CurrentPoints.ToString());
            parameters.Add("achivement_id", achievement.Id.ToString());
            MonoBehaviourSingleton<Analytics>.Instance.SendEvent("mainmenu_clicknewawards", parameters);

            OpenTrophiesRoomDetail( achievement.Id );
        }

        CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( ShowPanel(TrophiesRoomPanel, PanelTransitionTime, null) ) );
    }

    /// <summary>
    /// ShowPanel(null, 0, null) hides the current panel and leaves _currentPanel null.
    /// </summary>
    public IEnumerator HideAllPanels()
    {
        yield return CoroutineExtensions.BeginCoroutine(ShowPanel(null, 0, null));
    }

	/// <summary>
	/// Waits until the score panel is shown and its calculation has started, or until an error is
	/// handled, so a Fade wrapped around it lasts that long. On a network error, retry runs this
	/// whole load again inside a new fade.
	/// </summary>
	public virtual IEnumerator LoadQuizScore( QuizScore score )
	{
		bool done = false;
		yield return CoroutineExtensions.BeginCoroutine( ScorePanel.UpdateScore( score,
                                                         (QuizScoreResponse response) => {
                                                            				CoroutineExtensions.BeginCoroutine( ShowPanel(ScorePanel, PanelTransitionTime, () =>
			                                                                {
				                                                                CoroutineExtensions.BeginCoroutine(ScorePanel.CalculateScore(response));
				                                                                // done is set inside the ShowPanel callback, so the
				                                                                // outer wait also covers the panel transition.
				                                                                done = true;
			                                                                }) );
                                                         },
                                                         (JsonError error) => {
            Action retryAction = null;
            done = true;
            if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
                retryAction = () => { CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( LoadQuizScore( score ) ) ); };
            LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
		} ) );
		while( !done )
			yield return null;
	}

    /// <summary>
    /// The splash is reset and shown with time 0. ShowPanel does not call Show for the splash
    /// panel, so the callback runs once the previous panel has hidden, and it starts the splash
    /// click coroutine.
    /// </summary>
    public void SplashScreenTransition()
    {
        SplashScreenPanel.Resetsplash();
        
        Action callback = ()=> {
            CoroutineExtensions.BeginCoroutine(
            SplashScreenPanel.OnClickCoroutine()
            );
        };
        CoroutineExtensions.BeginCoroutine(ShowPanel(SplashScreenPanel, 0f, callback));
    }




    /// <summary>
    /// Fades out with a clear colour and asks the backend to link the account. On success the guest
    /// flag is cleared and HasFacebook is set. An account that already existed logs in through
    /// Facebook, and a new link restarts the splash. On error it fades in and uses the account
    /// creation error routing.
    /// </summary>
    public void AccountLink(String facebookToken, String email, string password)
    {

        Debug.LogError("Account link");
        AutoFade fade = MonoBehaviourSingleton<AutoFade>.Instance;
        Color previousColor = fade.Color;
        fade.Color = Color.clear;
		CoroutineExtensions.BeginCoroutine( fade.FadeOut() );
        CoroutineExtensions.BeginCoroutine(
            _backend.LinkAccout(facebookToken, email, password, (bool isFacebook, bool isAlready) =>
            {
                Debug.LogError("Machacado!");
                m_GuestUser = false;
                HasFacebook = isFacebook;
                if (isAlready)
                {
                    Debug.LogError("isAlready: Login normal de FB");
                    ConnectWithFacebook(facebookToken);
                }
                else
                {
                    SplashScreenTransition();
                }
            },
            (JsonError error) =>
            {
                Debug.LogError("Errrrrooooor!");
				CoroutineExtensions.BeginCoroutine( fade.FadeIn() );
				GoToAccountCreationError(email,error);
            }), () =>
            {
                fade.Color = previousColor;
            });
    }

    /// <summary>
    /// Logs in with the Facebook token inside a clear-colour fade. Success goes to OnLogin. Failure
    /// snaps the logo tween to its end and shows the login error.
    /// </summary>
    protected virtual void ConnectWithFacebook(string oAuth)
    {
        Debug.LogError("ConnectWithFacebook--");
        Color previousColor = MonoBehaviourSingleton<AutoFade>.Instance.Color;
        MonoBehaviourSingleton<AutoFade>.Instance.Color = Color.clear;
        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(_backend.ConnectWithFacebook( oAuth,
            (string nickname, string avatarUrl, int teamId, bool hasFacebook, bool enableNotifications, bool isGuest) =>
        		{
					OnLogin( nickname, avatarUrl, teamId, hasFacebook, enableNotifications, isGuest );
				},
            (string token, JsonError error) =>
                {
                    Logo.value = Logo.to;
                    GoToLoginError(error);
                } ), () => MonoBehaviourSingleton<AutoFade>.Instance.Color = previousColor));
    }

    /// <summary>
    /// Only requests an automatic login. Update performs it.
    /// </summary>
    protected virtual void InitializeNotifications()
    {
        _automaticLoginRequested = true;
    }
    
    /// <summary>
    /// Runs once per subscription, because it removes itself first. An error shows a dialog with
    /// the text of the last entry in IAP.Errors, and closing it quits the app. Success requests the
    /// automatic login, so login waits for IAP.OnReady.
    /// </summary>
    public virtual void OnIAP( IAPState result ){
        Debug.LogError("OnIAP");
        IAP.OnReady -= this.OnIAP;
    	if( IAPState.Error == result)
    	{
            string text = IAP.Errors[IAP.Errors.Count - 1].ToString();
    		LoadErrorPanel( new JsonError(JsonStatus.InAppPurchaseError, text), () => { Application.Quit(); } );
    	}
    	else
    	{
            Debug.LogError("this._automaticLoginRequested = true;");
			this._automaticLoginRequested = true;
        }
    }

    /// <summary>
    /// Awake passes this as the callback to FacebookConnectionManager.Initialise. The start-up
    /// order is Facebook, then IAP, then OnIAP, then automatic login in Update.
    /// </summary>
    protected virtual void InitialiseIAP()
    {
        Debug.LogError("InitialiseIAP()");
        IAP.OnReady += this.OnIAP;
        IAP.Initialise( this.m_PurchaseManager );
    }

    /// <summary>
    /// Registers or unregisters push notifications through the component on Push_Woosh_Manager.
    /// </summary>
    protected virtual void SetNotifications( bool enabled ){
        PushNotificationsAndroid push = Push_Woosh_Manager.GetComponent<PushNotificationsAndroid>();
        if ( enabled )
            push.registerForPushNotifications();
        else
            push.unregisterForPushNotifications();
    }

    /// <summary>
    /// Takes the first queued achievement and puts it in the trophy popup. The sound plays only
    /// when a clip and an audio source both exist. It subscribes OnPopupVisible and shows the
    /// popup, and returns false with no change when the queue is empty.
    /// </summary>
    protected virtual bool NextPopup()
    {
        if(_popupAchievements.Count > 0)
        {
            m_PopUpExisted = true;
            MenuPanel.TrophiesPopup.Achievement = _popupAchievements[0];
            _popupAchievements.RemoveAt(0);

            if ( TrophyAchievedSound != null && audio != null )
            {
                audio.clip = TrophyAchievedSound;
                audio.Play();
            }

            MenuPanel.TrophiesPopup.OnShow+=this.OnPopupVisible;
            MenuPanel.TrophiesPopup.Show();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unsubscribes at once, so each show schedules exactly one close, three seconds later.
    /// </summary>
    protected virtual void OnPopupVisible( UISlidingPanel panel )
    {
        MenuPanel.TrophiesPopup.OnShow -= this.OnPopupVisible;
        CoroutineExtensions.Delay( this.ClosePopup, 3.0f );
    }

    /// <summary>
    /// Hides the popup and chains OnHidePopup. After the last queued popup it logs the rate event
    /// once per menu visit. LoadMenu also calls this when there are no popups; m_PopUpExisted is
    /// false then, so nothing is logged.
    /// </summary>
    protected virtual void ClosePopup()
    {
        MenuPanel.TrophiesPopup.OnHide += this.OnHidePopup;
        MenuPanel.TrophiesPopup.Hide();
        if (m_PopUpExisted && !m_TrophiesFirstRate && _popupAchievements.Count == 0)
        {
            m_TrophiesFirstRate = true;
            UniRate.Instance.LogEvent(true);
        }
    }

    /// <summary>
    /// Closes the loop: NextPopup, shown, three seconds, ClosePopup, hidden, NextPopup, until the
    /// queue is empty.
    /// </summary>
    protected virtual void OnHidePopup( UISlidingPanel panel )
    {        
        MenuPanel.TrophiesPopup.OnHide -= this.OnHidePopup;
        this.NextPopup();
    }

    public virtual void OpenTrophiesRoomDetail( int trophyId )
    {
        TrophiesRoomPanel.OpenPopup( trophyId );
    }

    public virtual void CloseTrophiesRoomDetail()
    {
        TrophiesRoomPanel.ClosePopup();
    }

    /// <summary>
    /// Starts four backend requests at once: games, calendar, daily top three, and bonus and
    /// achievements. Every callback, success or error, adds one to processed, and the loop waits
    /// for 4. Error texts are joined into one UnknownError for callback, or null when all succeed.
    /// </summary>
    protected virtual IEnumerator LoadMenu( MatchInformation info, Action<JsonError> callback)
    {

        StringBuilder sb = new StringBuilder();
        int processed = 0;
        
        MenuPanel.MatchInformation = info;
        
        CoroutineExtensions.BeginCoroutine(
            this._backend.GetAvailableGamesInformation((int availableGames, int timeToNextGame, DoubleGamesStatus doubleGamesStatus, long doubleGamesDuration, bool refillTransactionInProgress, bool doubleGamesTransactionInProgress) =>
            {
                this.GetMoreGamesBar.UpdateAvailableGamesInformation(availableGames, timeToNextGame, doubleGamesStatus, doubleGamesDuration, refillTransactionInProgress, doubleGamesTransactionInProgress);
                ++processed;
            },
            (JsonError error) =>
            {
                sb.AppendLine(error.ToString());
                ++processed;
            }) );
        CoroutineExtensions.BeginCoroutine(
            this._backend.GetCalendarInformation((CalendarInformation calendar) =>
            {
                // The calendar's first weekday follows the localization language, falling back to
                // the current culture if the CultureInfo constructor throws. For example, "en-gb"
                // gives Monday.
                System.Globalization.CultureInfo culture;
                try
                { culture = new System.Globalization.CultureInfo(Localization.language); }
                catch
                { culture = System.Globalization.CultureInfo.CurrentCulture; }

                this.MenuPanel.SetCalendarInformation(calendar, culture.DateTimeFormat.FirstDayOfWeek, info != null ? (DateTime?)info.Date : null);
                ++processed;
            },
            (JsonError error) =>
            {
                sb.AppendLine(error.ToString());
                ++processed;
            }));
        CoroutineExtensions.BeginCoroutine(
            this._backend.GetDailyTop3((RankingSummary summary) =>
            {
                this.MenuPanel.RankingSummary = summary;
                ++processed;
            },
            (JsonError error) =>
            {
                sb.AppendLine(error.ToString());
                ++processed;
            }) );
        CoroutineExtensions.BeginCoroutine(
            _backend.GetBonusAndAchievements((BonusAndAchievementsProgress bonusAndAchievements) =>
            {
                BonusProgressPanel.SetBonus(bonusAndAchievements.Bonus);
                TrophiesRoomPanel.SetAchievements(bonusAndAchievements.Achievements);
                String bonusName;
                if (bonusAndAchievements.NextBonus != null)
                {
                    bonusName = bonusAndAchievements.NextBonus.Name;
                    Debug.LogError("///////////////El next bonus name es :"+bonusName);
                    MenuPanel.InstantiateBonusPrefab(bonusAndAchievements.NextBonus);
                }
                else
                    bonusName = "Daily Training";
                MenuPanel.NextBonus.text = string.Format(Localization.Get(this.MenuPanel.NextBonusLocalizationString), bonusName);

                MenuPanel.NextBonusCopy.text = MenuPanel.NextBonus.text;
                UpdateBackgroundImage();

                // Mostrar popups de trofeos conseguidos
                if (bonusAndAchievements.PopupAchievements != null)
                {
                    foreach (AchievementProgress ap in bonusAndAchievements.PopupAchievements)
                        if (ap != null)
                            this._popupAchievements.Add(ap);
                }
                ++processed;

            },
            (JsonError error) =>
            {
                sb.AppendLine(error.ToString());
                ++processed;
            })
            );   
        while( processed < 4 )
            yield return null;

        if (callback != null)
        {
            if (sb.Length > 0)
            {
                callback.Invoke(new JsonError(JsonStatus.UnknownError, sb.ToString()));
            }
            else
            {
                callback.Invoke(null);
            }
        }




    }

    /// <summary>
    /// Sets the regular layout and flags, hides the debug URL field, and refreshes the coins and
    /// games without waiting. With Facebook it first checks pending app requests. Then it loads
    /// match information: a pending prediction result shows the result screen, and otherwise the
    /// menu data is loaded and the menu shown. Any error opens the dialog.
    /// </summary>
    protected virtual IEnumerator LoadMenu()
    {
        SetGetGamesBarRegular();
        m_CanRealoadGetMoreGames = true;
        m_CanReloadMainPanel = false;
        m_ReloadedGetMoreGames = false;

        if(Debug.isDebugBuild)
        {
            m_DebugURLWrapper.SetActive(false);
        }

        GetCoinsInfo();


		CoroutineExtensions.BeginCoroutine(
			this._backend.GetAvailableGamesInformation((int availableGames, int timeToNextGame, DoubleGamesStatus doubleGamesStatus, long doubleGamesDuration, bool refillTransactionInProgress, bool doubleGamesTransactionInProgress) =>
			{
				this.GetMoreGamesBar.UpdateAvailableGamesInformation(availableGames, timeToNextGame, doubleGamesStatus, doubleGamesDuration, refillTransactionInProgress, doubleGamesTransactionInProgress);
			},
			null ) );

        JsonError error = null;
		bool done = false;

        if ( !_muteMusic )
            CoroutineExtensions.BeginCoroutine( Jukebox.FadeIn( 1.0f ) );

        TitleBar.HasNewMessages = false;

        if (HasFacebook)
            MonoBehaviourSingleton<FacebookConnectionManager>.Instance.GraphRequest("me/apprequests", Prime31.HTTPVerb.GET, null, (JsonError e, object result) =>
            {
                if (e == null)
                {
                    Dictionary<string, object> resultDictionary = result as Dictionary<string, object>;
                    List<object> data = resultDictionary["data"] as List<object>;
                    TitleBar.HasNewMessages = data.Count > 0;
                }
                else
                {
                    TitleBar.HasNewMessages = false;
                    error = e;
                }
                done = true;
            });
        else
            done = true;

        while (!done)
            yield return null;
		
		if( error == null )
		{
			done = false;
			// Recuperamos la info de la jornada actual
            yield return CoroutineExtensions.BeginCoroutine(_backend.GetMatchInformation((MatchInformation info, bool pendingPredictionResult) =>
			{
				// The bet URL is taken before the branch, so both bet buttons have it whichever
				// screen follows.
				_betProviderUrl = info.BetUrl;
				if( pendingPredictionResult )
				{
					ScorePredictionResultPanel.MountScene = true;
					// A pending prediction result takes the place of the menu, and done is set
					// only after that panel is shown.
					CoroutineExtensions.BeginCoroutine( MonoBehaviourSingleton<AutoFade>.Instance.Fade( LoadScorePredictionResultPanel( () => done = true ) ) );
				}
				else
				{
					CoroutineExtensions.BeginCoroutine( this.LoadMenu( info,
                                                  (JsonError jsonError) => {
                        if (jsonError != null)
                            error = jsonError;
                        else
                            CoroutineExtensions.BeginCoroutine(ShowPanel(MenuPanel, PanelTransitionTime, ()=>
                            {
                                // Shows the first queued trophy. If there is none, ClosePopup runs
                                // directly so the rate check still happens.
                                if(!NextPopup())
                                    ClosePopup();

                            }));
                        done = true;
                    } ) );
				}
			},
			(JsonError jsonError) =>
			{
				error = jsonError;
				done = true;
			}));
			while( !done )
				yield return null;
		}
		
		
		// Close and retry both go back to GoToMenu, but retry is offered only for network errors.
		if( error != null )
		{		
			Action retryAction = null;
			if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
				retryAction = () => {  GoToMenu(); };
			LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
		}
    }

    /// <summary>
    /// Team colours win over the defaults. A null sprite array is skipped.
    /// </summary>
    protected virtual void UpdateFlagColors()
    {
        Color primary, secondary;

        if (Team != null)
        {
            primary = Team.PrimaryColor;
            secondary = Team.SecondaryColor;
        }
        else
        {
            primary = DefaultPrimaryColor;
            secondary = DefaultSecondaryColor;
        }

        if (FlagPrimaryColor != null)
            foreach (UISprite s in FlagPrimaryColor)
                s.color = primary;

        if (FlagSecondaryColor != null)
            foreach (UISprite s in FlagSecondaryColor)
                s.color = secondary;
    }

    /// <summary>
    /// The default avatar is set as a placeholder before UpdateInformation receives the user's
    /// avatar value. Network errors offer a retry into options, and closing goes to the menu.
    /// </summary>
    protected virtual IEnumerator LoadOptions()
    {
    	yield return CoroutineExtensions.BeginCoroutine( _backend.GetUserInformation( ( username, email, avatar, hasPassword, hasFacebook, notificationsEnabled ) => 
    		{
				OptionsPanel.PlayerAvatar.mainTexture = MonoBehaviourSingleton<DefaultTextures>.Instance.DefaultAvatar;
				OptionsPanel.UpdateInformation( username, email, avatar, hasPassword, hasFacebook, notificationsEnabled );
				CoroutineExtensions.BeginCoroutine( ShowPanel( OptionsPanel, PanelTransitionTime, null ) );
    		},
    		( JsonError error ) =>
    		{
                Action retryAction = null;
                if (error != null && (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout))
                    retryAction = () => { GoToOptions(); };
                LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
    		})
    		);
    }

    /// <summary>
    /// Chooses by match status. Editable opens the prediction form. NotEditable shows the results
    /// without mounting the scene. Any other status only refreshes the menu data through
    /// LoadMenu(info, ...), without showing a panel. Errors from any step end in one dialog after
    /// the wait.
    /// </summary>
    protected IEnumerator LoadScorePredictionPanel()
    {
        Debug.Log("LoadScorePredictionPanel");
		JsonError error = null;
		bool done = false;
        yield return CoroutineExtensions.BeginCoroutine( _backend.GetMatchInformation( (MatchInformation info, bool pendingPredictionResults) =>
			{			
				_betProviderUrl = info.BetUrl;
				if( info.MatchStatus == MatchInformation.Status.Editable )
				{
					ScorePredictionPanel.MatchInformation = info;
					CoroutineExtensions.BeginCoroutine( ShowPanel( ScorePredictionPanel, PanelTransitionTime, () => done = true ) );
				}
				else if (info.MatchStatus == MatchInformation.Status.NotEditable)
				{
					ScorePredictionResultPanel.MountScene = false;
					CoroutineExtensions.BeginCoroutine( LoadScorePredictionResultPanel( () => done = true ) );
				}
				else
				{
					CoroutineExtensions.BeginCoroutine( LoadMenu( info, (JsonError e) =>
						{
							done = true;
							error = e;
						} ) );
				}
			},
			(JsonError e) =>
			{
				done = true;
				error = e;
			} ) );
		while( !done )
			yield return null;
		
		if( error != null )
		{		
			Action retryAction = null;
            if (error != null)
            {
				if (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout)
					retryAction = () => { GoToScorePrediction(); };
			}
			LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
		}
    }

    /// <summary>
    /// callback runs after the result panel is shown, or after the error dialog is requested. That
    /// is how LoadMenu learns that its pending-result branch is finished.
    /// </summary>
    protected IEnumerator LoadScorePredictionResultPanel(Action callback)
    {
		bool done = false;
		yield return CoroutineExtensions.BeginCoroutine( _backend.GetPredictionResult( (ScorePredictionResult result) =>
			{
				ScorePredictionResultPanel.ScorePredictionResult = result;
				CoroutineExtensions.BeginCoroutine( ShowPanel( ScorePredictionResultPanel, PanelTransitionTime, () => done = true ) );
			},
			(JsonError error) =>
			{
				done = true;
				Action retryAction = null;
                if (error != null)
                {
					if (error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout)
						retryAction = () => { GoToScorePredictionResult(); };
				}
				LoadErrorPanel(error, () => { GoToMenu(); }, retryAction);
			} ) );
		
		while( !done )
			yield return null;
		
		if( callback != null )
			callback();
    }

    /// <summary>
    /// Notifications are switched off first, and OnLogin turns them back on according to the
    /// account. An invalid password or missing user information falls back to GoToLogin. Other
    /// errors snap the logo and offer a dialog whose close and retry both try again.
    /// </summary>
    public virtual void LoginAutomatically()
    {
        SetNotifications(false);
        Debug.LogError("Try to login automatically");
        CoroutineExtensions.BeginCoroutine(_backend.Login((string nickname, string avatarUrl, int teamId, bool hasFacebook, bool enableNotifications, bool isGuest) =>
        {
            OnLogin(nickname, avatarUrl, teamId, hasFacebook, enableNotifications, isGuest);
        },
            (JsonError error) =>
            {
                if (error.Status == JsonStatus.InvalidPassword || error.Status == JsonStatus.UserInformationNotFound)
                {
                    GoToLogin();
                }
                else
                {
                    Logo.value = Logo.to;
                    LoadErrorPanel(error, () => { LoginAutomatically(); }, () => { LoginAutomatically(); });
                }
            }));
    }

    /// <summary>
    /// Stores the setting, shows the button as selected when sound is on, and mutes the jukebox.
    /// </summary>
    protected virtual void MuteMusic( bool mute )
    {
        _muteMusic = mute;
        _localStorage.SetMusicSettings( mute );
        OptionsPanel.MusicButton.Selected = !mute;
        Jukebox.Mute( mute );
	}

	/// <summary>
	/// Sets the volume to 0 or 1 on every UIPlaySound and every AudioSource that
	/// FindObjectsOfTypeAll returns, including inactive ones. The jukebox's source is skipped,
	/// because music has its own setting.
	/// </summary>
	protected virtual void MuteSoundEffects( bool mute )
	{
		_muteSoundEffects = mute;
		_localStorage.SetSoundEffectsSettings( mute );
		OptionsPanel.SoundEffectsButton.Selected = !mute;
		float volume = mute ? 0f : 1f;
		foreach( UnityEngine.Object o in Resources.FindObjectsOfTypeAll( typeof( UIPlaySound ) ) )
			( ( UIPlaySound ) o ).volume = volume;
		foreach( UnityEngine.Object o in Resources.FindObjectsOfTypeAll( typeof( UnityEngine.AudioSource ) ) )
		{
			UnityEngine.AudioSource audioSource = ( UnityEngine.AudioSource ) o;
			if( audioSource != Jukebox.audio )
			audioSource.volume = volume;
		}
    }

    /// <summary>
    /// Clears the team, avatar, device id, backend session, notifications, Facebook session and
    /// handlers, and hides the current panel. Setting _automaticLoginRequested makes Update start a
    /// new login; in debug builds this happens only after SetURL.
    /// </summary>
    protected void LogOut()
    {
        TitleBar.Hide();
        Team = null;
        CoroutineExtensions.BeginCoroutine(MenuPanel.Ranking.UpdateAvatar(null));
        _deviceId = null;
        _backend.LogOut();
        SetNotifications(false);
        _previousFB = null;
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.Logout();
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.OnConnectionSuccessful -= this.OnFacebookConnectionSuccessful;
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.OnConnectionError -= this.OnFacebookConnectionError;
        _currentPanel.Hide();
        m_DebugURLWrapper.SetActive(Debug.isDebugBuild);
        _automaticLoginRequested = true;
        m_URLButton.isEnabled = true;
    }

    /// <summary>
    /// A repeat of the same token is ignored. Success marks Facebook as linked and refreshes
    /// options or messages if either is active. Failure resets _fbToken and shows a dialog whose
    /// close returns to _previousPanel.
    /// </summary>
    protected virtual void OnFacebookConnectionSuccessful(string oAuth)
    {
        Debug.LogError("OnFacebookConnectionSuccessful Previous panel " + this._previousPanel);
        if (!String.Equals(_fbToken, oAuth))
        {
            _fbToken = oAuth;
            CoroutineExtensions.BeginCoroutine(_backend.SetFacebookAccount(oAuth, (string fbToken, string username, string email, string avatarUrl) =>
            {
                HasFacebook = true;
                if (OptionsPanel.gameObject.activeInHierarchy)
                    OptionsPanel.UpdateInformation(username, email, avatarUrl, OptionsPanel.HasPassword, true, OptionsPanel.NotificationButton.Selected);
                if (MessagesPanel.gameObject.activeInHierarchy)
                {
                    Debug.LogError("GoToMessages");
                    GoToMessages();
                }                
            },
                (string fbToken, JsonError error) =>
                {
                    _fbToken = null;
                    LoadErrorPanel(error, () =>
                    {
                        Debug.LogError("Error del setFacebook account. PreviousPanel: "+this._previousPanel);
                        CoroutineExtensions.BeginCoroutine(ShowPanel(this._previousPanel, this.PanelTransitionTime, null));
                    }
                    );
                }
                ));
        }
    }

    /// <summary>
    /// The dialog's close action returns to the panel that was showing before the dialog.
    /// </summary>
    protected virtual void OnFacebookConnectionError(JsonError error)
    {
        LoadErrorPanel(error, () =>
        {           
            CoroutineExtensions.BeginCoroutine(ShowPanel(this._previousPanel, this.PanelTransitionTime, null)); 
        }
        );
    }

    protected virtual void OnLinkedToFacebook(string username, string email, string avatarUrl)
    {
        HasFacebook = true;
    }

    /// <summary>
    /// Applies the new notification setting, then returns to the menu.
    /// </summary>
    protected virtual void OnNotificationsEnabled(bool enabled)
    {
		SetNotifications( enabled );
        Debug.LogError("GoToMenu del OnNotificationsEnabled");
		GoToMenu();
    }

    /// <summary>
    /// No close action, so closing the dialog reshows _previousPanel.
    /// </summary>
    protected virtual void OnPurchaseError(JsonError error, Action retryAction)
    {
        LoadErrorPanel(error, null, retryAction);
    }

    protected virtual void OnScoreError( JsonError error, Action retryAction )
	{
		LoadErrorPanel( error, null, retryAction );
	}
	
	/// <summary>
	/// Disables and hides the title bar buttons, then picks the next screen. A guest with no team
	/// is given the default team by the backend. A non-guest with no team or with the default team
	/// goes to team selection. &amp;&amp; binds tighter than ||, so a null Team always lands here
	/// unless the user is a guest. Everyone else goes to the menu.
	/// </summary>
	protected virtual void OnSplashScreenHidden()
	{
        Debug.LogError("OnSplashScreenHidden");
        TitleBar.EnableButtons = false;
        TitleBar.ShowButtons = false;
        if (Team == null && m_GuestUser)
        {
            Debug.LogError("El equipo es null y es un guest user");
            CoroutineExtensions.BeginCoroutine(_backend.UpdateTeam(m_SkinManager.m_DefaulTeam.m_TeamID, (int team) =>
            {
                // Input blocking is lifted on both outcomes of the team update.
                MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
                OnTeamUpdated(team);
            },
            (int team, JsonError error) =>
            {
                MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
                OnTeamUpdatedError(team, error);
            },
            string.Empty));
        }
        else if (Team == null || Team.Id == m_SkinManager.m_DefaulTeam.m_TeamID && !m_GuestUser)
		{
            Debug.LogError("El equipo es null y es no un guest user");
            GoToTeamSelection(-1);
		}
		else
			GoToMenu();
	}

    /// <summary>
    /// Wraps the score load in a fade. LoadQuizScore keeps the fade running until the score panel
    /// is shown.
    /// </summary>
    protected virtual void OnQuizComplete( Quiz quiz )
    {
		CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade( LoadQuizScore( new QuizScore( quiz ) ) ) );
    }

    /// <summary>
    /// Sends the event and quits the app instead of logging out.
    /// </summary>
    public void SideBarLogout()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickLogout", SetDefaultParameters());
        Application.Quit();
    }

    /// <summary>
    /// Escape handling, checked in order. Open popups close first. Login, creation and team screens
    /// quit. The menu closes the side bar, or quits when the side bar is not animating. Content
    /// screens return to the menu, the stores step back one entry, the prediction form sends its
    /// prediction, and the dialog runs its close action.
    /// </summary>
    protected virtual void RequestExit()
    {
         if (m_GamesPopup.activeInHierarchy)
        {
            DeactivateGamesPopup();
        }      
        else if (m_NoCoinsPopUp.activeInHierarchy)
        {
            DeactivateNoCoinsPopUp();
        }
        else if (_currentPanel == SplashScreenPanel || _currentPanel == AccountCreationPanel || _currentPanel == ManualLoginPanel || _currentPanel == TeamSelectionPanel)
        {
            Application.Quit();
        }
        else if (_currentPanel == MenuPanel)
        {
            if( m_SideBar.m_IsShown )
            {
                m_SideBar.HideSideBar();
            }
            else if ( !m_SideBar.m_IsPlaying )
            Application.Quit();
        }
        else if (_currentPanel == BonusProgressPanel || _currentPanel == TrophiesRoomPanel || _currentPanel == ScorePredictionResultPanel || _currentPanel == OptionsPanel || _currentPanel == RankingsPanel || _currentPanel == ScorePanel || _currentPanel == GetMoreGamesPanel || _currentPanel == MessagesPanel || _currentPanel == Credits_Panel)
        {          
            GoToMenu();
        }
        else if (_currentPanel == GetCoinsPanel || _currentPanel == GetProductsPanel)
        {
            GoToPreviousList(1);
        }
        else if (_currentPanel == ScorePredictionPanel)
        {
            MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Poll_Save", SetDefaultParameters());
            ScorePredictionPanel.SendPrediction();
        }
        else if (_currentPanel == DialogPanel)
        {
			// This is the same action the dialog's close button runs, so it honours a custom close
			// or the default return.
			DialogPanel.CloseAction();
        }
        else if (_currentPanel == PopUpFBLogIn || _currentPanel == LoginPanel)
        {
            GoToPrevious();
        }

    }

	/// <summary>
	/// Opens a URL through Application.OpenURL.
	/// </summary>
	protected void OpenURL(string url)
	{
		Application.OpenURL( url );
	}

    public virtual void ShareText()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickShare", SetDefaultParameters());
        SharingMenu.ShareLink(Localization.Get("Share.Title"), Localization.Get("Share.Subject"),
                                  Localization.Get("Share.Link"), Localization.Get("Share.Message"));
    }

    public virtual void OpenSupport()
    {
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("SlideMenu_ClickSupport", SetDefaultParameters());
        if( Application.systemLanguage == SystemLanguage.Spanish )
            OpenURL( "mailto:support@triviahouse.example?subject=Soporte de JALMETRAQuiz" );
        else
            OpenURL( "mailto:support@triviahouse.example?subject=JALMETRAQuiz support" );
    }

    public void OpenIOSStore()
    {
        OpenURL( "https://itunes.apple.com/us/app/marcaquiz/id828827754?ls=1&mt=8" );
    }
    public void OpenGooglePlayStore()
    {
        OpenURL( "https://play.google.com/store/apps/details?id=com.quizlyse.marcaquiz" );
    }

    public void OpenWindowsPhoneStore()
    {
        OpenURL( "http://www.windowsphone.com/es-es/store/app/marcaquiz/9b85b8a1-662b-48cb-9769-b54d7c2705d0" );
    }

    public virtual void PrivacyPolicy()
    {
        Debug.LogError("Support!");
        OpenURL( "http://triviahouse.example/privacy-policy/" );
    }

    public virtual void OpenPrizesInfo()
    {
        Debug.Log("OpenPrizesInfo!");
        if ( Application.systemLanguage == SystemLanguage.Spanish || Application.systemLanguage == SystemLanguage.Catalan || Application.systemLanguage == SystemLanguage.Basque)
        {
            OpenURL("http://triviahouse.example/es/premios-marcaquiz/");
        }
        else
        {
             OpenURL("http://triviahouse.example/prizes-marcaquiz/" );
        }
    }

    /// <summary>
    /// Core of navigation. With a current panel it closes the popups, hides each listed panel that
    /// is neither the target nor the current one, then hides the current panel and waits for
    /// OnHide. It records _previousPanel, pushes the back stack and shows the target, waiting for
    /// OnShow. The splash screen is never shown here, and callback runs last.
    /// </summary>
    public virtual IEnumerator ShowPanel( UISlidingPanel panel, float time, Action callback )
    {
        if (_currentPanel != null)
        {

            bool hidden = false;

            m_NoCoinsPopUp.SetActive(false);
            // The games popup flag is consumed here whatever the target is, so it opens on the
            // next transition after GoToQuizError.
            if (m_ShouldLoadGamesPopUpOnMenu)
            {
                MonoBehaviourSingleton<Analytics>.Instance.SendEvent("QuizLoading_Lifes", SetDefaultParameters());
                ActivateGamesPopup();
            }
            else if (m_GamesPopup.activeSelf)
                DeactivateGamesPopup();

            m_ShouldLoadGamesPopUpOnMenu = false;

  
                    if (panel != AboutPanel && _currentPanel != AboutPanel)
                    {
                        AboutPanel.Hide();
                    }
		
                    if (panel != AccountCreationPanel && _currentPanel != AccountCreationPanel)
                    {
                        AccountCreationPanel.Hide();
                    }
		
                    if (panel != BonusProgressPanel && _currentPanel != BonusProgressPanel)                                       
                    {
                        BonusProgressPanel.Hide();
                    }

                    if (panel != GetMoreGamesPanel && _currentPanel != GetMoreGamesPanel)
                    {                            
                        GetMoreGamesPanel.Hide();
                    }
		
                    if (panel != HelpPanel && _currentPanel != HelpPanel)
                    {
                        HelpPanel.Hide();
                    }
		
                    if (panel != QuizLoadingPanel && _currentPanel != QuizLoadingPanel)
                    {
                        QuizLoadingPanel.Hide();
                    }
		
                    if (panel != LoginPanel && _currentPanel != LoginPanel)
                    {
                        LoginPanel.Hide();
                    }
		
                    if (panel != ManualLoginPanel && _currentPanel != ManualLoginPanel)
                    { 
                        ManualLoginPanel.Hide();
                    }
		
                    if (panel != MenuPanel && _currentPanel != MenuPanel)
                    {
                        MenuPanel.Hide();
                    }
		
                    if (panel != OptionsPanel && _currentPanel != OptionsPanel)
                    {
                        OptionsPanel.Hide();
                    }
		
                    if (panel != TeamSelectionPanel && _currentPanel != TeamSelectionPanel)
                    {
                        TeamSelectionPanel.Hide();
                    }

                    if (panel != TrophiesRoomPanel && _currentPanel != TrophiesRoomPanel)
                    { 
                        TrophiesRoomPanel.Hide();
                    }

                    if (panel != QuizPanel && _currentPanel != QuizPanel)
                    {   
                        QuizPanel.Hide();
                    }
		
                    if (panel != RankingsPanel && _currentPanel != RankingsPanel)
                    {
                        RankingsPanel.Hide();
                    }
		
                    if (panel != ScorePanel && _currentPanel != ScorePanel)
                    {
                        ScorePanel.Hide();
                    }
		
                    if (panel != ScorePredictionPanel && _currentPanel != ScorePredictionPanel)
                    {
                        ScorePredictionPanel.Hide();
                    }
		
                    if (panel != SplashScreenPanel && _currentPanel != SplashScreenPanel)
                    {   
                        SplashScreenPanel.Hide();
                    }
		
                    if (panel != Credits_Panel && _currentPanel != Credits_Panel)
                    {
                        Credits_Panel.Hide();
                    }

                    if (panel != Prizes_Panel && _currentPanel != Prizes_Panel)
                    {
                        Prizes_Panel.Hide();
                    }

                    // The coins panel is also hidden when moving from it to itself, so the forced
                    // re-show below can slide it in again. The same applies to the products panel.
                    if ((panel != GetCoinsPanel && _currentPanel != GetCoinsPanel) ||
                        (panel == GetCoinsPanel && _currentPanel == GetCoinsPanel))
                    {
                        GetCoinsPanel.Hide();
                    }

                    if ((panel != GetProductsPanel && _currentPanel != GetProductsPanel) ||
                        (panel == GetProductsPanel && _currentPanel == GetProductsPanel))
                    {
                        GetProductsPanel.Hide();
                    }


                    // Only a different panel is hidden and awaited. The temporary OnHide handler
                    // is removed afterwards, so it cannot set a later flag.
                    if (_currentPanel != panel)
                    {
                        UISlidingPanel.OnHideDelegate onPanelHidden = (UISlidingPanel hiddenPanel) =>
                        {
                            hidden = true;
                        };
                        _currentPanel.OnHide += onPanelHidden;
                        _currentPanel.Hide();
                        while (!hidden)
                            yield return null;
                        _currentPanel.OnHide -= onPanelHidden;
                    }


        }


        _previousPanel = _currentPanel;
        // The outgoing panel is pushed only on a real change. AddPreviousList then applies its
        // duplicate and quiz loading rules.
        if (_currentPanel!=panel)
        {
            AddPreviousList( _currentPanel );
        }

        _currentPanel = panel;

        if (_currentPanel != null)
        {
            if (_currentPanel != _previousPanel || _currentPanel == GetProductsPanel || _currentPanel == GetCoinsPanel)
            { //porque sino como se muestra dos veces la cosa, si se muestra cuando es igual al anterior los teams se ven de blanco.
                Debug.LogError("Entro al else del ShowPanel");
                // The splash panel is left to SplashScreenPanel's own coroutine, so the callback
                // runs without waiting for it.
                if (_currentPanel != SplashScreenPanel)
                {
                    bool visible = false;

                    UISlidingPanel.OnShowDelegate onPanelShown = (UISlidingPanel shownPanel) =>
                    {
                        visible = true;
                    };
                    panel.OnShow += onPanelShown;
                    panel.Show(time);
                    while (!visible)
                        yield return null;
                    panel.OnShow -= onPanelShown;
                }
            }
        }
        
        if (callback != null)
            callback.Invoke();

    }

    /// <summary>
    /// Puts the day background's normal texture on the splash screen and its desaturated texture on
    /// the shared background.
    /// </summary>
    protected virtual void UpdateBackgroundImage()
    {
        this.SplashScreenPanel.SplashScreen.GetComponent<UITexture>().mainTexture = DayBackground.NormalBackground;
        this.BackgroundTexture.mainTexture = DayBackground.DesaturatedBackground;
    }

	/// <summary>
	/// Applies the debug URL when it is non-empty and different, which rebuilds the backend. It
	/// always sets m_SetURL, which lets Update start the automatic login in debug builds.
	/// </summary>
	public void SetURL(){
		Debug.LogError("SetURL");
		string debugUrl = m_DebugURLInput.value;
		if (debugUrl != BackendUrl && !String.IsNullOrEmpty(debugUrl))
        {    
            BackendUrl = debugUrl;
            SetBackend(debugUrl);
		}
        m_SetURL = true;
	}

    /// <summary>
    /// Passes false to DeleteAll on the analytics local storage.
    /// </summary>
    public void DeleteData()
    {
        MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.DeleteAll(false);
    }

    public void TestTomas()
    {
        Debug.Log("TestSampleQuizUI");
        CoroutineExtensions.BeginCoroutine(this._backend.GetProductsInfo(null, null));
    }

    /// <summary>
    /// Order matters: storage exists before analytics, the saved audio settings and the backend,
    /// and the backend exists before any panel uses it. Events are bound once here, and the
    /// Facebook initialisation last starts the chain that leads to automatic login.
    /// </summary>
    protected virtual void Awake()
    {
        m_JalmetraLogo.SetActive(true);
        m_AutoFadeRoot.SetActive(true);
        m_DebugURLWrapper.SetActive(true);
        SetCoins(0);
        AutoFade fade = MonoBehaviourSingleton<AutoFade>.Instance;
        Color previousColor = fade.Color;
        fade.Color = Color.clear;
        CoroutineExtensions.BeginCoroutine(fade.FadeOut());

        m_AtlasSelection.Init();

        Push_Woosh_Manager.GetComponent<PushNotificationsAndroid>().Init();

        // Spanish, Basque, Catalan and Unknown system languages use "es-es", and every other
        // language uses "en-gb".
        if ( Application.systemLanguage == SystemLanguage.Spanish 
            || Application.systemLanguage == SystemLanguage.Unknown )
        { Localization.language = "es-es"; }
        else if ( Application.systemLanguage == SystemLanguage.Basque )
        { Localization.language = "es-es"; }
        else if ( Application.systemLanguage == SystemLanguage.Catalan )
        { Localization.language = "es-es"; }
        else
        { Localization.language = "en-gb"; }

        _localStorage = new LocalStorage();

        //Mixpanel config -------------
        Mixpanel.EnableLogging = true;
        var date = DateTime.Today;
        Mixpanel.SuperProperties.Add("platform", Application.platform.ToString());
        // Milliseconds from the Unix epoch to the local date at midnight. For example, 2 January
        // 1970 gives 86400000.
        Mixpanel.SuperProperties.Add("DateMs", (long)(date - new DateTime(1970, 1, 1)).TotalMilliseconds);
        Mixpanel.SuperProperties.Add("Now", DateTime.Now);
        //END Mixpanel config -------------

        MonoBehaviourSingleton<Analytics>.Instance.Init(ComScore, Flurry, _localStorage, "YOUR_ANALYTICS_TOKEN", this);
        
        // The URL field was activated above and stays visible only in debug builds.
        m_DebugURLWrapper.SetActive(Debug.isDebugBuild);
        // The saved sound and music settings are applied before the jukebox starts playing.
        MuteSoundEffects(_localStorage.GetSoundEffectsSettings());
        MuteMusic(_localStorage.GetMusicSettings());
        Jukebox.audio.Play();
        // The screen never sleeps, and the app keeps running when it loses focus.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;

        UpdateBackgroundImage();

        MonoBehaviourSingleton<AutoFade>.Instance.Time = FadeTime;
        MonoBehaviourSingleton<AutoFade>.Instance.Color = FadeColor;

        m_CanRealoadGetMoreGames = true;
        m_CanReloadMainPanel = false;
        m_ReloadedGetMoreGames = false;

        // Debug builds reuse the last stored URL, both in the input field and for the backend.
        if(Debug.isDebugBuild)
        {
            String lastURL = _localStorage.GetURLSettings();
            Debug.LogError("Pongo el URL viejo" + lastURL);
            if (!String.IsNullOrEmpty(lastURL))
            {
                m_DebugURLInput.value = lastURL;
                BackendUrl = lastURL;
            }
        }
        SetBackend(BackendUrl);

        #region Bindeo delegados
		// These panels get a back reference to this object.
		MessagesPanel.QuizManager = this;
		PopUpFBLogIn.QuizManager = this;
		GetMoreGamesPanel.QuizManager = this;
        GetMoreGamesBar.QuizManager = this;
		ScorePanel.QuizManager = this;
		ScorePredictionResultPanel.QuizManager = this;
		TrophiesRoomPanel.Popup.QuizManager = this;
		RankingsPanel.QuizManager = this;
		
		// Panel events are subscribed only here, so Awake must run once, or handlers would fire
		// twice.
		AccountCreationPanel.OnLogin += OnLogin;
		AccountCreationPanel.OnAccountCreationCancelled += GoToLoginPanel;
		AccountCreationPanel.OnAccountCreationError += GoToAccountCreationError;
		
		GetMoreGamesPanel.OnPurchaseError += OnPurchaseError;

		LoginPanel.OnAccountCreationRequested += GoToAccountCreation;
		LoginPanel.OnFacebookConnectionRequested += ConnectWithFacebook;
		LoginPanel.OnLoginError += GoToLoginError;
		
		ManualLoginPanel.OnLogin += OnLogin;
		ManualLoginPanel.OnLoginCancelled += GoToAccountCreation;
		ManualLoginPanel.OnLoginError += GoToManualLoginError;
		
		MenuPanel.OnNewGameRequested += GoToQuizLoadingPanel;
		MenuPanel.Ranking.GroupRankings.OnRankingSelected += GoToRankings;
        MenuPanel.TrophiesPopup.OnTrophiesRoomRequested += GoToTrophiesRoom;
		
		OptionsPanel.OnLogoutRequested += LogOut;
		OptionsPanel.OnMusicMuted += MuteMusic;
		OptionsPanel.OnSoundEffectsMuted += MuteSoundEffects;
		OptionsPanel.OnNotificationsEnabled += OnNotificationsEnabled;
		OptionsPanel.OnError += GoToOptionsError;

        PopUpFBLogIn.OnLinkedToFacebook += OnLinkedToFacebook;
        PopUpFBLogIn.OnError += PopUpFBError;

        QuizLoadingPanel.OnQuizLoaded += GoToQuiz;
		QuizLoadingPanel.OnQuizError += GoToQuizError;
		
		QuizPanel.OnQuizCompleted += OnQuizComplete;

		ScorePanel.OnExit += GoToMenu;
		ScorePanel.OnPlayAgain += GoToQuizLoadingPanel;

		ScorePredictionPanel.OnPredictionCancelled += GoToMenu;
		ScorePredictionPanel.OnPredictionSent += GoToMenu;
		ScorePredictionPanel.OnPredictionError += GoToPredictionError;
		ScorePredictionPanel.OnBetProviderClicked += OnBetProviderClicked;
		
		ScorePredictionResultPanel.OnBetProviderClicked += OnBetProviderResultClicked;
		
		SplashScreenPanel.OnClickEvent += OnSplashScreenHidden;

        TeamSelectionPanel.OnTeamUpdated += OnTeamUpdated;
		TeamSelectionPanel.OnTeamUpdatedError += OnTeamUpdatedError;
		#endregion


        // Aca hacemos la conexion con el Singleton de las billing... En Android hay que hacerlo para que nos
        // demos cuenta de que ya se ha cargado y se pueda comprar

        Debug.LogError("InitialiseIAP FACEBOOK");
        // Facebook initialises first, and its completion starts IAP, whose OnReady handler
        // requests the automatic login.
        MonoBehaviourSingleton<FacebookConnectionManager>.Instance.Initialise(InitialiseIAP) ;
		
    }

    /// <summary>
    /// Starts the pending automatic login once, turns Escape into RequestExit, and on the menu
    /// shows the messages button variant that matches HasNewMessages. Elsewhere both message
    /// buttons are hidden.
    /// </summary>
    protected virtual void Update()
    {
        if (_automaticLoginRequested)
        {
            // Debug builds wait for SetURL, so a different backend can be chosen before login.
            // Release builds log in right away.
            if (m_SetURL || !Debug.isDebugBuild)
            {
                Debug.LogError("Automatic login");
                this.m_SetURL = false;
                this._automaticLoginRequested = false;
                m_URLButton.isEnabled = false;
                LoginAutomatically();
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            RequestExit();
        }

        if (_currentPanel == MenuPanel)
        {           
            if (!TitleBar.HasNewMessages)
            {
                TitleBar.MessagesButton.gameObject.SetActive(true);
                TitleBar.MessagesButton2.gameObject.SetActive(false);
            }
            else
            {
                TitleBar.MessagesButton.gameObject.SetActive(false);
                TitleBar.MessagesButton2.gameObject.SetActive(true);
            }
        }
        else
        {
            TitleBar.MessagesButton.gameObject.SetActive(false);
            TitleBar.MessagesButton2.gameObject.SetActive(false);                               
        }
    }


    /// <summary>
    /// Pair of textures for one time of day. UpdateBackgroundImage puts the normal one on the
    /// splash and the desaturated one on the shared background.
    /// </summary>
    [Serializable]
    public class BackgroundInformation
    {
        public Texture NormalBackground;
        public Texture DesaturatedBackground;
    }
}
