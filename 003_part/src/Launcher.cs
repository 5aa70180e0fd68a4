/*
 * Spawns rocket objects from m_Prefab, gives each the shared panel and this launcher's game
 * object, launches it, and keeps it in m_RocketList so DeleteRockets can destroy every spawned
 * rocket at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class Launcher : MonoBehaviour
{
    public GameObject m_Prefab;
    public UIPanel m_Root;

    public List<GameObject> m_RocketList;


    public void DeleteRockets()
    {
        for (int i = 0; i < m_RocketList.Count; i++)
        {
            Destroy(m_RocketList[i]);
        }
        // Clearing after the loop drops the references to destroyed objects, so the next batch
        // starts from an empty list.
        m_RocketList.Clear();
    }

	public void InstatiateRocket()
	{
        GameObject go = Instantiate(m_Prefab) as GameObject;

        go.GetComponent<RocketController>().m_Root = m_Root;
        go.GetComponent<RocketController>().m_Manager = this.gameObject;

        go.GetComponent<RocketController>().Launch();

        m_RocketList.Add(go);
	}
}
