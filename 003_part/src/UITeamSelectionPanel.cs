/*
 * Drives the team picker. It builds a grid of team buttons spread over pages that slide sideways,
 * tracks which team is selected and sends the choice to the backend. Show fills the name field,
 * rebuilds the buttons with Wrapper and refreshes them through UpdateTeams, Validate and
 * UpdateGUI. Click listeners are added in OnShowFinished and removed in Hide or when OK is
 * pressed. _selectedTeamIndex is shared by every method: it is an index into TeamButtons, and -1
 * means nothing is selected. Pressing OK blocks input, calls Backend.UpdateTeam, and then raises
 * OnTeamUpdated or OnTeamUpdatedError.
 */
using DGP.Extensions.UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Facebook;
using System;
using System.Text.RegularExpressions;

public class UITeamSelectionPanel : UISlidingPanel
{
	public QuizlyBackend Backend;
	public UIAtlas Atlas;
	public List<UITeamButton> TeamButtons;
	public TweenPosition SelectedTeamFlag;
	public UILabel SelectedTeamName;
	public UISprite SelectedTeamColor1;
	public UISprite SelectedTeamColor2;
	public UIButton OkButton;
	
	
	public SkinManager m_SkinManager;
	public UITeamButton m_ButtonPrefab;
	public GameObject m_TeamTweenPanel;
	public UIButton m_NextButton;
	public TweenScale m_NextScale;
	public UIButton m_PreviousButton;
	public TweenScale m_PreviousScale;
	/// <summary>
	/// Index of the page currently in view, counted from 0. MoveNextPanel and MovePreviousPanel
	/// change it.
	/// </summary>
	public int m_CurrentTeamPanel;
	public bool m_IsPlaying;
	public GameObject m_BackButton;
	public QuizGUI m_QuizManager;
	/// <summary>
	/// Index into TeamButtons, or -1 for no selection. Validate enables OK only while it is in
	/// range.
	/// </summary>
	protected int _selectedTeamIndex;
	public UIInput m_NameInput;
	
	public delegate void OnTeamUpdatedDelegate(int team);
	
	public delegate void OnTeamUpdatedErrorDelegate(int team, JsonError error);
	
	public event OnTeamUpdatedDelegate OnTeamUpdated;
	public event OnTeamUpdatedErrorDelegate OnTeamUpdatedError;
	
	public virtual void SelectTeam(int teamId)
	{
		UpdateTeams();
		
		// FindIndex returns -1 for an unknown id, which leaves nothing selected and OK disabled.
		this._selectedTeamIndex = this.FindIndex(teamId);
		
		UpdateGUI();
		Validate();
	}
	
	public void ResetFlag()
	{
		this.SelectedTeamFlag.ResetToBeginning();
	}
	
	/// <summary>
	/// Locks both paging buttons while the page tween runs. The tween starts from the current
	/// position, so a move can begin from wherever the previous one stopped. The finish callback
	/// unlocks the buttons again.
	/// </summary>
	public void SetTweener()
	{
		m_IsPlaying = true;
		m_NextButton.isEnabled = false;
		m_PreviousButton.isEnabled = false;
		
		m_TeamTweenPanel.GetComponent<TweenPosition> ().SetStartToCurrentValue ();
		m_TeamTweenPanel.GetComponent<TweenPosition> ().ResetToBeginning ();
		m_TeamTweenPanel.GetComponent<TweenPosition> ().SetOnFinished (delegate() {	
			m_IsPlaying = false;
			m_NextButton.isEnabled = true;
			m_PreviousButton.isEnabled = true;
		});
	}
	
