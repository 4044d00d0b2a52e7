// Stand-in for the Flurry Android analytics plugin (FlurryAndroid), written from the game's calls (MetricsInterface).
// Sessions started and events logged are recorded.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid
{
	// The API keys of the sessions started, in order.
	public static readonly List<string> sessions = new List<string>();

	// Each event logged: its name, then " key=value" for each parameter.
	public static readonly List<string> events = new List<string>();

	static FlurryAndroid() { Engine.Resetting += () => { sessions.Clear(); events.Clear(); }; }

	public static void onStartSession(string apiKey)
	{
		sessions.Add(apiKey);
	}

	public static void onEndSession() { }

	public static void logEvent(string eventName) { events.Add(eventName); }

	public static void logEvent(string eventName, Dictionary<string, string> parameters)
	{
		string line = eventName;
		foreach (KeyValuePair<string, string> p in parameters)
			line += " " + p.Key + "=" + p.Value;
		events.Add(line);
	}
}
