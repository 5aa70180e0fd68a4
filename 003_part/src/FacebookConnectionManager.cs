/*
 * Wraps the Prime31 Facebook Android plugin in one singleton that handles login, reauthorization,
 * graph requests and dialogs, and reports each result through its events. When no valid session
 * exists, an action that needs one is put in _waitingForValidSession, and OpenSession starts a
 * login. The login's result handler drains that list and runs each queued success or error action.
 * Plugin events are subscribed just before a login or dialog call and unsubscribed in the handler
 * for its result. Errors become JsonError values: the plugin's offline message maps to
 * PageNotFound and any other message to FacebookApiError.
 */
using System;
using System.Collections.Generic;
using Prime31;

public class FacebookConnectionManager : MonoBehaviourSingleton<FacebookConnectionManager>
{
	protected static readonly string FacebookApi_AccessToken = "access_token";
	/// <summary>
	/// A login error with exactly this text makes GraphRequest and ShowDialog queue their action
	/// once more behind a new login.
	/// </summary>
	protected static readonly string FacebookApi_BadRequest = "400: bad request";
	/// <summary>
	/// Errors starting with this text are reported as JsonStatus.PageNotFound instead of
	/// FacebookApiError.
	/// </summary>
	protected static readonly string FacebookApi_ConnectionLost = "The Internet connection appears to be offline.";

	public delegate void OnConnectionSuccessfulDelegate(string oAuth);

	public event OnConnectionSuccessfulDelegate OnConnectionSuccessful;

	public delegate void OnConnectionErrorDelegate(JsonError error);

	public event OnConnectionErrorDelegate OnConnectionError;

	public delegate void OnDialogCompletedDelegate(string url);

	public event OnDialogCompletedDelegate OnDialogCompleted;

	public delegate void OnDialogErrorDelegate(JsonError error);

	public event OnDialogErrorDelegate OnDialogError;

	public delegate void OnGraphRequestCompletedDelegate(object obj);

	public event OnGraphRequestCompletedDelegate OnGraphRequestCompleted;

	public delegate void OnGraphRequestErrorDelegate(JsonError error);

	public event OnGraphRequestErrorDelegate OnGraphRequestError;

	public enum DefaultAudience
	{
		None,
		OnlyMe,
		Friends,
		Everyone,
	}

	/// <summary>
	/// Set by the first Initialise, so the plugin's init runs only once.
	/// </summary>
	protected bool _init;

	/// <summary>
	/// Actions waiting for the next login result. Each entry holds a success action and an optional
	/// error action, and both result handlers empty the list.
	/// </summary>
	protected List<WaitingForValidSessionActions> _waitingForValidSession = new List<WaitingForValidSessionActions>();

	public virtual void Initialise(Action callback = null)
	{
		// Runs synchronously in both branches, right after init on the first call, so callback has
		// returned before Initialise does.
		Facebook.InitDelegate callbackFB = delegate()
		{
			_init = true;

			if (callback != null)
				callback();
		};

		if (!_init)
		{
			FacebookAndroid.init(true);

			callbackFB();
		}
		else
		{
			callbackFB();
		}
	}

	public virtual string GetAccessToken()
	{
		return P31Facebook.instance.accessToken;
	}

	public virtual void Logout()
	{
		FacebookAndroid.logout();
	}

	/// <summary>
	/// Subscribes the result handlers on each call and asks for read permissions. The handler that
	/// fires unsubscribes both and drains the waiting list.
	/// </summary>
	public virtual void OpenSession()
	{
		FacebookManager.sessionOpenedEvent += FacebookConnectionSuccessful;
		FacebookManager.loginFailedEvent += FacebookConnectionError;
		FacebookAndroid.loginWithReadPermissions(new string[] { "email", "read_friendlists" });
	}

	public virtual void ReauthorizeWithPublishPermissions(string[] permissions)
	{
		ReauthorizeWithPublishPermissions(permissions, DefaultAudience.Friends);
	}

	public virtual void ReauthorizeWithPublishPermissions(string[] permissions, DefaultAudience defaultAudience)
	{
		Action executeRequest = delegate()
			{
				// None, or any value not matched below, is passed on as
				// FacebookSessionDefaultAudience.None.
				FacebookSessionDefaultAudience defaultAudienceFacebookSession = FacebookSessionDefaultAudience.None;

				if (defaultAudience == DefaultAudience.Everyone)
					defaultAudienceFacebookSession = FacebookSessionDefaultAudience.Everyone;
				else if (defaultAudience == DefaultAudience.Friends)
					defaultAudienceFacebookSession = FacebookSessionDefaultAudience.Friends;
				else if (defaultAudience == DefaultAudience.OnlyMe)
					defaultAudienceFacebookSession = FacebookSessionDefaultAudience.OnlyMe;

				FacebookAndroid.reauthorizeWithPublishPermissions(permissions, defaultAudienceFacebookSession);
			};

		if (IsSessionValid())
		{
			executeRequest();
		}
		else
		{
			// Queued with no error action, so if the login fails the request is dropped and only
			// OnConnectionError is raised.
			_waitingForValidSession.Add(new WaitingForValidSessionActions(executeRequest, null));
			OpenSession();
		}
	}