	public void MoveNextPanel()
	{
		// Moving from the second-to-last page onto the last one plays m_NextScale forward. Leaving
		// page 0 plays m_PreviousScale forward. MovePreviousPanel plays these in reverse in the
		// matching cases.
		if (m_CurrentTeamPanel == m_SkinManager.m_NumberOfPanels - 2) {
			m_NextScale.Play();
		}
		if (m_CurrentTeamPanel == 0) {
			m_PreviousScale.Play();
		}

		++m_CurrentTeamPanel;
		
		SetTweener ();
		
		Vector3 posit = m_TeamTweenPanel.transform.localPosition;
		// The target is the container's current local position shifted by one page width, to the
		// left for the next page.
		posit.x -= m_SkinManager.m_PanelDistance;

		m_TeamTweenPanel.GetComponent<TweenPosition>().to = posit;
		
		m_TeamTweenPanel.GetComponent<TweenPosition> ().Play ();
		
		var parameters = new  System.Collections.Generic.Dictionary<string, string>();
		// The empty dictionary is replaced by the one SetDefaultParameters returns, and the page
		// number is added to that.
		parameters = m_QuizManager.SetDefaultParameters(); 
		parameters.Add("Panel", m_CurrentTeamPanel.ToString());
		MonoBehaviourSingleton<Analytics>.Instance.SendEvent ("Team_Next_Panel", parameters);
	}
	
	public void MovePreviousPanel()
	{
		if (m_CurrentTeamPanel == m_SkinManager.m_NumberOfPanels - 1) {
			m_NextScale.PlayReverse();
		}
		if (m_CurrentTeamPanel == 1) {
			m_PreviousScale.PlayReverse();
		}

		--m_CurrentTeamPanel;
		m_IsPlaying = true;
		
		SetTweener ();
		
		Vector3 posit = m_TeamTweenPanel.transform.localPosition;
		posit.x += m_SkinManager.m_PanelDistance;
		
		m_TeamTweenPanel.GetComponent<TweenPosition>().to = posit;
		
		m_TeamTweenPanel.GetComponent<TweenPosition> ().Play ();
		
		var parameters = new  System.Collections.Generic.Dictionary<string, string>();
		parameters = m_QuizManager.SetDefaultParameters();
		parameters.Add("Panel", m_CurrentTeamPanel.ToString());
		MonoBehaviourSingleton<Analytics>.Instance.SendEvent ("Team_Previous_Panel", parameters);
	}
	
	public override void Show(float time)
	{
		this.Show_Impl(time);
		MonoBehaviourSingleton<Analytics>.Instance.SendEvent ("Team_Start", m_QuizManager.SetDefaultParameters());
		m_IsPlaying = false;
	
		string userName;
		
		if(m_QuizManager.HasFacebook)
			userName = MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUsername();
		else
			userName = Regex.Split(MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUsername(), "@")[0];
		
		
		if (this._wasAlreadyVisible == false)
		{
			m_NameInput.value = userName;

			// The back button is shown only when the previous panel was the options panel.
			if (m_QuizManager._previousPanel == m_QuizManager.OptionsPanel) {
					m_BackButton.SetActive(true);
			} else {
					m_BackButton.SetActive(false);
			}
			
			// On the first show, all button objects are destroyed and created again from the
			// prefab.
			Wrapper(true);
			this.SelectedTeamFlag.transform.localPosition = this.SelectedTeamFlag.from;
			
			OkButton.UpdateColor(true, false);
		}
		
		this.UpdateTeams();
		this.Validate();
		this.UpdateGUI();
	}
	
	public override void Hide(float time)
	{
		UIEventListener.Get(m_BackButton.gameObject).onClick -= this.OnClick;
		UIEventListener.Get(this.OkButton.gameObject).onClick -= this.OnClick;
		for (int i = 0; i < this.TeamButtons.Count; ++i)
		{
			UIEventListener.Get(this.TeamButtons[i].gameObject).onClick -= this.OnClick;
		}
		
		// A selected team is found only when _selectedTeamIndex is in range. In that case the flag
		// is reset, and its sound is played only while this object is active in the hierarchy.
		if (this.FindTeam(this._selectedTeamIndex) != null)
		{
			SelectedTeamFlag.ResetToBeginning();
			if (SelectedTeamFlag.audio != null && gameObject.activeInHierarchy){
				SelectedTeamFlag.audio.Play();
			}
		}
		
		this.Hide_Impl(time);
	}
	
