/*
 * Main-menu summary of one bonus: assigning BonusProgress fills the name, description, points,
 * level, progress text and bar, and a click opens the bonus progress screen. Update places the
 * points suffix label beside the points label once.
 */
using System;
using UnityEngine;

using BRANOLIO.Extensions.UnityEngine;

public class UIBonusProgressMainMenu : MonoBehaviour
{
	/// <summary>
	/// Formatting tag of the player. The first parameter will be the player's level
	/// </summary>
	public string LevelLocalizationKey = "{0}";
	
	public UILabel NameLabel;
	
	public UILabel DescriptionLabel;
	
	public UILabel PointsLabel;
	
	public UILabel m_PtLabel ;
	
	public UILabel LevelLabel;
	
	public UILabel ProgressLabel;
	
	public UISprite ProgressSprite;
	
	public UISprite ProgressSpriteBackground;
	
	public bool m_AlreadySetPosition ;
	
	public QuizGUI m_QuizManager ;
	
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
			// These lines run on every assignment, before the change check, so Awake's
			// self-assignment still finds the QuizManager object and schedules the repositioning.
			m_QuizManager = GameObject.Find("QuizManager").GetComponent<QuizGUI>();
			m_AlreadySetPosition = false ;

			if (_bonus != value)
			{
				_bonus = value;
				
				if (NameLabel != null)
				{
					NameLabel.text = value.Name;
				}
				
				if (DescriptionLabel != null)
				{
					DescriptionLabel.text = value.Description;
				}
				
				if (PointsLabel != null)
				{
					PointsLabel.text = String.Format("{0}", value.Award.HasValue ? value.Award.Value : 0);
				}
				
				if (LevelLabel != null)
				{
					LevelLabel.text = String.Format(Localization.Get(LevelLocalizationKey), value.Level);
				}
				
				if (ProgressLabel != null)
				{
					ProgressLabel.text = String.Format("{0} / {1}", value.Done, value.Target);
				}
				
				if (ProgressSprite != null && ProgressSpriteBackground != null)
				{
					// Progress scales the background width and is rounded to whole pixels.
					ProgressSprite.width = Mathf.RoundToInt(ProgressSpriteBackground.width * value.Progress);
				}
			}
		}
	}
	
	#endregion

	
	#region Events
	
	public void OnClick()
	{
		m_QuizManager.GoToBonusProgress ();
	}
	
	protected virtual void Awake()
	{
		this.BonusProgress = this.BonusProgress;
	}


	private void Update() 
	{
		if( !m_AlreadySetPosition		&& 
		    PointsLabel != null			&&
		    m_PtLabel != null			)
		{
		    // The suffix goes at the right end of the points label: an x of 40 and a width of 60
		    // give an x of 100, while the suffix keeps its own y and z.
		    Vector3 auxPos = PointsLabel.transform.localPosition ;
		    auxPos.x += PointsLabel.width;
		    m_PtLabel.transform.localPosition = new Vector3(auxPos.x,m_PtLabel.transform.localPosition.y,m_PtLabel.transform.localPosition.z);
			// The flag makes this a one-time move until the next assignment resets it.
			m_AlreadySetPosition = true ;
		}
	}

	
	#endregion
}
