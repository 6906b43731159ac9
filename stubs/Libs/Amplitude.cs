// Stand-in for the Amplitude Unity SDK (global class Amplitude): events and user data are recorded in memory; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class Amplitude
{
	public static Amplitude Instance { get; } = new Amplitude();

	public bool logging;
	public string ApiKey { get; private set; }
	public string UserId { get; private set; }
	public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
	public readonly List<(string Name, IDictionary<string, object> Properties)> Events = new List<(string, IDictionary<string, object>)>();

	public void init(string apiKey) => ApiKey = apiKey;
	public void setUserId(string userId) => UserId = userId;
	public void setUserProperty(string property, object value) => UserProperties[property] = value;
	public void logEvent(string eventType) => logEvent(eventType, null);

	public void logEvent(string eventType, IDictionary<string, object> eventProperties)
	{
		Events.Add((eventType, eventProperties == null ? null : new Dictionary<string, object>(eventProperties)));
		if (logging) Debug.Log($"[Amplitude] {eventType}");
	}
}