	protected override void OnShowFinished()
	{
		Debug.LogError("OnShowFinished");
		
		if (this._wasAlreadyVisible == false)
		{
			UIEventListener.Get(m_BackButton.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClick);
			UIEventListener.Get(this.OkButton.gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClick);
			for (int i = 0; i < this.TeamButtons.Count; ++i)
			{
				UIEventListener.Get(this.TeamButtons[i].gameObject).onClick += new UIEventListener.VoidDelegate(this.OnClick);
			}
			
			if (this.FindTeam(this._selectedTeamIndex) != null)
			{
				SelectedTeamFlag.Play(true);
				
				if (SelectedTeamFlag.audio != null)
				{
					SelectedTeamFlag.audio.Play();
				}
			}
		}
		
		this.OnShowFinished_Impl();
	}

	/// <summary>
	/// When init is true, destroys the existing buttons and creates new ones from m_ButtonPrefab.
	/// When false, it places the existing TeamButtons again. It handles m_Teams.Count - 1 entries,
	/// and reads m_TeamInfo and TeamButtons at the same index.
	/// </summary>
	protected void Wrapper(bool init)
	{
		if (init)
		{
			for (int i = 0; i < TeamButtons.Count; ++i)
			{
				Destroy (TeamButtons[i].gameObject);
			}
			
			TeamButtons.Clear ();
		}
		
		// right and top are half the grid's width and height, which centers the grid. Example: 3
		// columns at 100 gives right = 100; 2 rows at 80 gives top = 40. The first button sits at
		// (-100, 40) and the third at (100, 40).
		float right = (m_SkinManager.m_PanelColumn - 1) * m_SkinManager.m_WidthSeparation;
		right /= 2;
		
		float top = (m_SkinManager.m_PanelRows - 1) * m_SkinManager.m_HeightSeparation;
		top /= 2;
		
		int count = 0;
		int rows = 0;
		int panelCount = 0;
		for (int i = 0; i < m_SkinManager.m_Teams.Count - 1; ++i)
		{
			GameObject child;
			if (init) {
				child = NGUITools.AddChild (m_TeamTweenPanel.gameObject, m_ButtonPrefab.gameObject);
			} else {
				child = TeamButtons[i].gameObject;
			}
			
			Vector3 position = child.transform.localPosition;
			position.x = -right + count * m_SkinManager.m_WidthSeparation + m_SkinManager.m_PanelDistance * panelCount;
			position.y = top - rows * m_SkinManager.m_HeightSeparation;
			child.transform.localPosition = position;
			
			
			// Stores the new position as the button tween's end value, so that tween goes to the
			// grid slot.
			if (child.GetComponent<TweenPosition> () != null) {
				child.GetComponent <TweenPosition> ().SetEndToCurrentValue ();
			}
			
			
			Transform teamBackground = child.transform.FindChild ("BackgroundTeam");
			
			int teamSizeX = 0;
			int teamSizeY = 0;
			if (teamBackground != null) {
				UISprite teamSprite = teamBackground.GetComponent<UISprite> ();
				if (teamSprite != null) {
					teamSprite.atlas = m_SkinManager.m_Atlas;
					teamSprite.spriteName = m_SkinManager.m_TeamInfo [i].m_Sprite;
					
					UISpriteData teamData = m_SkinManager.m_Atlas.GetSprite (teamSprite.spriteName);
					if (teamData != null) {
						float sizeX = teamData.width;
						float sizeY = teamData.height;
					
						// The sprite is scaled from its atlas size by m_SpriteSize. For example,
						// 200 × 100 at 0.5 gives 100 × 50.
						teamSprite.width = (int)(sizeX * m_SkinManager.m_SpriteSize);
						teamSprite.height = (int)(sizeY * m_SkinManager.m_SpriteSize);
					
						teamSizeX = teamSprite.width;
						teamSizeY = teamSprite.height;
					} else {
						Debug.LogError("Could not found the sprite '" + teamSprite.spriteName + "'");
					}
				}
			}
			teamBackground = child.transform.FindChild ("SelectedTeam");
			if (teamBackground != null) {
				UISprite teamSprite = teamBackground.GetComponent<UISprite> ();
				if (teamSprite != null) {
				
					UISpriteData teamData = m_SkinManager.m_Atlas.GetSprite (teamSprite.spriteName);
					if (teamData != null) {
						// The selection highlight is made 10% larger than the team sprite. If the
						// BackgroundTeam sprite was not sized, it gets 0 × 0.
						teamSprite.width = (int)(teamSizeX * 1.1f);
						teamSprite.height = (int)(teamSizeY * 1.1f);
					} else {
						Debug.LogError("The team background '" + teamSprite.spriteName + "'  sprite could not be found in the atlas");
					}
				}
			}
			
			
			if (init) {
				UITeamButton tempButton = new UITeamButton();
				
				tempButton = child.GetComponent<UITeamButton>();
				tempButton.Team = m_SkinManager.m_Teams [i];
				this.TeamButtons.Add (tempButton);
			}
			// Slots fill along a row first, then go down the rows. When a page is full, panelCount
			// goes up by one. Example: with 3 columns and 2 rows, button 6 starts page 1, moved
			// right by one m_PanelDistance.
			if (count < m_SkinManager.m_PanelColumn - 1) {
				++count;
			} else {
				count = 0;
				if (rows < m_SkinManager.m_PanelRows - 1) {
					++rows;
				} else {
					++panelCount;
					rows = 0;
				}
			}
		}
	}
	
