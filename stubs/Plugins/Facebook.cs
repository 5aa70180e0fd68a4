// Stand-in for the Facebook plug-ins the game calls: the Android Facebook plug-in (FacebookAndroid,
// FacebookManager's events, FacebookSessionDefaultAudience, Prime31's P31Facebook, HTTPVerb, P31Error,
// Utils) and the official SDK's Facebook.InitDelegate. A sign-in service on this machine: logging in
// opens a session with a token made here ("<user id>|<random>", so a server can tell the user apart);
// graph requests answer from what the service holds (the user "me", no friends, the app requests and
// posts sent through its dialogs). Events are raised at once, inside the call that causes them.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Prime31;
using UnityEngine;

namespace Facebook
{
	public delegate void InitDelegate();
}

public enum FacebookSessionDefaultAudience
{
	None,
	OnlyMe,
	Friends,
	Everyone
}

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<P31Error> loginFailedEvent;
	public static event Action<string> dialogCompletedWithUrlEvent;
	public static event Action<P31Error> dialogFailedEvent;
	public static event Action<object> graphRequestCompletedEvent;
	public static event Action<P31Error> graphRequestFailedEvent;

	internal static void OnSessionOpened()
	{
		var handler = sessionOpenedEvent;
		if (handler != null)
			handler();
	}

	internal static void OnDialogCompleted(string url)
	{
		var handler = dialogCompletedWithUrlEvent;
		if (handler != null)
			handler(url);
	}
}

public static class FacebookAndroid
{
	public static void init(bool printKeyHash)
	{
		Debug.Log("Facebook: init");
	}

	public static bool isSessionValid()
	{
		return P31Facebook.instance.accessToken != null;
	}

	public static void loginWithReadPermissions(string[] permissions)
	{
		var facebook = P31Facebook.instance;
		if (facebook.accessToken == null)
			facebook.accessToken = facebook.UserId + "|" + Guid.NewGuid().ToString("N");
		Debug.Log("Facebook: session opened for " + facebook.UserId + " with " + string.Join(",", permissions));
		FacebookManager.OnSessionOpened();
	}

	public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience defaultAudience)
	{
		Debug.Log("Facebook: publish permissions " + string.Join(",", permissions) + " for " + defaultAudience);
	}

	public static void logout()
	{
		P31Facebook.instance.accessToken = null;
		Debug.Log("Facebook: logged out");
	}

	/// <summary>
	/// The dialog completes at once. An app request is kept for "me/apprequests", anything else as a
	/// post for "me/feed"; the URL carries the new id as the real dialogs' URLs do.
	/// </summary>
	public static void showDialog(string dialogType, Dictionary<string, string> options)
	{
		var facebook = P31Facebook.instance;
		string id = (++facebook.LastId).ToString();
		var entry = new Dictionary<string, object> { { "id", facebook.UserId + "_" + id }, { "from", facebook.Me() }, { "created_time", DateTime.UtcNow.ToString("s") + "+0000" } };
		if (options != null)
			foreach (var option in options)
				entry[option.Key] = option.Value;
		string url;
		if (dialogType == "apprequests")
		{
			entry["id"] = id + "_" + facebook.UserId;
			entry["to"] = facebook.Me();
			facebook.Requests.Add(entry);
			url = "fbconnect://success?request=" + id;
		}
		else
		{
			facebook.Posts.Add(entry);
			url = "fbconnect://success?post_id=" + entry["id"];
		}
		Debug.Log("Facebook: dialog " + dialogType + " -> " + url);
		FacebookManager.OnDialogCompleted(url);
	}
}

namespace Prime31
{
	public enum HTTPVerb
	{
		GET,
		DELETE
	}

	public class P31Error
	{
		public string message { get; set; }

		/// <summary>
		/// Takes "message" from a JSON object; text that is not one becomes the message itself.
		/// </summary>
		public static P31Error errorFromJson(string json)
		{
			var dictionary = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			return new P31Error { message = dictionary != null && dictionary.ContainsKey("message") ? dictionary["message"] as string : json };
		}
	}

	public class P31Facebook
	{
		static P31Facebook s_Instance;

		internal readonly string UserId;
		internal readonly List<object> Requests = new List<object>();
		internal readonly List<object> Posts = new List<object>();
		internal int LastId;

		P31Facebook()
		{
			// The account belongs to the device: its id is made from the device's identifier.
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
			UserId = "1000" + BitConverter.ToUInt32(hash, 0).ToString("D10");
		}

		public static P31Facebook instance
		{
			get { return s_Instance ?? (s_Instance = new P31Facebook()); }
		}

		public string accessToken { get; internal set; }

		internal Dictionary<string, object> Me()
		{
			return new Dictionary<string, object> { { "id", UserId }, { "name", Environment.UserName } };
		}

		public void checkSessionValidityOnServer(Action<bool> completionHandler)
		{
			completionHandler(FacebookAndroid.isSessionValid());
		}

		/// <summary>
		/// Answers at once with (error, null) or (null, result) in MiniJSON's shapes.
		/// </summary>
		public void graphRequest(string graphPath, HTTPVerb httpMethod, Dictionary<string, object> parameters, Action<string, object> completionHandler)
		{
			object token;
			string error = null;
			object result = null;
			if (accessToken == null || parameters == null || !parameters.TryGetValue("access_token", out token) || (string)token != accessToken)
				error = "Error validating access token: the session is not open.";
			else if (httpMethod == HTTPVerb.DELETE)
			{
				int removed = Requests.RemoveAll(r => (string)((Dictionary<string, object>)r)["id"] == graphPath);
				if (removed > 0)
					result = true;
				else
					error = "Unsupported delete request: " + graphPath;
			}
			else if (graphPath == "me")
				result = Me();
			else if (graphPath == "me/friends")
				result = new Dictionary<string, object> { { "data", new List<object>() } };
			else if (graphPath == "me/apprequests")
				result = new Dictionary<string, object> { { "data", new List<object>(Requests) } };
			else if (graphPath == "me/feed")
				result = new Dictionary<string, object> { { "data", new List<object>(Posts) } };
			else if (graphPath == "me/picture" || graphPath == UserId + "/picture")
				// No picture is held; an empty url leaves the default avatar.
				result = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", "" }, { "is_silhouette", true } } } };
			else
				error = "Unsupported get request: " + graphPath;
			Debug.Log("Facebook: graph " + httpMethod + " " + graphPath + " -> " + (error ?? MiniJSON.Json.Serialize(result)));
			completionHandler(error, result);
		}
	}

	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(MiniJSON.Json.Serialize(obj));
		}
	}
}
