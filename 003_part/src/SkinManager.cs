/*
 * Maps team IDs to crest sprites and colors set in the inspector, and at Start turns them into
 * TeamDBO records that are handed to a new TeamDAO. GetTeamSpriteName resolves an ID against the
 * default team first and then the team list. SetSpriteOriginalProportions uses that lookup to
 * assign a crest sprite and size it. TeamCollection describes the same data for XML serialization.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

public class SkinManager : MonoBehaviour
{
	
	//Atlas with equipment
	public UIAtlas m_Atlas;
	
	//Default equipment
	public TeamInformation m_DefaulTeam;
	
	//List of Team present in the atlas
	public List<TeamInformation> m_TeamInfo;
	
	//List of the teams in DBOs form
	public List<TeamDBO> m_Teams;
	
	//ReferenceToDAO
	public TeamDAO m_DAO;
	
	public int m_NumberOfPanels;
	
	public int m_PanelRows;
	
	public int m_PanelColumn;
	
	public float m_WidthSeparation;
	
	public float m_HeightSeparation;
	
	public float m_PanelDistance;
	
	public float m_SpriteSize;
	
	[System.Serializable]
	public class TeamInformation
	{
		//ID of team
		[XmlAttribute("TeamID")]
		public int m_TeamID;

		//Name of the sprite in the Atlas
		[XmlAttribute("SpriteName")]
		public string m_Sprite;
		
		//Name of the team
		[XmlAttribute("TeamName")]
		public string m_TeamName;

		//Color Primary
		public Color32 m_ColorPrimary;
		
		//Color Secondary
		public Color32 m_ColorSecondary;
		
		//Color Text
		public Color32 m_ColorText;
	}
	
	
	/// <summary>
	/// XML shape with root element TeamInfo, which stores layout values as attributes and teams as
	/// Team elements inside a Teams array.
	/// </summary>
	[XmlRoot("TeamInfo")]
	public class TeamCollection
	{
		[XmlAttribute("PanelRows")]
		public int m_PanelRows;
		[XmlAttribute("PanelColumn")]
		public int m_PanelColumn;
		[XmlAttribute("WidthSeparation")]
		public float m_WidthSeparation;
		[XmlAttribute("HeightSeparation")]
		public float m_HeightSeparation;
		[XmlAttribute("PanelDistance")]
		public float m_PanelDistance;
		[XmlAttribute("SpriteSize")]
		public float m_SpriteSize;
		[XmlArrayItem("DefaultTeam")]
		public TeamInformation m_DefaulTeam;
		[XmlArrayItem("Team"), XmlArray("Teams")]
		public List<TeamInformation> m_TeamInfo;
	}

	/// <summary>
	/// The first matching ID wins, and an unknown ID returns an empty string.
	/// </summary>
	public string GetTeamSpriteName(int id) 
	{
		Debug.LogError("GetTeamSpriteName con id "+ id);
		// Default team
		if( m_DefaulTeam.m_TeamID == id )
		{
			return m_DefaulTeam.m_Sprite;
		}
		
		// Search
		for( int a = 0 ; a < m_TeamInfo.Count ; a++ )
		{
			if( m_TeamInfo[a].m_TeamID == id )
			{
				return m_TeamInfo[a].m_Sprite;
			}
		}
		
		return string.Empty;
	}
	
	void Awake()
	{
		
	}

	/// <summary>
	/// Regular teams keep their raw names, while the default team is appended last with a name
	/// localized under the key Team. followed by its name. m_Teams must already exist, because it
	/// is only appended to.
	/// </summary>
	void Start()
	{
		// Initial Teams
		for( int a = 0 ; a < m_TeamInfo.Count ; a++ )
		{
			TeamInformation TeamTemp = m_TeamInfo[a];
			TeamDBO temporalTeam = new TeamDBO(TeamTemp.m_TeamID,TeamTemp.m_TeamName,
			                                   TeamTemp.m_ColorPrimary,
			                                   TeamTemp.m_ColorSecondary,
			                                   TeamTemp.m_ColorText);
			m_Teams.Add(temporalTeam);
		}
		
		TeamDBO temporalDefaultTeam = new TeamDBO(m_DefaulTeam.m_TeamID,
		                                   Localization.Get("Team."+m_DefaulTeam.m_TeamName),
		                                   m_DefaulTeam.m_ColorPrimary,
		                                   m_DefaulTeam.m_ColorSecondary,
		                                   m_DefaulTeam.m_ColorText);
		m_Teams.Add(temporalDefaultTeam);
		
		m_DAO = new TeamDAO(m_Teams);
	}
	
	/// <summary>
	/// Size scales the sprite's atlas dimensions and the result is truncated, so a 128 by 96 sprite
	/// at 0.5 becomes 64 by 48. If the name is not in the atlas, the widget keeps its current size.
	/// </summary>
	public void SetSpriteOriginalProportions (UISprite Crest, int Id, float Size)
	{
		Crest.spriteName = GetTeamSpriteName(Id);
		UISpriteData AtlasSprite = Crest.atlas.GetSprite(Crest.spriteName);
		if(AtlasSprite != null) {
			Crest.width = (int)(AtlasSprite.width * Size);
			Crest.height = (int)(AtlasSprite.height * Size);
		}
	}
}
