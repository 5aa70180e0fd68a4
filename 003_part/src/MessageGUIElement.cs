/*
 * Backs one row of the messages list, holding the friend and request ids that MessageManager fills
 * in, plus a selection tick. Setting friendId shows the id as the name and requests the friend's
 * square picture through the Graph API. The reply's data.url is then downloaded in a coroutine
 * into Photo, with the default avatar shown meanwhile or when there is no url. Drags on the row
 * are passed to the owning manager to scroll the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MessageGUIElement : MonoBehaviour {

    public bool selected;
    public bool is_asking;

    public GameObject tick;
    public MessageManager messageManager;

    protected string _friendId;
    public UILabel Name;
    public UITexture Photo;

    public string request_id_user;
    public string app_token;

    public int m_TimeToGame;

    public string friendId
    {
        set
        {
            _friendId = value;
            // CreateNewElement overwrites this label with the friend's name right after setting
            // the id.
            Name.text = value;
            
            var parameters = new Dictionary<string, object>();
            parameters.Add("type", "square");
            // redirect=false makes the Graph API reply with JSON holding the picture url instead
            // of the image itself, which OnPhotoRetrieved reads as data.url.
            parameters.Add("redirect", "false");
            
            MonoBehaviourSingleton<FacebookConnectionManager>.Instance.GraphRequest(
                value + "/picture",
                Prime31.HTTPVerb.GET,
                parameters,
                OnPhotoRetrieved
            );
        } 
        get
        {
            return _friendId;
        }
    }
    
    private void OnPhotoRetrieved (JsonError error, object result)
    {
        if (error != null)
        {
            messageManager.QuizManager.LoadErrorPanel (error);
            return;
        }
        
        var resultDict = result as Dictionary<string,object>;
        var dataDict = resultDict["data"] as Dictionary<string,object>;
        var url = dataDict["url"] as string;

		StartCoroutine(UpdateAvatar(url));  
    }



    public IEnumerator UpdateAvatar(string url) 
    {
		if (Photo != null) {
			if (!string.IsNullOrEmpty (url)) {
				Photo.mainTexture = MonoBehaviourSingleton<DefaultTextures>.Instance.DefaultAvatar;
	
				WWW www = new WWW (url);
				yield return www;
				// verify there are no errors
				if (string.IsNullOrEmpty (www.error)) {
					Photo.mainTexture = www.textureNonReadable;
				} else {
					Debug.LogError (url + "\n" + www.error);
				}
				www.Dispose ();
			} else {
				Photo.mainTexture = MonoBehaviourSingleton<DefaultTextures>.Instance.DefaultAvatar;
			}
		}
    }
    
    public void Tick()
    {
        tick.SetActive(!tick.activeSelf);
        // selected mirrors the tick after the toggle, so each call flips the row's selection.
        selected = tick.activeSelf;
    }

    public void Tick(bool activate)
    {
        tick.SetActive(activate);
        selected = activate;
    }

    public void OnDrag(Vector2 delta) 
    {
        // Halved like MessageManager.OnDrag, so dragging on a row scrolls the list the same way as
        // dragging the panel.
        messageManager.DragMovement = delta.y * 0.5f;
    }
}
