/*
 * Shows the purchase buttons only while this sliding panel is open. They are built once the
 * slide-in finishes and deleted when the panel hides, before the base hide runs.
 */
using UnityEngine;

public class UIGetCoinsPanel : UISlidingPanel {

	public QuizGUI m_QuizManager;
	public PurchaseManager m_PurchaseManager;

	public GameObject	m_Grid;
	public int 			m_NumberOfElements;
	public Vector2 		m_Margin;
	public Vector2 		m_ButtonDistance;
	public bool 		m_SortByRows;

	#region Overrides
	protected override void OnShowFinished()
	{
		Debug.LogError("OnShowFinishedCoins");
		m_QuizManager.TitleBar.Show();
		MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Coins_Start", m_QuizManager.SetDefaultParameters(), false);

		// The grid and layout values go in first, so they are already set when GenerateAllIAP runs
		// next.
		m_PurchaseManager.StartValues(m_Grid, m_Margin, m_ButtonDistance, m_SortByRows, m_NumberOfElements);
		m_PurchaseManager.GenerateAllIAP();

		OnShowFinished_Impl();
	}

	public override void Hide(float time)
	{
		Debug.LogError("OnHideCoins");
		m_PurchaseManager.DeletePrefabsIAP();
		m_QuizManager.TitleBar.m_RightBackground.color = new Color(.62f, .62f, .62f);
		Hide_Impl(time);
	}
	#endregion
}
