// Stand-in for the Facebook plugins (FacebookAndroid with FacebookAndroidManager; the iOS FacebookBinding with SocialNetworkingManager), written from the game's calls.
// Not logged in unless a test gives an account (TestSetAccount); the login dialog then signs it in. Post dialogs record what they were
// asked to post and complete as the user posting would; direct posts are recorded only while logged in.
// Engine.Reset clears what they hold (accounts, records, event handlers), as a new run of the app would.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FacebookPost
{
	public string message;

	public string link;

	public string linkName;

	public string linkToImage;

	public string caption;
}

public static class FacebookAndroid
{
	private static string s_Account;

	private static string s_SessionToken;

	public static string applicationId;

	public static readonly List<FacebookPost> posts = new List<FacebookPost>();

	static FacebookAndroid() { Engine.Resetting += () => { TestSetAccount(null); applicationId = null; posts.Clear(); }; }

	// Test switch: the user id that signs in at the login dialog (null: the user closes it). Logs out.
	public static void TestSetAccount(string userId)
	{
		s_Account = userId;
		s_SessionToken = null;
	}

	public static void init(string appId) { applicationId = appId; }

	public static bool isSessionValid() { return s_SessionToken != null; }

	public static string getSessionToken() { return s_SessionToken ?? string.Empty; }

	public static void showLoginDialog() { showLoginDialog(null); }

	public static void showLoginDialog(string[] permissions)
	{
		if (s_Account == null)
		{
			return;
		}
		s_SessionToken = Guid.NewGuid().ToString("N");
		FacebookAndroidManager.RaiseAuthDidSucceed();
	}

	public static void logout() { s_SessionToken = null; }

	public static void showPostMessageDialog() { showPostMessageDialogWithOptions(string.Empty, string.Empty, string.Empty, string.Empty); }

	public static void showPostMessageDialogWithOptions(string link, string linkName, string linkToImage, string caption)
	{
		posts.Add(new FacebookPost { link = link, linkName = linkName, linkToImage = linkToImage, caption = caption });
		FacebookAndroidManager.RaiseDialogDidSucceed();
	}

	public static void postImage(byte[] image, string caption)
	{
		if (isSessionValid())
		{
			posts.Add(new FacebookPost { caption = caption });
		}
	}

	// Only the signed-in user's own node is known: "me" answers with the user's id.
	public static void graphRequest(string graphPath, string httpMethod, Dictionary<string, string> parameters)
	{
		if (isSessionValid() && graphPath == "me")
		{
			Hashtable result = new Hashtable();
			result["id"] = s_Account;
			FacebookAndroidManager.RaiseRestRequestDidSucceed(result);
		}
	}
}

public static class FacebookAndroidManager
{
	public static event Action authDidSucceedEvent;

	public static event Action dialogDidSucceedEvent;

	public static event Action<object> restRequestDidSucceedEvent;

	static FacebookAndroidManager() { Engine.Resetting += () => { authDidSucceedEvent = null; dialogDidSucceedEvent = null; restRequestDidSucceedEvent = null; }; }

	internal static void RaiseAuthDidSucceed() { authDidSucceedEvent?.Invoke(); }

	internal static void RaiseDialogDidSucceed() { dialogDidSucceedEvent?.Invoke(); }

	internal static void RaiseRestRequestDidSucceed(object result) { restRequestDidSucceedEvent?.Invoke(result); }
}

public static class FacebookBinding
{
	private static string s_Account;

	private static string s_AccessToken;

	public static string applicationId;

	public static readonly List<FacebookPost> posts = new List<FacebookPost>();

	static FacebookBinding() { Engine.Resetting += () => { TestSetAccount(null); applicationId = null; posts.Clear(); }; }

	// Test switch: the user id that signs in at the login dialog (null: the user closes it). Logs out.
	public static void TestSetAccount(string userId)
	{
		s_Account = userId;
		s_AccessToken = null;
	}

	public static void init(string appId) { applicationId = appId; }

	public static bool isLoggedIn() { return s_AccessToken != null; }

	public static string getFacebookAccessToken() { return s_AccessToken ?? string.Empty; }

	public static void login() { loginWithRequestedPermissions(null); }

	public static void loginWithRequestedPermissions(string[] permissions)
	{
		if (s_Account == null)
		{
			return;
		}
		s_AccessToken = Guid.NewGuid().ToString("N");
		SocialNetworkingManager.RaiseFacebookLogin();
	}

	public static void logout() { s_AccessToken = null; }

	// Nothing in the game listens for the answers of these two.
	public static void getLoggedinUsersName() { }

	public static void getFriends() { }

	public static void postMessage(string message) { PostWhenLoggedIn(new FacebookPost { message = message }); }

	public static void postMessageWithLink(string message, string link, string linkName)
	{
		PostWhenLoggedIn(new FacebookPost { message = message, link = link, linkName = linkName });
	}

	public static void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption)
	{
		PostWhenLoggedIn(new FacebookPost { message = message, link = link, linkName = linkName, linkToImage = linkToImage, caption = caption });
	}

	public static void postImage(string pathToImage, string caption) { PostWhenLoggedIn(new FacebookPost { linkToImage = pathToImage, caption = caption }); }

	public static void showPostMessageDialog() { showPostMessageDialogWithOptions(string.Empty, string.Empty, string.Empty, string.Empty); }

	public static void showPostMessageDialogWithOptions(string link, string linkName, string linkToImage, string caption)
	{
		posts.Add(new FacebookPost { link = link, linkName = linkName, linkToImage = linkToImage, caption = caption });
		SocialNetworkingManager.RaiseFacebookDialogCompleted();
	}

	// Only the signed-in user's own node is known: "me" answers with the user's id.
	public static void graphRequest(string graphPath, string httpMethod, Hashtable keyValueHash)
	{
		if (isLoggedIn() && graphPath == "me")
		{
			Hashtable result = new Hashtable();
			result["id"] = s_Account;
			SocialNetworkingManager.RaiseFacebookReceivedCustomRequest(result);
		}
	}

	private static void PostWhenLoggedIn(FacebookPost post)
	{
		if (isLoggedIn())
		{
			posts.Add(post);
		}
	}
}

public static class SocialNetworkingManager
{
	public static event Action facebookLogin;

	public static event Action facebookDialogCompleted;

	public static event Action<object> facebookReceivedCustomRequest;

	static SocialNetworkingManager() { Engine.Resetting += () => { facebookLogin = null; facebookDialogCompleted = null; facebookReceivedCustomRequest = null; }; }

	internal static void RaiseFacebookLogin() { facebookLogin?.Invoke(); }

	internal static void RaiseFacebookDialogCompleted() { facebookDialogCompleted?.Invoke(); }

	internal static void RaiseFacebookReceivedCustomRequest(object result) { facebookReceivedCustomRequest?.Invoke(result); }
}
