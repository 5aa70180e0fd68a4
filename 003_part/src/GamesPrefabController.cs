/*
 * Shows one numbered game slot, crossed out when its index is higher than the number of games the
 * player has.
 */
using UnityEngine;

public class GamesPrefabController : MonoBehaviour 
{

	public UILabel m_GameIndex;
	public GameObject m_CrossTexture;



	public void SetValues (int CurrentNumGames, int Index)
	{
		m_GameIndex.text = Index.ToString ();
		m_CrossTexture.SetActive (Index > CurrentNumGames);

	}




}
