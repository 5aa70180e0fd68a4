/*
 * Lists the player's Facebook app requests as selectable rows on a sliding panel and acts on the
 * selection. On enable it builds a fresh slider pack, fetches me/apprequests and turns ask and
 * give requests into rows. Requests that carry no data, or repeat a friend and kind already
 * listed, are deleted. ReplaceGrid then lays the rows out. Update scrolls the pack with decaying
 * drag, clamps it, moves the scrollbar thumb and locks ask rows whose wait has not run out. Accept
 * credits selected give rows and sends a give dialog to selected askers, deleting handled requests
 * before returning to the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BRANOLIO.Extensions.UnityEngine;
using System;
using Prime31;
using System.Linq;

public class MessageManager : UISlidingPanel {

    public delegate void OnAddedGamesDelegate(int numgames);
    public delegate void OnAddedGamesErrorDelegate(JsonError error);

    public event OnAddedGamesDelegate OnAddedGames;
    public event OnAddedGamesErrorDelegate OnAddedGamesError;
    
    /// <summary>
    /// Reference to the quiz manager
    /// </summary>
    public QuizGUI QuizManager { get; set; }
    
    /// <summary>
    /// There's a reference in the scene
    /// </summary>
    public QuizlyBackend Backend;

    public GameObject sliderPackPrefab;

    public bool selected_all;
    public Transform slide_top_up;
    public Transform slide_top_down;
    /// <summary>
    /// Vertical spacing assumed between rows when clamping the scroll and placing the scrollbar
    /// thumb.
    /// </summary>
    public float distance_between_elements = 63;
    /// <summary>
    /// Travel of the scrollbar thumb from slide_top_up down to slide_top_down, computed on each
    /// enable.
    /// </summary>
    protected float distance_to_slide;
    public GameObject tick;
    public Transform slide;
    public Transform sliderMask;
    public float DragMovement { get; set; }
	
	public GameObject sliderPack;
	protected UIGrid sliderPackGrid;
	
	public GameObject AskForGameElement;
	public GameObject GiveAGameElement;
    
    protected List<MessageGUIElement> messages = new List<MessageGUIElement>();

	public float scroll_stop_speed;
    /// <summary>
    /// Upper and lower scroll limits for the pack's y. Both are recomputed by ReplaceGrid from the
    /// pack position after layout, so the public minimum's inspector value is replaced.
    /// </summary>
    protected float max_position_x_slide_panel;
    public float min_position_x_slide_panel;

    /// <summary>
    /// Set by ReplaceGrid once five or more rows exist and cleared by OnDisable. Update scrolls the
    /// pack only while it is set.
    /// </summary>
    protected bool messagesRequested = false;
    
    protected string app_token;

    public string FBRequestTitleLocalizationKey;
    public string FBRequestDescriptionLocalizationKey;

    public string my_fb_id = "";

    public UIButton m_AcceptButton;

    /// <summary>
    /// Reference time for ask-row countdowns, reset on each enable; each row's m_TimeToGame counts
    /// in seconds from here.
    /// </summary>
    public DateTime m_TimeStart;
    
    #region unity methods and overridables

    protected virtual void OnEnable ()
    {
        tick.SetActive(false);
        selected_all = false;
        m_TimeStart = DateTime.Now;
        distance_to_slide = slide_top_up.localPosition.y - slide_top_down.localPosition.y;
        DragMovement = 0;
        m_AcceptButton.enabled = true;
        
        // A new pack is made on each enable and destroyed in OnDisable, so rows from an earlier
        // visit do not carry over.
        sliderPack = (GameObject)Instantiate(sliderPackPrefab);
        sliderPack.transform.parent = sliderMask;
        
        sliderPackGrid = sliderPack.GetComponent<UIGrid>();
        
        sliderPack.transform.localScale = Vector3.one;
        sliderPack.transform.rotation = Quaternion.identity;
        sliderPack.transform.localPosition = Vector3.up * 104;

        // Children are unparented before DestroyImmediate, so the grid is empty before any request
        // rows are added. A copy is walked, as unparenting changes the transform's children.
        foreach (Transform child in sliderPack.transform.Cast<Transform>().ToList())
        {
            child.parent = null;
            DestroyImmediate(child.gameObject);
        }
        
        ManageRequests ();
	}
	
	protected virtual void OnDisable()
	{
		Destroy (sliderPack);
		// The rows went with the pack.
		messages.Clear();
        // Cleared so scrolling stays off on the next enable until ReplaceGrid finds five or more
        // rows again.
        messagesRequested = false;
	}
	
	protected virtual void Start()
	{
        //Analytics Event
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Messages_Start", QuizManager.SetDefaultParameters());
	}
    
    protected virtual void Update () 
	{
        if (messagesRequested)
        {
            int messageCount = messages.Count;
            
            // Each frame moves the pack by the drag amount, then decays the drag exponentially:
            // with scroll_stop_speed 5 at 60 fps it shrinks by about 8% per frame.
            sliderPack.transform.localPosition += Vector3.up * DragMovement;
            DragMovement += -DragMovement * Time.deltaTime * scroll_stop_speed;
            
		    // A pack y below the top limit is snapped back to it, so the first row cannot be
		    // pulled below its laid-out position.
		    if(max_position_x_slide_panel > sliderPack.transform.localPosition.y)
		    {
			    sliderPack.transform.localPosition = Vector3.right * 0 + 
												    Vector3.up * max_position_x_slide_panel + 
                                                    Vector3.forward * sliderPack.transform.localPosition.z;
		    }
			    
            // The bottom limit keeps the last row from scrolling past min. With pitch 63, five
            // rows, the pack at 104 and min at -103.9, the pack y is capped at -103.9 + 4 × 63 =
            // 148.1.
            if (sliderPack.transform.localPosition.y - (messageCount - 1) * distance_between_elements > min_position_x_slide_panel)
		    {
			    sliderPack.transform.localPosition = Vector3.right * 0 + 
												    Vector3.up * (min_position_x_slide_panel + (messageCount - 1) * distance_between_elements) + 
                                                    Vector3.forward * sliderPack.transform.localPosition.z;
		    }
		    
		    // scrollFraction is 0 at the top and 1 at the bottom. It drives the
		    // scrollbar thumb along distance_to_slide.
		    float scrollFraction = sliderPack.transform.localPosition.y - max_position_x_slide_panel;
            // The divisor is the scroll range: in the five-row example it is (4 × 63) − 207.9 =
            // 44.1, so y = 126.05 puts the thumb halfway. Because scrolling needs at least five
            // rows, the divisor is (rows − 4.3) × pitch and stays positive for any positive pitch.
            scrollFraction /= ((messageCount - 1) * distance_between_elements - (max_position_x_slide_panel - min_position_x_slide_panel));
		    slide.localPosition = slide_top_up.localPosition - Vector3.up * distance_to_slide * scrollFraction;
        }

        // Ask rows count down from m_TimeStart. A row with m_TimeToGame 3700, seen 100 s after
        // enable, shows 01:00:00 and stays locked, with its collider off so it cannot be ticked.
        TimeSpan difference = DateTime.Now - m_TimeStart;
        for (int i = 0; i < messages.Count; i++)
        {
            if (messages[i].is_asking)
            {
                // A row is still waiting while the elapsed seconds are below m_TimeToGame; an ask
                // row with 0 unlocks on the first frame.
                if ((difference.TotalSeconds - (messages[i].m_TimeToGame)) < 0)
                {
                    messages[i].gameObject.GetComponent<BoxCollider>().enabled = false;

                    // Child widgets are found by their child names, so each named child must exist
                    // on the ask row prefab.
                    UILabel description = messages[i].gameObject.GetComponentInChildren("Description", typeof(UILabel)) as UILabel;
                    description.enabled = false;

                    UILabel name = messages[i].gameObject.GetComponentInChildren("Name", typeof(UILabel)) as UILabel;
                    name.enabled = false;

                    UISprite ball = messages[i].gameObject.GetComponentInChildren("Ball", typeof(UISprite)) as UISprite;
                    ball.color = new Color(0.28f, 0.28f, 0.28f);

                    UISprite tickBase = messages[i].gameObject.GetComponentInChildren("TickBase", typeof(UISprite)) as UISprite;
                    // A gray TickBase also marks the row as locked for SelectAll, which skips rows
                    // whose tick base is gray.
                    tickBase.color = Color.gray;

                    UISprite clock = messages[i].gameObject.GetComponentInChildren("Clock", typeof(UISprite)) as UISprite;
                    clock.enabled = true;

                    UILabel waitTitle = messages[i].gameObject.GetComponentInChildren("WaitTitle", typeof(UILabel)) as UILabel;
                    waitTitle.enabled = true;

                    UILabel time = messages[i].gameObject.GetComponentInChildren("Time", typeof(UILabel)) as UILabel; 
                    int effectiveTime = messages[i].m_TimeToGame - (int)difference.TotalSeconds;
                    int minutes = (effectiveTime / 60);
                    int hours = minutes / 60; 
                    int seconds = effectiveTime % 60;
                    time.text = String.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes % 60, seconds);
                    
                }
                else if(messages[i] != null && messages[i].gameObject != null)
                {
                    // Unlocking restores the widgets and hides the countdown but leaves the row's
                    // tick as it was.
                    messages[i].gameObject.GetComponent<BoxCollider>().enabled = true;

                    UILabel description = messages[i].gameObject.GetComponentInChildren("Description", typeof(UILabel)) as UILabel;
                    description.enabled = true;
                    
                    UILabel name = messages[i].gameObject.GetComponentInChildren("Name", typeof(UILabel)) as UILabel;
                    name.enabled = true;

                    UISprite ball = messages[i].gameObject.GetComponentInChildren("Ball", typeof(UISprite)) as UISprite;
                    ball.color = Color.white;

                    UISprite tickBase = messages[i].gameObject.GetComponentInChildren("TickBase", typeof(UISprite)) as UISprite;
                    tickBase.color = Color.white;

                    UISprite clock = messages[i].gameObject.GetComponentInChildren("Clock", typeof(UISprite)) as UISprite;
                    clock.enabled = false;

                    UILabel waitTitle = messages[i].gameObject.GetComponentInChildren("WaitTitle", typeof(UILabel)) as UILabel;
                    waitTitle.enabled = false;

                    UILabel time = messages[i].gameObject.GetComponentInChildren("Time", typeof(UILabel)) as UILabel;
                    time.enabled = false;
                }
            }
        }
	}
    
    protected virtual void OnDrag(Vector2 delta) 
	{
        // Half the vertical drag delta becomes the scroll speed that Update applies and decays.
        DragMovement = delta.y * 0.5f;
	}
    
    #endregion
    #region NewMethods
    
    protected virtual void ManageRequests()
    {
        // Without Facebook no requests are fetched and the list stays empty.
        if (QuizManager.HasFacebook)
        {
            FacebookConnectionManager.Instance.GraphRequest (
                "me/apprequests",
                Prime31.HTTPVerb.GET,
                null,
                ProcessReceivedRequestToMessages);
            
            // The token is read right after the request is issued and is copied to each row by
            // CreateNewElement.
            app_token = FacebookConnectionManager.Instance.GetAccessToken();
        }
    }
    
    protected virtual void ProcessReceivedRequestToMessages(JsonError error, object result)
    {
        if (error != null)
        {
            QuizManager.LoadErrorPanel (error);
            return;
        }
            
        if (result != null)
        {
            var resultDict = result as Dictionary<string,object>;
            // The reply's data holds one entry per request, each with id, from and to, plus an
            // optional data string that tells ask from give.
            var dataList = resultDict["data"] as List<object>;						//Data es un array de json

            messages.Clear ();
            Debug.LogError ("Data tiene elementos de tamaño " + dataList.Count);
            for(int i = 0 ; i < dataList.Count ; i++)								//Por cada json en data
            {
                var dataElement = dataList[i] as Dictionary<string,object>;			//Leemos su data
                string request_id_user = dataElement["id"] as string;						//ID de la request
                                
                var fromDict = dataElement["from"] as Dictionary<string,object>;		//Leemos que vamos a usar del emitter
                string friendName = fromDict["name"] as string;							//Su nombre, el que mostraremos
                string friendId = fromDict["id"] as string;								//Su id, el que usaremos como llave
                
                var toDict = dataElement["to"] as Dictionary<string,object>;			//Leemos que vamos a usar del receptor
                // The receiver is the player, so my_fb_id ends up as the to id of the last entry;
                // it is later sent to ExchangeGamesBetweenUsers.
                my_fb_id = toDict["id"] as string;											//Su id para identificarnos
                
                // friendPhoto stays empty; photos come from the friendId setter instead.
                string friendPhoto = "";

                string application_data = null;

                // Requests without a data field are deleted, and application_data stays null, so
                // neither branch below adds a row for them.
                if(dataElement.ContainsKey("data"))
                { 
                     application_data = dataElement["data"] as string;	
                }
                else
                    DeleteRequest(request_id_user);

                if (application_data == "ask")
                {

                    // Ask rows are added only after the backend reports the wait before this
                    // friend can ask again. They therefore arrive asynchronously, each followed by
                    // its own ReplaceGrid.
                    BRANOLIO.Extensions.UnityEngine.CoroutineExtensions.BeginCoroutine(Backend.CheckRepeatedPetitions(friendId, delegate(int timeToNext, bool transactionInProgress) {

                        Debug.LogError("timeToNext: " + timeToNext);

                        Debug.LogError("El mensaje viene del amigo " + friendName + " y tiene tiempo " + timeToNext);
                        // searchMessages runs at callback time, so two asks from the same friend
                        // are deduplicated in whatever order their callbacks return, and the later
                        // request is deleted.
                        if (searchMessages(true, friendId, request_id_user))
                        {
                            messages.Add(CreateNewElement(true, friendName, friendPhoto, selected_all, request_id_user, friendId, timeToNext));
                            StartCoroutine(ReplaceGrid());
                        }

                    }, 

                        delegate(JsonError checkError) {     

                        QuizManager.LoadErrorPanel(checkError);

                    })); 
               }
                else if (application_data == "give")
                {
                    // Give rows are checked and added at once and are laid out by the ReplaceGrid
                    // at the end.
                    if (searchMessages(false, friendId, request_id_user))
                    {
                        messages.Add(CreateNewElement(false, friendName, friendPhoto, selected_all, request_id_user, friendId));
                       
                    }
                }
            }
        }

        // Runs even after a null result, so the scrollbar is hidden whenever fewer than five rows
        // exist.
        StartCoroutine(ReplaceGrid());
    }

    /// <summary>
    /// Returns true when no listed row has the same kind and friend. On a match it deletes
    /// request_id, so the first row kept for a friend wins.
    /// </summary>
    protected bool searchMessages (bool is_asking, string friend_id, string request_id)
    {
        foreach (MessageGUIElement mge in messages)
        {
            if (mge.is_asking == is_asking && mge.friendId == friend_id)
            {
                Debug.LogError("Hay peticiones iguales!!");
                DeleteRequest(request_id);
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Only ask rows get a nonzero time; the photo argument is not read.
    /// </summary>
    protected virtual MessageGUIElement CreateNewElement(bool isAsking, string name, string photo, bool selected, string request_id_user, string friendId, int time = 0)
    {
		GameObject newElement = ((GameObject)Instantiate(isAsking ? AskForGameElement : GiveAGameElement));
        
		MessageGUIElement mge = newElement.GetComponent<MessageGUIElement>();
        mge.request_id_user = request_id_user;
        mge.app_token = app_token;
        // we set the id and not the name!
        // the name can be retrieved but there's some asynchrony to deal with
        mge.friendId = friendId;
		mge.is_asking = isAsking;
        // Rows start ticked when Select All is on, matching the header tick.
        mge.Tick(selected);
        mge.Name.text = name;
		mge.messageManager = this;
        mge.m_TimeToGame = time;
		
		newElement.transform.parent = sliderPack.transform;
		newElement.transform.localScale = Vector3.one;
        newElement.transform.rotation = Quaternion.identity;
        // The row sits at the pack origin until ReplaceGrid repositions the grid.
        newElement.transform.localPosition = Vector3.zero;
		
		return mge;
	}
    
    protected virtual IEnumerator ReplaceGrid()
    {
        // Waits to the end of the frame so rows parented during this frame are in place before the
        // grid repositions them.
        yield return new WaitForEndOfFrame();
        Debug.LogError ("Loaded Messages");
		sliderPackGrid.Reposition ();
        max_position_x_slide_panel = sliderPack.transform.localPosition.y;
        // The limits span 3.3 row pitches below the current pack y: with a pitch of 63 and the
        // pack at 104, min is 104 − 207.9 = −103.9.
        min_position_x_slide_panel = sliderPack.transform.localPosition.y - 3.3f * distance_between_elements;
		// Scrolling and the scrollbar are enabled only from five rows up; with fewer rows, Update
		// leaves the pack where the grid put it.
		if (messages.Count >= 5)
        {
			messagesRequested = true;
            slide.gameObject.SetActive(true);
        }
		else
			slide.gameObject.SetActive(false);
    }

    
    protected virtual void Accept() 
	{
        // Disabling the button first keeps a second press from crediting or sending twice;
        // OnEnable enables it again.
        m_AcceptButton.enabled = false;
        int gamesToAdd = 0;
        int numSelected = 0;
        List<string> askersID = new List<string>();
        // Request ids are kept in a stack, so after the dialog they are deleted in reverse list
        // order.
        Stack<string> askersRequestIds = new Stack<string>();
		foreach (MessageGUIElement mge in messages) {
			if(mge.selected){
                numSelected++;
                if (mge.is_asking)
                {
                    askersID.Add(mge.friendId);
                    askersRequestIds.Push(mge.request_id_user);
                    Debug.LogError("elem.friendId + " + mge.friendId + " request_id(BORRA) " + mge.request_id_user);
                }
				else 
				{
                    // Selected give rows credit one game each, counted in gamesToAdd, and their
                    // requests are deleted at once.
                    gamesToAdd ++;
                    DeleteRequest (mge.request_id_user);
				}
			}
		}

        // AddGames starts the backend call without callbacks, so the give credits and the ask
        // dialog below proceed independently.
        if (gamesToAdd > 0)
            AddGames(gamesToAdd);
        
        // With selected askers, the menu is reached from the dialog callbacks. Otherwise it is
        // entered at once, including when nothing was selected.
        if (askersID.Count > 0)
            SendGameToFriends(askersID, askersRequestIds);
        else
            QuizManager.GoToMenu();
	}
    
    protected virtual void SelectAll()
    {
        //Analytics Event
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Messagess_SelectAll", QuizManager.SetDefaultParameters());
        tick.SetActive(!tick.activeSelf);
        selected_all = tick.activeSelf;
        
        // The header tick state is applied to every row whose TickBase is not gray, which is how
        // Update marks ask rows that are still waiting.
        foreach (MessageGUIElement mge in messages)
        {
			UISprite tickbase = mge.GetComponentInChildren("TickBase", typeof(UISprite)) as UISprite;
			if(tickbase.color != Color.gray)
            	mge.Tick(selected_all);
        }
    }
    
    protected virtual void AddGames(int games)
    {
        // Credits the player with the given count through the backend, passing no callbacks.
        BRANOLIO.Extensions.UnityEngine.CoroutineExtensions.BeginCoroutine(Backend.AddGames(games, null, null, null));
    }

    protected virtual void CompletionHandler (JsonError error, object result)
    {
        if (error != null)
        {
            QuizManager.LoadErrorPanel ( error );
            return;
        }

        Prime31.Utils.logObject (result);
    }

    protected virtual void DeleteRequest (string _request_id_user)
    {
        if(QuizManager.HasFacebook){
			FacebookConnectionManager session = FacebookConnectionManager.Instance;
			// The token is refreshed, then the request id is deleted through the session's
			// GraphRequest, with errors sent to the error panel by CompletionHandler.
			app_token = session.GetAccessToken ();
            session.GraphRequest (_request_id_user, Prime31.HTTPVerb.DELETE, null, CompletionHandler);
        }
    }

	protected virtual void SendGameToFriends (List<string> friendIds, Stack<string> id_users)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters = QuizManager.SetDefaultParameters();
        // Games_Ammount reports how many askers are about to receive a game.
        parameters.Add("Games_Ammount", friendIds.Count.ToString());
        MonoBehaviourSingleton<Analytics>.Instance.SendEvent("Messagess_Next", parameters);

     

        // Joins the askers into one comma-separated to list, so ids a, b and c become a, b, c.
        // friendIds is non-empty here because Accept calls this only when there are askers.
        string ids_to = friendIds[0];
        for (int i = 1; i < friendIds.Count; i++)
        {
            ids_to += ", " + friendIds [i];
        }
        
        // Both handlers are declared before assignment so each can unsubscribe itself and the
        // other from the session events, leaving no handler attached for the next dialog.
        FacebookConnectionManager.OnDialogCompletedDelegate onComplete = null;
        FacebookConnectionManager.OnDialogErrorDelegate onError = null;
		
		onComplete = 
			x => {
			
				FacebookConnectionManager session  = FacebookConnectionManager.Instance;
				session.OnDialogCompleted -= onComplete;
				session.OnDialogError -= onError;

                bool giveSuccesfull = true;
                if (giveSuccesfull)
                {
                    Debug.LogError("Literal was true");
                    foreach (string f in friendIds)
                    {
                        // Each asker receives one game from the player via the backend; failures
                        // open the error panel but do not stop the requests from being deleted
                        // below.
                        BRANOLIO.Extensions.UnityEngine.CoroutineExtensions.BeginCoroutine(Backend.ExchangeGamesBetweenUsers(f, my_fb_id, null, delegate(JsonError error) {
                            
                            QuizManager.LoadErrorPanel ( error );
                            return;
                        }));     
                    }
                }

                foreach (string r in id_users)
                {
                    DeleteRequest(r);
                }

                QuizManager.GoToMenu();
            };
			
		// On a dialog error the ask requests are still deleted and the menu is shown, but no games
		// are exchanged with the askers.
		onError = 
			delegate ( JsonError error )
			{
			
				FacebookConnectionManager session  = FacebookConnectionManager.Instance;
                Debug.LogError("Since we are in adroid we will delete them anyway");
                foreach (string r in id_users)
                {
                    DeleteRequest (r);
                }
				session.OnDialogCompleted -= onComplete;
				session.OnDialogError -= onError;
                
				Debug.LogError(error.Status + ": " + error.Error);

                QuizManager.GoToMenu();
            };
		
        if (QuizManager.HasFacebook) {
            Debug.LogError ("Title: " + Localization.Get(FBRequestTitleLocalizationKey));
            Debug.LogError ("message: " + Localization.Get(FBRequestDescriptionLocalizationKey));
            var requestParameters = new Dictionary<string, string>();
            requestParameters.Add ("title", Localization.Get(FBRequestTitleLocalizationKey));
            
                // The request is sent with data give, so askers see it as a give row in their own
                // list.
                requestParameters.Add ("data", "give");
            
            requestParameters.Add ("message", Localization.Get(FBRequestDescriptionLocalizationKey));
            requestParameters.Add ("to", ids_to);
            
            FacebookConnectionManager session  = FacebookConnectionManager.Instance;
            session.OnDialogCompleted += onComplete;
            session.OnDialogError += onError;
            session.ShowDialog ("apprequests", requestParameters);
        }
    }

    #endregion
}
