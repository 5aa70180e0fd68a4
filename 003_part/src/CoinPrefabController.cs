/*
 * Fills one coin-pack shop entry from a store item and its display data, and starts a store
 * purchase when its button is clicked. SetPrefabInfo has to run first: it stores the manager and
 * id that the click handler and GenerateFlyCoin read, and it registers the click handler. A click
 * fades the screen out, asks IAP to start the purchase, and sends an analytics event named from
 * the id. GenerateFlyCoin spawns a coin copy that tweens toward a point supplied by the quiz
 * manager and destroys itself when the tween ends.
 */
using BRANOLIO.Extensions.UnityEngine;
using UnityEngine;

public class CoinPrefabController : MonoBehaviour
{
    public string m_IAPId;
    public UILabel m_NameLabel;
    public UILabel m_DescriptionLabel;
    public UILabel m_PriceLabel;
    public UISprite m_Sprite;
    public UISprite m_Background;
    public UIButton m_PurchaseButton;
    public DragObject m_DragObject;
    public GameObject m_FlyCoin;
    public GameObject m_Parent;
    public GameObject m_CurrencyIcon;
    public GameObject m_SaleWrapper;
    public UILabel m_SaleText;
    public UISprite m_SaleBackground;
    public PurchaseManager m_PurchaseManager;

    public void OnPurchaseButtonClick(GameObject GO)
    {
        Debug.Log("Purchase button click");

        CoroutineExtensions.BeginCoroutine(MonoBehaviourSingleton<AutoFade>.Instance.FadeOut());

        // m_IAPId stays empty until SetPrefabInfo has set it, so the button must not be reachable
        // before then.
        IAP.InitiatePurchase(m_IAPId);
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Pack_" + m_IAPId, m_PurchaseManager.m_QuizManager.SetDefaultParameters(), false);
    }

    public void DestroyPrefab()
    {
        Debug.Log("Destroy");
    }

    public void GenerateFlyCoin()
    {
        var l_CoinPrefab = NGUITools.AddChild(m_Parent, m_FlyCoin);
        // The world-space target from the quiz manager is converted into this prefab's local space
        // before it becomes the tween's end point.
        l_CoinPrefab.GetComponent<TweenPosition>().to = transform.InverseTransformPoint(m_PurchaseManager.m_QuizManager.GetFlyToTransform());
        // Destroys object after playing effect.
        EventDelegate.Add(l_CoinPrefab.GetComponent<TweenPosition>().onFinished, () =>
        {
            Destroy(l_CoinPrefab);
        });
        // The tween starts only after the onFinished handler is attached, so the coin is always
        // destroyed when it arrives.
        l_CoinPrefab.GetComponent<TweenPosition>().PlayForward();
    }

    public void SetPrefabDragableParent(GameObject parent)
    {
        m_DragObject.target = parent.transform;
    }

    public void SetPrefabInfo(IAPPurchasableItem item, PurchasableCoin spriteInfo, PurchaseManager manager)
    {
        Debug.Log("SetPrefabInfo");
        m_PurchaseManager = manager;
        m_IAPId = item.Id;
        m_NameLabel.text = item.LocalizedName;

        // A null or empty localized price shows the literal text "null" rather than leaving the
        // label's previous text.
        if (!string.IsNullOrEmpty(item.LocalizedPrice))
            m_PriceLabel.text = item.LocalizedPrice;
        else
            m_PriceLabel.text = "null";

        if (spriteInfo != null)
        {
            var description = spriteInfo.m_Description;
            var l_Length = description.Length;

            // The scan starts at index 1, so a '+' in the first character is ignored. Only the
            // first later '+' gets a yellow color tag inserted before it: "100 +20" becomes "100
            // [FFFF00]+20". The break is required, because otherwise the same '+', now shifted 8
            // places right, would be found again.
            for (int i = 1; i < l_Length; i++)
            {
                if (description[i] == '+')
                {
                    description = description.Insert(i, "[FFFF00]");
                    break;
                }
            }

            m_DescriptionLabel.text = description;

            // The icon is placed just left of the label, using 1.1 times its half width: a label
            // at x 0 with width 200 puts the icon at x -110.
            float l_HalfWidthScale = 1.1f;
            var l_CurrencyPos = m_CurrencyIcon.transform.localPosition;
            l_CurrencyPos.x = m_DescriptionLabel.transform.localPosition.x - l_HalfWidthScale * m_DescriptionLabel.width / 2.0f;
            m_CurrencyIcon.transform.localPosition = l_CurrencyPos;

            // The sale badge shows only for non-empty sale text; when spriteInfo is null, the
            // badge keeps whatever state the prefab had.
            if (!string.IsNullOrEmpty(spriteInfo.m_Sale))
            {
                m_SaleText.text = spriteInfo.m_Sale;
                m_SaleBackground.color = spriteInfo.m_SaleColor;
                m_SaleWrapper.SetActive(true);
            }
            else
            {
                m_SaleWrapper.SetActive(false);
            }

            if (!string.IsNullOrEmpty(spriteInfo.m_SpriteName))
            {
                // The atlas is assigned even when the sprite name turns out to be wrong.
                m_Sprite.atlas = m_PurchaseManager.m_PurchasesAtlas;
                if (m_PurchaseManager.m_PurchasesAtlas.GetSprite(spriteInfo.m_SpriteName) != null)
                {
                    m_Sprite.spriteName = spriteInfo.m_SpriteName;
                    m_Sprite.width = (int)spriteInfo.m_SpriteDimensions.x;
                    m_Sprite.height = (int)spriteInfo.m_SpriteDimensions.y;
                    // The offset is added, not assigned, so calling SetPrefabInfo twice on one
                    // instance moves the sprite twice.
                    m_Sprite.gameObject.transform.localPosition += (Vector3)spriteInfo.m_SpritePosition;
                }
                else
                {
                    Debug.LogError("IAP's " + m_IAPId + " sprite Id is wrong");
                }
            }
        }

        // The handler is added with +=, so each SetPrefabInfo call adds another subscription; call
        // it once per instance or a click starts several purchases.
        UIEventListener.Get(m_PurchaseButton.gameObject).onClick += OnPurchaseButtonClick;
    }
}