	protected TeamDBO FindTeam(int index)
	{
		if (index >= 0 && index < this.TeamButtons.Count)
		{
			return this.TeamButtons[index].Team;
		}
		
		return null;
	}
	
	protected int FindIndex(int teamId)
	{
		for (int i = 0; i < this.TeamButtons.Count; ++i)
		{
			// Returns the first button whose team has a matching Id.
			if (this.TeamButtons[i].Team.Id == teamId)
			{
				return i;
			}
		}
		
		return -1;
	}
	
	protected virtual void OnClick(GameObject button)
	{
		Debug.LogError("On click " + button.name);
		Debug.LogError("this.m_NameInput.value " + this.m_NameInput.value);
		
		if (OkButton.gameObject == button)
		{
			if (OkButton.isEnabled)
			{
				// Removes the OK and team listeners before the request, so clicks made while the
				// request is pending cannot send it again or change the team.
				UIEventListener.Get(this.OkButton.gameObject).onClick -= this.OnClick;
				for (int i = 0; i < this.TeamButtons.Count; ++i)
				{
					UIEventListener.Get(this.TeamButtons[i].gameObject).onClick -= this.OnClick;
				}
				
				OkButton.UpdateColor(false, false);
				var parameters = new System.Collections.Generic.Dictionary<string, string>();
				parameters = m_QuizManager.SetDefaultParameters();
				// OK is only enabled when Validate finds _selectedTeamIndex in range, so this
				// index is assumed to be valid.
				parameters.Add("Team", TeamButtons[_selectedTeamIndex].Team.Id.ToString());
				MonoBehaviourSingleton<Analytics>.Instance.SendEvent ("Team_Next", parameters);
				
				MonoBehaviourSingleton<BlockInput>.Instance.enabled = true;
				
				CoroutineExtensions.BeginCoroutine(this.Backend.UpdateTeam(TeamButtons[_selectedTeamIndex].Team.Id, delegate(int team)
				{
					MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
					if (this.OnTeamUpdated != null)
					{
						this.OnTeamUpdated(team);
					}
					
					// The username is saved only on success, and after OnTeamUpdated handlers have
					// run.
					MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.SetUsername(m_NameInput.value);
				},		
				delegate(int team, JsonError error)
				{
					MonoBehaviourSingleton<BlockInput>.Instance.enabled = false;
					if (this.OnTeamUpdatedError != null)
					{
						this.OnTeamUpdatedError(team, error);
					}
				},
				m_NameInput.value));
			}
		}
		else if (button == m_BackButton)
		{
			Debug.LogError("BackDelButton");
			m_QuizManager.SetPreviousFB();
			m_QuizManager.GoToPrevious();
		}
		else
		{
			int oldIndex = this._selectedTeamIndex;
			
			for (int i = 0; i < this.TeamButtons.Count; ++i)
			{
				UIButton teamButton = this.TeamButtons[i];
				if (teamButton.gameObject == button)
				{
					// Clicking the team that is already selected removes the selection (-1).
					// Clicking another team selects it.
					if (this._selectedTeamIndex == i)
					{
						this._selectedTeamIndex = -1;
					}
					else
					{
						this._selectedTeamIndex = i;
					}
				}
			}
			
			//extra check in case its the same team as before, no need to redraw the GUI
			if (oldIndex != this._selectedTeamIndex)
			{
				Validate();
				UpdateGUI();
			}
		}
	}
	
