/*
 * Posts templated messages to Facebook and Twitter and signs the user in to them.
 * FacebookInterface routes each Facebook call to FacebookBinding on iPhone or to FacebookAndroid
 * on Android, and on other platforms it does nothing or logs a warning. The first enabled instance
 * copies its inspector settings into statics and parses each network's XML templates into
 * Hashtables keyed by post id. It initialises a plugin only if both its data file and its key are
 * set. Posting fills a template's placeholders from the caller's values, and the login and dialog
 * handlers unsubscribe themselves when they fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SocialNetworkInterface : MonoBehaviour
{
	/// Ids of the wall-post templates.
	public static class PostType
	{
		/// <summary>
		/// Must match an id element in the data files, because LoadWallPostData keys the templates
		/// by that id.
		/// </summary>
		public const int LEVEL_COMPLETED = 0;
		public const int WORLD_COMPLETED = 1;
	}

	/// <summary>
	/// One template from a data file. Title and Caption are format strings filled by string.Format
	/// with the caller's values, while Link and Img are used as they stand.
	/// </summary>
	public class WallPost
	{
		public int ID;

		public string Title = string.Empty;

		public string Caption = string.Empty;

		public string Link = string.Empty;

		public string Img = string.Empty;
	}

	private static class FacebookInterface
	{
		public static void init(string applicationId)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.init(applicationId);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.init(applicationId);
			}
		}

		public static bool isLoggedIn()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return FacebookBinding.isLoggedIn();
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				return FacebookAndroid.isSessionValid();
			}
			return false;
		}

		public static string getFacebookAccessToken()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return FacebookBinding.getFacebookAccessToken();
			}
			if (Application.platform == RuntimePlatform.Android)
			{
				return FacebookAndroid.getSessionToken();
			}
			return string.Empty;
		}

		public static void login()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.login();
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.showLoginDialog();
			}
		}

		public static void loginWithRequestedPermissions(string[] permissions)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.loginWithRequestedPermissions(permissions);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.showLoginDialog(permissions);
			}
		}

		public static void logout()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.logout();
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.logout();
			}
		}

		/// <summary>
		/// Only iPhone is handled; every other platform, Android included, just logs a warning.
		/// getFriends below behaves the same way.
		/// </summary>
		public static void getLoggedinUsersName()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.getLoggedinUsersName();
			}
			else
			{
				Debug.LogWarning("Unsupported getLoggedinUsersName");
			}
		}

		public static void postMessage(string message)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.postMessage(message);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				// On Android the message is shown in the post dialog with an empty link, link name
				// and image instead of being posted directly.
				FacebookAndroid.showPostMessageDialogWithOptions(string.Empty, string.Empty, string.Empty, message);
			}
		}

		public static void postMessageWithLink(string message, string link, string linkName)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.postMessageWithLink(message, link, linkName);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.showPostMessageDialogWithOptions(link, linkName, string.Empty, message);
			}
		}

		public static void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.postMessageWithLinkAndLinkToImage(message, link, linkName, linkToImage, caption);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				// caption is not passed to the Android dialog, so on that platform only the iPhone
				// call uses it.
				FacebookAndroid.showPostMessageDialogWithOptions(link, linkName, linkToImage, message);
			}
		}

		public static void postImage(string pathToImage, string caption)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.postImage(pathToImage, caption);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				// Reads the whole file into a byte array sized from its length and hands the bytes
				// to the Android plugin. File.OpenRead throws if the path does not exist.
				FileStream fileStream = File.OpenRead(pathToImage);
				byte[] imageBytes = new byte[fileStream.Length];
				fileStream.Read(imageBytes, 0, Convert.ToInt32(fileStream.Length));
				fileStream.Close();
				FacebookAndroid.postImage(imageBytes, caption);
			}
		}

		public static void getFriends()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.getFriends();
			}
			else
			{
				Debug.LogWarning("Unsupported getFriends");
			}
		}

		public static void showPostMessageDialog()
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.showPostMessageDialog();
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.showPostMessageDialog();
			}
		}

		public static void showPostMessageDialogWithMessage(string message)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On iPhone this goes through the options dialog with an empty link, link name and
				// image.
				FacebookBinding.showPostMessageDialogWithOptions(string.Empty, string.Empty, string.Empty, message);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.showPostMessageDialogWithOptions(string.Empty, string.Empty, string.Empty, message);
			}
		}

		public static void showPostMessageDialogWithOptions(string link, string linkName, string linkToImage, string caption)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.showPostMessageDialogWithOptions(link, linkName, linkToImage, caption);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				FacebookAndroid.showPostMessageDialogWithOptions(link, linkName, linkToImage, caption);
			}
		}

		public static void graphRequest(string graphPath, string httpMethod, Hashtable keyValueHash)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				FacebookBinding.graphRequest(graphPath, httpMethod, keyValueHash);
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				// FacebookAndroid takes string pairs, so each Hashtable entry is copied with
				// as-casts, and a value that is not a string becomes null.
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				foreach (DictionaryEntry item in keyValueHash)
				{
					parameters.Add(item.Key as string, item.Value as string);
				}
				FacebookAndroid.graphRequest(graphPath, httpMethod, parameters);
			}
		}
	}

	/// <summary>
	/// PlayerPrefs key under which FacebookID keeps the user's id across sessions.
	/// </summary>
	private const string s_FacebookIDKey = "fbid";

	public string FacebookAppID;

	public string m_TwitterKey;

	public string m_TwitterSecret;

	public static TextAsset s_FacebookDataSource;

	public TextAsset FacebookDataSource;

	public static TextAsset s_TwitterDataSource;

	public TextAsset TwitterDataSource;

	private static bool m_Init;

	private static string[] s_FacebookPermissions;

	/// <summary>
	/// Templates by post id from LoadWallPostData. It stays null when Facebook is not set up, and
	/// Facebook_PostToWall then does nothing.
	/// </summary>
	private static Hashtable s_WallPosts;

	private static Hashtable s_TwitterPosts;

	/// <summary>
	/// Holds a post while the Twitter login dialog is open so OnTwitterLoginSuccess can replay it;
	/// a second Twitter_Post made before login finishes overwrites it.
	/// </summary>
	private static int m_StoredTwitterPostID;

	private static string[] m_StoredTwitterValues;

	/// <summary>
	/// Null until the first OnEnable, and it doubles as the run-once flag for the static setup, so
	/// later instances' settings are ignored. If FacebookAppID is null it stays null, and the setup
	/// runs again at the next OnEnable.
	/// </summary>
	public static string s_FacebookAppID = null;

	public static string FacebookID
	{
		get
		{
			// Returns null rather than an empty string when no id has been stored.
			if (PlayerPrefs.HasKey(s_FacebookIDKey))
			{
				return PlayerPrefs.GetString(s_FacebookIDKey);
			}
			return null;
		}
		set
		{
			PlayerPrefs.SetString(s_FacebookIDKey, value);
		}
	}

	public static bool IsLoggedInToFacebook => SocialNetworkInterface.FacebookInterface.isLoggedIn();

	private void Awake()
	{
		if (!m_Init)
		{
			UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			m_Init = true;
		}
		else
		{
			UnityEngine.Object.DestroyImmediate(base.gameObject);
		}
	}

	private void OnEnable()
	{
		if (s_FacebookAppID == null)
		{
			s_FacebookAppID = FacebookAppID;
			s_FacebookDataSource = FacebookDataSource;
			// Facebook is initialised only when both a data file and a non-empty app id are set;
			// otherwise s_WallPosts and s_FacebookPermissions stay null.
			if (null != s_FacebookDataSource && s_FacebookAppID != null && s_FacebookAppID.Length > 0)
			{
				s_FacebookPermissions = new string[1]
				{
					"offline_access"
				};
				s_WallPosts = LoadWallPostData(s_FacebookDataSource.text);
				SocialNetworkInterface.FacebookInterface.init(s_FacebookAppID);
			}
			s_TwitterDataSource = TwitterDataSource;
			// Twitter needs a data file and a non-empty key; m_TwitterSecret is not checked.
			if (null != s_TwitterDataSource && m_TwitterKey != null && m_TwitterKey.Length > 0)
			{
				s_TwitterPosts = LoadWallPostData(s_TwitterDataSource.text);
				TwitterAndroid.init(m_TwitterKey, m_TwitterSecret);
				// These handlers only log and are never removed.
				TwitterAndroidManager.requestFailedEvent += OnTwitterPostFail;
				TwitterAndroidManager.twitterInitializedEvent += OnTwitterInit;
			}
		}
	}

	/// <summary>
	/// Subscribes to the login events of both platforms' plugins. OnFacebookLogin removes both on
	/// the first success; a failed or cancelled login leaves them, so they are removed first.
	/// </summary>
	public static void Facebook_Login()
	{
		SocialNetworkingManager.facebookLogin -= OnFacebookLogin;
		SocialNetworkingManager.facebookLogin += OnFacebookLogin;
		FacebookAndroidManager.authDidSucceedEvent -= OnFacebookLogin;
		FacebookAndroidManager.authDidSucceedEvent += OnFacebookLogin;
		SocialNetworkInterface.FacebookInterface.loginWithRequestedPermissions(s_FacebookPermissions);
	}

	public static void Facebook_PostToWall(int id, string[] values)
	{
		// An unknown id, or Facebook not being set up, is ignored without a message.
		if (s_WallPosts != null && s_WallPosts.ContainsKey(id))
		{
			WallPost wallPost = (WallPost)s_WallPosts[id];
			// A cancelled dialog leaves the handlers of its call, so they are removed first.
			SocialNetworkingManager.facebookDialogCompleted -= OnFacebookPostSuccess;
			SocialNetworkingManager.facebookDialogCompleted += OnFacebookPostSuccess;
			FacebookAndroidManager.dialogDidSucceedEvent -= OnFacebookPostSuccess;
			FacebookAndroidManager.dialogDidSucceedEvent += OnFacebookPostSuccess;
			// Title becomes the link name and Caption the caption. With Caption "Beat level {0}"
			// and values {"3"}, the dialog shows "Beat level 3". string.Format throws
			// FormatException when a template refers to more values than were given.
			SocialNetworkInterface.FacebookInterface.showPostMessageDialogWithOptions(wallPost.Link, string.Format(wallPost.Title, values), wallPost.Img, string.Format(wallPost.Caption, values));
		}
	}

	public static void Twitter_Post(int id, string[] values)
	{
		if (s_TwitterPosts == null || !s_TwitterPosts.ContainsKey(id))
		{
			return;
		}
		bool isLoggedIn = TwitterAndroid.isLoggedIn();
		// When no user is logged in, the post is stored and the login dialog opens;
		// OnTwitterLoginSuccess sends it afterwards.
		if (!isLoggedIn)
		{
			m_StoredTwitterPostID = id;
			m_StoredTwitterValues = values;
			// Whichever of these two handlers fires first removes both of them.
			TwitterAndroidManager.loginDidSucceedEvent += OnTwitterLoginSuccess;
			TwitterAndroidManager.loginDidFailEvent += OnTwitterLoginFail;
			TwitterAndroid.showLoginDialog();
		}
		else
		{
			WallPost wallPost = (WallPost)s_TwitterPosts[id];
			// Tweets use only Caption; Title, Link and Img are ignored.
			TwitterAndroid.postUpdate(string.Format(wallPost.Caption, values));
		}
	}

	private static void OnTwitterInit()
	{
		Debug.Log("Twitter ready");
	}

	private static void OnTwitterPostFail(string error)
	{
		Debug.Log("Twitter post failed:" + error);
	}

	private static void OnTwitterLoginFail(string error)
	{
		Debug.Log("Login fail:" + error);
		TwitterAndroidManager.loginDidSucceedEvent -= OnTwitterLoginSuccess;
		TwitterAndroidManager.loginDidFailEvent -= OnTwitterLoginFail;
	}

	private static void OnTwitterLoginSuccess()
	{
		Debug.Log("Twitter login succesful");
		TwitterAndroidManager.loginDidSucceedEvent -= OnTwitterLoginSuccess;
		TwitterAndroidManager.loginDidFailEvent -= OnTwitterLoginFail;
		// Calls Twitter_Post again, which posts the stored template if isLoggedIn now reports
		// true.
		Twitter_Post(m_StoredTwitterPostID, m_StoredTwitterValues);
	}

	/// <summary>
	/// Runs on either platform's login success. It asks the graph for "me" with fields=id, and
	/// OnFacebookIDRequest stores the answer. Removing each handler before adding it keeps a single
	/// subscription if login fires more than once.
	/// </summary>
	private static void OnFacebookLogin()
	{
		SocialNetworkingManager.facebookLogin -= OnFacebookLogin;
		FacebookAndroidManager.authDidSucceedEvent -= OnFacebookLogin;
		SocialNetworkingManager.facebookReceivedCustomRequest -= OnFacebookIDRequest;
		SocialNetworkingManager.facebookReceivedCustomRequest += OnFacebookIDRequest;
		FacebookAndroidManager.restRequestDidSucceedEvent -= OnFacebookIDRequest;
		FacebookAndroidManager.restRequestDidSucceedEvent += OnFacebookIDRequest;
		Hashtable parameters = new Hashtable();
		parameters.Add("fields", "id");
		SocialNetworkInterface.FacebookInterface.graphRequest("me", "GET", parameters);
	}

	private static void OnFacebookIDRequest(object result)
	{
		SocialNetworkingManager.facebookReceivedCustomRequest -= OnFacebookIDRequest;
		FacebookAndroidManager.restRequestDidSucceedEvent -= OnFacebookIDRequest;
		// The id is stored as text through FacebookID; a response without an id leaves any earlier
		// id in place.
		Hashtable response = result as Hashtable;
		if (response.ContainsKey("id"))
		{
			FacebookID = response["id"].ToString();
		}
	}

	private static void OnFacebookPostSuccess()
	{
		bool success = true;
		// Sends true to every "OnFacebookPost" listener; this handler is attached only to success
		// events, so it never sends false.
		Messenger<bool>.BroadcastToAllListeners("OnFacebookPost", ref success);
		SocialNetworkingManager.facebookDialogCompleted -= OnFacebookPostSuccess;
		FacebookAndroidManager.dialogDidSucceedEvent -= OnFacebookPostSuccess;
	}

	/// <summary>
	/// Parses the XML text with XMLParser and turns each node at the WallPosts&gt;WallPost path
	/// into a WallPost keyed by its id element as a boxed int. It returns an empty table when
	/// parsing gives no root or the path finds no nodes, and Hashtable.Add throws ArgumentException
	/// on a repeated id.
	/// </summary>
	private static Hashtable LoadWallPostData(string Text)
	{
		Hashtable posts = new Hashtable();
		XMLParser parser = new XMLParser();
		XMLNode rootNode = parser.Parse(Text);
		if (rootNode != null)
		{
			XMLNodeList nodeList = rootNode.GetNodeList("xml>0>WallPosts>0>WallPost");
			if (nodeList != null)
			{
				for (int i = 0; i < nodeList.Count; i++)
				{
					XMLNode postNode = (XMLNode)nodeList[i];
					WallPost wallPost = new WallPost();
					wallPost.ID = postNode.GetValueAsInt("id>0>_text");
					wallPost.Title = postNode.GetValue("title>0>_text");
					wallPost.Caption = postNode.GetValue("caption>0>_text");
					wallPost.Link = postNode.GetValue("link>0>_text");
					wallPost.Img = postNode.GetValue("img>0>_text");
					posts.Add(wallPost.ID, wallPost);
				}
			}
		}
		return posts;
	}
}
