/*
 * Configures a games pop-up each time it is enabled, from the current and maximum game counts and
 * the double-game status on the quiz manager's more-games bar. OnEnable derives two flags, no
 * games left and double games active. SetGameObjects toggles the matching widgets and looks up one
 * of four named layout states in m_States, whose positions SetValues applies. SetPrefabValues then
 * numbers each slot of the visible sorter and lets it cross itself out. While enabled, Update
 * copies the bar's remaining-time text into the clock each frame, and OnDisable restores the title
 * bar colour changed on enable.
 */
using UnityEngine;
using System.Collections.Generic;

public class GamesPopUpController : MonoBehaviour
{
	public QuizGUI m_QuizManager;

	public GameObject m_SorterSimple;
	public GameObject m_SorterDouble;
	public GameObject m_Button;

	public GameObject m_TimeWrapper;
	public UILabel m_Clock;
	public GameObject m_FullGamesLabel;
	public UILabel m_TimeLabel;

	public GameObject m_NoGamesWrapper;
	public UISprite m_Background;

	public GameObject m_DiscoverLabel;
	public GameObject m_RefillLabel;
	public GameObject m_FacebookButton;

	/// <summary>
	/// Layouts are chosen by m_StateId; SetGameObjects looks up the ids SomeGamesSimple,
	/// SomeGamesDouble, NoGamesSimple and NoGamesDouble.
	/// </summary>
	public List<PopUpStates> m_States;

	public int m_NumberOfGames;


	[System.Serializable]
	public class PopUpStates
	{
		public string m_StateId;

		public int m_TextureHeight;
	
		public Vector3 m_ButtonPos;
		public Vector3 m_TimePos;
		public Vector3 m_SimpleGamesPos;
		public Vector3 m_DoubleGamesPos;
		public Vector3 m_NoMoreGamesPos;
		public Vector3 m_FacebookButtonPos;
		public Vector3 m_TexturePos;
	}


	private void SetValues (PopUpStates state)
	{
		// List.Find returns null when no state has the id, and in that case every position and the
		// background height stay as they were.
		if (state != null) {
			//Mover posiciones
			m_Button.transform.localPosition = state.m_ButtonPos;
			m_SorterSimple.transform.localPosition = state.m_SimpleGamesPos;
			m_SorterDouble.transform.localPosition = state.m_DoubleGamesPos;
			m_NoGamesWrapper.transform.localPosition = state.m_NoMoreGamesPos;
			m_TimeWrapper.transform.localPosition = state.m_TimePos;
			m_Background.height = state.m_TextureHeight;
			m_FacebookButton.transform.localPosition = state.m_FacebookButtonPos;	
			m_Background.transform.localPosition = state.m_TexturePos;
		}
	}


	private void SetGameObjects (bool NoGames, bool DoubleGames)
	{
		Debug.Log ("NoGames: " + NoGames + ". DoubleGames: " + DoubleGames);

		// When the player already holds the maximum, the countdown clock and time label are hidden
		// and the full-games label is shown instead.
		bool IsMaxNumberOfGames = m_NumberOfGames == m_QuizManager.GetMoreGamesBar.GetMaxGames ();


		m_Clock.gameObject.SetActive (!IsMaxNumberOfGames);
		m_FullGamesLabel.SetActive (IsMaxNumberOfGames);
		m_TimeLabel.gameObject.SetActive (!IsMaxNumberOfGames);

		m_SorterDouble.SetActive (DoubleGames);
		m_SorterSimple.SetActive (!DoubleGames);

		m_NoGamesWrapper.SetActive (NoGames);

		m_RefillLabel.SetActive (NoGames);
		m_DiscoverLabel.SetActive (!NoGames);


		// The four branches cover every combination of the two flags, so exactly one layout lookup
		// runs per call.
		if (!NoGames && !DoubleGames) {
			PopUpStates mState = m_States.Find (x => x.m_StateId == "SomeGamesSimple");
			SetValues (mState);

		} else if (!NoGames && DoubleGames) {
			PopUpStates mState = m_States.Find (X => X.m_StateId == "SomeGamesDouble");
			SetValues (mState);

		} else if (NoGames && !DoubleGames) {
			PopUpStates mState = m_States.Find (X => X.m_StateId == "NoGamesSimple");
			SetValues (mState);

		} else if (NoGames && DoubleGames) {
			PopUpStates mState = m_States.Find (X => X.m_StateId == "NoGamesDouble");
			SetValues (mState);
		}
	}

	private void OnEnable ()
	{
		Debug.Log ("OnEnable de " + gameObject);
		m_QuizManager.TitleBar.m_LeftBackground.color = Color.yellow;

		m_NumberOfGames = m_QuizManager.GetMoreGamesBar.GetActualGames ();

		bool  freeQuizTime = (m_QuizManager.GetMoreGamesBar.m_DoubleGameStatus == DoubleGamesStatus.Disabled);

		// Double games count as on whenever the status is anything but Disabled; zero games
		// selects a no-games layout.
		SetGameObjects (m_NumberOfGames == 0, !freeQuizTime);

		if (freeQuizTime) {
			SetPrefabValues (m_SorterSimple);
		} else 
			SetPrefabValues (m_SorterDouble);

	}

	private void OnDisable ()
	{
		m_QuizManager.TitleBar.m_LeftBackground.color = new Color (0.62f, 0.62f, 0.62f);
	}

	private void SetPrefabValues (GameObject Sorter)
	{
		// Slots are numbered from 1 in child order, so with 2 games and 3 slots, slots 1 and 2
		// stay clear and slot 3 is crossed out. Every child must carry a GamesPrefabController.
		int index = 1;
		foreach(Transform child in Sorter.transform)
		{
			Debug.Log ("Index: " + index);
			child.GetComponent<GamesPrefabController> ().SetValues (m_NumberOfGames, index ++);
		}

		Sorter.SetActive (true);
	}

	private void Update ()
	{
		m_Clock.text = m_QuizManager.GetMoreGamesBar.RemainingTimeLabel.text;	
	}

}