	protected virtual void UpdateGUI()
	{
		ReadOnlyCollection<TeamDBO> teams = m_SkinManager.m_DAO.GetAll();
		TeamDBO teamSelected = null;
		
		for (int i = 0; i < this.TeamButtons.Count; ++i)
		{
			UITeamButton teamButton = this.TeamButtons[i];
			TeamDBO team = teamButton.Team;
			if (teamButton != null && team != null)
			{
				// The selected button's halo plays forward. Any other halo that is not at its
				// start value plays in reverse.
				if (this._selectedTeamIndex == i)
				{
					teamButton.Halo.Play(true);
					teamSelected = team;
				}
				else if (teamButton.Halo.value != teamButton.Halo.from)
				{
					teamButton.Halo.Play(false);
				}
			}
		}
		
		// With a selection, fills in the name and colors, enables OK and plays the flag forward.
		// Without one, disables OK and plays the flag in reverse. The flag's sound plays in both
		// cases.
		if (teamSelected != null)
		{
			if (this.SelectedTeamName != null)
			{
				SelectedTeamName.text = teamSelected.Name;
				SelectedTeamName.color = teamSelected.TextColor;
			}
			if (this.SelectedTeamColor1 != null)
			{
				SelectedTeamColor1.color = teamSelected.PrimaryColor;
			}
			if (this.SelectedTeamColor2 != null)
			{
				SelectedTeamColor2.color = teamSelected.SecondaryColor;
			}
			if (this.OkButton != null)
			{
				this.OkButton.isEnabled = true;
			}
			
			SelectedTeamFlag.Play(true);
			
			if (SelectedTeamFlag.audio != null){
				SelectedTeamFlag.audio.Play();
			}
			
		}
		else
		{
			if (this.OkButton != null)
			{
				OkButton.isEnabled = false;
			}
			SelectedTeamFlag.Play(false);
			
			if (SelectedTeamFlag.audio != null){
				SelectedTeamFlag.audio.Play();
			}
		}
	}
	
	protected virtual void UpdateTeams()
	{
		ReadOnlyCollection<TeamDBO> teams = m_SkinManager.m_DAO.GetAll();
		
		// Pairs buttons with DAO teams by position, up to the shorter of the two lists. This
		// replaces the Team that Wrapper set from m_Teams.
		for (int i = 0; i < this.TeamButtons.Count && i < teams.Count; ++i)
		{
			UITeamButton teamButton = this.TeamButtons[i];
			TeamDBO      team       = teams[i];
			
			if (teamButton != null && team != null)
			{
				
				teamButton.Team = team;
				
				if (teamButton.Crest != null)
				{
				}
				
				if (teamButton.Label != null)
				{
					teamButton.Label.text = team.Name;
				}
			}
		}
	}
	
	protected virtual void Validate()
	{
		// Enabled exactly when the index falls inside TeamButtons; for example -1 or Count gives
		// false.
		this.OkButton.isEnabled = (this._selectedTeamIndex >= 0 && this._selectedTeamIndex < this.TeamButtons.Count);
		OkButton.UpdateColor(OkButton.isEnabled, true);
	}
	
	protected virtual void OnAwake()
	{
		this._selectedTeamIndex = -1;
		this.UpdateTeams();
		this.UpdateGUI();
		this.Validate();
	}
	
	protected virtual void FixedUpdate()
	{
		// The next-page button exists only when there is more than one page. This check runs on
		// every fixed update.
		m_NextButton.gameObject.SetActive (m_SkinManager.m_NumberOfPanels > 1);
	}
}
