/*
 * Opens the Android share sheet through a native Java helper, after first reporting the share
 * click to Analytics with the user id, game count and points. Both public methods send their text
 * as plain text to the same static shareText call on the current activity. A private method builds
 * a share dialog from whichever fields are set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public static class SharingMenu
{
	/// <summary>
	/// Shares the link.
	/// </summary>
	/// <param name="dialogTitle">Dialog title.</param>
	/// <param name="subject">Subject.</param>
	/// <param name="link">Link.</param>
	/// <param name="message">Message.</param>
	public static void ShareLink(string dialogTitle, string subject, string link, string message) {
		// The event is sent before the native call, so it is recorded even if opening the share
		// sheet fails.
		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("userid", Analytics.Instance.LocalStorage.GetUserId());
		data.Add("num_partidas", Analytics.Instance.CurrentGames.ToString());
		data.Add("current_points", Analytics.Instance.CurrentPoints.ToString());
		Analytics.Instance.SendEvent("Mainmenu_clickShare", data, false);

		// Each using block releases its Java reference when the call returns.
		using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject currentActivity = plugin.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass sharingMenu = new AndroidJavaClass("com.quataza.SharingMenu"))
				{
					// Message and link are joined with one space only when both are present: "Hi"
					// and "x" give "Hi x", and a link alone gives just "x".
					StringBuilder textToShare = new StringBuilder();
					if (!string.IsNullOrEmpty(message))
						textToShare.Append(message);
					if (!string.IsNullOrEmpty(link)) {
						if (textToShare.Length > 0) textToShare.Append(" ");
						textToShare.Append(link);
					}
					// Arguments go in this order: activity, title, subject, body and the MIME type
					// text/plain.
					sharingMenu.CallStatic("shareText", currentActivity, dialogTitle, subject, textToShare.ToString(), "text/plain");
				}
			}
		}
	}
	
	/// <summary>
	/// Shares the text.
	/// </summary>
	/// <param name="dialogTitle">Dialog title.</param>
	/// <param name="subject">Subject.</param>
	/// <param name="text">Text.</param>
	public static void ShareText(string dialogTitle, string subject, string text) {
		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("userid", Analytics.Instance.LocalStorage.GetUserId());
		data.Add("num_partidas", Analytics.Instance.CurrentGames.ToString());
		data.Add("current_points", Analytics.Instance.CurrentPoints.ToString());
		Analytics.Instance.SendEvent("Mainmenu_clickShare", data, false);

		using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject currentActivity = plugin.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaClass sharingMenu = new AndroidJavaClass("com.quataza.SharingMenu"))
				{
					// Unlike ShareLink, the text is passed unchanged, whether null or empty.
					sharingMenu.CallStatic("shareText", currentActivity, dialogTitle, subject, text, "text/plain");
				}
			}
		}
	}

	/// <summary>
	/// Launches the share dialog with Facebook.
	/// </summary>
	/// <param name="dialogTitle">Dialog title.</param>
	/// <param name="subject">Subject.</param>
	/// <param name="text">Text.</param>
	private static void ShareWithFacebook(string dialogTitle, string subject, string link, string text) {
		// Publish permissions for the friends audience are requested first.
		FacebookConnectionManager.Instance.ReauthorizeWithPublishPermissions(new string[] {"publish_actions", "publish_stream"}, FacebookConnectionManager.DefaultAudience.Friends);
		Dictionary<string, string> dialogParameters = new Dictionary<string, string>();
		// Only non-empty arguments become dialog parameters, while picture is always set to a
		// fixed image address.
		if (!string.IsNullOrEmpty(link)) 
		{
			dialogParameters["link"] = link;
		}
		if (!string.IsNullOrEmpty(subject)) {
			dialogParameters["name"] = subject;
		}
		if (!string.IsNullOrEmpty(dialogTitle)) {
			dialogParameters["caption"] = dialogTitle;
		}
		if (!string.IsNullOrEmpty(text)) {
			dialogParameters["description"] = text;
		}
		dialogParameters["picture"] = "http://assets.example/img/Logo.png";
		FacebookConnectionManager.Instance.ShowDialog("stream.publish", dialogParameters);
		return;
	}
}
