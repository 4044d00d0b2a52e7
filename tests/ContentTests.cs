// Level content from the content server, level order, start-up and app chrome (J15, J16, the rest of J1).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class ContentTests : GameTest, IDisposable
{
	/// <summary>
	/// These are set by the Loader scene builder in RegisterStartScenes. m_Built records each time
	/// the Startup scene is built.
	/// </summary>
	StreamingLevels m_Streaming;
	SpriteText m_Text;
	UIButton m_Retry;
	UIProgressBar m_Bar;
	List<string> m_Built = new List<string>();

	/// <summary>
	/// Runs before each test so static script state left by an earlier test does not leak in.
	/// </summary>
	public ContentTests() { ResetStatics(); }

	public new void Dispose()
	{
		// Tests switch the network to unreachable, so it is restored here before the statics are
		// reset and the base cleanup runs.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		ResetStatics();
		base.Dispose();
	}

	// The scripts' static state lives as long as the program.
	static void ResetStatics()
	{
		// Writes a private static field through reflection. A misspelled field name makes GetField
		// return null, and the SetValue call then throws.
		Action<Type, string, object> set = (type, field, value) => type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		ForgetLevelList();
		set(typeof(StartupSettingsManager), "m_Init", false);
		set(typeof(PlatformExtraInfo), "_sBundleID", string.Empty);
	}

	// The app is started again over the same saved data and cache.
	void Restart()
	{
		// Reset is passed the same DataFolder, so saved prefs and the download cache survive. The
		// Messenger registry and the singleton list are static, so they are cleared by hand to
		// match a fresh start.
		Engine.Reset(Engine.DataFolder);
		MessengerInternal.s_EventRegistry.Clear();
		MakeSingleton._LoadedSingletons.Clear();
		ResetStatics();
	}

	// The first scene: the content loader with its text, retry button and bar; then the start-up scene.
	void RegisterStartScenes(string url, bool disableStreaming = false)
	{
		// Builds StreamingLevels with its URL prefix and wires its text, retry button and bar.
		// LoadExtraScenes is added disabled with an empty scene list.
		Engine.RegisterScene("Loader", () => {
			GameObject go = new GameObject("StreamingLevels");
			m_Streaming = go.AddComponent<StreamingLevels>();
			m_Streaming._StreamingURLPrefix = url + "content/StreamingLevels";
			m_Streaming.m_DisableStreaming = disableStreaming;
			LoadExtraScenes extra = go.AddComponent<LoadExtraScenes>();
			extra.m_Scenes = new string[0];
			extra.enabled = false;
			m_Text = Child<SpriteText>("ProgressText", go);
			// The chained assignment stores the button both in the test field and in the
			// component.
			m_Retry = m_Streaming.m_RetryButton = Child<UIButton>("RetryButton", go);
			Child<SpriteText>("Label", m_Retry.gameObject);
			m_Bar = m_Streaming.m_ProgressBar = Child<UIProgressBar>("ProgressBar", go);
			m_Streaming.m_ProgressText = m_Text;
		});
		Engine.RegisterScene("Startup", () => m_Built.Add("Startup"));
	}

	static T Child<T>(string name, GameObject parent) where T : Component
	{
		GameObject go = new GameObject(name);
		// Uses the Object bool conversion, so a null parent leaves the object at the root. Each
		// child gets a MeshRenderer so the tests can check renderer.enabled.
		if (parent) go.transform.parent = parent.transform;
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Holds the mouse down for one frame, then releases it for one frame.
	/// </summary>
	static void Click() { Input.SetMouseButton(0, true); Engine.Step(); Input.SetMouseButton(0, false); Engine.Step(); }

	// Frames while the background download runs in real time.
	static void StepUntil(Func<bool> done)
	{
		// The WWW download runs on a background task, so frames are stepped in real time. The loop
		// gives up after 10 s, and the final Assert then fails.
		DateTime end = DateTime.Now.AddSeconds(10);
		while (!done() && DateTime.Now < end) { Engine.Step(); Thread.Sleep(2); }
		Assert.True(done());
	}

	/// <summary>
	/// Reads the "Label" SpriteText under the retry button.
	/// </summary>
	string ButtonLabel { get { return m_Retry.GetComponentInChildren<SpriteText>().Text; } }

	[Fact]
	public void ContentIsDownloadedOnceThenALaterStartUsesTheCache()
	{
		using (LocalServer server = new LocalServer()) {
			RegisterStartScenes(server.Url);
			Application.LoadLevel("Loader");
			Engine.Step();
			Assert.Equal("New content is available and required for play. Download now?", m_Text.Text);
			Assert.Equal("Download", ButtonLabel);
			// UpdateVersion becomes 24 once the version check against the local server has
			// finished. Only then does the click start the download.
			StepUntil(() => PlayerPrefs.GetInt("UpdateVersion") == 24);

			Click();
			Assert.False(m_Retry.renderer.enabled);
			// While the download runs the text shows its progress and the bar follows (a quick one ends at once).
			List<KeyValuePair<string, float>> shown = new List<KeyValuePair<string, float>>();
			StepUntil(() => {
				if (m_Text && m_Text.renderer.enabled) shown.Add(new KeyValuePair<string, float>(m_Text.Text, m_Bar.Value));
				return m_Built.Contains("Startup");
			});
			// Every recorded text is the bar value as a percentage with one decimal; for example,
			// 0.5 must show "50.0%".
			Assert.All(shown, p => Assert.Equal(string.Format("{0:0.0}%", p.Value * 100), p.Key));
			Assert.Equal(24, PlayerPrefs.GetInt("CurrentVersion"));
			// The cached bundle URL is the prefix followed by "Android" and the version: prefix +
			// "Android24".
			Assert.True(Caching.IsVersionCached(server.Url + "content/StreamingLevelsAndroid24", 24));

			Restart();
			// The second start is offline and can only use the cache, so Startup is built a second
			// time without any download.
			Application.internetReachability = NetworkReachability.NotReachable;
			RegisterStartScenes(server.Url);
			Application.LoadLevel("Loader");
			Engine.StepSeconds(0.2f);
			Assert.Equal(new[] { "Startup", "Startup" }, m_Built);
		}
	}

	[Fact]
	public void OfflineWithoutContentShowsTryAgainAndAClickRetries()
	{
		// The content of the version the server names was downloaded once, then the cache was lost.
		PlayerPrefs.SetInt("CurrentVersion", 24);
		// With the network reported unreachable, the stub WWW fails at once and sends no request.
		Application.internetReachability = NetworkReachability.NotReachable;
		RegisterStartScenes("http://127.0.0.1:9/");
		Application.LoadLevel("Loader");
		Engine.Step();
		Assert.Equal("Error downloading!\nCheck your connection\nand try again.", m_Text.Text);
		Assert.Equal("Try Again", ButtonLabel);

		using (LocalServer server = new LocalServer()) {
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			m_Streaming._StreamingURLPrefix = server.Url + "content/StreamingLevels";
			// The click runs the version check again, now against the server, and the button
			// becomes Download.
			Click();
			Assert.Equal("Download", ButtonLabel);
			StepUntil(() => PlayerPrefs.GetInt("UpdateVersion") == 24);
			Click();
			StepUntil(() => m_Built.Contains("Startup"));
		}
	}

	[Fact]
	public void AFailedVersionCheckShowsTryAgain()
	{
		PlayerPrefs.SetInt("CurrentVersion", 24);
		PlayerPrefs.SetInt("UpdateVersion", 25);
		RegisterStartScenes("http://127.0.0.1:9/");
		Application.LoadLevel("Loader");
		Engine.Step();
		// The click starts a request that fails, so the loader switches the button to Try Again
		// and shows the error text.
		Click();
		StepUntil(() => ButtonLabel == "Try Again");
		Assert.Equal("Error downloading!\nCheck your connection\nand try again.", m_Text.Text);
	}

	[Fact]
	public void OfflineWithAKnownUpdateGoesOnWithTheCachedVersion()
	{
		using (LocalServer server = new LocalServer()) {
			// Fills the cache for version 24 before the offline start.
			WWW cached = WWW.LoadFromCacheOrDownload(server.Url + "content/StreamingLevelsAndroid24", 24);
			StepUntil(() => cached.isDone);
			PlayerPrefs.SetInt("CurrentVersion", 24);
			PlayerPrefs.SetInt("UpdateVersion", 25);
			Application.internetReachability = NetworkReachability.NotReachable;
			RegisterStartScenes(server.Url);
			Application.LoadLevel("Loader");
			Engine.Step();
			// Offline, with update 25 known but 24 cached, the loader loads at once: it shows
			// "0.0%", hides the button and keeps CurrentVersion at 24.
			Assert.Equal("0.0%", m_Text.Text);
			Assert.False(m_Retry.renderer.enabled);
			Engine.StepSeconds(0.2f);
			Assert.Equal(new[] { "Startup" }, m_Built);
			Assert.Equal(24, PlayerPrefs.GetInt("CurrentVersion"));
		}
	}

	[Fact]
	public void DisabledStreamingSkipsTheDownloadAndNamesComeFromTheEngine()
	{
		// With streaming disabled there is no download. The level name and index come from the
		// engine (Startup at 1), and GetIndexFromName returns -1 for a level name.
		RegisterStartScenes("http://127.0.0.1:9/", true);
		Application.LoadLevel("Loader");
		Engine.Step(3);
		Assert.Equal(new[] { "Startup" }, m_Built);
		Assert.Equal("Startup", StreamingLevels.loadedLevelName);
		Assert.Equal(1, StreamingLevels.loadedLevel);
		Assert.Equal(-1, StreamingLevels.GetIndexFromName("W1-L1"));
	}

	[Fact]
	public void ExtraScenesLoadOneAtATimeInOrderSkippingLoadedSingletons()
	{
		foreach (string scene in new[] { "Menu-UI", "Goodies-UI", "Hud-UI" }) {
			string name = scene;
			Engine.RegisterScene(name, () => { m_Built.Add(name + "@" + Time.frameCount); new GameObject(name).AddComponent<MakeSingleton>(); });
		}
		// Goodies-UI is loaded first so its MakeSingleton already exists and LoadExtraScenes skips
		// it. m_Built is cleared to drop that first build.
		Application.LoadLevel("Goodies-UI");
		m_Built.Clear();
		Func<int> doneLoading = Count("DoneLoading");
		new GameObject("Menu").AddComponent<LoadExtraScenes>().m_Scenes = new[] { "Menu-UI", "Goodies-UI", "Hud-UI" };

		Engine.StepSeconds(1f);
		// The frame numbers show Menu-UI and Hud-UI were built in different frames, in list order.
		Assert.Equal(new[] { "Menu-UI@2", "Hud-UI@15" }, m_Built);
		Assert.Equal(1, doneLoading());
	}

	[Fact]
	public void NextLevelFollowsTheStreamedListAndWrapsToTheFirstScene()
	{
		Engine.RegisterScene("Loader", () => { });
		Engine.RegisterScene("Level-UI", () => {
			UIBtnLoadScene button = new GameObject("NextButton").AddComponent<UIBtnLoadScene>();
			button.scriptWithMethodToInvoke = button.gameObject.AddComponent<NextLevelListener>();
			button.methodToInvoke = "LoadLevel";
		});
		Engine.RegisterScene("Goodies-UI", () => { });
		foreach (string level in new[] { "W1-L15", "W2-L1intro", "W3-L15" })
			Engine.RegisterStreamedScene(level, () => new GameObject("GameManager").AddComponent<GameManager>().m_UIScene = "Level-UI");

		// As LvlButton starts a level.
		StreamingLevels.loadedLevel = StreamingLevels.GetIndexFromName("W1-L15");
		StreamingLevels.loadedLevelName = "W1-L15";
		Application.LoadLevel("W1-L15");
		Engine.StepSeconds(1f);
		// W1-L15 sits at index 3 + 15, and the next index, 3 + 16, names W2-L1intro.
		Assert.Equal(3 + 15, StreamingLevels.loadedLevel);
		Assert.Equal("W2-L1intro", StreamingLevels.GetNameFromIndex(3 + 16));
		Assert.Equal(3 + 16, Ask<int>("GetNextLevel"));

		// The tap calls NextLevelListener.LoadLevel through the button's method name.
		GameObject.Find("NextButton").GetComponent<UIButton>().Tap();
		Engine.StepSeconds(1f);
		Assert.Equal("W2-L1intro", Application.loadedLevelName);
		Assert.Equal(3 + 16, StreamingLevels.loadedLevel);
		Assert.Equal("2-1", Ask<string>("GetLevelPrefix"));

		StreamingLevels.loadedLevel = StreamingLevels.GetIndexFromName("W3-L15");
		StreamingLevels.loadedLevelName = "W3-L15";
		Application.LoadLevel("W3-L15");
		Engine.StepSeconds(1f);
		// W3-L15 is the last streamed level. Next wraps to the Loader scene, and index 3 + 48 has
		// no name.
		GameObject.Find("NextButton").GetComponent<UIButton>().Tap();
		Engine.Step(3);
		Assert.Equal("Loader", Application.loadedLevelName);
		Assert.Equal(string.Empty, StreamingLevels.GetNameFromIndex(3 + 48));
	}

	[Fact]
	public void GameManagerRecordsExtrasAndLogsTheLevelStart()
	{
		Engine.RegisterScene("Level-UI", () => { });
		Engine.RegisterScene("Goodies-UI", () => { });
		Engine.RegisterScene("W2-L5", () => new GameObject("GameManager").AddComponent<GameManager>().m_UIScene = "Level-UI");
		Application.LoadLevel("W2-L5");
		Engine.StepSeconds(1f);
		// The GameManager logs one analytics event carrying the level prefix.
		Assert.Equal(new[] { "StartLevel Level=2-5" }, FlurryAndroid.events);

		int extra = 3;
		Messenger<int>.BroadcastToAllListeners("ActivateExtra", ref extra);
		// has4 starts true, so its false result shows the reply was written. Extra 3 was
		// activated; extra 4 was not.
		bool has3 = false, has4 = true;
		Messenger<int, bool>.BroadcastToAllListeners("HasExtra", ref extra, ref has3);
		extra = 4;
		Messenger<int, bool>.BroadcastToAllListeners("HasExtra", ref extra, ref has4);
		Assert.True(has3);
		Assert.False(has4);
	}

	[Fact]
	public void StartUpKeepsItsSettingsOnceAndOpensTheStartMenu()
	{
		Engine.RegisterScene("Startup", () => {
			new GameObject("Settings").AddComponent<StartupSettingsManager>().m_FlurryAPIKey = "KEY";
			new GameObject("Platform").AddComponent<PlatformExtraInfo>().m_BundleID = "com.example.bubbles";
			new GameObject("Burstly").AddComponent<BurstlyManager>();
		});
		Engine.RegisterScene("Start-Menu", () => new GameObject("Menu").AddComponent<MobileListener>());
		Application.LoadLevel("Startup");
		Engine.Step(2);
		Assert.Equal("Start-Menu", Application.loadedLevelName);
		Assert.False(PlatformExtraInfo.IsAmazonStore());

		// Loading Startup again leaves a single StartupSettingsManager, and the analytics session
		// with key "KEY" was started only once.
		Application.LoadLevel("Startup");
		Engine.Step(2);
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(StartupSettingsManager)));
		Assert.Equal(new[] { "KEY" }, FlurryAndroid.sessions);

		// Without a key no analytics start.
		Restart();
		new GameObject("Settings").AddComponent<StartupSettingsManager>();
		Engine.Step();
		Assert.Empty(FlurryAndroid.sessions);
	}

	[Fact]
	public void PlatformExcluderRemovesItsObjectOrListItemOnTheListedPlatforms()
	{
		GameObject amazon, market, banner, iphone;
		using (Engine.DeferAwake()) {
			new GameObject("Platform").AddComponent<PlatformExtraInfo>().m_BundleID = "com.example.bubblesam";
			GameObject list = new GameObject("List");
			list.AddComponent<UIScrollList>();
			amazon = Excluded("NotOnAmazon", PlatformExcluder.Platforms.AMAZON, list);
			market = Excluded("NotOnMarket", PlatformExcluder.Platforms.UNITY_ANDROID_NON_AMAZON, list);
			banner = Excluded("NotOnAndroid", PlatformExcluder.Platforms.UNITY_ANDROID, null);
			iphone = Excluded("NotOnIphone", PlatformExcluder.Platforms.UNITY_IPHONE, null);
		}

		Engine.Step();
		Assert.True(PlatformExtraInfo.IsAmazonStore());
		// After one frame the Amazon-excluded list item still sits under its list, while the
		// Android-wide object is already gone. After 0.2 s the list item is gone too; the
		// other-store item and the iPhone-only object remain.
		Assert.True(amazon == null ? false : amazon.transform.parent != null);
		Assert.True(banner == null);
		Engine.StepSeconds(0.2f);
		Assert.True(amazon == null);
		Assert.True(market != null && market.transform.parent != null);
		Assert.True(iphone != null);
	}

	static GameObject Excluded(string name, PlatformExcluder.Platforms platform, GameObject list)
	{
		GameObject go = new GameObject(name);
		// Objects under a list are made list items so the excluder removes them from the
		// UIScrollList.
		if (list) { go.transform.parent = list.transform; go.AddComponent<UIListItem>(); }
		go.AddComponent<PlatformExcluder>().m_ExcludeFromPlatforms = new[] { platform };
		return go;
	}

	[Fact]
	public void BackKeyPressesTheVisibleButtonOfHighestPriorityAndQuits()
	{
		QuitListener quit = new GameObject("Quit").AddComponent<QuitListener>();
		UIPanel confirm = new GameObject("Confirm").AddComponent<UIPanel>();
		confirm.deactivateAllOnDismiss = false;
		Button("QuitButton", null, quit, "OnQuit", 0);
		Button("CloseConfirm", confirm.gameObject, confirm, "Dismiss", 1);
		// HiddenOpen has the highest priority but its renderer is hidden, so Escape skips it. The
		// first Escape presses CloseConfirm (1); the second presses QuitButton (0).
		Button("HiddenOpen", null, confirm, "BringIn", 2).renderer.enabled = false;
		Engine.Step();

		PressEscape();
		Assert.False(confirm.IsShown);
		Assert.False(Engine.QuitRequested);
		PressEscape();
		Assert.True(Engine.QuitRequested);
	}

	// A button; with a priority, Escape presses it (ButtonHotkeyListener).
	static UIButton Button(string name, GameObject parent, MonoBehaviour target, string method, int priority = -1)
	{
		UIButton button = Child<UIButton>(name, parent);
		button.scriptWithMethodToInvoke = target;
		button.methodToInvoke = method;
		// The default priority -1 adds no hotkey.
		if (priority >= 0) button.gameObject.AddComponent<ButtonHotkeyListener>().m_PriorityIndex = priority;
		return button;
	}

	static void PressEscape() { Input.SetKey(KeyCode.Escape, true); Engine.Step(); Input.SetKey(KeyCode.Escape, false); Engine.Step(); }

	[Fact]
	public void ResetWipesSavedDataButPlayerDataAndVersionThenReloadsTheScene()
	{
		PlayerPrefs.SetString("PlayerData", "coins");
		PlayerPrefs.SetInt("CurrentVersion", 24);
		PlayerPrefs.SetString("lvl1-1", "record");
		int builds = 0;
		UIButton yes = null;
		UIPanel loading = null;
		Engine.RegisterScene("Start-Menu", () => {
			builds++;
			ResetYesListener reset = new GameObject("Panels").AddComponent<ResetYesListener>();
			reset.OptionsPanel = new GameObject("Options").AddComponent<UIPanel>();
			reset.ConfirmPanel = new GameObject("Confirm").AddComponent<UIPanel>();
			loading = reset.LoadingPanel = new GameObject("Loading").AddComponent<UIPanel>();
			// The loading panel starts inactive so the test can see the tap activate it.
			loading.gameObject.active = false;
			yes = Button("Yes", reset.ConfirmPanel.gameObject, reset, "OnReset");
		});
		Application.LoadLevel("Start-Menu");
		Engine.Step();

		yes.Tap();
		Assert.True(loading.gameObject.active);
		// Reads the prefs again before checking what the reset kept and removed.
		PlayerPrefs.Load();
		Assert.Equal("coins", PlayerPrefs.GetString("PlayerData"));
		Assert.Equal(24, PlayerPrefs.GetInt("CurrentVersion"));
		Assert.False(PlayerPrefs.HasKey("lvl1-1"));
		// Two frames later the Start-Menu builder has run a second time, so the reset reloaded the
		// scene.
		Engine.Step(2);
		Assert.Equal(2, builds);
	}

	[Fact]
	public void SingletonKeepsTheFirstObjectOfANameAndPersistentKeepsItsUI()
	{
		Engine.RegisterScene("Menu", () => {
			new GameObject("Goodies-UI").AddComponent<MakeSingleton>();
			GameObject hud = new GameObject("Hud");
			Child<SpriteText>("Coins", hud);
			hud.AddComponent<Persistent>();
		});
		Engine.RegisterScene("Other", () => { });
		Application.LoadLevel("Menu");
		// A second load of Menu keeps this first Goodies-UI and drops the new one. Persistent
		// objects survive each load, one per Menu load, which gives 2.
		GameObject first = GameObject.Find("Goodies-UI");
		Application.LoadLevel("Menu");
		Application.LoadLevel("Other");

		Assert.True(first != null);
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(MakeSingleton)));
		Assert.Equal(2, UnityEngine.Object.FindObjectsOfType(typeof(Persistent)).Length);
		Assert.True(GameObject.Find("Coins").GetComponent<SpriteText>().Persistent);

		// Destroying the singleton removes its name from _LoadedSingletons.
		UnityEngine.Object.DestroyImmediate(first);
		Assert.DoesNotContain("Goodies-UI", MakeSingleton._LoadedSingletons);
	}
}
