using System.Collections.Generic;

/// <summary>
/// Sends the game's events to Flurry and Mixpanel, and keeps what the events tell about the player.
/// </summary>
public class Analytics : MonoBehaviourSingleton<Analytics>
{
	public LocalStorage LocalStorage { get; protected set; }

	public int CurrentGames { get; set; }

	public int CurrentPoints { get; set; }

	/// <summary>
	/// Starts the Flurry session, comScore and Mixpanel; the QuizGUI calls it once as it wakes.
	/// </summary>
	public void Init(ComScore4Unity.Info comScore, FlurryManager.ApiKeys flurry, LocalStorage localStorage, string mixpanelToken, QuizGUI quizManager)
	{
		LocalStorage = localStorage;
		MonoBehaviourSingleton<FlurryManager>.Instance.StartSession(flurry);
		ComScore4Unity.Start(comScore);
		Mixpanel.Token = mixpanelToken;
	}

	/// <summary>
	/// Sends the event to both services. Neither keeps timed events, so a timed event goes as a
	/// plain one.
	/// </summary>
	public void SendEvent(string eventName, Dictionary<string, string> parameters = null, bool timed = false)
	{
		MonoBehaviourSingleton<FlurryManager>.Instance.SendEvent(eventName, parameters);

		Dictionary<string, object> properties = new Dictionary<string, object>();
		if (parameters != null)
		{
			foreach (KeyValuePair<string, string> parameter in parameters)
			{
				properties[parameter.Key] = parameter.Value;
			}
		}
		Mixpanel.SendEvent(eventName, properties);
	}
}
