// News (J19), social sharing and leaderboards (J20) and rating (J21), run against the local server and the plugin stand-ins.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Loads menu and start scenes against a local server, taps buttons, and checks what the game
/// stored in PlayerPrefs and the calls each plugin records.
/// </summary>
public class SocialTests : GameTest, IDisposable
{
	/// <summary>
	/// Set while MainMenu's scene is built, so they point at the objects of the newest load.
	/// </summary>
	GameObject m_NewsPanel;
	SpriteText m_Subject, m_Body, m_Number, m_Unread;
	UIButton m_News, m_Next, m_Prev, m_Link;
	MeshRenderer m_Badge;

	/// <summary>
	/// Reset before and after each test, so leftover statics neither come in from nor go out to
	/// another test.
	/// </summary>
	public SocialTests() { ResetGameStatics(); }

	public new void Dispose() { base.Dispose(); ResetGameStatics(); }

	// A new run of the app: the scripts' static state starts over (Engine.Reset clears the plugins').
	static void ResetGameStatics()
	{
		// For each listed type, dictionaries are emptied in place, every other writable static is
		// set to null, and constants and readonly fields are left as they are.
		foreach (Type t in new[] { typeof(MOTDHandler), typeof(SocialNetworkInterface), typeof(SocialAchievementInterface), typeof(OpenFeintInterface),
			typeof(GameCenterInterface), typeof(PapayaInterface), typeof(RateThisApp) })
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (f.GetValue(null) is IDictionary) ((IDictionary)f.GetValue(null)).Clear();
				else if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, null);
		FieldInfo news = typeof(MOTDHandler).GetField("_MOTDs", BindingFlags.Static | BindingFlags.NonPublic);
		// The loop above set _MOTDs to null; an empty array of its element type takes its place.
		news.SetValue(null, Array.CreateInstance(news.FieldType.GetElementType(), 0));   // the news list starts empty
	}

	// Quits and starts the app again with the same saved data.
	static void Relaunch()
	{
		// Reset keeps Engine.DataFolder, so saved data survives, while messenger listeners and
		// script statics are cleared as on a fresh start.
		Engine.Reset(Engine.DataFolder);
		MessengerInternal.s_EventRegistry.Clear();
		ResetGameStatics();
	}

	static void StepUntil(Func<bool> done)
	{
		// Steps a frame every 2 ms until done holds or 10 seconds of wall time pass; the sleep
		// leaves time for the server's replies, and the assert fails the test on timeout.
		for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(2)) Engine.Step();
		Assert.True(done());
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		// A null parent leaves the object at the scene root.
		if (parent != null) go.transform.parent = parent.transform;
		return go;
	}

	static SpriteText Text(GameObject parent, string name) { GameObject go = Child(parent, name); go.AddComponent<MeshRenderer>(); return go.AddComponent<SpriteText>(); }

	static T Button<T>(GameObject parent, string name, string method, MonoBehaviour target = null) where T : UIButton
	{
		GameObject go = Child(parent, name);
		go.AddComponent<MeshRenderer>();
		T button = go.AddComponent<T>();
		button.scriptWithMethodToInvoke = target;
		button.methodToInvoke = method;
		return button;
	}

	// A news browsing button, shown while there are at least two messages.
	static UIButton CountButton(GameObject parent, string name, string method)
	{
		UIButton button = Button<UIButton>(parent, name, method);
		MOTDCountListener listener = button.gameObject.AddComponent<MOTDCountListener>();
		listener._requiredCountForVisible = 2;
		// The listener becomes the tap target, so the named method is called on MOTDCountListener.
		button.scriptWithMethodToInvoke = listener;
		return button;
	}

	// The main menu as its scene holds it: the news panel is saved inactive and comes in when there is news.
	void LoadMainMenu(string newsUrl)
	{
		Engine.RegisterScene("MainMenu", () => {
			GameObject ui = Child(null, "UI");
			ui.AddComponent<MOTDHandler>()._NewsURL = newsUrl;
			GameObject main = Child(ui, "Main-Panel");
			main.AddComponent<UIPanel>();
			UIBtnChangePanel news = Button<UIBtnChangePanel>(main, "News", "SendMOTDOpenNotify");
			news.panelManager = ui.AddComponent<UIPanelManager>();
			news.panel = "MOTD-Panel";
			m_News = news;
			GameObject badge = Child(ui, "Unread");
			m_Badge = badge.AddComponent<MeshRenderer>();
			badge.AddComponent<MOTDUnreadCountListener>()._SpriteTextUnreadCount = m_Unread = Text(badge, "Count");

			m_NewsPanel = Child(ui, "MOTD-Panel");
			m_NewsPanel.AddComponent<UIPanel>();
			MOTDTextListener texts = m_NewsPanel.AddComponent<MOTDTextListener>();
			texts._SpriteTextSubject = m_Subject = Text(m_NewsPanel, "Subject");
			texts._SpriteTextBody = m_Body = Text(m_NewsPanel, "Body");
			texts._SpriteTextMessageNumber = m_Number = Text(m_NewsPanel, "Number");
			m_Next = CountButton(m_NewsPanel, "Next", "IncrementMOTD");
			m_Prev = CountButton(m_NewsPanel, "Prev", "DecrementMOTD");
			m_Link = Button<UIButton>(m_NewsPanel, "Link", "ProcessMOTDExtra");
			m_Link.scriptWithMethodToInvoke = m_Link.gameObject.AddComponent<MOTDExtrasListener>();
			// The News button calls SendMOTDOpenNotify on the same listener as Next.
			m_News.scriptWithMethodToInvoke = m_Next.scriptWithMethodToInvoke;
			m_NewsPanel.SetActiveRecursively(false);
		});
		Application.LoadLevel("MainMenu");
	}

	void ShowsMessage(string subject, string number) { Assert.Equal(subject, m_Subject.Text); Assert.Equal(number, m_Number.Text); }

	[Fact]
	public void NewsOpensOnTheFirstUnreadAndBrowsingMarksMessagesRead()
	{
		// One id read in an earlier run.
		PlayerPrefs.SetString("ReadMOTD", "3");
		using (LocalServer server = new LocalServer()) {
			LoadMainMenu(server.Url + "news/UserGetNews.xml");
			// The server is needed only until the panel opens; the checks below use what was
			// fetched.
			StepUntil(() => m_NewsPanel.active);
		}
		// With one id already read, the panel opens on message 2 and one message is still unread.
		ShowsMessage("A new world", "2");
		Assert.Equal("Ten new levels are waiting in the new world.", m_Body.Text);
		Assert.True(m_Next.controlIsEnabled && m_Prev.controlIsEnabled);
		Assert.Equal("Watch", m_Link.Text);
		Assert.True(m_Badge.enabled);
		Assert.Equal("1", m_Unread.Text);

		m_Link.Tap();
		Assert.Equal(new[] { "http://www.studio.example/trailer" }, Engine.OpenedURLs);
		m_Next.Tap();
		ShowsMessage("Tip", "3");
		Assert.False(m_Link.controlIsEnabled);   // no link in this one
		// Once message 3 is shown all three ids are stored and the badge goes off.
		Assert.Equal("3,7,12", PlayerPrefs.GetString("ReadMOTD"));
		Assert.False(m_Badge.enabled);
		// Next wraps from message 3 to message 1, and Prev wraps back.
		m_Next.Tap();
		ShowsMessage("Welcome!", "1");
		m_Prev.Tap();
		ShowsMessage("Tip", "3");
	}

	[Fact]
	public void NewsIsFetchedOncePerRunButAFailedFetchIsTriedAgain()
	{
		// Counts MOTDCountChanged messages; the missing file still yields one.
		Func<int> fetched = Count("MOTDCountChanged");
		using (LocalServer server = new LocalServer()) {
			LoadMainMenu(server.Url + "news/missing.xml");
			StepUntil(() => fetched() == 1);
			Engine.Step(5);
			Assert.False(m_NewsPanel.active);
			Assert.False(m_Badge.enabled);
			m_News.Tap();
			Assert.False(m_Next.controlIsEnabled || m_Link.controlIsEnabled);
			// With no news, the opened panel shows an empty subject numbered 1 and no browsing or
			// link.
			ShowsMessage("", "1");

			// The failed fetch is tried again on the next load of the menu.
			LoadMainMenu(server.Url + "news/UserGetNews.xml");
			StepUntil(() => m_NewsPanel.active);
			ShowsMessage("Welcome!", "1");

			// A third load doesn't fetch again: the news from the second load stays, opening on
			// message 2 since message 1 was read.
			LoadMainMenu(server.Url + "news/missing.xml");
			StepUntil(() => m_NewsPanel.active);
			ShowsMessage("A new world", "2");
		}
	}

	[Fact]
	public void NewsOpenedBeforeItsFetchEndsShowsNoMessageUntilItComes()
	{
		using (LocalServer server = new LocalServer()) {
			LoadMainMenu(server.Url + "news/UserGetNews.xml");
			// One frame only: the reply hasn't arrived, so the panel opens with its buttons off
			// until the news comes.
			Engine.Step();
			m_News.Tap();
			Assert.False(m_Next.controlIsEnabled || m_Link.controlIsEnabled);
			StepUntil(() => m_Next.controlIsEnabled);
		}
		ShowsMessage("Welcome!", "1");
	}

	[Fact]
	public void ReadIdsOfAnEarlierRunAreAppliedAndDroppedOnesForgotten()
	{
		Func<int> fetched = Count("MOTDCountChanged");
		using (LocalServer server = new LocalServer()) {
			// All three ids read: the panel doesn't open by itself, and opening it changes nothing
			// stored.
			PlayerPrefs.SetString("ReadMOTD", "3,7,12");
			LoadMainMenu(server.Url + "news/UserGetNews.xml");
			StepUntil(() => fetched() == 1);
			Engine.Step(5);
			Assert.False(m_NewsPanel.active);
			Assert.False(m_Badge.enabled);
			m_News.Tap();
			ShowsMessage("Welcome!", "1");
			Assert.Equal("3,7,12", PlayerPrefs.GetString("ReadMOTD"));

			// A new run with ids 7 and 99: 99 isn't in the news and is dropped, while message 1's
			// id 3 is added as it is shown, leaving 3,7 and one message unread.
			Relaunch();
			PlayerPrefs.SetString("ReadMOTD", "7,99");
			LoadMainMenu(server.Url + "news/UserGetNews.xml");
			StepUntil(() => m_NewsPanel.active);
			ShowsMessage("Welcome!", "1");
			Assert.Equal("3,7", PlayerPrefs.GetString("ReadMOTD"));
			Assert.Equal("1", m_Unread.Text);
		}
	}

	// ---- social ----

	// The wall-post templates' TextAsset, from Assets/Data above the test's folder.
	static TextAsset WallPosts()
	{
		// Walks up from the test's base directory until a folder holds Assets/Data/WallPosts.xml.
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!File.Exists(Path.Combine(dir.FullName, "Assets/Data/WallPosts.xml"))) dir = dir.Parent;
		return new TextAsset(File.ReadAllText(Path.Combine(dir.FullName, "Assets/Data/WallPosts.xml")));
	}

	static SocialAchievementInterface.SSocialLayerInfo Info(string id, int openfeint)
	{
		// The Game Center and Papaya ids are made from the same id.
		return new SocialAchievementInterface.SSocialLayerInfo { id = id, openfeintID = openfeint, gamecenterID = "gc" + id, papayaID = id };
	}

	// The start scene's social objects (kept for the run) and a level-select share button.
	static SocialListener LoadSocialScene(string appId, int world, int level)
	{
		SocialListener listener = null;
		Engine.RegisterScene("Start", () => {
			SocialNetworkInterface network = Child(null, "Social").AddComponent<SocialNetworkInterface>();
			network.FacebookAppID = appId;
			network.FacebookDataSource = network.TwitterDataSource = WallPosts();
			network.m_TwitterKey = "key";
			network.m_TwitterSecret = "secret";
			SocialAchievementInterface achievements = Child(null, "Achievements").AddComponent<SocialAchievementInterface>();
			// Achievement 11 appears twice; the tests expect OpenFeint id 1301, the first entry.
			achievements.m_Achievements = new[] { Info("11", 1301), Info("11", 9999), Info("4", 1304) };
			achievements.m_Leaderboards = new[] { Info("world2", 947536) };
			Child(null, "OpenFeint").AddComponent<OpenFeintInterface>();
			Child(null, "Papaya").AddComponent<PapayaInterface>();
			GameObject panel = Child(null, "World-Panel");
			listener = panel.AddComponent<SocialListener>();
			listener.m_World = world;
			listener.m_Level = level;
			// Tapping Share calls OnFacebookPostStats on this listener.
			Button<UIButton>(panel, "Share", "OnFacebookPostStats", listener);
		});
		Application.LoadLevel("Start");
		Engine.Step();
		return listener;
	}

	static void TapShare() { GameObject.Find("Share").GetComponent<UIButton>().Tap(); Engine.Step(); }

	[Fact]
	public void SharingALevelRecordPostsTheFilledTemplateAndUnlocksTheAchievement()
	{
		// A level record for 2-5, which the share button reads.
		Utilities.Save("lvl2-5", new GameModeStrategy.TrackedStats { m_StarsCollected = 3, m_TotalStars = 3, SuperStars = 2, Score = 1234 });
		OpenFeintFacade.TestSetUser("player");
		LoadSocialScene("1234", 2, 5);
		TapShare();

		FacebookPost post = Assert.Single(FacebookAndroid.posts);
		Assert.Equal("I finished level 2-5!", post.linkName);
		// The score part is built with N0, so the expected text follows the current culture's
		// group separator.
		Assert.Equal("World 2, level 5: 3 of 3 stars, 2 super stars and a score of " + 1234.ToString("N0") + ". Can you bounce better?", post.caption);
		// Sharing is also expected to unlock achievement 11.
		Assert.Equal(100f, SocialAchievementInterface.GetAchievement("11"));
		Assert.Contains("UnlockAchievement 1301", OpenFeintFacade.calls);
		Assert.Empty(PPY.calls);
	}

	[Fact]
	public void WorldRecordsArePostedAndPostsWithoutARecordOrAppIdAreNot()
	{
		// A world record; level 0 on the listener makes the share a world post.
		Utilities.Save("world2", new GameModeStrategy.TrackedStats { m_Bounces = 40, m_StarsCollected = 27, m_BrokenBricks = 6, Score = 900 });
		SocialListener share = LoadSocialScene("1234", 2, 0);
		TapShare();
		FacebookPost post = Assert.Single(FacebookAndroid.posts);
		Assert.Equal("I finished world 2!", post.linkName);
		Assert.Equal("World 2 done: 40 bounces, 27 stars, 6 bricks broken and a score of 900. Can you bounce better?", post.caption);
		Assert.Equal(100f, SocialAchievementInterface.GetAchievement("11"));

		// World 3 has no saved record, so no second post.
		share.m_World = 3;
		TapShare();
		Assert.Single(FacebookAndroid.posts);

		// After a relaunch with an empty app id, nothing is posted.
		Relaunch();
		LoadSocialScene("", 2, 0);
		TapShare();
		Assert.Empty(FacebookAndroid.posts);
	}

	[Fact]
	public void FacebookLoginStoresTheUserIdAndTwitterLogsInBeforePosting()
	{
		Assert.Contains("Log: Twitter ready", Logged(() => LoadSocialScene("1234", 2, 5)));
		string[] values = { "5", "2", "2-5", "2", "3", "3", "1,234" };
		SocialNetworkInterface.Facebook_Login();
		// No account yet, so logging in stores no id.
		Assert.Null(SocialNetworkInterface.FacebookID);
		FacebookAndroid.TestSetAccount("100042");
		SocialNetworkInterface.Facebook_Login();
		Assert.Equal("100042", SocialNetworkInterface.FacebookID);

		// Without a Twitter account nothing is posted; once one is set, each post is expected to
		// become its own update.
		SocialNetworkInterface.Twitter_Post(SocialNetworkInterface.PostType.LEVEL_COMPLETED, values);
		Assert.Empty(TwitterAndroid.updates);
		TwitterAndroid.TestSetAccount("bouncer");
		SocialNetworkInterface.Twitter_Post(SocialNetworkInterface.PostType.LEVEL_COMPLETED, values);
		SocialNetworkInterface.Twitter_Post(SocialNetworkInterface.PostType.LEVEL_COMPLETED, values);
		Assert.Equal(2, TwitterAndroid.updates.Count);
		Assert.Equal("World 2, level 5: 3 of 3 stars, 2 super stars and a score of 1,234. Can you bounce better?", TwitterAndroid.updates[0]);
	}

	[Fact]
	public void AchievementsAndScoresReachOpenFeintOnlyWhenLoggedInAndDuplicatesKeepTheFirst()
	{
		LoadSocialScene("1234", 2, 5);
		SocialAchievementInterface.UpdateAchievement("4", 50f);
		SocialAchievementInterface.ReportScore("world2", 5000);
		// Logged out: only the start-up Init call reaches OpenFeint, yet the 50 percent progress
		// is kept locally.
		Assert.Equal(new[] { "Init YOUR_OPENFEINT_APP_ID" }, OpenFeintFacade.calls);
		Assert.Equal(50f, SocialAchievementInterface.GetAchievement("4"));

		OpenFeintFacade.TestSetUser("player");
		SocialAchievementInterface.UnlockAchievement("11");
		SocialAchievementInterface.UpdateAchievement("4", 100f);
		SocialAchievementInterface.ReportScore("world2", 5000);
		// Logged in: 11 unlocks as 1301, and 4 at 100 percent is sent as an unlock of 1304; the
		// earlier 50 percent is never sent.
		Assert.Equal(new[] { "Init YOUR_OPENFEINT_APP_ID", "UnlockAchievement 1301", "UnlockAchievement 1304", "SubmitScore 947536 5000" }, OpenFeintFacade.calls);
		Assert.Equal(100f, SocialAchievementInterface.GetAchievement("4"));
		Assert.Empty(PPY.calls);
	}

	[Fact]
	public void PapayaInterfaceListensForDoneLoadingOnlyWhileEnabled()
	{
		PapayaInterface papaya = new GameObject("Papaya").AddComponent<PapayaInterface>();
		// DoneLoading once while enabled and once after disabling; only one load is expected in
		// the log.
		string log = Logged(() => { Messenger.BroadcastToAllListeners("DoneLoading"); papaya.enabled = false; Messenger.BroadcastToAllListeners("DoneLoading"); });
		Assert.Single(Regex.Matches(log, "Loading Papaya"));
	}

	[Fact]
	public void DebugScreensCallWhatTheirButtonsName()
	{
		LoadSocialScene("1234", 2, 5);
		GameObject screens = new GameObject("Debug");
		screens.AddComponent<testOpenFeint>();
		Engine.Step();
		// Clicks at a screen point, optionally typing text into the field there, then steps a
		// frame.
		Action<float, float, string> click = (x, y, text) => { GUI.HostClick(new Vector2(x, y), text); Engine.Step(); };
		click(420, 50, null); // OpenFeint Dashboard
		click(420, 95, null); // OpenFeint Leaderboard
		// The leaderboard button calls nothing before a user is logged in.
		Assert.Equal(new[] { "Init YOUR_OPENFEINT_APP_ID", "LaunchDashboard" }, OpenFeintFacade.calls);
		OpenFeintFacade.TestSetUser("player");
		click(420, 95, null);
		click(180, 315, "11"); // typed into the achievement field
		click(20, 315, null); // UnlockAchievement
		// Skip(2) leaves out the Init and the first dashboard call.
		Assert.Equal(new[] { "LaunchDashboardWithLeaderboardID 947536", "UnlockAchievement 1301" }, OpenFeintFacade.calls.Skip(2));

		// The second debug screen records its calls in OpenFeint.calls instead.
		UnityEngine.Object.Destroy(screens.GetComponent<testOpenFeint>());
		screens.AddComponent<ofunitytest>();
		Engine.Step();
		click(20, 70, null); // Dashboard
		click(20, 370, "555");
		click(300, 370, null); // Unlock Achievement
		click(400, 570, null); // Submit High Score
		Assert.Equal(new[] { "LaunchDashboard", "UnlockAchievement 555", "SubmitHighScore 100 947536" }, OpenFeint.calls);
	}

	// ---- rating ----

	static void Launch(string bundleId, int launchesBeforePopup, int ratingVersion = 1)
	{
		Relaunch();
		Engine.RegisterScene("Start", () => {
			GameObject go = Child(null, "RateThisApp");
			go.AddComponent<PlatformExtraInfo>().m_BundleID = bundleId;
			RateThisApp rate = go.AddComponent<RateThisApp>();
			rate.m_AutoPopupOnLaunchCounter = launchesBeforePopup > 0;
			rate.m_LaunchesBeforePopup = launchesBeforePopup;
			rate.m_RatingVersion = ratingVersion;
		});
		Application.LoadLevel("Start");
		// Three frames for the launch count and any prompt to be handled.
		Engine.Step(3);
	}

	[Fact]
	public void RatingIsAskedAfterEnoughLaunchesAndRateNowIsRemembered()
	{
		Launch("com.example.bounce", 3);
		Launch("com.example.bounce", 3);
		Assert.Null(EtceteraAndroid.alert);
		Launch("com.example.bounce", 3);
		// The third launch, reaching a count of 3, brings the prompt.
		Assert.Equal("Enjoying this game?", EtceteraAndroid.alert.title);
		Assert.True(EtceteraAndroid.PressAlertButton("Rate Now!"));
		Assert.Equal(new[] { "market://details?id=com.example.bounce" }, Engine.OpenedURLs);
		// Once rated, a further launch brings no prompt, though the count still reaches 4.
		Launch("com.example.bounce", 3);
		Assert.Null(EtceteraAndroid.alert);
		Assert.Equal(4, PlayerPrefs.GetInt("CurrentLaunchCounter"));
	}

	[Fact]
	public void LaterAsksAgainOnResumeAndANewRatingVersionAsksAgain()
	{
		// A bundle id ending in am: the test expects the other store's page, opened with that
		// suffix dropped from the id.
		Launch("com.example.bounceam", 1);
		Assert.True(EtceteraAndroid.PressAlertButton("Later"));
		Assert.Empty(Engine.OpenedURLs);
		// Two resumes after Later: the prompt is back, and the launch count of 3 shows each resume
		// counted as a launch after the first.
		Engine.SendToAll("OnApplicationPause", false);
		Engine.SendToAll("OnApplicationPause", false);
		Assert.True(EtceteraAndroid.PressAlertButton("Rate Now!"));
		Assert.Equal(new[] { "http://www.amazon.com/gp/mas/dl/android?p=com.example.bounce" }, Engine.OpenedURLs);
		Assert.Equal(3, PlayerPrefs.GetInt("CurrentLaunchCounter"));

		// Rating version 2 with the automatic prompt off; loading Start again still leaves a
		// single RateThisApp.
		Launch("com.example.bounce", 0, 2);
		Application.LoadLevel("Start");
		Engine.Step(3);
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(RateThisApp)));
		Assert.Null(EtceteraAndroid.alert);
		Messenger.BroadcastToAllListeners("PopupRateThisApp");
		Assert.True(EtceteraAndroid.PressAlertButton("Rate Now!"));
		// The rated version is stored, and the next request shows nothing.
		Assert.Equal(2, PlayerPrefs.GetInt("RatedApp"));
		Messenger.BroadcastToAllListeners("PopupRateThisApp");
		Assert.Null(EtceteraAndroid.alert);
	}
}
