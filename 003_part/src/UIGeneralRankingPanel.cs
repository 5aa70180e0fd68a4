/*
 * Shows ranking tables for a season or monthly period, switched by tabs for the general list, the
 * Facebook friends list and the player's own group, plus a panel for searching groups. The
 * GeneralRanking setter sorts the backend's named rankings into six slots, lays out and picks the
 * tabs, and redraws through UpdateGUI, which reads the slot chosen by _rankingType and
 * _seasonSelected. OnClick is attached in OnShowFinished and detached in Hide. Tab clicks only
 * change state and redraw, while search, join and leave start coroutines; a successful join or
 * leave reloads through LoadRankings, which feeds the setter again. Update polls the search text
 * each frame to decide whether the join button is offered.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;

#pragma warning disable 0618 // To remove the warnings about the deprecated properties

public class UIGeneralRankingPanel : UISlidingPanel
{
	/// <summary>
	/// Sprite heights that UpdateGUI gives the tab buttons: the active tab gets
	/// SelectedButtonHeight and the others UnselectedButtonHeight, so with these defaults the
	/// active tab is 8 units taller.
	/// </summary>
	public int SelectedButtonHeight = 38;
	public int UnselectedButtonHeight = 30;

	[SerializeField]
	public UIInput SearchGroupInput;
	
	[SerializeField]
	public Collider SearchGroupButton;
	
	[SerializeField]
	public Collider SearchPanelButton;
	
	[SerializeField]
	public Collider JoinToGroupButton;
	
	[SerializeField]
	public Collider DisconnectFromGroupButton;
	
	[SerializeField]
	public Collider DisconnectFromGroupYesButton;
	
	[SerializeField]
	public Collider DisconnectFromGroupNoButton;
	
	[SerializeField]
	public Collider GeneralRankingButton;
	
	[SerializeField]
	public Collider FacebookRankingButton;
	
	[SerializeField]
	public Collider GroupRankingButton;
	
	[SerializeField]
	public GameObject ButtonBar;
	
	[SerializeField]
	public GameObject DisconnectionConfirmationPopup;
	
	[SerializeField]
	public GameObject SearchPanel;
	
	[SerializeField]
	public UILabel GroupNameLabel;
	
	[SerializeField]
	public GameObject RankingPanel;
	
	[SerializeField]
	public UILabel SeasonLabel;
	
	[SerializeField]
	public Collider SeasonButton;
	
	[SerializeField]
	public UISprite SeasonBackgroundSprite;
	
	[SerializeField]
	public UISprite SeasonArrowSprite;
	
	[SerializeField]
	public Collider MonthButton;
	
	[SerializeField]
	public UILabel MonthLabel;
	
	[SerializeField]
	public UISprite MonthBackgroundSprite;
	
	[SerializeField]
	public UISprite MonthArrowSprite;
	
	[SerializeField]
	public Transform Top3Transform;
	
	[SerializeField]
	public Transform Bottom3Transform;
	
	[SerializeField]
	public Transform SeparatorTransform;
	
	/// <summary>
	/// Row widgets filled in order from the selected ranking's entries; rows past the entry count
	/// are hidden. UpdateGUI and SetDefaultAvatars index every element without a null check.
	/// </summary>
	[SerializeField]
	public List<UIUserRanking> Rankings = new List<UIUserRanking>();
	
	/// <summary>
	/// Search result rows. UpdateSearchResults fills them in order, and OnShowFinished and Hide
	/// wire their join buttons; null slots are skipped in both places.
	/// </summary>
	[SerializeField]
	public List<UIGroupRankingDescription> Groups = new List<UIGroupRankingDescription>();
	
	/// <summary>
	/// Tab colors: UpdateGUI gives the active tab the Selected pair and every other tab the
	/// Deselected pair.
	/// </summary>
	[SerializeField]
	public Color SelectedGroupBackgroundColor = new Color32( 56, 56, 56, 255);
	
	[SerializeField]
	public Color SelectedGroupLabelColor = new Color32(182, 181, 186, 255);
	
	[SerializeField]
	public Color DeselectedGroupBackgroundColor = new Color32(255, 0, 48, 255);
	
	[SerializeField]
	public Color DeselectedGroupLabelColor = new Color32(101, 3, 22, 255);
	
	/// <summary>
	/// Colors for the season and month toggles; the active period gets the Selected pair.
	/// </summary>
	[SerializeField]
	public Color SelectedPeriodBackgroundColor = Color.white;
	
	[SerializeField]
	public Color SelectedPeriodLabelColor = new Color32(255, 0, 48, 255);
	
	[SerializeField]
	public Color DeselectedPeriodBackgroundColor = new Color32(255, 0, 48, 255);
	
	[SerializeField]
	public Color DeselectedPeriodLabelColor = Color.white;
	
	/// <summary>
	/// Colors for rows of other players; the Player set below is used only for the row whose
	/// position equals the ranking's PlayerPosition.
	/// </summary>
	[SerializeField]
	public Color RankingBackgroundColor = new Color32(56, 56, 56, 255);
	
	[SerializeField]
	public Color RankingGeneralBackgroundColor = new Color32(45, 45, 45, 255);
	
	[SerializeField]
	public Color RankingNicknameBackgroundColor = new Color32(87, 87, 88, 255);
	
	[SerializeField]
	public Color RankingPositionFontColor = new Color32(255, 185, 0, 255);
	
	[SerializeField]
	public Color RankingPointsFontColor = new Color32(255, 185, 0, 255);
	
	[SerializeField]
	public Color RankingNicknameFontColor = new Color32(182, 181, 186, 255);
	
	[SerializeField]
	public Color PlayerRankingBackgroundColor = new Color32(255, 185, 0, 255);
	
	[SerializeField]
	public Color PlayerRankingGeneralBackgroundColor = new Color32(255, 185, 0, 255);
	
	[SerializeField]
	public Color PlayerRankingNicknameBackgroundColor = new Color32(190, 139, 6, 255);
	
	[SerializeField]
	public Color PlayerRankingPositionFontColor = new Color32(56, 56, 56, 255);
	
	[SerializeField]
	public Color PlayerRankingPointsFontColor = Color.white;
	
	[SerializeField]
	public Color PlayerRankingNicknameFontColor = Color.white;

  [SerializeField]
  public GameObject m_Prize_1_Month;
  [SerializeField]
  public GameObject m_Prize_2_Month;
  [SerializeField]
  public GameObject m_Prize_3_Month;
  [SerializeField]
  public GameObject m_Prize_1_Season;
  [SerializeField]
  public GameObject m_Prize_2_Season;
  [SerializeField]
  public GameObject m_Prize_3_Season;

 
  /// <summary>
  /// Base local position of each row's GeneralBackground. The player's row is drawn 7.4 units below
  /// it.
  /// </summary>
  protected Vector3 m_BackgroundPosition;

  protected int m_LastBanerPosition;

  protected bool m_ShowPrizes = true;
	
	/// <summary>
	/// A backend ranking name is a period prefix (SeasonRankingString or MonthRankingString)
	/// followed by a kind. The kind is compared with these two strings ignoring case, and any other
	/// kind is taken as the name of the player's group.
	/// </summary>
	protected static readonly string FacebookRankingString = "Facebook";
	
	protected static readonly string GeneralRankingString = "General";
	
	protected static readonly string SeasonRankingString = "Global_";
	
	protected static readonly string MonthRankingString = "Monthly_";
	
	protected GeneralRanking _generalRanking;
	
	protected RankingType _rankingType;
	
	/// <summary>
	/// One slot for each period and kind, filled by the GeneralRanking setter and read through
	/// SelectedRanking. A slot stays null when no ranking name matched it.
	/// </summary>
	protected GroupRanking _groupSeasonRanking;
	
	protected GroupRanking _groupMonthRanking;
	
	protected GroupRanking _facebookSeasonRanking;
	
	protected GroupRanking _facebookMonthRanking;
	
	protected GroupRanking _generalSeasonRanking;
	
	protected GroupRanking _generalMonthRanking;
	
	/// <summary>
	/// True shows the season slots and false the monthly ones. The GeneralRanking setter resets it
	/// to true.
	/// </summary>
	protected bool _seasonSelected = true;
	
	/// <summary>
	/// Text of the last search the backend answered. ShowSearchPanel clears it, and Update compares
	/// the input against it.
	/// </summary>
	protected string _lastSearch = string.Empty;
	
	public QuizlyBackend Backend
	{
		get;
		set;
	}
	
	public QuizGUI QuizManager
	{
		get;
		set;
	}
	
	/// <summary>
	/// Picks the period first, then the kind. Any type other than General or Facebook falls through
	/// to the group slots. The result can be null; UpdateGUI treats that as zero entries.
	/// </summary>
	public GroupRanking SelectedRanking
	{
		get
		{
			if(_seasonSelected)
			{
				if(_rankingType == RankingType.General)
					return _generalSeasonRanking;
				else if(_rankingType == RankingType.Facebook)
					return _facebookSeasonRanking;
				else
					return _groupSeasonRanking;
				
			}
			else
			{
				if(_rankingType == RankingType.General)
					return _generalMonthRanking;
				else if(_rankingType == RankingType.Facebook)
					return _facebookMonthRanking;
				else
					return _groupMonthRanking;
			}
		}
	}
	
	public GeneralRanking GeneralRanking
	{
		get	{ return _generalRanking; }
		
		set
		{
			// All six slots are cleared before the parse, so a kind missing from the new data
			// cannot keep a ranking from an earlier load.
			_generalRanking = value;
			
			_groupMonthRanking = null;
			_groupSeasonRanking = null;
			
			_facebookMonthRanking = null;
			_facebookSeasonRanking = null;
			
			_generalMonthRanking = null;
			_generalSeasonRanking = null;
			
			string groupName = null;
			// A null ranking or a null list leaves every slot empty. That hides all three tabs,
			// and the code below forces the search panel open.
			if(_generalRanking != null && value.GroupRankings != null)
			{
				foreach(GroupRanking groupRanking in value.GroupRankings)
				{
					if(groupRanking != null && !string.IsNullOrEmpty(groupRanking.GroupName))
					{
						// Example: "Global_General" fills _generalSeasonRanking,
						// "Monthly_facebook" fills _facebookMonthRanking, and "Global_Chess" fills
						// _groupSeasonRanking with the label "CHESS". When several names map to
						// one slot, the last one in the list wins.
						if(groupRanking.GroupName.StartsWith(SeasonRankingString))
						{
							int initIndex = SeasonRankingString.Length;
							// A name that is only the prefix, such as "Global_", has no kind after
							// it and is skipped.
							if(initIndex < groupRanking.GroupName.Length)
							{
								string substr = groupRanking.GroupName.Substring(initIndex);
								if(string.Equals(GeneralRankingString, substr, StringComparison.InvariantCultureIgnoreCase))
								{
									//General
									
									_generalSeasonRanking = groupRanking;
								}
								else if(string.Equals(FacebookRankingString, substr, StringComparison.InvariantCultureIgnoreCase))
								{
									//Facebook
									
									_facebookSeasonRanking = groupRanking;
								}
								else
								{
									//Group
									
									_groupSeasonRanking = groupRanking;
									// Only the season group name sets the label text. The label is
									// later passed to DisconnectFromGroup as the group to leave.
									groupName = substr.ToUpper();
								}
							}
						}
						else if(groupRanking.GroupName.StartsWith(MonthRankingString))
						{
							int initIndex = MonthRankingString.Length;
							if(initIndex < groupRanking.GroupName.Length)
							{
								string substr = groupRanking.GroupName.Substring(initIndex);
								
								if(string.Equals(GeneralRankingString, substr, StringComparison.InvariantCultureIgnoreCase))
								{
									//General
									
									_generalMonthRanking = groupRanking;
								}
								else if(string.Equals(FacebookRankingString, substr, StringComparison.InvariantCultureIgnoreCase))
								{
									//Facebook
									
									_facebookMonthRanking = groupRanking;
								}
								else
								{
									//Group
									
									_groupMonthRanking = groupRanking;
								}
							}
						}
					}
				}
			}
			
			// Each newly loaded data set starts on the season view.
			_seasonSelected = true;
			// Visible tabs are placed left to right, starting at x = -124 and stepping by 124, in
			// the order group, Facebook, general. With all three shown they sit at -124, 0 and
			// 124. Without the group tab, Facebook starts at -124.
			float space = 124f;
			float offset = -space;
			// A kind gets a tab only when both its season and month rankings exist. A group with
			// both periods becomes the default tab, and the leave button replaces the join button.
			if(_groupSeasonRanking != null && _groupMonthRanking != null)
			{
				GroupRankingButton.gameObject.SetActive(true);
				JoinToGroupButton.gameObject.SetActive(false);
				DisconnectFromGroupButton.gameObject.SetActive(true);
				
				GroupRankingButton.transform.localPosition = new Vector3(offset, 0.0f, 0.0f);
				GroupNameLabel.text = groupName;
				_rankingType = RankingType.Group;
				
				offset += space;
			}
			else
			{
				GroupRankingButton.gameObject.SetActive(false);
				JoinToGroupButton.gameObject.SetActive(true);
				DisconnectFromGroupButton.gameObject.SetActive(false);
				
				// Without a group, the default is Facebook when both its periods exist and General
				// otherwise, even if the general tab itself ends up hidden.
				if(_facebookSeasonRanking != null && _facebookMonthRanking != null)
					_rankingType = RankingType.Facebook;
				else
					_rankingType = RankingType.General;
			}
			
			if(_facebookSeasonRanking != null && _facebookMonthRanking != null)
			{
				FacebookRankingButton.gameObject.SetActive(true);
				FacebookRankingButton.transform.localPosition = new Vector3(offset, 0.0f, 0.0f);
				offset += space;
			}
			else
			{
                FacebookRankingButton.gameObject.SetActive(false);
			}
			
			if(_generalSeasonRanking != null && _generalMonthRanking != null)
			{
				GeneralRankingButton.gameObject.SetActive(true);
				GeneralRankingButton.transform.localPosition = new Vector3(offset, 0.0f, 0.0f);
				offset += space;
			}
			else
			{
				GeneralRankingButton.gameObject.SetActive(false);
			}
			
			// With no tab at all, the search tab button is hidden and the search panel is forced
			// open. Without a group tab, the search tab is offered. When the group tab is shown,
			// the search tab is hidden.
			if(!FacebookRankingButton.gameObject.activeSelf 
			   && !GeneralRankingButton.gameObject.activeSelf
			   && !GroupRankingButton.gameObject.activeSelf)
			{
				SearchPanelButton.gameObject.SetActive(false);
				ShowSearchPanel();
			}
			else if(!GroupRankingButton.gameObject.activeSelf)
			{
				SearchPanelButton.gameObject.SetActive(true);
				ShowRankingPanel();
			}
			else
			{
				SearchPanelButton.gameObject.SetActive(false);
				ShowRankingPanel();
			}
			
			// Runs after the panel switch because UpdateGUI reads SearchPanel.activeSelf to choose
			// the tab highlighting.
			UpdateGUI();
		}
	}

	/// <summary>
	/// Detaches OnClick from the same buttons and result rows that OnShowFinished attached it to. A
	/// button left attached would get a second OnClick after the next show.
	/// </summary>
	public override void Hide(float time)
	{
		UIEventListener.Get(GeneralRankingButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(FacebookRankingButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(GroupRankingButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(SearchGroupButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(SearchPanelButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(JoinToGroupButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(DisconnectFromGroupButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(DisconnectFromGroupYesButton.gameObject).onClick -= OnClick;
        UIEventListener.Get(DisconnectFromGroupNoButton.gameObject).onClick -= OnClick;
		UIEventListener.Get(MonthButton.gameObject).onClick -= OnClick;
	    UIEventListener.Get(SeasonButton.gameObject).onClick -= OnClick;

        foreach(var group in Groups)
        {
            if(group != null)
            {
                if (group.JoinButton != null)
                {
                    UIEventListener.Get(group.JoinButton.gameObject).onClick -= OnClick;
                }
            }
        }

		Hide_Impl(time);
	}
	
	/// <summary>
	/// _wasAlreadyVisible comes from the base class. Only a fresh show hides all result rows, by
	/// passing null to UpdateSearchResults, and sends the start event.
	/// </summary>
	public override void Show(float time)
	{
		Show_Impl(time);
		
		if(!_wasAlreadyVisible)
		{
			UpdateSearchResults(null);
		  	MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Start", QuizManager.SetDefaultParameters()); 
		}
	}
	
	/// <summary>
	/// Handlers attach only once the show transition has finished, and only when the panel was not
	/// already visible. This keeps one subscription per show and hide cycle.
	/// </summary>
	protected override void OnShowFinished()
	{
		if(!_wasAlreadyVisible)
		{
			UIEventListener.Get(GeneralRankingButton.gameObject).onClick += OnClick;
			UIEventListener.Get(FacebookRankingButton.gameObject).onClick += OnClick;
            UIEventListener.Get(GroupRankingButton.gameObject).onClick += OnClick;
            UIEventListener.Get(SearchGroupButton.gameObject).onClick += OnClick;
            UIEventListener.Get(SearchPanelButton.gameObject).onClick += OnClick;
            UIEventListener.Get(JoinToGroupButton.gameObject).onClick += OnClick;
            UIEventListener.Get(DisconnectFromGroupButton.gameObject).onClick += OnClick;
            UIEventListener.Get(DisconnectFromGroupYesButton.gameObject).onClick += OnClick;
            UIEventListener.Get(DisconnectFromGroupNoButton.gameObject).onClick += OnClick;
			UIEventListener.Get(MonthButton.gameObject).onClick += OnClick;
	        	    UIEventListener.Get(SeasonButton.gameObject).onClick += OnClick;
            foreach(var group in Groups)
            {
                if(group != null)
                {
                    if (group.JoinButton != null)
                    {
                        UIEventListener.Get(group.JoinButton.gameObject).onClick += OnClick;
                    }
                }
            }
		}

		OnShowFinished_Impl();
	}
	
	/// <summary>
	/// One handler serves every button. It matches the sender against each button's GameObject in
	/// turn, and any unmatched sender is looked up among the search result join buttons.
	/// </summary>
	protected virtual void OnClick(GameObject button)
	{
		// Read before any branch switches panels. A tab click acts when the search panel is open
		// or when the tab differs from the current one, so clicking the active tab from the
		// ranking view does nothing.
		bool isSearchPanelEnabled = SearchPanel.activeInHierarchy;
		if(SeasonButton.gameObject == button)
		{
			//Temporada
			if(!_seasonSelected)
			{
		       MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Season", QuizManager.SetDefaultParameters()); 
				_seasonSelected = true;
				UpdateGUI();
			}
		}
		else if(MonthButton.gameObject == button)
		{
			//Mes
			if(_seasonSelected)
			{
		        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Monthly", QuizManager.SetDefaultParameters()); 
				_seasonSelected = false;
				UpdateGUI();
			}
		}
		else if(GeneralRankingButton.gameObject == button)
		{
			//Ranking general
			if(isSearchPanelEnabled || _rankingType != RankingType.General)
			{
		        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_General", QuizManager.SetDefaultParameters()); 
                // Only this tab sets m_ShowPrizes back to true; opening the search panel sets it
                // false, and the other tabs leave it unchanged.
                m_ShowPrizes = true;
				_rankingType = RankingType.General;
				ShowRankingPanel();
				UpdateGUI();
			}
		}
		else if(FacebookRankingButton.gameObject ==  button)
		{
			//Ranking de Facebook
			if(isSearchPanelEnabled || _rankingType != RankingType.Facebook)
			{
		        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Facebook", QuizManager.SetDefaultParameters()); 
				_rankingType = RankingType.Facebook;
				ShowRankingPanel();
				UpdateGUI();
			}
		}
		else if(GroupRankingButton.gameObject == button)
		{
			//Ranking de grupo
			if(isSearchPanelEnabled || _rankingType != RankingType.Group)
			{
		        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Group", QuizManager.SetDefaultParameters()); 
				_rankingType = RankingType.Group;
				ShowRankingPanel();
				UpdateGUI();
			}
		}
		else if(SearchPanelButton.gameObject == button)
		{
			//Search panel
			if(!isSearchPanelEnabled)
			{
		        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Search", QuizManager.SetDefaultParameters()); 
			    m_ShowPrizes = false;
     			ShowSearchPanel();
 
				UpdateGUI();
			}
		}
		else if(SearchGroupButton.gameObject == button)
		{
			//Busqueda
			Dictionary<string, string> groupParams = new Dictionary<string, string>();
			groupParams = QuizManager.SetDefaultParameters();
			groupParams.Add("Ranking_SearchValue", SearchGroupInput.value);
		    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_PerformSearch", groupParams); 
			// The input text is captured now, so later edits do not change the request that is
			// already running.
			CoroutineExtensions.BeginCoroutine(SearchGroup(SearchGroupInput.value));
		}
		else if(JoinToGroupButton.gameObject == button)
		{
			Debug.Log("JoinGroup1");
		    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Join", QuizManager.SetDefaultParameters()); 
			//Join
			CoroutineExtensions.BeginCoroutine(JoinToGroup(SearchGroupInput.value));
		}
		else if(DisconnectFromGroupButton.gameObject == button)
		{
		    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_LeaveGroup", QuizManager.SetDefaultParameters()); 
			ShowDisconnectionConfirmationPopup();
		}
		else if(DisconnectFromGroupYesButton.gameObject == button)
		{
		    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Confirm", QuizManager.SetDefaultParameters()); 
			//Desconectar
			CoroutineExtensions.BeginCoroutine(DisconnectFromGroup(GroupNameLabel.text));
		}
		else if(DisconnectFromGroupNoButton.gameObject == button)
		{
		    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Ranking_Decline", QuizManager.SetDefaultParameters()); 
			// Declining only returns to the ranking view; no backend call is made.
			ShowRankingPanel();
		}
		else
		{
			Debug.Log("JoinGroup2");
			//Busqueda seleccionada
			foreach(var groupPanel in Groups)
			{
				if(groupPanel != null && groupPanel.JoinButton != null && groupPanel.JoinButton.gameObject == button)
				{
					CoroutineExtensions.BeginCoroutine(JoinToGroup(groupPanel.GroupRankingDescription.Name));
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Asks the backend to leave the group, and on success reloads the rankings so the setter
	/// rebuilds the tabs without the group. A failure to leave and a failure to reload both go to
	/// onError. For page-not-found or gateway-timeout errors, the error panel gets a retry that
	/// fades back to the rankings panel and calls this method again with the same name. Any other
	/// error gets a null action.
	/// </summary>
	protected virtual IEnumerator DisconnectFromGroup(string groupName)
	{
		Action<string, JsonError> onError = (group, error) =>
		{
			Action action = null;
			if(error != null)
			{
				if(error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout)
				{
					action = () =>
					{
						CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(QuizManager.ShowPanel(QuizManager.RankingsPanel, QuizManager.PanelTransitionTime,
						() => CoroutineExtensions.BeginCoroutine(DisconnectFromGroup(group)))));
					};
				}
			}
			
			QuizManager.LoadErrorPanel(error, QuizManager.LoginAutomatically, action);
		};
		
		yield return CoroutineExtensions.BeginCoroutine(Backend.DisconnectFromGroup(groupName, group => 
		{ 
			CoroutineExtensions.BeginCoroutine(LoadRankings(null, error => { onError(groupName, error); }));
		},
		(group, error) => { onError(group, error); }));
	}
	
	/// <summary>
	/// Same flow as DisconnectFromGroup, but joins instead of leaving. The retry action calls
	/// JoinToGroup again with the group name the error callback reports.
	/// </summary>
	protected virtual IEnumerator JoinToGroup(string groupName)
	{
		Action<string, JsonError> onError = (group, error) =>
		{
			Action action = null;
			if(error != null)
			{
				if(error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout)
				{
					action = () =>
					{
						CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(QuizManager.ShowPanel(QuizManager.RankingsPanel, QuizManager.PanelTransitionTime, 
						() => CoroutineExtensions.BeginCoroutine(JoinToGroup(group)))));
					};
				}
			}
			
			QuizManager.LoadErrorPanel(error, QuizManager.LoginAutomatically, action);
		};
		
		yield return CoroutineExtensions.BeginCoroutine(Backend.JoinToGroup(groupName, group => 
		{ 
			CoroutineExtensions.BeginCoroutine(LoadRankings(null, error => { onError(groupName, error); }));
		}, 
		(group, error) => { onError(group, error); }));
	}
	
	/// <summary>
	/// Fetches the rankings with no token first. On success it sets GeneralRanking and then calls
	/// onComplete. On an invalid Facebook token it opens a session and, once connected, repeats the
	/// request with the new token. The coroutine ends only when done is set, so a caller yielding
	/// on it also waits through that login.
	/// </summary>
	public virtual IEnumerator LoadRankings(OnRankingLoadedDelegate onComplete, OnErrorDelegate onError)
	{
		bool done = false;
		yield return CoroutineExtensions.BeginCoroutine(Backend.GetRanking(null, (GeneralRanking ranking) =>
		{
			// The setter opens the ranking panel, or the search panel when no tab is left.
			GeneralRanking = ranking;
			
			done = true;
			if(onComplete != null)
				onComplete(ranking);
		}, 
		(JsonError error) =>
		{
			if(error != null && error.Status == JsonStatus.InvalidFacebookToken)
			{
				// Declared as null first so each lambda can refer to both handlers and remove
				// them. That makes the pair one-shot: a later connection event does not trigger
				// another fetch.
				FacebookConnectionManager.OnConnectionSuccessfulDelegate onConnectionSuccessful = null;
				FacebookConnectionManager.OnConnectionErrorDelegate onConnectionError = null;
				
				var manager = MonoBehaviourSingleton<FacebookConnectionManager>.Instance;
				onConnectionSuccessful = (oAuth) =>
				{
					manager.OnConnectionSuccessful -= onConnectionSuccessful;
					manager.OnConnectionError -= onConnectionError;
					
					CoroutineExtensions.BeginCoroutine(Backend.GetRanking(oAuth, (GeneralRanking ranking) =>
					{
						GeneralRanking = ranking;
						
						done = true;
						if(onComplete != null)
							onComplete(ranking);
					}, 
					(JsonError e) =>
					{
						done = true;
						if(onError != null)
							onError(e);
					}));
				};
				
				onConnectionError = (e) =>
				{
					manager.OnConnectionSuccessful -= onConnectionSuccessful;
					manager.OnConnectionError -= onConnectionError;
					
					done = true;
					// Reports the original ranking error, not the connection error e.
					if(onError != null)
						onError(error);
				};
			
				manager.OnConnectionSuccessful += onConnectionSuccessful;
				manager.OnConnectionError += onConnectionError;
				
				manager.OpenSession();
			}
			else
			{
				done = true;
				if(onError != null)
					onError(error);
			}
		}));
		
		// The backend callbacks can fire after its coroutine has returned, as in the login path,
		// so the method polls done once per frame.
		while(!done)
			yield return null;
	}
	
	/// <summary>
	/// Fades the screen out and passes the search text with 0 and 6 to the backend search. On
	/// success it fades back in, fills the result rows, and stores the searched text the backend
	/// reports into _lastSearch. Storing that text is what lets Update offer the join button.
	/// </summary>
	protected virtual IEnumerator SearchGroup(string search)
	{
		AutoFade fade = MonoBehaviourSingleton<AutoFade>.Instance;
		
		CoroutineExtensions.BeginCoroutine(fade.FadeOut());
		
		yield return CoroutineExtensions.BeginCoroutine(Backend.SearchGroup(search, 0, 6, (searchText, groups) =>
		{
			CoroutineExtensions.BeginCoroutine(fade.FadeIn());
			UpdateSearchResults(groups);
			_lastSearch = searchText;
		}, 
		(group, error) =>
		{
			Action action = null;
			if(error != null)
			{
				if(error.Status == JsonStatus.PageNotFound || error.Status == JsonStatus.GatewayTimeout)
				{
					action = () =>
					{	
						CoroutineExtensions.BeginCoroutine(fade.FadeIn());
						// The retry fades back to the rankings panel and runs the same search
						// again.
						CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.Fade(QuizManager.ShowPanel(QuizManager.RankingsPanel, QuizManager.PanelTransitionTime, () => CoroutineExtensions.BeginCoroutine(SearchGroup(search)))));
					};
				}
			}
			
			QuizManager.LoadErrorPanel(error, QuizManager.LoginAutomatically, action);
		}));
	}
	
	/// <summary>
	/// Fills non-null rows in order, one per non-null description. Null rows and null descriptions
	/// are skipped, and results beyond the last row are dropped. Every row after the last one
	/// filled is then hidden, so null input hides all rows. Example: with three rows, row 1 null,
	/// and two results, the results go to rows 0 and 2, and nothing is left to hide.
	/// </summary>
	protected virtual void UpdateSearchResults(IEnumerable<GroupRankingDescription> groups)
	{
		int rowIndex = 0;
		if(groups != null)
		{
			foreach(var groupDescription in groups)
			{
				while(rowIndex < Groups.Count && Groups[rowIndex] == null)
					++rowIndex;
				if(rowIndex >= Groups.Count)
					break;
			
				if(groupDescription != null)
				{
					if(Groups[rowIndex] != null)
					{
						Groups[rowIndex].GroupRankingDescription = groupDescription;
						Groups[rowIndex].gameObject.SetActive(true);
						++rowIndex;
					}
				}
			}
		}
		
		for(int i = rowIndex; i < Groups.Count; ++i)
		{
			if(Groups[i] != null)
				Groups[i].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// The three panel methods each leave exactly one of the confirmation popup, ranking panel and
	/// search panel active. The popup also hides the tab bar.
	/// </summary>
	protected virtual void ShowDisconnectionConfirmationPopup()
	{
		ButtonBar.SetActive(false);
		SearchPanel.SetActive(false);
		RankingPanel.SetActive(false);
		DisconnectionConfirmationPopup.SetActive(true);
	}
	
	protected virtual void ShowRankingPanel()
	{
		ButtonBar.SetActive(true);
		RankingPanel.SetActive(true);
		SearchPanel.SetActive(false);
		DisconnectionConfirmationPopup.SetActive(false);
	}
	
	protected virtual void ShowSearchPanel()
	{
		// Guarded so opening the panel again does not clear _lastSearch or reset the search and
		// join buttons.
		if(!SearchPanel.activeInHierarchy)
		{
			ButtonBar.SetActive(true);
			SearchPanel.SetActive(true);
			SearchGroupButton.gameObject.SetActive(true);
			JoinToGroupButton.gameObject.SetActive(false);
			RankingPanel.SetActive(false);
			DisconnectionConfirmationPopup.SetActive(false);
			_lastSearch = string.Empty;
		}
	}
	
	/// <summary>
	/// Puts the default avatar on every row before new avatar URLs load, so a reused row does not
	/// keep the previous entry's picture while loading.
	/// </summary>
	protected virtual void SetDefaultAvatars()
	{
		for(int i = 0; i < Rankings.Count; ++i)
		{
			Rankings[i].UpdateAvatar(MonoBehaviourSingleton<DefaultTextures>.Instance.DefaultAvatar);
		}
	}
	
	/// <summary>
	/// Redraws the rows, separator, period toggles and tab styles from SelectedRanking,
	/// _seasonSelected, _rankingType and whether the search panel is active. It changes no ranking
	/// state, so it can be called after any of those change.
	/// </summary>
	protected virtual void UpdateGUI()
	{
		SetDefaultAvatars();
		
		GroupRanking ranking = SelectedRanking;
		
		int count = ranking != null && ranking.Rankings != null ? ranking.Rankings.Count : 0;
		for(int i = 0;
		i < Rankings.Count && i < count;
		++i)
		{
			UIUserRanking rankingUI = Rankings[i];
			rankingUI.gameObject.SetActive(true);
			rankingUI.Ranking = ranking.Rankings[i];

      // The background is reset to the base position only when its x matches the base x. This
      // removes the 7.4 unit drop left over if the row last showed the player.
      if(m_BackgroundPosition.x == rankingUI.GeneralBackground.transform.localPosition.x)
      {
        rankingUI.GeneralBackground.transform.localPosition = m_BackgroundPosition;
      }

			// The player's row is found by comparing positions with PlayerPosition. Entries
			// sharing that position would all be highlighted.
			if(ranking.Rankings[i].CurrentPosition == ranking.PlayerPosition)
			{
				//The user is you
				rankingUI.Background.color = PlayerRankingBackgroundColor;
				rankingUI.GeneralBackground.spriteName = "userrank_highlight_back";
				rankingUI.GeneralBackground.color = Color.white;
				rankingUI.GeneralBackground.transform.localPosition = new Vector3(m_BackgroundPosition.x, m_BackgroundPosition.y-7.4f, m_BackgroundPosition.z);
				rankingUI.RankingLabel.GetComponent<UILabel>().color = PlayerRankingPositionFontColor;
				rankingUI.PointsLabel.color = PlayerRankingPointsFontColor; 
				rankingUI.NicknameLabel.color = PlayerRankingNicknameFontColor; 
				rankingUI.transform.localScale = 1.10f * Vector3.one;
			}
			else
			{
				rankingUI.Background.color = RankingBackgroundColor;
				rankingUI.GeneralBackground.spriteName = "PlainColor";
				rankingUI.GeneralBackground.color = RankingGeneralBackgroundColor;
				rankingUI.RankingLabel.GetComponent<UILabel>().color = RankingPositionFontColor;
				rankingUI.PointsLabel.color = RankingPointsFontColor; 
				rankingUI.NicknameLabel.color = RankingNicknameFontColor; 
				// Flags are hidden only on other players' rows; the player's row keeps whatever
				// flag state it had.
				rankingUI.FlagColor1.gameObject.SetActive(false);
				rankingUI.FlagColor2.gameObject.SetActive(false);
				rankingUI.transform.localScale = Vector3.one;
			}
			
			CoroutineExtensions.BeginCoroutine(Rankings[i].UpdateAvatar(ranking.Rankings[i].AvatarUrl));
		}
		
		for(int i = count; i < Rankings.Count; ++i)
		{
			Rankings[i].gameObject.SetActive(false);
		}
		
		// The separator appears when the fourth entry's position is above 4, meaning there is a
		// gap after the first three. Positions 1, 2, 3, 57 show it and move the blocks to 75 and
		// -121. Positions 1, 2, 3, 4 hide it and keep the blocks at 65 and -116.
		if(count > 3 && ranking.Rankings[3].CurrentPosition > 4)
		{
			SeparatorTransform.gameObject.SetActive(true);
			Top3Transform.localPosition = new Vector3(0.0f, 75.0f, 0.0f);
			Bottom3Transform.localPosition = new Vector3(0.0f, -121.0f, 0.0f);
		}
		else
		{
			SeparatorTransform.gameObject.SetActive(false);
			Top3Transform.localPosition = new Vector3(0.0f, 65.0f, 0.0f);
			Bottom3Transform.localPosition = new Vector3(0.0f, -116.0f, 0.0f);
		}
		
		// An empty or missing ranking hides both period toggles, including their labels.
		if(count == 0)
		{
			SeasonArrowSprite.gameObject.SetActive(false);
			SeasonBackgroundSprite.gameObject.SetActive(false);
			SeasonLabel.gameObject.SetActive(false);
			
			MonthArrowSprite.gameObject.SetActive(false);
			MonthBackgroundSprite.gameObject.SetActive(false);
			MonthLabel.gameObject.SetActive(false);
		}
		else if(_seasonSelected)
		{
			SeasonArrowSprite.gameObject.SetActive(true);
			SeasonBackgroundSprite.gameObject.SetActive(true);
			SeasonLabel.gameObject.SetActive(true);
			SeasonBackgroundSprite.color = SelectedPeriodBackgroundColor;
			SeasonLabel.color = SelectedPeriodLabelColor;
			
			MonthArrowSprite.gameObject.SetActive(false);
			MonthBackgroundSprite.gameObject.SetActive(true);
			MonthLabel.gameObject.SetActive(true);
			MonthBackgroundSprite.color = DeselectedPeriodBackgroundColor;
			MonthLabel.color = DeselectedPeriodLabelColor;
		}
		else
		{
			SeasonArrowSprite.gameObject.SetActive(false);
			SeasonBackgroundSprite.gameObject.SetActive(true);
			SeasonLabel.gameObject.SetActive(true);
			SeasonBackgroundSprite.color = DeselectedPeriodBackgroundColor;
			SeasonLabel.color = DeselectedPeriodLabelColor;
			
			MonthArrowSprite.gameObject.SetActive(true);
			MonthBackgroundSprite.gameObject.SetActive(true);
			MonthLabel.gameObject.SetActive(true);
			MonthBackgroundSprite.color = SelectedPeriodBackgroundColor;
			MonthLabel.color = SelectedPeriodLabelColor;
		}
		
		// While the search panel is open, the search tab is highlighted and every ranking tab
		// looks deselected, whatever _rankingType holds.
		if(SearchPanel.activeSelf)
		{
			FacebookRankingButton.GetComponentInChildren<UILabel>(true).color = DeselectedGroupLabelColor;
			FacebookRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			GeneralRankingButton.GetComponentInChildren<UILabel>(true).color = DeselectedGroupLabelColor;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			// The group tab can hold several labels, such as its name label, and all of them are
			// recolored.
			foreach(var label in GroupRankingButton.GetComponentsInChildren<UILabel>(true))
			{
				label.color = DeselectedGroupLabelColor;
			}
			GroupRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			SearchPanelButton.GetComponentInChildren<UISprite>(true).color = SelectedGroupBackgroundColor;
			
			FacebookRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			GeneralRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			GroupRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			SearchPanelButton.GetComponentInChildren<UIButtonScale>(true).enabled = false;

			FacebookRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			GroupRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			SearchPanelButton.GetComponentInChildren<UISprite>(true).height = SelectedButtonHeight;
		}
		else if(_rankingType == RankingType.Facebook)
		{
			FacebookRankingButton.GetComponentInChildren<UILabel>(true).color = SelectedGroupLabelColor;
			FacebookRankingButton.GetComponentInChildren<UISprite>(true).color = SelectedGroupBackgroundColor;
			
			GeneralRankingButton.GetComponentInChildren<UILabel>(true).color = DeselectedGroupLabelColor;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			foreach(var label in GroupRankingButton.GetComponentsInChildren<UILabel>(true))
			{
				label.color = DeselectedGroupLabelColor;
			}
			GroupRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			SearchPanelButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			FacebookRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = false;
			GeneralRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			GroupRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			SearchPanelButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;

			FacebookRankingButton.GetComponentInChildren<UISprite>(true).height = SelectedButtonHeight;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			GroupRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			SearchPanelButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
		}
		else if(_rankingType == RankingType.General)
		{			
			FacebookRankingButton.GetComponentInChildren<UILabel>(true).color = DeselectedGroupLabelColor;
			FacebookRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			GeneralRankingButton.GetComponentInChildren<UILabel>(true).color = SelectedGroupLabelColor;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).color = SelectedGroupBackgroundColor;
			
			foreach(var label in GroupRankingButton.GetComponentsInChildren<UILabel>(true))
			{
				label.color = DeselectedGroupLabelColor;
			}
			
			GroupRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			SearchPanelButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			FacebookRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			GeneralRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = false;
			GroupRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			SearchPanelButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;

			FacebookRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).height = SelectedButtonHeight;
			GroupRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			SearchPanelButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
		}
		else if(_rankingType == RankingType.Group)
		{
			FacebookRankingButton.GetComponentInChildren<UILabel>(true).color = DeselectedGroupLabelColor;
			FacebookRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			GeneralRankingButton.GetComponentInChildren<UILabel>(true).color = DeselectedGroupLabelColor;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			foreach(var label in GroupRankingButton.GetComponentsInChildren<UILabel>(true))
			{
				label.color = SelectedGroupLabelColor;
			}
			GroupRankingButton.GetComponentInChildren<UISprite>(true).color = SelectedGroupBackgroundColor;
			
			SearchPanelButton.GetComponentInChildren<UISprite>(true).color = DeselectedGroupBackgroundColor;
			
			FacebookRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			GeneralRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;
			GroupRankingButton.GetComponentInChildren<UIButtonScale>(true).enabled = false;
			SearchPanelButton.GetComponentInChildren<UIButtonScale>(true).enabled = true;

			FacebookRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			GeneralRankingButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
			GroupRankingButton.GetComponentInChildren<UISprite>(true).height = SelectedButtonHeight;
			SearchPanelButton.GetComponentInChildren<UISprite>(true).height = UnselectedButtonHeight;
		}
		
		// The leave button's label takes the group tab's background color, so it follows the
		// selected or deselected state.
		DisconnectFromGroupButton.GetComponentInChildren<UILabel>(true).color = GroupRankingButton.GetComponentInChildren<UISprite>(true).color;
	}
	
	protected virtual void Update()
	{
		if(SearchPanel.gameObject.activeInHierarchy)
		{
			// Join is offered only for the exact text last searched, ignoring case, and only when
			// no shown result already has that name, meaning a new group would be created or joined by
			// name. Any edit to the text hides it until the next search.
			if(!string.IsNullOrEmpty(_lastSearch) && string.Equals(_lastSearch, SearchGroupInput.value, StringComparison.InvariantCultureIgnoreCase))
			{
				bool enableJoin = true;
				foreach(var group in Groups)
				{
					// Any visible result whose name equals the last search, ignoring case, hides
					// the join button.
					if(group.gameObject.activeSelf && group.GroupRankingDescription != null && string.Equals(_lastSearch, group.GroupRankingDescription.Name,  StringComparison.InvariantCultureIgnoreCase))
					{
						enableJoin = false;
					}
				}
				
				JoinToGroupButton.gameObject.SetActive(enableJoin);
			}
			else
			{
				SearchGroupButton.gameObject.SetActive(true);
				JoinToGroupButton.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Called by LoadRankings after a successful load, once the GeneralRanking setter has run.
	/// </summary>
	public delegate void OnRankingLoadedDelegate(GeneralRanking ranking);
	
	public delegate void OnErrorDelegate(JsonError error);
	
	/// <summary>
	/// Tab kinds. SelectedRanking treats any value other than General or Facebook as Group.
	/// </summary>
	public enum RankingType
	{
		General,
		Facebook,
		Group
	}
}
