/*
 * Fills a product grid once the sliding panel finishes showing, and clears it again on hide.
 * ShowAux sends the start event and shows the title bar, then hands the grid and its layout
 * settings to PurchaseManager before asking it to generate the products. Hide deletes those
 * product objects and greys the title bar centre before the base slide-out.
 */
using UnityEngine;

public class UIGetProductsPanel : UISlidingPanel {
    public QuizGUI m_QuizManager;
    public PurchaseManager m_PurchaseManager;

    public GameObject m_Grid;
    public int m_NumberOfElements;
    public Vector2 m_Margin;
    public Vector2 m_ButtonDistance;
    public bool m_SortByRows;

    /// <summary>
    /// ShowAux runs before OnShowFinished_Impl, so the products are already generated when the base
    /// class completes the show.
    /// </summary>
    protected override void OnShowFinished() {
        ShowAux();
        OnShowFinished_Impl();
    }
    

    public void ShowAux() {
        Debug.LogError("OnShowFinishedProducts");
        Analytics analytics = MonoBehaviourSingleton<Analytics>.Instance;
        analytics.SendEvent("Products_Start", m_QuizManager.SetDefaultParameters(), false);

        m_QuizManager.TitleBar.Show();

        m_PurchaseManager.m_ParentObject = m_Grid;
        m_PurchaseManager.StartValues(m_Grid, m_Margin, m_ButtonDistance, m_SortByRows, m_NumberOfElements);
        m_PurchaseManager.GenerateAllProducts();
    }

    public override void Hide(float time) {
        Debug.LogError("OnHideProducts");

        m_PurchaseManager.DeletePrefabsProducts();        

        m_QuizManager.TitleBar.m_CenterBackground.color = new Color(0.62f, 0.62f, 0.62f);
        
        Hide_Impl(time);
    }

    /// <summary>
    /// Hands PurchaseManager the current layout fields every frame, not only when products are
    /// generated.
    /// </summary>
    private void Update() {
        m_PurchaseManager.StartValues(m_Grid, m_Margin, m_ButtonDistance, m_SortByRows, m_NumberOfElements);
    }
}
