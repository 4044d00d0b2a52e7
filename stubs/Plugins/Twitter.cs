// Stand-in for the Android Twitter plugin (TwitterAndroid, TwitterAndroidManager), written from the game's calls.
// Not logged in unless a test gives an account (TestSetAccount); the login dialog then signs it in. Updates are recorded while logged in.
// Engine.Reset clears what they hold (accounts, records, event handlers), as a new run of the app would.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class TwitterAndroid
{
	private static string s_Account;

	private static bool s_LoggedIn;

	public static readonly List<string> updates = new List<string>();

	static TwitterAndroid() { Engine.Resetting += () => { TestSetAccount(null); updates.Clear(); }; }

	// Test switch: the user name that signs in at the login dialog (null: the user cancels it). Logs out.
	public static void TestSetAccount(string userName)
	{
		s_Account = userName;
		s_LoggedIn = false;
	}

	public static void init(string key, string secret)
	{
		Engine.RunNextFrame(TwitterAndroidManager.RaiseTwitterInitialized);
	}

	public static bool isLoggedIn() { return s_LoggedIn; }

	public static void showLoginDialog()
	{
		if (s_Account == null)
		{
			TwitterAndroidManager.RaiseLoginDidFail("The user cancelled the login.");
			return;
		}
		s_LoggedIn = true;
		TwitterAndroidManager.RaiseLoginDidSucceed();
	}

	public static void postUpdate(string status)
	{
		if (!s_LoggedIn)
		{
			TwitterAndroidManager.RaiseRequestFailed("Not logged in.");
			return;
		}
		updates.Add(status);
	}
}

public static class TwitterAndroidManager
{
	public static event Action twitterInitializedEvent;

	public static event Action loginDidSucceedEvent;

	public static event Action<string> loginDidFailEvent;

	public static event Action<string> requestFailedEvent;

	static TwitterAndroidManager() { Engine.Resetting += () => { twitterInitializedEvent = null; loginDidSucceedEvent = null; loginDidFailEvent = null; requestFailedEvent = null; }; }

	internal static void RaiseTwitterInitialized() { twitterInitializedEvent?.Invoke(); }

	internal static void RaiseLoginDidSucceed() { loginDidSucceedEvent?.Invoke(); }

	internal static void RaiseLoginDidFail(string error) { loginDidFailEvent?.Invoke(error); }

	internal static void RaiseRequestFailed(string error) { requestFailedEvent?.Invoke(error); }
}
