/*
 * Static wrapper over the Unibiller billing API that turns its items, states, errors and purchase
 * callbacks into the game's IAP types. Initialise must be called before any purchase events can
 * arrive. It subscribes a one-shot ready handler, which hooks the four purchase callbacks, marks
 * the wrapper initialised, raises OnReady and then calls the manager's Init. Results of
 * InitiatePurchase come back only through these events. Errors and GetPurchasableItems rebuild
 * shared static collections on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public static class IAP
{
    /// <summary>
    /// This is a reused buffer that Errors clears and refills on each read, so a collection
    /// returned earlier wraps the same list and changes when Errors is read again.
    /// </summary>
    private static List<IAPError> __errors = new List<IAPError>();
    private static string __preferredCurrency = null;
    private static bool __initialised = false;
    /// <summary>
    /// This id-to-item cache is refilled by GetPurchasableItems; if two items share an id, the
    /// later one overwrites the earlier.
    /// </summary>
    private static Dictionary<string, IAPPurchasableItem> __items = new Dictionary<string, IAPPurchasableItem>();
    private static Dictionary<string, Dictionary<string, string>> __receipts = new Dictionary<string, Dictionary<string, string>>();
    private static readonly string PaymentCancelledErrorCode = "1383010";

    public delegate void OnPurchaseEventDelegate(IAPPurchasableItem item);
    public delegate void OnReadyDelegate(IAPState state);

    public static event OnReadyDelegate OnReady;
    public static event OnPurchaseEventDelegate OnPurchaseCancelled;
    public static event OnPurchaseEventDelegate OnPurchaseComplete;
    public static event OnPurchaseEventDelegate OnPurchaseFailed;
    public static event OnPurchaseEventDelegate OnPurchaseRefunded;

    public static ReadOnlyCollection<IAPError> Errors
    {
        get
        {
            __errors.Clear();

            var errors = Unibiller.Errors;

            if (errors != null)
            {
                foreach (var error in errors)
                { __errors.Add(error.ToIAPError()); }
            }

            return new ReadOnlyCollection<IAPError>(__errors);
        }
    }

    public static bool Initialised
    { get { return __initialised; } }

    public static void ClearTransactions()
    {
        // Transactions are cleared only in the editor or in development builds; in release builds
        // this call does nothing.
        if (UnityEngine.Application.isEditor || UnityEngine.Debug.isDebugBuild)
        { Unibiller.clearTransactions(); }
    }

    public static ReadOnlyCollection<IAPPurchasableItem> GetPurchasableItems()
    {
        var items = new List<IAPPurchasableItem>();
        var allPurchasableItems = Unibiller.AllPurchasableItems;

        // The cache is emptied even when Unibiller returns no items, and null entries are skipped.
        __items.Clear();

        if (allPurchasableItems != null)
        {
            foreach (var item in allPurchasableItems)
            {
                if (item != null)
                {
                    var iapItem = new IAPPurchasableItem(item);

                    __items[iapItem.Id] = iapItem;

                    items.Add(iapItem);
                }
            }
        }

        return new ReadOnlyCollection<IAPPurchasableItem>(items);
    }

    public static ReadOnlyCollection<string> GetAllPurchaseReceipts(string id)
    {
        return new ReadOnlyCollection<string>(Unibiller.GetAllPurchaseReceipts(Unibiller.GetPurchasableItemById(id)));
    }

    public static ReadOnlyCollection<string> GetAllPurchaseReceipts(IAPPurchasableItem item)
    {
        // A null item passes a null id on to Unibiller's lookup.
        return GetAllPurchaseReceipts(item != null ? item.Id : null);
    }

    public static IAPPurchasableItem GetPurchasableItemById(string id)
    {
        var item = Unibiller.GetPurchasableItemById(id);

        return (item != null ? new IAPPurchasableItem(item) : null);
    }

    public static void Initialise(PurchaseManager manager)
    {
        // onReady is declared first and assigned afterwards so that the lambda can refer to itself
        // and unsubscribe.
        Action<UnibillState> onReady = null;

        onReady = (UnibillState state) =>
        {
            // The handler removes itself, but each Initialise call that reaches ready adds another
            // set of purchase handlers, so each event would then fire once per such call.
            Unibiller.onBillerReady -= onReady;
            Unibiller.onPurchaseCancelled += ProcessUnibillPurchaseCancelled;
            Unibiller.onPurchaseComplete += ProcessUnibillPurchaseComplete;
            Unibiller.onPurchaseFailed += ProcessUnibillPurchaseFailed;
            Unibiller.onPurchaseRefunded += ProcessUnibillPurchaseRefunded;

            __initialised = true;

            if (OnReady != null)
            { OnReady(state.ToIAPState()); }

            manager.Init();
        };

        // The ready handler is subscribed before Unibiller.Initialise, so a ready notification
        // raised during that call is not missed.
        Unibiller.onBillerReady += onReady;

        Unibiller.Initialise();
    }

    public static void InitiatePurchase(string id)
    {
        Unibiller.initiatePurchase(id);
    }

    public static void InitiatePurchase(IAPPurchasableItem item)
    {
        Unibiller.initiatePurchase(item != null ? item.Id : null);
    }

    /// <summary>
    /// Each purchase callback wraps the Unibiller item in a new IAPPurchasableItem and keeps null
    /// as null. The event is raised only when someone has subscribed.
    /// </summary>
    private static void ProcessUnibillPurchaseCancelled(PurchasableItem item)
    {
        if (OnPurchaseCancelled != null)
        { OnPurchaseCancelled(item != null ? new IAPPurchasableItem(item) : null); }
    }

    private static void ProcessUnibillPurchaseComplete(PurchasableItem item)
    {
        if (OnPurchaseComplete != null)
        { OnPurchaseComplete(item != null ? new IAPPurchasableItem(item) : null); }
    }

    private static void ProcessUnibillPurchaseFailed(PurchasableItem item)
    {
        if (OnPurchaseFailed != null)
        { OnPurchaseFailed(item != null ? new IAPPurchasableItem(item) : null); }
    }

    private static void ProcessUnibillPurchaseRefunded(PurchasableItem item)
    {
        if (OnPurchaseRefunded != null)
        { OnPurchaseRefunded(item != null ? new IAPPurchasableItem(item) : null); }
    }
}
