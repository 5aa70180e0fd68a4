/*
 * Fills one booster entry from a PurchasableProduct and decides every frame whether it can be
 * bought. A positive m_TimeToActivate shows a countdown, which Update lowers by frame time. While
 * the countdown runs, or when the product is unavailable, the collider stays off. Once the time is
 * over and the product is available, the collider turns on and a click asks PurchaseManager to buy
 * the product by id, then sends an analytics event. SetPrefabInfo must run once before the entry
 * is used.
 */
using UnityEngine;

public class ProductPrefabController : MonoBehaviour
{
    public string m_ProductId;
    public UILabel m_NameLabel;
    public UILabel m_DescriptionLabel;
    public UILabel m_PriceLabel;
    public UISprite m_Sprite;
    public UISprite m_Background;
    public UIButton m_PurchaseButton;
    public BoxCollider m_Collider;
    public GameObject m_SalesWrapper;
    public GameObject m_TimeWrapper;
    public UILabel m_TimeLabel;
    public UILabel m_DaysLabel;
    public UISprite m_SalesBackground;
    public UILabel m_SalesLabel;
    public DragObject m_DragObject;
    public PurchaseManager m_PurchaseManager;
    public double m_TimeToActivate;

    public GameObject m_DeactivatedGameObject;
    public bool m_Deactivated;
    public UILabel m_DeactivatedLabel;


    public void OnPurchaseButtonClick(GameObject GO)
    {
        Debug.Log("Product button click");
        // A click during the countdown does nothing; unavailable products are blocked instead by
        // the disabled collider in Update.
        if (m_TimeToActivate > 0.0f)
            return;

        m_PurchaseManager.PurchaseProduct(m_ProductId);
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Booster_" + m_ProductId, m_PurchaseManager.m_QuizManager.SetDefaultParameters(), false);
    }

    public void SetPrefabDragableParent(GameObject parent)
    {
        m_DragObject.target = parent.transform;
    }

    public void SetPrefabInfo(PurchasableProduct product, PurchaseManager manager)
    {
        m_TimeToActivate = product.m_Time;
        m_PurchaseManager = manager;
        m_ProductId = product.m_Id;
        m_NameLabel.text = product.m_Title;
        m_DescriptionLabel.text = product.m_Description;
        // The "n0" format adds group separators and drops decimals, so 12500 shows as "12,500"
        // under a culture that uses commas.
        m_PriceLabel.text = string.Format("{0:n0}", product.m_Price);
        m_Background.color = product.m_BackgroundColor;

        // Only the flag and the text are stored here; Update decides each frame whether the
        // disabled overlay appears.
        m_Deactivated = !product.m_Available;
        m_DeactivatedLabel.text = product.m_DisabledText;

        if (!string.IsNullOrEmpty(product.m_Sale))
        {
            m_SalesLabel.text = product.m_Sale;
            m_SalesBackground.color = product.m_SaleColor;
            m_SalesWrapper.SetActive(true);
        }
        else
        {
            m_SalesWrapper.SetActive(false);
        }

        // Sets sprite.
        if (!string.IsNullOrEmpty(product.m_SpriteName))
        {
            m_Sprite.atlas = m_PurchaseManager.m_PurchasesAtlas;
            if (m_PurchaseManager.m_PurchasesAtlas.GetSprite(product.m_SpriteName) != null)
            {
                m_Sprite.spriteName = product.m_SpriteName;
                m_Sprite.width = (int)product.m_SpriteDimensions.x;
                m_Sprite.height = (int)product.m_SpriteDimensions.y;
                // The offset is added, not assigned, so a second SetPrefabInfo call on one
                // instance shifts the sprite again.
                m_Sprite.gameObject.transform.localPosition += (Vector3)product.m_SpritePosition;
            }
            else
            {
                Debug.LogError("Product's " + m_ProductId + " sprite Id is wrong");
            }
        }
        else
        {
            Debug.LogError("Product's " + m_ProductId + " sprite Id is empty");
        }

        // Adds on click listener.
        UIEventListener.Get(m_PurchaseButton.gameObject).onClick += OnPurchaseButtonClick;
    }

    /// <summary>
    /// Every frame starts from "not clickable, no overlay, no timer" and then re-enables exactly
    /// one state.
    /// </summary>
    void Update()
    {
        m_Collider.enabled = false;
        m_DeactivatedGameObject.SetActive(false);
        m_TimeWrapper.SetActive(false);

        // If item need to be activated.
        if (m_TimeToActivate > 0.0f)
        {
            // Sets time.
            m_TimeWrapper.SetActive(true);
            // Days are shown separately because Hours excludes whole days: 93784 seconds gives
            // "02:03:04" plus "01" days.
            var l_Time = System.TimeSpan.FromSeconds(m_TimeToActivate);
            m_TimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", l_Time.Hours, l_Time.Minutes, l_Time.Seconds);
            m_DaysLabel.text = string.Format("{0:D2} " + Localization.Get("GetProducts.Days") + string.Empty, l_Time.Days);
        }
        else
        {
            if (m_Deactivated)
            {
                m_DeactivatedGameObject.SetActive(true);
            }
            else
            {
                m_Collider.enabled = true;
                // Returning skips the decrement, so the timer of an available, activated item
                // stops at or below zero.
                return;
            }
        }

        // For an unavailable item whose countdown has ended, the timer keeps decreasing below zero
        // every frame.
        m_TimeToActivate -= Time.deltaTime;
    }
}