	public virtual bool IsSessionValid()
	{
		return FacebookAndroid.isSessionValid();
	}

	/// <summary>
	/// Unlike the overload above, this checks the session with the server and reports the answer
	/// through onComplete.
	/// </summary>
	public virtual void IsSessionValid(Action<bool> onComplete)
	{
		P31Facebook.instance.checkSessionValidityOnServer(onComplete);
	}

	public virtual void GraphRequest(string path, HTTPVerb verb, Dictionary<string, object> parameters, Action<JsonError, object> completionHandler)
	{
		// Handles the error of a request that was already retried once. It raises
		// OnGraphRequestError and passes completionHandler the error, with the offline message
		// turned into PageNotFound.
		Action<JsonError> onRetryError = error =>
		{
			if (OnGraphRequestError != null) OnGraphRequestError(error);
			if (completionHandler != null)
			{
				JsonError result = error;
				if (error != null && error.Error != null && error.Error.StartsWith(FacebookApi_ConnectionLost))
				{
					result = new JsonError(JsonStatus.PageNotFound, error.Error);
				}
				completionHandler(result, null);
			}
		};

		Action executeRequest = null;

		executeRequest = () =>
		{
			// parameters is a captured variable, so the dictionary created here and the token
			// added to it are reused when the request runs again from the queue. A token supplied
			// by the caller is left as it is.
			if (parameters == null) parameters = new Dictionary<string, object>();
			if (!parameters.ContainsKey(FacebookApi_AccessToken)) parameters[FacebookApi_AccessToken] = GetAccessToken();

			P31Facebook.instance.graphRequest(path, verb, parameters, (error, response) =>
			{
				// The events and error mapping below run only when completionHandler is given;
				// otherwise the response is ignored.
				if (completionHandler != null)
				{
					JsonError result = null;
					if (error != null && error.StartsWith(FacebookApi_ConnectionLost))
					{
						result = new JsonError(JsonStatus.PageNotFound, error);
					}
					else if (!string.IsNullOrEmpty(error))
						result = new JsonError(JsonStatus.FacebookApiError, error);

					if (result == null)
						GraphRequestCompleted(response);
					else
						GraphRequestError(P31Error.errorFromJson(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "message", error } })));

					completionHandler(result, response);
				}
			});
		};

		Action<JsonError> onError = error =>
		{
			// A bad request queues the request once more with onRetryError, which never re-queues. Any
			// other error is reported directly.
			if (error != null && error.Error == FacebookApi_BadRequest)
			{
				_waitingForValidSession.Add(new WaitingForValidSessionActions(executeRequest, onRetryError));
				OpenSession();
			}
			else
			{
				if (OnGraphRequestError != null) OnGraphRequestError(error);
				if (completionHandler != null)
				{
					JsonError result = error;
					if (error != null && error.Error != null && error.Error.StartsWith(FacebookApi_ConnectionLost))
					{
						result = new JsonError(JsonStatus.PageNotFound, error.Error);
					}
					completionHandler(result, null);
				}
			}
		};

		// Validity is checked on the server here, unlike ShowDialog and
		// ReauthorizeWithPublishPermissions, which use the local check.
		IsSessionValid(delegate(bool isSessionValid)
				   {
					   if (isSessionValid) executeRequest();
					   else
					   {
						   _waitingForValidSession.Add(new WaitingForValidSessionActions(executeRequest, onError));
						   OpenSession();
					   }
				   });
	}

	public virtual void ShowDialog(string dialogType, Dictionary<string, string> parameters)
	{
		Action executeRequest = () =>
		{
			// Dialog handlers are added on each call and removed by DialogCompleted or
			// DialogError.
			FacebookManager.dialogCompletedWithUrlEvent += DialogCompleted;
			FacebookManager.dialogFailedEvent += DialogError;

			FacebookAndroid.showDialog(dialogType, parameters);
		};

		Action<JsonError> onError = error =>
		{
			if (error != null && error.Error == FacebookApi_BadRequest)
			{
				// The retry reports any further login error straight to OnDialogError and never
				// queues again.
				_waitingForValidSession.Add(new WaitingForValidSessionActions(executeRequest, e => { if (OnDialogError != null) OnDialogError(e); }));
				OpenSession();
			}
			else
			{
				if (OnDialogError != null) OnDialogError(error);
			}
		};

		if (IsSessionValid())
		{
			executeRequest();
		}
		else
		{
			_waitingForValidSession.Add(new WaitingForValidSessionActions(executeRequest, onError));
			OpenSession();
		}
	}

	protected virtual void FacebookConnectionSuccessful()
	{
		FacebookManager.sessionOpenedEvent -= FacebookConnectionSuccessful;
		FacebookManager.loginFailedEvent -= FacebookConnectionError;

		if (_waitingForValidSession != null)
		{
			// Walks from the end so RemoveAt keeps lower indices valid, which means queued actions
			// run newest first. An entry appended by an action during the walk sits past i and
			// stays for the next login result.
			for (int i = _waitingForValidSession.Count - 1; i >= 0; i--)
			{
				if (_waitingForValidSession[i] != null)
				{
					Action onComplete = _waitingForValidSession[i].OnComplete;
					if (onComplete != null)
						onComplete();
				}

				_waitingForValidSession.RemoveAt(i);
			}
		}

		// Raised after the queued actions have run, with the token the plugin now holds.
		if (OnConnectionSuccessful != null) OnConnectionSuccessful(P31Facebook.instance.accessToken);
	}

	protected virtual void FacebookConnectionError(P31Error error)
	{
		FacebookManager.sessionOpenedEvent -= FacebookConnectionSuccessful;
		FacebookManager.loginFailedEvent -= FacebookConnectionError;

		// Example: a message that begins with the offline text becomes PageNotFound, and a null
		// error becomes FacebookApiError with a null message.
		JsonError result;
		if (error != null && error.message != null && error.message.StartsWith(FacebookApi_ConnectionLost))
		{
			result = new JsonError(JsonStatus.PageNotFound, error.message);
		}
		else
			result = new JsonError(JsonStatus.FacebookApiError, error != null ? error.message : null);

		if (_waitingForValidSession != null)
		{
			// Same reverse walk as on success. An error action that queues a retry and calls
			// OpenSession appends past i, so the retry survives this drain and waits for the new
			// login.
			for (int i = _waitingForValidSession.Count - 1; i >= 0; i--)
			{
				if (_waitingForValidSession[i] != null)
				{
					Action<JsonError> onError = _waitingForValidSession[i].OnError;
					if (onError != null)
						onError(result);
				}

				_waitingForValidSession.RemoveAt(i);
			}
		}

		if (OnConnectionError != null) OnConnectionError(result);
	}

	public virtual void DialogCompleted(string url)
	{
		FacebookManager.dialogCompletedWithUrlEvent -= DialogCompleted;
		FacebookManager.dialogFailedEvent -= DialogError;

		// A cancelled dialog completes too: only a URL with the id of a post or of sent requests
		// is a completed one.
		if (!string.IsNullOrEmpty(url) && (url.Contains("post_id") || url.Contains("request")))
		{
			if (OnDialogCompleted != null) OnDialogCompleted(url);
		}
		else
		{
			if (OnDialogError != null) OnDialogError(new JsonError(JsonStatus.FacebookDialogCancelled, JsonStatus.FacebookDialogCancelled.ToString()));
		}
	}

	public virtual void DialogError(P31Error error)
	{
		FacebookManager.dialogCompletedWithUrlEvent -= DialogCompleted;
		FacebookManager.dialogFailedEvent -= DialogError;

		if (OnDialogError != null)
		{
			JsonError result;
			if (error != null && error.message != null && error.message.StartsWith(FacebookApi_ConnectionLost))
			{
				result = new JsonError(JsonStatus.PageNotFound, error.message);
			}
			else
				result = new JsonError(JsonStatus.FacebookApiError, error != null ? error.message : null);

			OnDialogError(result);
		}
	}

	/// <summary>
	/// GraphRequest calls this directly on success. It also removes any graph event subscriptions
	/// before raising OnGraphRequestCompleted.
	/// </summary>
	public virtual void GraphRequestCompleted(object obj)
	{
		FacebookManager.graphRequestCompletedEvent -= GraphRequestCompleted;
		FacebookManager.graphRequestFailedEvent -= GraphRequestError;

		if (OnGraphRequestCompleted != null) OnGraphRequestCompleted(obj);
	}

	public virtual void GraphRequestError(P31Error error)
	{
		FacebookManager.graphRequestCompletedEvent -= GraphRequestCompleted;
		FacebookManager.graphRequestFailedEvent -= GraphRequestError;

		if (OnGraphRequestError != null)
		{
			JsonError result;
			if (error != null && error.message != null && error.message.StartsWith(FacebookApi_ConnectionLost))
			{
				result = new JsonError(JsonStatus.PageNotFound, error.message);
			}
			else
				result = new JsonError(JsonStatus.FacebookApiError, error != null ? error.message : null);

			OnGraphRequestError(result);
		}
	}

	/// <summary>
	/// Pairs an action to run once a session opens with an optional action for a failed login;
	/// either may be null.
	/// </summary>
	protected class WaitingForValidSessionActions
	{
		public Action OnComplete { get; protected set; }
		public Action<JsonError> OnError { get; protected set; }

		public WaitingForValidSessionActions(Action onComplete, Action<JsonError> onError)
		{
			OnComplete = onComplete;
			OnError = onError;
		}
	}
}
