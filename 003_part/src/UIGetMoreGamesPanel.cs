/*
 * Drives a sliding panel that shows how many games the player has left, counts down to the next
 * free game and to the end of a double-games pass, and sells a refill and three double-games
 * passes through the IAP wrapper. Server state arrives through GetAvailableGamesInformation. Its
 * success handler, UpdateAvailableGamesInformation, stores the counts and deadlines and picks
 * which buy, bought and in-progress widgets are active. Update runs each frame from those stored
 * deadlines: it redraws the countdown labels and starts a new server request once _nextRequestTime
 * has passed. Each buy method looks up a store item, fades the screen and starts the store
 * purchase; on completion it sends the newest receipt to Backend and then refreshes the counts.
 * Failures reach listeners through OnPurchaseError, and m_ButtonSafeGuard, shared by OnClick and
 * the purchase callbacks, blocks a second tap on the week, season or refill button while one of
 * those purchases runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using UnityEngine;

using Prime31;
using BRANOLIO.Extensions.UnityEngine;

/// <summary>
/// Panel state lives in three places: the inspector widgets below, the counts m_AvailableGames and
/// m_MaxGames, and the three deadlines in the private region. UpdateAvailableGamesInformation
/// writes all of them and Update reads them every frame, so a change to what the server reports
/// must be reflected in both.
/// </summary>
public class UIGetMoreGamesPanel : UISlidingPanel
{
	/// <summary>
	/// retryAction is null when the failure came from the store or from the item lookup. It is a
	/// delegate that resends the already captured receipt to Backend when the server call failed. A
	/// listener can tell the two cases apart by checking it for null.
	/// </summary>
	public delegate void OnPurchaseErrorDelegate(JsonError error, System.Action retryAction);
	/// <summary>
	/// Raised only from the buy methods. Each raise in this class first checks for subscribers, so
	/// the panel works with no listener attached, though failures then go unreported.
	/// </summary>
	public event UIGetMoreGamesPanel.OnPurchaseErrorDelegate OnPurchaseError;
	
	
	/// <summary>
	/// Shown with the count only when availableGames is positive. It is hidden when the server
	/// reports a negative count and left untouched at zero.
	/// </summary>
	public UILabel NumberOfGamesLabel = null;
	/// <summary>
	/// Every label here gets the same double-games countdown in Update. They are all shown while
	/// the pass has time left and all hidden otherwise.
	/// </summary>
	public UILabel[] DoubleGamesTimeLabels;
	
	/// <summary>
	/// Countdown to the next free game in hours, minutes and seconds. Update shows and hides it
	/// together with Background2.
	/// </summary>
	public UILabel NextGameTimeLabel = null;
	
	/// <summary>
	/// Only its GameObject is used: OnClick compares that object with the clicked one to route to
	/// AskFriends.
	/// </summary>
	public Collider AskFriendsButton = null;
	
	/// <summary>
	/// Each buy button gets its store item in UpdatePurchasableItems. OnClick matches on these
	/// GameObjects to choose the purchase flow, and UpdateAvailableGamesInformation toggles them
	/// against the Bought and TransactionInProgress widgets.
	/// </summary>
	public UIPurchasableItem BuyRefillButton = null;
	public UIPurchasableItem BuyDoubleOneWeekButton = null;
	public UIPurchasableItem BuyDoubleOneSeasonButton = null;
	public UIPurchasableItem BuyForeverButton = null;
	
	/// <summary>
	/// Markers for passes already owned. UpdateAvailableGamesInformation turns them on
	/// cumulatively, so with EnabledForever all three are active at once.
	/// </summary>
	public GameObject DoubleOneWeekBought = null;
	public GameObject DoubleOneSeasonBought = null;
	public GameObject DoubleForeverBought = null;
	
	/// <summary>
	/// Placeholders shown in place of a buy button while the server reports a refill or
	/// double-games transaction still pending. Each one is given the same store item as its
	/// matching buy button.
	/// </summary>
	public UIPurchasableItem RefillTransactionInProgress = null;
	public UIPurchasableItem DoubleOneWeekTransactionInProgress = null;
	public UIPurchasableItem DoubleOneSeasonTransactionInProgress = null;
	public UIPurchasableItem DoubleForeverTransactionInProgress = null;

    /// <summary>
    /// Shown under EnabledOneSeason in place of DoubleOneWeekBought. It is toggled inside the
    /// DoubleOneWeekBought null check, so it is only touched when that marker is assigned.
    /// </summary>
    public GameObject DoubleOneWeekDeactivatedForever = null;

    /// <summary>
    /// Backing for NextGameTimeLabel, shown and hidden in step with it in Update.
    /// </summary>
    public GameObject Background2 = null;

    /// <summary>
    /// Active only under DoubleGamesStatus.Disabled; every other status hides it.
    /// </summary>
    public GameObject m_Help_Text = null;
	
	/// <summary>
	/// Last count received from the server. It stays 0 until the first answer and can be negative,
	/// in which case the refill button and the counter are hidden.
	/// </summary>
	public int m_AvailableGames = 0;
	/// <summary>
	/// Cap for the current pass status: 5 with no pass and 10 with any pass. Update shows the
	/// next-game countdown only while m_AvailableGames differs from it, so with a pass and 10 of 10
	/// games no timer is drawn.
	/// </summary>
	public int m_MaxGames = 0;

    /// <summary>
    /// Gate shared by OnClick and the purchase callbacks. A click on the week, season or refill
    /// button needs it true and clears it. The cancel, complete and error handlers of those three
    /// flows, and each call to GetAvailableGamesInformation, set it back. It starts false, so those
    /// buttons do nothing until something arms it.
    /// </summary>
    bool m_ButtonSafeGuard = false;

    
	/// <summary>
	/// Must be assigned before Awake runs, since Awake calls SetDefaultParameters and writes
	/// m_CanRealoadGetMoreGames through it.
	/// </summary>
	public QuizGUI QuizManager { get; set; }
	/// <summary>
	/// Server client for the counts (GetAvailableGamesInformation), the receipt calls DoubleGames
	/// and AddGames, and ResetGames. Each call returns a routine that is started with
	/// BeginCoroutine.
	/// </summary>
	public QuizlyBackend Backend { get; set; }
	
	/// <summary>
	/// Refill caption. It gets m_Refill_Text_Key_Small_Ammount under Disabled and
	/// m_Refill_Text_Key_Big_Ammount under any pass.
	/// </summary>
	public UILabel m_Refill_Text = null;
    /// <summary>
    /// Info caption keyed by pass status. EnabledForever leaves it as the previous status set it.
    /// </summary>
    public UILabel m_Info_Text = null;

    /// <summary>
    /// These are keys passed to Localization.Get, not display text.
    /// </summary>
    public string m_Refill_Text_Key_Small_Ammount;
    public string m_Refill_Text_Key_Big_Ammount;
    
    public string m_Info_Text_No_Pass;
    public string m_Info_Text_Week_Pass;
    public string m_Info_Text_Forever_Pass;

    public string FBRequestTitleLocalizationKey;
	public string FBRequestDescriptionLocalizationKey;
    /// <summary>
    /// Store IDs. IAPRefill and IAPDoubleGamesForever are used on every store. For the week and
    /// season passes, the IAP* ID is used when Unibiller.isAmazonAndroid() is true and the G_IAP*
    /// ID otherwise. The same choice is made when filling the buttons and when buying, so the two
    /// pairs must stay in step.
    /// </summary>
    public string IAPRefill;
	public string IAPDoubleGamesOneWeek;
	public string IAPDoubleGamesOneSeason;
	public string IAPDoubleGamesForever;

    public string G_IAPDoubleGamesOneWeek;
    public string G_IAPDoubleGamesOneSeason;
    #region Private members
	
	/// <summary>
	/// Set and cleared only by GetAvailableGamesInformation. It is cleared once the yielded request
	/// routine ends, so a request that never ends keeps every later automatic request from being
	/// sent.
	/// </summary>
	protected bool _retrievingAvailableGames = false;
	/// <summary>
	/// Absolute local-time deadlines built from the server's relative seconds, so Update can count
	/// down without asking the server again. Before the first answer they hold default(DateTime),
	/// which makes every difference in Update negative and keeps both countdowns hidden.
	/// </summary>
	protected System.DateTime _nextGameTime;
	protected System.DateTime _doubleGamesTime;
	/// <summary>
	/// When the next automatic server request is due. Awake sets it to now so the first Update
	/// already asks, and each answer or failure moves it forward.
	/// </summary>
	protected System.DateTime _nextRequestTime;
	
	#endregion Private members

    /// <summary>
    /// Unsubscribes the five click handlers that OnShowFinished adds, then runs the base hide.
    /// Removing a delegate that was never added leaves the invocation list unchanged, so this also
    /// works after a show that added nothing.
    /// </summary>
    public override void Hide(float time)
    {
        if (AskFriendsButton != null)
        {
            UIEventListener.Get(AskFriendsButton.gameObject).onClick -= OnClick;
        }
        
        if (BuyDoubleOneSeasonButton != null)
            {
                UIEventListener.Get(BuyDoubleOneSeasonButton.gameObject).onClick -= OnClick;
            }
        
        if (BuyDoubleOneWeekButton != null)
            {
                UIEventListener.Get(BuyDoubleOneWeekButton.gameObject).onClick -= OnClick;
            }
        
        if (BuyForeverButton != null)
            {
                UIEventListener.Get(BuyForeverButton.gameObject).onClick -= OnClick;
            }
        
        if (BuyRefillButton != null)
        {
            UIEventListener.Get(BuyRefillButton.gameObject).onClick -= OnClick;
        }

        Hide_Impl(time);
    }

    #region Overridden methods

    /// <summary>
    /// Clears m_CanRealoadGetMoreGames on every show, so a reload only happens after Update has
    /// again seen a running countdown. Arming m_ButtonSafeGuard in the week, season and refill
    /// branches lets the first tap on those buttons through.
    /// </summary>
    protected override void OnShowFinished()
    {
        QuizManager.m_CanRealoadGetMoreGames = false;

        // Handlers are added only when _wasAlreadyVisible is false. A second subscription would
        // make one tap run OnClick twice and could start two purchases.
        if (!_wasAlreadyVisible)
        {
            if (AskFriendsButton != null)
            {
                UIEventListener.Get(AskFriendsButton.gameObject).onClick += OnClick;
            }
            
            if (BuyDoubleOneSeasonButton != null)
            {
                m_ButtonSafeGuard = true;
                UIEventListener.Get(BuyDoubleOneSeasonButton.gameObject).onClick += OnClick;
            }
            
            if (BuyDoubleOneWeekButton != null)
            {
                m_ButtonSafeGuard = true;
                UIEventListener.Get(BuyDoubleOneWeekButton.gameObject).onClick += OnClick;
            }
            
            if (BuyForeverButton != null)
            {
                UIEventListener.Get(BuyForeverButton.gameObject).onClick += OnClick;
            }
            
            if (BuyRefillButton != null)
            {
                m_ButtonSafeGuard = true;
                UIEventListener.Get(BuyRefillButton.gameObject).onClick += OnClick;
            }
        }
        
        OnShowFinished_Impl();
    }
	
	/// <summary>
	/// Binds a store item to each buy button and its in-progress twin. In the editor, a missing
	/// item is replaced by a placeholder with a bracketed name and description, so layouts show
	/// text without a store. On a device, a missing item leaves null on both widgets.
	/// </summary>
	public virtual void UpdatePurchasableItems()
	{

        IAPPurchasableItem item = IAP.GetPurchasableItemById(IAPRefill);
        
		if (item == null && Application.isEditor)
		{
			item = new IAPPurchasableItem();
			item.Name = "<Refill Title>";
			item.Description = "<Refill Description>";
		}
        
        // By default put the refill button
		if (BuyRefillButton != null)
		{
			BuyRefillButton.Item = item;
		}
        
		if (RefillTransactionInProgress != null)
		{
			RefillTransactionInProgress.Item = item;
		}

        // Uses the same isAmazonAndroid choice as BuyDoubleForOneWeek, so the button shows the
        // item that a tap will buy.
        if (Unibiller.isAmazonAndroid())
        {
            Debug.LogError("IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(IAPDoubleGamesOneWeek);
        }
        else
        {
            Debug.LogError("!IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(G_IAPDoubleGamesOneWeek);
        }
        // Logs the name, price and description of the resolved item. Nothing is logged when the
        // lookup fails.
        if (item != null)
        {
            Debug.LogError("Item info:");
            Debug.LogError("Name: " + item.Name);
            Debug.LogError("Price: " + item.LocalizedPrice);
            Debug.LogError("LocalizedDescription: " + item.LocalizedDescription);
        }
		
        // The editor placeholder is applied after the log, so only real store items are ever
        // logged.
        if (item == null && Application.isEditor)
        {
            item = new IAPPurchasableItem();
            item.Name = "<Double Games (1 week)>";
            item.Description = "<Double Games (1 week)>";
        }
		
		if (BuyDoubleOneWeekButton != null)
		{
			BuyDoubleOneWeekButton.Item = item;
		}
		
		if (DoubleOneWeekTransactionInProgress != null)
		{
			DoubleOneWeekTransactionInProgress.Item = item;
		}
		
        // Same isAmazonAndroid split as the week pass, matching the ID that BuyDoubleForOneSeason
        // buys.
        if (Unibiller.isAmazonAndroid())
        {
            Debug.LogError("IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(IAPDoubleGamesOneSeason);
        }
        else
        {
            Debug.LogError("!IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(G_IAPDoubleGamesOneSeason);
        }
        if (item != null)
        {
            Debug.LogError("Item info:");
            Debug.LogError("Name: " + item.Name);
            Debug.LogError("Price: " + item.LocalizedPrice);
            Debug.LogError("LocalizedDescription: " + item.LocalizedDescription);
        }
		
        if (item == null && Application.isEditor)
        {
            item = new IAPPurchasableItem();
            item.Name = "<Double Games (1 season)>";
            item.Description = "<Double Games (1 season)>";
        }
		
		if (BuyDoubleOneSeasonButton != null)
		{
			BuyDoubleOneSeasonButton.Item = item;
		}
		
		if (DoubleOneSeasonTransactionInProgress != null)
		{
			DoubleOneSeasonTransactionInProgress.Item = item;
		}
        
        // The forever pass always uses IAPDoubleGamesForever, with no isAmazonAndroid split,
        // matching BuyDoubleForever.
        item = IAP.GetPurchasableItemById(IAPDoubleGamesForever);

        if (item == null && Application.isEditor)
        {
            item = new IAPPurchasableItem();
            item.Name = "<Double Games (forever)>";
            item.Description = "<Double Games (forever)>";
        }

		if (BuyForeverButton != null)
		{
			BuyForeverButton.Item = item;
		}

		if (DoubleForeverTransactionInProgress != null)
		{
			DoubleForeverTransactionInProgress.Item = item;
		}
 
    }
	
	/// <summary>
	/// Success handler passed to Backend.GetAvailableGamesInformation. It turns the relative
	/// timers, given in seconds, into local deadlines. It then picks the widgets for the pass
	/// status and transaction flags, and finally shows either the refill offer or the game count.
	/// </summary>
	public virtual void UpdateAvailableGamesInformation(int availableGames, int timeToNextGame, DoubleGamesStatus doubleGamesStatus, long doubleGamesDuration, bool refillTransactionInProgress, bool doubleGamesTransactionInProgress)
	{
		// Both deadlines and the request time share one now value, so they stay consistent with
		// each other.
		System.DateTime now = System.DateTime.Now;
		_nextGameTime = now.AddSeconds(timeToNextGame);
		_doubleGamesTime = now.AddSeconds(doubleGamesDuration);
		// Schedules the next server request at the earlier of the two timers that are still
		// running, or one minute out if neither is. For example, 120 and 3600 give now plus 120 s;
		// 0 and 600 give now plus 600 s; 0 and 0 give now plus one minute.
		if ((timeToNextGame <= 0) && (doubleGamesDuration <= 0))
		{
			_nextRequestTime = now.AddMinutes(1);
		}
		else if (timeToNextGame <= 0)
		{
			_nextRequestTime = now.AddSeconds(doubleGamesDuration);
		}
		else if (doubleGamesDuration <= 0)
		{
			_nextRequestTime = now.AddSeconds(timeToNextGame);
		}
		else
		{
			_nextRequestTime = now.AddSeconds(Math.Min(timeToNextGame, doubleGamesDuration));
		}

        // Each status sets the cap, the captions and one of two widget layouts. With any
        // transaction pending, buy buttons give way to in-progress placeholders; otherwise only
        // the buy buttons still worth offering are shown. A status outside these four leaves the
        // widgets and m_MaxGames as they were.
        switch (doubleGamesStatus)
        {
            // No pass: cap 5, help text on, nothing marked bought. A pending transaction shows all
            // three double placeholders; otherwise all three double buy buttons are shown.
            case DoubleGamesStatus.Disabled:
                {
                    m_MaxGames = 5;

                    if (m_Help_Text != null)
                    {
                        m_Help_Text.SetActive(true);
                    }

                    if (m_Refill_Text != null)
                    {
                        m_Refill_Text.text = Localization.Get(m_Refill_Text_Key_Small_Ammount);
                    }

                    if (m_Info_Text != null)
                    {
                        m_Info_Text.text = Localization.Get(m_Info_Text_No_Pass);
                    }

                    if (refillTransactionInProgress || doubleGamesTransactionInProgress)
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(false);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(false);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(false);
                            DoubleOneWeekDeactivatedForever.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(false);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(false);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(true);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(true);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(true);
                        }
                    }
                    else   // No transactions in progress for buying any Double plan
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(true);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(true);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(true);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(false);
                            DoubleOneWeekDeactivatedForever.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(false);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(false);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(false);
                        }
                    }

                    break;
                }

            // Week pass: cap 10 and the week marked bought. The week button is never offered,
            // while season and forever are offered or shown as pending.
            case DoubleGamesStatus.EnabledOneWeek:
                {
                    m_MaxGames = 10;

                    if (m_Help_Text != null)
                    {
                        m_Help_Text.SetActive(false);
                    }
                    
                    if (m_Refill_Text != null)
                    {
                        m_Refill_Text.text = Localization.Get(m_Refill_Text_Key_Big_Ammount);
                    }

                    if (m_Info_Text != null)
                    {
                        m_Info_Text.text = Localization.Get(m_Info_Text_Week_Pass);
                    }

                    if (refillTransactionInProgress || doubleGamesTransactionInProgress)
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(false);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(false);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(true);
                            DoubleOneWeekDeactivatedForever.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(false);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(false);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(true);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(true);
                        }
                    }
                    else   // No transactions in progress for buying any Double plan
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(true);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(true);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(true);
                            DoubleOneWeekDeactivatedForever.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(false);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(false);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(false);
                        }
                    }

                    break;
                }

            // Season pass: DoubleOneWeekDeactivatedForever replaces the week marker and the season
            // marker is shown. Only forever is left to buy or to show as pending.
            case DoubleGamesStatus.EnabledOneSeason:
                {
                    m_MaxGames = 10;

                    if (m_Help_Text != null)
                    {
                        m_Help_Text.SetActive(false);
                    }
                    
                    if (m_Refill_Text != null)
                    {
                        m_Refill_Text.text = Localization.Get(m_Refill_Text_Key_Big_Ammount);
                    }

                    if (m_Info_Text != null)
                    {
                        m_Info_Text.text = Localization.Get(m_Info_Text_Forever_Pass);
                    }

                    if (refillTransactionInProgress || doubleGamesTransactionInProgress)
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(false);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(false);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(false);
                            DoubleOneWeekDeactivatedForever.gameObject.SetActive(true);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(true);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(false);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(true);
                        }
                    }
                    else   // No transactions in progress for buying any Double plan
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(false);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(true);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(false);
                            DoubleOneWeekDeactivatedForever.gameObject.SetActive(true);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(true);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(false);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(false);
                        }
                    }

                    break;
                }

            // Forever pass: all three markers are on and no buy button or placeholder is shown,
            // whether or not a transaction is pending. DoubleOneWeekDeactivatedForever is not
            // touched here and keeps its last state.
            case DoubleGamesStatus.EnabledForever:
                {
                    m_MaxGames = 10;

                    if (m_Help_Text != null)
                    {
                        m_Help_Text.SetActive(false);
                    }
                    
                    m_Refill_Text.text = Localization.Get(m_Refill_Text_Key_Big_Ammount);

                    if (refillTransactionInProgress || doubleGamesTransactionInProgress)
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(false);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(false);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(true);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(true);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(true);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(false);
                        }
                    }
                    else   // No transactions in progress for buying any Double plan
                    {
                        if (BuyDoubleOneWeekButton != null)
                        {
                            BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        }

                        if (BuyDoubleOneSeasonButton != null)
                        {
                            BuyDoubleOneSeasonButton.gameObject.SetActive(false);
                        }

                        if (BuyForeverButton != null)
                        {
                            BuyForeverButton.gameObject.SetActive(false);
                        }

                        if (DoubleOneWeekBought != null)
                        {
                            DoubleOneWeekBought.gameObject.SetActive(true);
                        }

                        if (DoubleOneSeasonBought != null)
                        {
                            DoubleOneSeasonBought.gameObject.SetActive(true);
                        }

                        if (DoubleForeverBought != null)
                        {
                            DoubleForeverBought.gameObject.SetActive(true);
                        }
                        
                        if (DoubleOneWeekTransactionInProgress != null)
                        {
                            DoubleOneWeekTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleOneSeasonTransactionInProgress != null)
                        {
                            DoubleOneSeasonTransactionInProgress.gameObject.SetActive(false);
                        }

                        if (DoubleForeverTransactionInProgress != null)
                        {
                            DoubleForeverTransactionInProgress.gameObject.SetActive(false);
                        }
                    }

                    break;
                }
        }
		
		// Stored after the switch. Update compares it with the m_MaxGames just set to decide
		// whether the next-game countdown is shown.
		m_AvailableGames = availableGames;
		
		if (availableGames == 0)    // No available games
		{
			// A pending double-games transaction also swaps the refill button for its placeholder,
			// not only a pending refill.
			if ((refillTransactionInProgress == true) || (doubleGamesTransactionInProgress == true))
			{
				if (BuyRefillButton != null)
				{
					BuyRefillButton.gameObject.SetActive(false);
				}
				
				if(RefillTransactionInProgress != null)
				{
					RefillTransactionInProgress.gameObject.SetActive(true);
				}
			}
			else    // No refill transaction in progress and no available games so we show BuyRefillButton
			{
				if (BuyRefillButton != null)
				{
					BuyRefillButton.gameObject.SetActive(true);
				}

				if(RefillTransactionInProgress != null)
				{
					RefillTransactionInProgress.gameObject.SetActive(false);
				}
			}
		}
		else if (availableGames > 0)    // Hay juegos disponibles
		{
			// With games left, the refill offer and its placeholder are both hidden, even while a
			// refill is still pending.
			if (BuyRefillButton != null)
			{
				BuyRefillButton.gameObject.SetActive(false);
			}
			
			if(RefillTransactionInProgress != null)
			{
				RefillTransactionInProgress.gameObject.SetActive(false);
			}

            // Reload the get more games button so it updates from buttons to counter
            if (QuizManager.m_ReloadedGetMoreGames)
            {
                // availableGames is positive in this branch, so a set m_ReloadedGetMoreGames flag
                // is cleared here.
                if (availableGames > 0)
                {
                    QuizManager.m_ReloadedGetMoreGames = false;
                }
                else
                {
                    // Ensure the double on button is on the correct color when there are no games
                    if (BuyDoubleOneWeekButton.gameObject.activeInHierarchy)
                    {
                        BuyDoubleOneWeekButton.gameObject.SetActive(false);
                        BuyDoubleOneWeekButton.gameObject.SetActive(true);
                    }

                    // Ensure the double on button is on the correct color when there are no games
                    if (BuyDoubleOneSeasonButton.gameObject.activeInHierarchy)
                    {
                        BuyDoubleOneSeasonButton.gameObject.SetActive(false);
                        BuyDoubleOneSeasonButton.gameObject.SetActive(true);
                    }
                }
            }
			
            if (NumberOfGamesLabel != null)
            {
                NumberOfGamesLabel.gameObject.SetActive(true);
                NumberOfGamesLabel.text = availableGames.ToString();
            }
		}
        else   // Number of games indicated is less than 0 so something is wrong with the connection
		{
			// A negative count hides the refill button and the counter but leaves
			// RefillTransactionInProgress as it was.
			if (BuyRefillButton != null)
			{
				BuyRefillButton.gameObject.SetActive(false);
			}
			
            if (NumberOfGamesLabel != null)
            {
                NumberOfGamesLabel.gameObject.SetActive(false);
            }
        }
    }
	
	/// <summary>
	/// When QuizManager.HasFacebook is true, sends a GetGames_AskFB event and opens the Facebook
	/// app-request dialog. Otherwise it goes to the Facebook login popup and nothing is requested.
	/// </summary>
	protected virtual void AskFriends()
	{
        if(QuizManager.HasFacebook)
        {
            MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_AskFB", QuizManager.SetDefaultParameters());

            string message = Localization.Get("MoreGames.RequestMessage");
            string title = Localization.Get("MoreGames.RequestTitle");

            // The title and message come from the fixed MoreGames keys, and the data entry tags
            // the request as ask.
            Dictionary<string, string> optionals = new Dictionary<string, string>
            {
                {"title", title},
                {"data", "ask"},
                {"message", message }
            };

            MonoBehaviourSingleton<FacebookConnectionManager>.Instance.ShowDialog("apprequests", optionals);
        }
        else
        {
            QuizManager.GoToPopUpFBLogin();
        }
	}
	
	/// <summary>
	/// Buys the season pass. The fade colour is saved and set to clear, and the store purchase
	/// starts inside the callback given to FadeOut. Each outcome restores the saved colour and
	/// fades back in. A completed purchase sends the newest receipt to Backend.DoubleGames with
	/// DoubleGamesPeriod.Season and refreshes the counts on success.
	/// </summary>
	protected virtual void BuyDoubleForOneSeason()
	{
        IAPPurchasableItem item;
        // Picks the season ID with the same isAmazonAndroid test as UpdatePurchasableItems.
        if (Unibiller.isAmazonAndroid())
        {
            Debug.LogError("IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(IAPDoubleGamesOneSeason);
        }
        else
        {
            Debug.LogError("!IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(G_IAPDoubleGamesOneSeason);
        }
		if (item != null)
		{
			AutoFade fade = MonoBehaviourSingleton<AutoFade>.Instance;
			Color previousColor = fade.Color;
			
			fade.Color = Color.clear;
			
			fade.FadeOut(delegate
			{
				// Declared as null first so each handler body can refer to all three and remove
				// them; a lambda cannot name itself in its own initializer.
				IAP.OnPurchaseEventDelegate onCancelled = null;
				IAP.OnPurchaseEventDelegate onComplete = null;
				IAP.OnPurchaseEventDelegate onError = null;
				
				onCancelled = delegate(IAPPurchasableItem obj)
				{
					Debug.LogError("OnCancelled: " + obj.Id);
                    m_ButtonSafeGuard = true;

					// All three handlers are removed on the first outcome, so a later purchase
					// from any button does not also reach this call's handlers.
					IAP.OnPurchaseCancelled -= onCancelled;
					IAP.OnPurchaseFailed -= onError;
					IAP.OnPurchaseComplete -= onComplete;

                    Debug.LogError("Errores del unibiller:");
                    for (int i = 0; i < IAP.Errors.Count; i++)
                    {
                        Debug.LogError(IAP.Errors[i]);
                    }

                    fade.Color = previousColor;
					fade.FadeIn().BeginCoroutine();
				};
				
				onComplete = delegate(IAPPurchasableItem obj)
				{
                    Debug.LogError("onComplete: " + obj.Id);

                    m_ButtonSafeGuard = true;

					IAP.OnPurchaseCancelled -= onCancelled;
					IAP.OnPurchaseFailed -= onError;
					IAP.OnPurchaseComplete -= onComplete;

									// All receipts for the item are read, but only the last one is
									// sent, or null if there are none. For example, three receipts
									// send index 2.
									ReadOnlyCollection<string> purchaseReceipts = IAP.GetAllPurchaseReceipts(obj);

                                    Debug.LogError("El tamaño del receipts es : " + purchaseReceipts.Count);

                                    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_DoublePeriodStart", QuizManager.SetDefaultParameters());

				                        // Kept as a named delegate so the server-error path can
				                        // pass it to OnPurchaseError. Calling it resends the same
				                        // receipt with no new store purchase.
				                        Action sendInformationToBackend = null;
				                        sendInformationToBackend = delegate
				                        {
					                        Backend.DoubleGames(DoubleGamesPeriod.Season, (purchaseReceipts.Count > 0) ? purchaseReceipts[purchaseReceipts.Count - 1] : null,
                                                                                    (int nummaxgames, bool transactionInProgress) =>
																				      {
                                                                                         MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_DoublePeriodSuccess", QuizManager.SetDefaultParameters());
                                                                                        
                                                                                        fade.Color = previousColor;
                                                                                        fade.FadeIn().BeginCoroutine();
                                                                                        
                                                                                        // The refresh re-arms m_ButtonSafeGuard and, when
                                                                                        // the server answers, redraws the widgets for the
                                                                                        // new pass status.
                                                                                        GetAvailableGamesInformation().BeginCoroutine();
																				      },
																				      (error) =>
																				      {
                                                                                         fade.Color = previousColor;
                                                                                         fade.FadeIn().BeginCoroutine();
                                                                                        
																				       if (OnPurchaseError != null)
																				       {
																				        OnPurchaseError.Invoke(error, sendInformationToBackend);
																				       }
																				      }).BeginCoroutine();
				                        };

                                    Debug.LogError("Errores del unibiller:");
                                    for (int i = 0; i < IAP.Errors.Count; i++)
                                    {
                                        Debug.LogError(IAP.Errors[i]);
                                    }

                                    sendInformationToBackend();
				};
				
				onError = delegate(IAPPurchasableItem obj)
				{
					IAP.OnPurchaseCancelled -= onCancelled;
					IAP.OnPurchaseFailed -= onError;
					IAP.OnPurchaseComplete -= onComplete;
					
                    Debug.LogError("onError: " + obj.Id);
                    m_ButtonSafeGuard = true;

                    Debug.LogError("Errores del unibiller:");
                    for (int i = 0; i < IAP.Errors.Count; i++)
                    {
                        Debug.LogError("Error " + i + " : " + IAP.Errors[i]);
                    }

                    fade.Color = previousColor;
					fade.FadeIn().BeginCoroutine();
					
					if (OnPurchaseError != null)
					{
						// Store-side failures pass null as the retry because there is no receipt
						// to resend.
						OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, obj.Id), null);
					}
				};
				
				IAP.OnPurchaseCancelled += onCancelled;
				IAP.OnPurchaseFailed += onError;
				IAP.OnPurchaseComplete += onComplete;
				
				IAP.InitiatePurchase(item);
			}).BeginCoroutine();
		}
		else 
		{
			if (OnPurchaseError != null)
			{
                // With no store item, nothing is faded or bought, and the error names the ID that
                // was looked up on this store.
                if (Unibiller.isAmazonAndroid())
                {
                    Debug.LogError("IsAmazonAndroid");
				    OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, IAPDoubleGamesOneSeason), null);
                }
                else
                {
                    Debug.LogError("!IsAmazonAndroid");
                    OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, G_IAPDoubleGamesOneSeason), null);
                }
			}
		}
	}
	
	/// <summary>
	/// Same flow as BuyDoubleForOneSeason, but with the week IDs, DoubleGamesPeriod.Week and the
	/// GetGames_DoubleWeek analytics events.
	/// </summary>
	protected virtual void BuyDoubleForOneWeek()
	{
        IAPPurchasableItem item;
        if (Unibiller.isAmazonAndroid())
        {
            Debug.LogError("IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(IAPDoubleGamesOneWeek);
        }
        else
        {
            Debug.LogError("!IsAmazonAndroid");
            item = IAP.GetPurchasableItemById(G_IAPDoubleGamesOneWeek);
        }
		if (item != null)
		{
			AutoFade fade = MonoBehaviourSingleton<AutoFade>.Instance;
			Color previousColor = fade.Color;
			
			fade.Color = Color.clear;
			
			fade.FadeOut(delegate
			{
				IAP.OnPurchaseEventDelegate onCancelled = null;
				IAP.OnPurchaseEventDelegate onComplete = null;
				IAP.OnPurchaseEventDelegate onError = null;
				
				onCancelled = delegate(IAPPurchasableItem obj)
				{
					IAP.OnPurchaseCancelled -= onCancelled;
					IAP.OnPurchaseFailed -= onError;
					IAP.OnPurchaseComplete -= onComplete;

                    Debug.LogError("Errores del unibiller:");
                    m_ButtonSafeGuard = true;
                    for (int i = 0; i < IAP.Errors.Count; i++)
                    {
                        Debug.LogError(IAP.Errors[i]);
                    }
					
					fade.Color = previousColor;
					fade.FadeIn().BeginCoroutine();
				};
				
				onComplete = delegate(IAPPurchasableItem obj)
				{
					IAP.OnPurchaseCancelled -= onCancelled;
					IAP.OnPurchaseFailed -= onError;
					IAP.OnPurchaseComplete -= onComplete;
                    m_ButtonSafeGuard = true;
								
				                // The receipt list is captured once here, so a retry through
				                // sendInformationToBackend sends the same last receipt.
				                ReadOnlyCollection<string> purchaseReceipts = IAP.GetAllPurchaseReceipts(obj);

                                    MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_DoubleWeekStart", QuizManager.SetDefaultParameters());

				                        Action sendInformationToBackend = null;
				                        sendInformationToBackend = delegate
				                        {
					                        Backend.DoubleGames(DoubleGamesPeriod.Week, (purchaseReceipts.Count > 0) ? purchaseReceipts[purchaseReceipts.Count - 1] : null,
                                                                                    (int nummaxgames, bool transactionInProgress) =>
																				      {
                                                                                        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_DoubleWeekSuccess", QuizManager.SetDefaultParameters());
                                                                                        
                                                                                        fade.Color = previousColor;
                                                                                        fade.FadeIn().BeginCoroutine();
                                                                                        
                                                                                        GetAvailableGamesInformation().BeginCoroutine();
																				      },
																				      (error) =>
																				      {
                                                                                        fade.Color = previousColor;
                                                                                        fade.FadeIn().BeginCoroutine();
                                                                                        
																				        if (OnPurchaseError != null)
																				        {
																				         OnPurchaseError.Invoke(error, sendInformationToBackend);
																				        }
																				      }).BeginCoroutine();
				                        };
                    Debug.LogError("Errores del unibiller:");
                    for (int i = 0; i < IAP.Errors.Count; i++)
                    {
                        Debug.LogError(IAP.Errors[i]);
                    }
                    // Sends right away. Later calls happen only through the retry delegate that
                    // the server-error path hands to OnPurchaseError.
                    sendInformationToBackend();
				};
				
				onError = delegate(IAPPurchasableItem obj)
				{
					IAP.OnPurchaseCancelled -= onCancelled;
					IAP.OnPurchaseFailed -= onError;
					IAP.OnPurchaseComplete -= onComplete;

                    Debug.LogError("onError:");
                    m_ButtonSafeGuard = true;
					
					fade.Color = previousColor;
					fade.FadeIn().BeginCoroutine();
					
					if (OnPurchaseError != null)
					{
						OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, obj.Id), null);
					}
				};
				
				IAP.OnPurchaseCancelled += onCancelled;
				IAP.OnPurchaseFailed += onError;
				IAP.OnPurchaseComplete += onComplete;
				
				IAP.InitiatePurchase(item);
			}).BeginCoroutine();
		}
		else 
		{
            // Without a listener, a missing item ends the call with nothing logged, because the
            // log lines also sit inside this check.
            if (OnPurchaseError != null)
			{
                Debug.LogError("El item es nulo");
                if (Unibiller.isAmazonAndroid())
                {
                    Debug.LogError("IsAmazonAndroid");
                    OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, IAPDoubleGamesOneWeek), null);
                }
                else
                {
                    Debug.LogError("!IsAmazonAndroid");
                    OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, G_IAPDoubleGamesOneWeek), null);
                }
			}
		}
	}
	
	/// <summary>
	/// As in the week and season flows, a retry after a server error resends the receipt; only
	/// the fade and the store purchase sit outside it.
	/// </summary>
	protected virtual void BuyDoubleForever()
	{
		// Looks up IAPDoubleGamesForever only. If the item is found, the outer delegate below is
		// built and called once to fade out and start the purchase.
		IAPPurchasableItem item = IAP.GetPurchasableItemById(IAPDoubleGamesForever);
		if (item != null)
		{
			AutoFade fade = MonoBehaviourSingleton<AutoFade>.Instance;
			Action sendInformationToBackend = null;
			sendInformationToBackend = delegate
			{
				// previousColor is captured inside the delegate, so each run saves whatever colour
				// the fade has at that moment.
				Color previousColor = fade.Color;
				
				fade.Color = Color.clear;
				
				fade.FadeOut(delegate
				{
					IAP.OnPurchaseEventDelegate onCancelled = null;
					IAP.OnPurchaseEventDelegate onComplete = null;
					IAP.OnPurchaseEventDelegate onError = null;
					
					onCancelled = delegate(IAPPurchasableItem obj)
					{
						IAP.OnPurchaseCancelled -= onCancelled;
						IAP.OnPurchaseFailed -= onError;
						IAP.OnPurchaseComplete -= onComplete;
						
						fade.Color = previousColor;
						fade.FadeIn().BeginCoroutine();
					};
					
					onComplete = delegate(IAPPurchasableItem obj)
					{
						IAP.OnPurchaseCancelled -= onCancelled;
						IAP.OnPurchaseFailed -= onError;
						IAP.OnPurchaseComplete -= onComplete;
						
						ReadOnlyCollection<string> purchaseReceipts = IAP.GetAllPurchaseReceipts(obj);
						
						// This start event carries userid, num_partidas and current_points from
						// Analytics, instead of QuizManager.SetDefaultParameters.
						Dictionary<string, string> parameters = new Dictionary<string, string>
						{
							{"userid", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId()},
                            {"num_partidas",MonoBehaviourSingleton<Analytics>.Instance.CurrentGames.ToString()},
                            {"current_points", MonoBehaviourSingleton<Analytics>.Instance.CurrentPoints.ToString() }
						};
						MonoBehaviourSingleton<Analytics>.Instance.SendEvent("getGames_double_forever_start", parameters);
						
						// Declared first so the lambda can hand itself to OnPurchaseError as the
						// retry. A retry resends the same receipt without buying again.
						Action sendReceiptToBackend = null;
						sendReceiptToBackend = delegate
						{
						// Sends DoubleGamesPeriod.Forever with the newest receipt, or null when
						// the store returned none.
						Backend.DoubleGames(DoubleGamesPeriod.Forever, (purchaseReceipts.Count > 0) ? purchaseReceipts[purchaseReceipts.Count - 1] : null,
							(int nummaxgames, bool transactionInProgress) =>
							{
								Dictionary<string, string> successParameters = new Dictionary<string, string>
								{
									{"userid", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId()},
									{"num_games",MonoBehaviourSingleton<Analytics>.Instance.CurrentGames.ToString()},
									{"current_points", MonoBehaviourSingleton<Analytics>.Instance.CurrentPoints.ToString() }
								};
								MonoBehaviourSingleton<Analytics>.Instance.SendEvent("getGames_double_forever_succed", successParameters);
								
								fade.Color = previousColor;
								fade.FadeIn().BeginCoroutine();
								
								// On success, the counts are refetched so
								// UpdateAvailableGamesInformation can switch the widgets to the
								// EnabledForever layout once the server reports it.
								GetAvailableGamesInformation().BeginCoroutine();
							},
							(error) =>
							{
								fade.Color = previousColor;
								fade.FadeIn().BeginCoroutine();
								
								if (OnPurchaseError != null)
								{
									OnPurchaseError.Invoke(error, sendReceiptToBackend);
								}
							}).BeginCoroutine();
						};

						sendReceiptToBackend();
					};
					
					onError = delegate(IAPPurchasableItem obj)
					{
						IAP.OnPurchaseCancelled -= onCancelled;
						IAP.OnPurchaseFailed -= onError;
						IAP.OnPurchaseComplete -= onComplete;
						
						fade.Color = previousColor;
						fade.FadeIn().BeginCoroutine();
						
						if (OnPurchaseError != null)
						{
							// Raised with null as the retry, so a store failure offers no resend.
							OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, obj.Id), null);
						}
					};
					
					IAP.OnPurchaseCancelled += onCancelled;
					IAP.OnPurchaseFailed += onError;
					IAP.OnPurchaseComplete += onComplete;
					
					IAP.InitiatePurchase(item);
				}).BeginCoroutine();
			};
			
			sendInformationToBackend();
		}
		else 
		{
			if (OnPurchaseError != null)
			{
				// The error names IAPDoubleGamesForever, the only ID this flow looks up.
				OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, IAPDoubleGamesForever), null);
			}
		}
	}
	
	/// <summary>
	/// Acts only in the editor or a debug build, and does nothing in other builds. It clears local
	/// store transactions first, then starts Backend.ResetGames and logs either outcome.
	/// </summary>
	protected virtual void ResetAll()
	{
        if (Application.isEditor || Debug.isDebugBuild)
        {
            // Clear transactions first
            IAP.ClearTransactions();

            // Reset everything
            Backend.ResetGames(
                                    () =>
                                    {
                                        Debug.Log("HE RESETEADO TODOS MIS DATOS EN EL SERVER A NIVEL DE COMPRAS Y VIDAS");
                                    },
                                    (error) =>
                                    {
                                        Debug.Log(error.ToString());
                                    }).BeginCoroutine();
        }
	}
	
	/// <summary>
	/// A retry after a server error resends the receipt, as in the other flows, and starts no new
	/// store purchase.
	/// </summary>
	protected virtual void BuyRefill()
	{
        // Refill flow. It uses the same fade, subscribe and purchase pattern as BuyDoubleForever,
        // but re-arms m_ButtonSafeGuard in every outcome and sends the receipt to
        // Backend.AddGames.
        IAPPurchasableItem item = IAP.GetPurchasableItemById(IAPRefill);

        if (item != null)
		{
			AutoFade fade = MonoBehaviourSingleton<AutoFade>.Instance;
			Action sendInformationToBackend = null;
			sendInformationToBackend = delegate
			{
				Color previousColor = fade.Color;
				
				fade.Color = Color.clear;
				
				fade.FadeOut(delegate
				{
					IAP.OnPurchaseEventDelegate onCancelled = null;
					IAP.OnPurchaseEventDelegate onComplete = null;
					IAP.OnPurchaseEventDelegate onError = null;
					
					onCancelled = delegate (IAPPurchasableItem obj)
					{
                        // The cancel and error handlers read and log every receipt for the item,
                        // though neither sends anything to the server.
                        ReadOnlyCollection<string> purchaseReceiptsCancelled = IAP.GetAllPurchaseReceipts(obj);
                        Debug.LogError("Los recibos del OnCancelled mide: " + purchaseReceiptsCancelled.Count + ". Imprimimos");
                        for (int q = 0; q < purchaseReceiptsCancelled.Count; q++)
                        {
                            Debug.LogError("Recibo " + q + " ------------- ");
                            Debug.LogError(purchaseReceiptsCancelled[q]);
                        }

                        m_ButtonSafeGuard = true;

						IAP.OnPurchaseCancelled -= onCancelled;
						IAP.OnPurchaseFailed -= onError;
						IAP.OnPurchaseComplete -= onComplete;

						fade.Color = previousColor;


						fade.FadeIn().BeginCoroutine();
					};
					
					onComplete = delegate (IAPPurchasableItem obj)
                    {
                        m_ButtonSafeGuard = true;


                        IAP.OnPurchaseCancelled -= onCancelled;
						IAP.OnPurchaseFailed -= onError;
						IAP.OnPurchaseComplete -= onComplete;
						
						ReadOnlyCollection<string> purchaseReceipts = IAP.GetAllPurchaseReceipts(obj);
						
                        // The start event is sent before the receipt loop and the server call, so
                        // it is recorded even if the server later rejects the receipt.
                        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_RefillStart", QuizManager.SetDefaultParameters());

                        Debug.LogError("Los recibos del OnComplete mide: " + purchaseReceipts.Count + ". Imprimimos");
                        for (int q = 0; q < purchaseReceipts.Count; q++)
                        {
                            Debug.LogError("Recibo " + q + " ------------- ");
                            Debug.LogError(purchaseReceipts[q]);
                        }

						Action sendReceiptToBackend = null;
						sendReceiptToBackend = delegate
						{
						// AddGames gets the fixed first argument 100000 and the newest receipt, or
						// null if the list is empty.
						Backend.AddGames(100000, (purchaseReceipts.Count > 0) ?  purchaseReceipts[purchaseReceipts.Count - 1] : null,
							(int numgames, bool transactionInProgress) =>
							{
								Dictionary<string, string> parameters = new Dictionary<string, string>
								{
									{"userid", MonoBehaviourSingleton<Analytics>.Instance.LocalStorage.GetUserId()},
									{"num_partidas",MonoBehaviourSingleton<Analytics>.Instance.CurrentGames.ToString()},
									{"current_points", MonoBehaviourSingleton<Analytics>.Instance.CurrentPoints.ToString() }
								};
                                MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_RefillSuccess", QuizManager.SetDefaultParameters());
								
								fade.Color = previousColor;
								fade.FadeIn().BeginCoroutine();
								
								GetAvailableGamesInformation().BeginCoroutine();
							},
							(error) =>
							{
								fade.Color = previousColor;
								fade.FadeIn().BeginCoroutine();
								
								if (OnPurchaseError != null)
								{
									OnPurchaseError.Invoke(error, sendReceiptToBackend);
								}
							}).BeginCoroutine();
						};

						sendReceiptToBackend();
					};
					
					onError = delegate (IAPPurchasableItem obj)
                    {
                        ReadOnlyCollection<string> purchaseReceiptsError = IAP.GetAllPurchaseReceipts(obj);
                        Debug.LogError("Los recibos del OnError mide: " + purchaseReceiptsError.Count + ". Imprimimos");
                        for (int q = 0; q < purchaseReceiptsError.Count; q++)
                        {
                            Debug.LogError("Recibo " + q + " ------------- ");
                            Debug.LogError(purchaseReceiptsError[q]);
                        }

                        m_ButtonSafeGuard = true;

						IAP.OnPurchaseCancelled -= onCancelled;
						IAP.OnPurchaseFailed -= onError;
						IAP.OnPurchaseComplete -= onComplete;
						
						fade.Color = previousColor;
						fade.FadeIn().BeginCoroutine();
						
						if (OnPurchaseError != null)
						{
							OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, obj.Id), null);
						}
					};
					
					// The handlers are subscribed after all three are assigned and before
					// InitiatePurchase, so an outcome that is reported straight away still finds
					// them.
					IAP.OnPurchaseCancelled += onCancelled;
					IAP.OnPurchaseFailed += onError;
					IAP.OnPurchaseComplete += onComplete;
					

					IAP.InitiatePurchase(item);
				}).BeginCoroutine();
			};
			
			sendInformationToBackend();
		}
		else 
		{
			if (OnPurchaseError != null)
			{
                // With no store item, no fade or purchase happens, and the error names IAPRefill.
                OnPurchaseError.Invoke(new JsonError(JsonStatus.InAppPurchaseError, IAPRefill), null);
			}
		}
	}
	
	/// <summary>
	/// Re-arms the purchase guard even if a request is already running. It skips the call while one
	/// is in flight and clears the flag when that request ends. A failed request is tried again a
	/// minute later.
	/// </summary>
	protected virtual IEnumerator GetAvailableGamesInformation()
	{
        m_ButtonSafeGuard = true;
        
		if (_retrievingAvailableGames == false)
		{
			_retrievingAvailableGames = true;

			// UpdateAvailableGamesInformation is the success handler, so the widgets, counts and
			// next request time are all refreshed there. The error handler only pushes the next
			// request a minute out and leaves the widgets as they were.
			yield return Backend.GetAvailableGamesInformation(UpdateAvailableGamesInformation,
				(error) =>
				{
					_nextRequestTime = System.DateTime.Now.AddMinutes(1);
				}).BeginCoroutine();
			
			_retrievingAvailableGames = false;
		}
	}
	
	/// <summary>
	/// Routes a click by comparing the clicked GameObject with each widget in turn; the first match
	/// wins. Purchases also need IAP.Initialised, so a tap before the store is ready does nothing
	/// and leaves m_ButtonSafeGuard set.
	/// </summary>
	protected virtual void OnClick(GameObject button)
	{
		if (button != null)
		{
			if ((AskFriendsButton != null) && (AskFriendsButton.gameObject).Equals(button))
			{
				AskFriends();
			}
            else if ((BuyDoubleOneSeasonButton != null) && ((BuyDoubleOneSeasonButton.gameObject).Equals(button)) && IAP.Initialised && m_ButtonSafeGuard)
			{
                // Cleared before the purchase begins, so a second tap during the fade or the store
                // dialog matches no branch.
                m_ButtonSafeGuard = false;
				BuyDoubleForOneSeason();
			}
			else if ((BuyDoubleOneWeekButton != null) && ((BuyDoubleOneWeekButton.gameObject).Equals(button)) && IAP.Initialised && m_ButtonSafeGuard)
			{
                m_ButtonSafeGuard = false;
				BuyDoubleForOneWeek();
			}
			else if ((BuyForeverButton != null) && ((BuyForeverButton.gameObject).Equals(button)) && IAP.Initialised)
			{
				BuyDoubleForever();
			}
			else if ((BuyRefillButton != null) && ((BuyRefillButton.gameObject).Equals(button)) && IAP.Initialised && m_ButtonSafeGuard)
            {
                m_ButtonSafeGuard = false;
				BuyRefill();
			}
		}
	}
	
	#endregion Private methods

    #region Unity Messages

    /// <summary>
    /// Sends GetGames_Start once per instance and schedules the first server request for the first
    /// Update.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("GetGames_Start", QuizManager.SetDefaultParameters());

        _nextRequestTime = System.DateTime.Now;

        // On Awake we deactivate this like so that the counter refresh only by time and not by Available Games Information
        QuizManager.m_CanRealoadGetMoreGames = false;
    }

    /// <summary>
    /// Rebinds the store items each time the panel is enabled, so the buttons show the items the
    /// IAP lookup returns at that moment.
    /// </summary>
    protected virtual void OnEnable()
	{
		UpdatePurchasableItems();
	}
	
	/// <summary>
	/// Per-frame redraw from the stored deadlines: the next-game countdown, the double-games
	/// countdown and, when due, the server request.
	/// </summary>
	protected virtual void Update()
	{
		
		System.DateTime now = System.DateTime.Now;
		System.TimeSpan timeToNextGame = _nextGameTime - now;
		System.TimeSpan doubleGamesTimeLeft = _doubleGamesTime - now;
		System.TimeSpan timeToNextRequest = _nextRequestTime - now;
		
		// For example, 3725 s left shows 01:02:05. Hours is the hours component of the TimeSpan,
		// so it runs from 0 to 23.
		if (timeToNextGame.TotalSeconds > 0 && m_MaxGames != m_AvailableGames)
		{
			NextGameTimeLabel.gameObject.SetActive(true);
            Background2.SetActive(true);
			NextGameTimeLabel.text = String.Format("{0:D2}:{1:D2}:{2:D2}",
				timeToNextGame.Hours,
				timeToNextGame.Minutes,
				timeToNextGame.Seconds);

            // Setting the flag while counting lets the else branch call ReloadGetMoreGames once
            // when the countdown reaches zero.
            QuizManager.m_CanRealoadGetMoreGames = true;
		}
		else
		{
			NextGameTimeLabel.gameObject.SetActive(false);
            Background2.SetActive(false);

            // Reload the get more games button so it updates from buttons to counter
            if (QuizManager.m_CanRealoadGetMoreGames && m_MaxGames != m_AvailableGames)
            {
                // Cleared before the call so the reload fires once per finished countdown, not
                // every frame.
                QuizManager.m_CanRealoadGetMoreGames = false;
                Debug.LogError("this.QuizManager.ReloadGetMoreGames();");
                QuizManager.ReloadGetMoreGames();
            }
        }
		
		// For example, 90061 s left shows 01 followed by 01:01:01. TotalDays is truncated, so 1.04
		// days gives 01.
		if (doubleGamesTimeLeft.TotalSeconds > 0)
		{
            foreach (var label in DoubleGamesTimeLabels) {
                label.gameObject.SetActive(true);
			    label.text = String.Format("{0:D2}   {1:D2}:{2:D2}:{3:D2}",
				    (int) Math.Truncate(doubleGamesTimeLeft.TotalDays),
				    doubleGamesTimeLeft.Hours,
				    doubleGamesTimeLeft.Minutes,
				    doubleGamesTimeLeft.Seconds);
            }
		}
		else
		{
            foreach (var label in DoubleGamesTimeLabels) {
                label.gameObject.SetActive(false);
            }
		}

		// Stays true every frame until the server answers, or fails, and moves the request time
		// forward. The _retrievingAvailableGames flag keeps this to one request at a time.
		if (timeToNextRequest.TotalSeconds <= 0)
		{
			GetAvailableGamesInformation().BeginCoroutine();
		}
	}
	
	#endregion Unity Messages
}
