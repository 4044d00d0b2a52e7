// The goodies store (J17) and in-app purchase (J18), run against the local server.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Box2DX.Collision;
using Box2DX.Dynamics;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the goodies store and in-app billing end to end against a local server. Each test builds
/// the level scene, its UI scene and the goodies UI scene in code, loads the level, then taps
/// buttons found by object path and steps the engine. Game state is set and read through Messenger
/// broadcasts, and an item's state is read from which of its buttons are active. The store's option
/// list comes from the server and is checked against the copy saved under "StoreData". Teardown
/// restores the shared billing, user and reachability state, disposes the server, and then fails
/// the test if the engine logged any exception.
/// </summary>
public class StoreTests : GameTest, IDisposable
{
	// An item's buttons (as GoodiesItem's fields list them) and what a tap on each calls.
	static readonly string[] s_Buttons = { "Buy", "Dep", "Use", "Cooldown", "Active", "CantUse" };
	/// <summary>
	/// Parallel to s_Buttons by index: Buy calls OnBuy, Dep calls OnConditionalUse and Use calls
	/// OnUse, while the last three buttons get an empty method name.
	/// </summary>
	static readonly string[] s_Methods = { "OnBuy", "OnConditionalUse", "OnUse", "", "", "" };
	readonly LocalServer m_Server = new LocalServer();
	/// <summary>
	/// Path relative to the server URL. BuildGoodiesUI reads it when the scene is built, so a test
	/// can change it before loading the level, as the failed-fetch test does.
	/// </summary>
	string m_Options = "store/options.xml";
	/// <summary>
	/// Set only when BuildGoodiesUI runs, so it stays null until the goodies scene has been built.
	/// </summary>
	GoodiesManager m_Store;

	/// <summary>
	/// The exceptions are copied to an array before the base Dispose runs and asserted only
	/// afterwards. A logged exception therefore fails the test only after all cleanup has finished.
	/// </summary>
	void IDisposable.Dispose()
	{
		IABAndroid.ownedProducts.Clear();
		OpenFeintFacade.TestSetUser(null);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		m_Server.Dispose();
		Exception[] logged = Engine.Exceptions.ToArray();
		Dispose();
		Assert.Empty(logged);
	}

	/// <summary>
	/// With a null parent the new object stays at the scene root.
	/// </summary>
	static T Add<T>(string name, GameObject parent) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}
	static GameObject Btn(string name, GameObject parent, MonoBehaviour script, string method)
	{
		UIButton b = Add<UIButton>(name, parent);
		b.scriptWithMethodToInvoke = script;
		b.methodToInvoke = method;
		return b.gameObject;
	}
	/// <summary>
	/// Panel indexes used here: main 0, goodies 2, error 3, coin prompt 4, and 0 and 1 for the two
	/// tab panels.
	/// </summary>
	static GameObject Panel(string name, GameObject parent, int index) { UIPanel p = Add<UIPanel>(name, parent); p.index = index; return p.gameObject; }
	/// <summary>
	/// GameObject.Find skips inactive objects, so Get throws on a path whose object is missing or
	/// inactive.
	/// </summary>
	static T Get<T>(string path) where T : Component { return GameObject.Find(path).GetComponent<T>(); }
	static string Text(string path) { return Get<SpriteText>(path).Text; }
	/// <summary>
	/// Steps three frames after the tap, so the caller checks the state those frames leave.
	/// </summary>
	static void Tap(string path) { Get<UIControl>(path).Tap(); Engine.Step(3); }
	/// <summary>
	/// Lists the active buttons in s_Buttons order, joined by commas. For example, "Use" means only
	/// the Use button is shown, and an empty string means none is.
	/// </summary>
	static string Shown(int id) { return string.Join(",", s_Buttons.Where(b => GameObject.Find("Item-" + id + "/" + b) != null)); }
	/// <summary>
	/// Polls at most 3000 rounds, stepping one frame and sleeping 1 ms each round, which gives the
	/// server's answer time to arrive. The final Assert fails if the condition still does not hold.
	/// </summary>
	static void Until(Func<bool> done) { for (int i = 0; i < 3000 && !done(); i++) { Engine.Step(); Thread.Sleep(1); } Assert.True(done()); }
	/// <summary>
	/// The listener writes its answer into last, which starts at -1. The tests read -1 as not
	/// owned, 0 as owned, and a positive value for the used timed extra.
	/// </summary>
	static int Owned(int id) { int last = -1; Messenger<int, int>.BroadcastToAllListeners("CanPlayerUse", ref id, ref last); return last; }
	static void Send(string message, int value) { Messenger<int>.BroadcastToAllListeners(message, ref value); Engine.Step(2); }
	/// <summary>
	/// The expected options text comes from the server's www folder beside the test binaries.
	/// </summary>
	static string OptionsFile() { return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Server/www/store/options.xml")); }
	static BasicEffect Effect(string name) { return Engine.Prefab(() => new GameObject(name, typeof(BasicEffect))).GetComponent<BasicEffect>(); }
	/// <summary>
	/// Built as a prefab so that spawned copies appear as "Name(Clone)", the names the tests look
	/// up.
	/// </summary>
	static GameObject Character(string name)
	{
		return Engine.Prefab(() => {
			GameObject c = new GameObject(name, typeof(Rigidbody), typeof(BoxCollider), typeof(RestartableObject), typeof(LaunchedObject));
			c.GetComponent<RestartableObject>().m_InformCamera = true;
			return c;
		});
	}
	static PlayerGoodies.BounceSkins Skin(int id, GameObject skin) { return new PlayerGoodies.BounceSkins { m_OptionID = id, m_Prefab = skin }; }

	// The level (GameManager loads its UI scene and the goodies UI scene beside it), then the store brought in.
	void Open()
	{
		LoadLevel();
		Until(() => PlayerPrefs.HasKey("StoreData"));
		Tap("Btn-Goodies");
	}

	void LoadLevel()
	{
		// Bouncer serves both as the default spawn and as option 4's skin.
		GameObject bouncer = Character("Bouncer"), rocket = Character("Rocket"), diver = Character("Diver");
		GameObject soap = Engine.Prefab(() => new GameObject("Soap")), bubble = Engine.Prefab(() => new GameObject("Bubble"));
		Engine.RegisterScene("W1-L1", () => {
			Add<GameManager>("GameManager", null).m_UIScene = "Level-UI";
			Add<GameModeStrategy>("GameMode", null);
			Add<PhysicsWorld>("Physics", null);
			Add<SuccessListener>("Success", null).m_SuccessDelay = 1000f;
			Add<IAPInterface>("Billing", null);
			Add<OpenFeintInterface>("OpenFeint", null);
			PlayerGoodies goodies = Add<PlayerGoodies>("PlayerGoodies", null);
			// Option ids 4, 5 and 12 map to the three characters and 20 to the soap bubble. These
			// ids match items built in BuildGoodiesUI.
			goodies.m_PlayerSkins = new[] { Skin(4, bouncer), Skin(5, rocket), Skin(12, diver) };
			goodies.m_BubbleSkins = new[] { Skin(20, soap) };
			Add<PlayerSelector>("Spawn", null).m_DefaultPrefab = bouncer;
			Add<Camera>("Main Camera", null).gameObject.tag = "MainCamera";
			// The springboard is extra 41 with a scale multiplier of 2. It has both a collider and
			// a ColliderBox2D because the extras test checks the transform scale and the Box2D
			// shape.
			ExtraSizeChanger spring = Add<ExtraSizeChanger>("Springboard", null);
			spring.m_ExtraID = 41;
			spring.m_ScaleMultiplier = 2f;
			spring.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
			spring.gameObject.AddComponent<BoxCollider>();
			spring.gameObject.AddComponent<ColliderBox2D>();
			PlayerInput input = Add<PlayerInput>("Input", null);
			input.m_SpringBoard = spring.gameObject;
			input.m_BubblePrefab = bubble;
			ExtraPortalFinish portal = Add<ExtraPortalFinish>("Portal", null);
			// Portal extra 40 sits at x 50, y 2, where the extras test expects the player to go.
			portal.m_ExtraID = 40;
			portal.transform.position = new Vector3(50f, 2f, 0f);
		});
		Engine.RegisterScene("Level-UI", BuildLevelUI);
		Engine.RegisterScene("Goodies-UI", BuildGoodiesUI);
		Application.LoadLevel("W1-L1");
	}

	static bool LoadingShown() { return GameObject.Find("Panel-Loading").GetComponent<UIPanel>().IsShown; }

	static void BuildLevelUI()
	{
		UIPanelManager manager = Add<UIPanelManager>("Panel-Manager", null);
		GoodiesErrorListener errors = manager.gameObject.AddComponent<GoodiesErrorListener>();
		CoinPromptListener prompt = manager.gameObject.AddComponent<CoinPromptListener>();
		// The button is created without a script and then pointed at a GoodiesLoader added to its
		// own object.
		GameObject open = Btn("Btn-Goodies", Panel("Panel-Main", manager.gameObject, 0), null, "OnPress");
		open.GetComponent<UIButton>().scriptWithMethodToInvoke = open.AddComponent<GoodiesLoader>();
		GameObject error = Panel("Panel-Error", manager.gameObject, 3);
		Add<SpriteText>("Error-Title", error);
		Add<SpriteText>("Error-Body", error);
		// The renderer lets the failed-fetch test check that the error button is hidden.
		Btn("Btn-Error", error, errors, "OnGotoPreviousPanel").AddComponent<MeshRenderer>();
		errors.m_ErrorPanel = error.GetComponent<UIPanel>();
		Btn("Btn-ToCoins", Panel("Panel-CoinPrompt", manager.gameObject, 4), prompt, "OnGotoCoinsPanel");
		// Looked up by name whenever the store loads: it stays active, off screen until brought in.
		GameObject loading = Panel("Panel-Loading", null, 0);
		loading.GetComponent<UIPanel>().deactivateAllOnDismiss = false;
		loading.GetComponent<UIPanel>().Dismiss();
	}

	// The goodies panel, inactive until linked and brought in: coins, back button, hint, a tab with the items.
	void BuildGoodiesUI()
	{
		// The panel is parented under a new "Goodies-UI" root, and that root's LinkGoodies points
		// at the store.
		GameObject panel = Panel("Goodies-Select-Panel", new GameObject("Goodies-UI"), 2);
		GoodiesManager store = m_Store = panel.AddComponent<GoodiesManager>();
		panel.transform.parent.gameObject.AddComponent<LinkGoodies>().m_GoodiesObject = store;
		store.m_URL = m_Server.Url + m_Options;
		store.m_RefundURL = m_Server.Url + "store/refunds.xml?";
		store.m_Coins = Add<SpriteText>("Coins", panel);
		GoodiesBackListener back = panel.AddComponent<GoodiesBackListener>();
		store.m_BackButton = Add<UIBtnChangePanel>("Btn-Back", panel);
		store.m_BackButton.panel = "Panel-Main";
		store.m_BackButton.scriptWithMethodToInvoke = back;
		store.m_BackButton.methodToInvoke = "OnBack";
		Add<GoodieHintListener>("Hint", panel).m_UseGoodiesHintEffect = Effect("FX-Hint");
		BasicEffect fail = Effect("FX-Fail");
		// The store and the back listener share one tab manager.
		store.m_TabPanel = back.m_TabPanel = Add<UIPanelManager>("Tab-Panel-Manager", panel);
		GameObject items = Panel("Panel-Items", store.m_TabPanel.gameObject, 0);
		// The coins tab is found through the level UI's panel manager, so this scene must be built
		// after Level-UI has been built, or Find returns null.
		UIPanelTab coins = GameObject.Find("Panel-Manager").GetComponent<CoinPromptListener>().m_CoinsTab = Add<UIPanelTab>("Tab-Coins", panel);
		coins.panelManager = store.m_TabPanel;
		coins.panel = Panel("Panel-Coins", store.m_TabPanel.gameObject, 1).GetComponent<UIPanel>();
		// Ten items, one for each option id the tests use.
		foreach (int id in new[] { 4, 5, 12, 20, 28, 31, 40, 41, 50, 60 }) {
			GoodiesItem item = Add<GoodiesItem>("Item-" + id, items);
			item.m_OptionID = id;
			// Only item 31 has a cooldown of 3600 seconds, which gives the 59:59 timer text.
			item.m_SecondsBetweenUse = id == 31 ? 3600f : 0f;
			item.m_FXBuyFail = fail;
			item.m_CostText = Add<SpriteText>("Cost", item.gameObject);
			item.m_ProgressBar = Add<UIProgressBar>("Bar", item.gameObject);
			// Buttons are made in s_Buttons order, so b[0] to b[5] match the fields assigned on
			// the next line.
			GameObject[] b = s_Buttons.Select((name, i) => Btn(name, item.gameObject, item, s_Methods[i])).ToArray();
			item.m_BtnCanBuy = b[0]; item.m_BtnDepRequired = b[1]; item.m_BtnCanUse = b[2]; item.m_BtnCooldown = b[3]; item.m_BtnActive = b[4]; item.m_BtnCantUse = b[5];
			Add<SpriteText>("Timer", item.m_BtnCooldown);
		}
		// The whole panel starts inactive, so Find cannot see its items until it is brought in.
		// After Back, the tests rely on this when they expect Panel-Items to be null.
		panel.SetActiveRecursively(false);
	}

	[Fact]
	public void LinkedStoreFetchesRefundsAndOptionsThenSellsAndSwapsACharacterForCoins()
	{
		// With this user the store shows 300 coins. Buying item 5 for 200 leaves 100, and item 12
		// moves from Dep to Buy once 5 is owned.
		OpenFeintFacade.TestSetUser("Tester");
		Open();
		Assert.Equal(OptionsFile(), PlayerPrefs.GetString("StoreData"));
		Assert.True(Ask<bool>("IsStoreActive"));
		Assert.Equal("300", Text("Coins"));
		Assert.Equal("Active", Shown(4));
		Assert.Equal("Buy", Shown(5));
		Assert.Equal("Dep", Shown(12));
		Assert.Equal("200", Text("Item-5/Cost"));

		Tap("Item-5/Buy");
		Assert.Equal("100", Text("Coins"));
		Assert.Equal(0, Owned(5));
		Assert.Equal("Use", Shown(5));
		Assert.Equal("Buy", Shown(12));

		Tap("Item-5/Use");
		Assert.Equal(5, Ask<int>("GetCharacter"));
		Assert.Equal("Active", Shown(5));
		Assert.Equal("Use", Shown(4));
		Assert.NotNull(GameObject.Find("Rocket(Clone)"));
		Assert.Null(GameObject.Find("Bouncer(Clone)"));

		GameObject.Find("Panel-Loading").active = false;   // back works with no loading panel about
		Tap("Btn-Back");
		Assert.Null(GameObject.Find("Panel-Items"));
	}

	[Fact]
	public void FailedFetchShowsTheFinalErrorAndBadAnswerOrOfflineUsesTheSavedCopy()
	{
		m_Options = "store/missing.xml";
		// The counter is made before loading so that the first DoneLoading broadcast is counted.
		Func<int> doneLoading = Count("DoneLoading");
		LoadLevel();
		Until(() => doneLoading() == 1);
		Tap("Btn-Goodies");
		Assert.True(LoadingShown());
		Assert.False(Get<UIControl>("Item-5/Buy").controlIsEnabled);
		// The extra step after the error panel appears lets its title and body be filled before
		// they are read.
		Until(() => GameObject.Find("Panel-Error") != null);
		Engine.Step();
		Assert.Equal("Connection Problems", Text("Error-Title"));
		Assert.Equal("We can't contact the store - please try again later!", Text("Error-Body"));
		Assert.False(Get<UIButton>("Btn-Error").renderer.enabled || Get<UIButton>("Btn-Error").controlIsEnabled);
		Assert.False(LoadingShown());

		// A saved copy is set and the URL is pointed at a file that is not an options list. The
		// store then falls back to the saved copy, with no error panel and with IsStoreActive
		// false.
		PlayerPrefs.SetString("StoreData", OptionsFile());
		m_Store.m_URL = m_Server.Url + "store/refunds.xml";
		Get<UIPanelManager>("Panel-Manager").BringIn("Goodies-Select-Panel");
		Until(() => Shown(5) == "Buy");
		Assert.Null(GameObject.Find("Panel-Error"));
		Assert.False(Ask<bool>("IsStoreActive"));
		Assert.True(Get<UIControl>("Item-5/Buy").controlIsEnabled);

		Tap("Btn-Back");
		Assert.Null(GameObject.Find("Panel-Items"));
		Tap("Btn-Goodies");
		Tap("Btn-Back");   // closed while its fetch runs: the next opening fetches again
		// While offline, opening the store shows neither the loading panel nor an error and still
		// uses the saved copy.
		Application.internetReachability = NetworkReachability.NotReachable;
		Tap("Btn-Goodies");
		Assert.False(LoadingShown());
		Assert.Null(GameObject.Find("Panel-Error"));
		Assert.Equal("Buy", Shown(5));
	}

	[Fact]
	public void ExtrasRaiseTheFuelOpenThePortalOnUnpauseAndScaleOnce()
	{
		Open();
		Send("AddCoins", 1000);
		Tap("Item-28/Buy");
		// Buying item 28 gives a starting fuel of 1330. Using item 31 raises it to 1830, and a
		// repeated ActivateExtra for 31 leaves it there.
		Assert.Equal(1330f, Ask<float>("GetStartingFuel"), 1);
		Tap("Item-31/Buy");
		Tap("Item-31/Use");
		Send("ActivateExtra", 31);   // heard again, it adds no more
		Assert.Equal(1830f, Ask<float>("GetStartingFuel"), 1);
		Assert.True(Owned(31) > 0);
		Assert.Equal("Cooldown", Shown(31));
		Assert.Contains(Text("Item-31/Cooldown/Timer"), new[] { "59:59", "00:00" });
		Assert.True(Get<UIProgressBar>("Item-31/Bar").Value < 0.01f);

		Tap("Item-41/Buy");
		// The second Use must not scale again: the board is expected at 2, not 4.
		Tap("Item-41/Use");
		Tap("Item-41/Use");
		Assert.Equal(2f, GameObject.Find("Springboard").transform.localScale.x);
		// Reflection reads the private m_Body to get the Box2D body behind the collider.
		Body board = (Body)typeof(ColliderBox2D).GetField("m_Body", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<ColliderBox2D>("Springboard"));
		Assert.Equal(1f, ((PolygonShape)board.GetShapeList()).GetCoreVertices().Max(v => v.X));   // its Box2D body grew too: half of 1 x 2

		Tap("Item-40/Buy");
		Tap("Item-40/Use");
		Transform player = GameObject.Find("Bouncer(Clone)").transform;
		// Sends a pause and then an unpause, since the portal opens only on unpause.
		foreach (bool pause in new[] { true, false }) { bool p = pause; Messenger<bool>.BroadcastToAllListeners("PauseWorld", ref p); }
		// After one second the player has not moved. After two seconds it is past y 2.5 at x 50,
		// and after five it has settled between y 2 and 2.5.
		Engine.StepSeconds(1f);
		Assert.Equal(0f, player.position.y);
		Engine.StepSeconds(1f);
		Assert.True(player.position.y > 2.5f && player.position.x == 50f);
		Engine.StepSeconds(3f);
		Assert.InRange(player.position.y, 2f, 2.5f);
		Assert.Equal(0f, Ask<float>("GetFuel"));   // the portal took all the fuel
	}

	[Fact]
	public void SkinsSwapThePrefabsAndACharacterWaitsForTheRestartWhileScoring()
	{
		Open();
		Send("AddCoins", 1000);
		Tap("Item-5/Buy");
		Tap("Item-12/Buy");
		Tap("Item-12/Use");
		// Skin 12 is the diver while character 5 stays chosen, and only the diver is spawned.
		Assert.Equal(12, Ask<int>("GetSkin"));
		Assert.Equal(5, Ask<int>("GetCharacter"));
		Assert.Equal("Active", Shown(12));
		Assert.NotNull(GameObject.Find("Diver(Clone)"));
		Assert.Null(GameObject.Find("Bouncer(Clone)"));

		Tap("Item-20/Buy");
		Tap("Item-20/Use");
		Assert.Equal(20, Ask<int>("GetBubbleSkin"));
		Assert.Equal("Soap", Get<PlayerInput>("Input").m_BubblePrefab.name);

		// After Success, choosing skin 4 sets it at once but leaves the diver in place until the
		// Restart broadcast and three steps.
		Messenger.BroadcastToAllListeners("Success");
		Tap("Item-4/Use");
		Assert.Equal(0, Ask<int>("GetSkin"));
		Assert.NotNull(GameObject.Find("Diver(Clone)"));
		Messenger.BroadcastToAllListeners("Restart");
		Engine.Step(3);
		Assert.Null(GameObject.Find("Diver(Clone)"));
		Assert.NotNull(GameObject.Find("Bouncer(Clone)"));
	}

	[Fact]
	public void TooFewCoinsPromptsAndTheHintShowsOnce()
	{
		Open();
		// Tap is called directly, without stepping frames, so the fail effect is checked before
		// any frame runs.
		Get<UIControl>("Item-5/Buy").Tap();
		Assert.NotNull(GameObject.Find("FX-Fail(Clone)"));
		Engine.Step(3);
		Assert.Equal(-1, Owned(5));
		Tap("Btn-ToCoins");
		Assert.NotNull(GameObject.Find("Goodies-Select-Panel"));
		Assert.Equal("Panel-Coins", m_Store.m_TabPanel.CurrentPanel.name);

		// Adding 900 coins shows the hint, and adding another 100 shows no new one, so the hint
		// appears once.
		foreach (int coins in new[] { 900, 100 }) {
			Send("AddCoins", coins);
			Assert.Equal(coins == 900, GameObject.Find("FX-Hint(Clone)") != null);
			Engine.Step(5);
		}

	}

	[Fact]
	public void PlayerDataIsKeptButAnotherDevicesSaveKeepsOnlyMedals()
	{
		// No level is loaded; a bare PlayerGoodies is enough to save and reload player data.
		PlayerGoodies goodies = Add<PlayerGoodies>("PlayerGoodies", null);
		Engine.Step();
		Send("AddCoins", 500);
		Send("AddOption", 31);
		Send("UseOption", 31);
		Send("AddOption", 5);
		Send("SetCharacter", 5);
		int medal = 2;
		string level = "1-1", device = iPhoneSettings.uniqueIdentifier;
		Messenger<string, int>.BroadcastToAllListeners("AwardBonus", ref level, ref medal);
		try {
			// The first pass reloads with the same device id and keeps everything. The second pass
			// uses another id and keeps only the medal: coins drop to 0, the character goes back
			// to 4 and item 31 is no longer owned.
			foreach (string from in new[] { device, "another device" }) {
				UnityEngine.Object.DestroyImmediate(goodies.gameObject);
				iPhoneSettings.uniqueIdentifier = from;
				PlayerPrefs.Load();
				goodies = Add<PlayerGoodies>("PlayerGoodies", null);
				Engine.Step();
				bool sameDevice = from == device, hasMedal = false;
				Messenger<string, int, bool>.BroadcastToAllListeners("HasBonus", ref level, ref medal, ref hasMedal);
				Assert.True(hasMedal);
				Assert.Equal(sameDevice ? 500 : 0, Ask<int>("GetCoins"));
				Assert.Equal(sameDevice ? 5 : 4, Ask<int>("GetCharacter"));
				Assert.Equal(sameDevice, Owned(31) > 0);
			}
		} finally { iPhoneSettings.uniqueIdentifier = device; }
	}

	[Fact]
	public void MoneyPurchaseFailsWithBillingNotAvailableAndRestoreReportsIt()
	{
		Open();
		// The first opening shows item 50 as CantUse. It shows Buy only after the store is closed
		// and opened again.
		Assert.Equal("CantUse", Shown(50));
		Tap("Btn-Back");
		Tap("Btn-Goodies");
		Assert.Equal("Buy", Shown(50));
		Tap("Item-50/Buy");
		Assert.Equal("Purchase Failed", Text("Error-Title"));
		Assert.Equal("Billing is not available.", Text("Error-Body"));
		Assert.True(Get<UIButton>("Btn-Error").controlIsEnabled);
		Assert.False(LoadingShown());
		Tap("Btn-Error");
		Assert.NotNull(GameObject.Find("Goodies-Select-Panel"));

		string failure = null;
		// Only the error callback matters here: it receives the same message that the purchase
		// showed.
		IAPInterface.requestPreviousPurchases(id => { }, () => { }, error => failure = error);
		Assert.Equal("Billing is not available.", failure);
	}

	// The player record read again (a refresh) replaces the first; its progress has a dot on any system.
	[Fact]
	public void PlayerRecordReadsAgainWhateverTheDecimalSeparator()
	{
		string record = "<PlayerDetail><player><handle>Tester</handle><bang>5</bang></player><options>"
			+ "<Opt><optionID>5</optionID><parentOption>4</parentOption><progress>0.5</progress></Opt></options></PlayerDetail>";
		PlayerOptionParser parser = new PlayerOptionParser();
		CultureInfo culture = CultureInfo.CurrentCulture;
		// German formatting uses a comma as the decimal separator, but progress "0.5" must still
		// read as 0.5.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			Assert.True(parser.ParseRecord(record));
			Assert.True(parser.ParseRecord(record));
		} finally { CultureInfo.CurrentCulture = culture; }
		// Option 5 is stored as a child of its parent option 4.
		Assert.Equal(0.5f, parser.m_PlayerOptions[4].m_Children[5].Progress);
	}

	// A new run of the app does not keep the billing answer of the run before it.
	[Fact]
	public void BillingOfAnEarlierRunIsNotKept()
	{
		new GameObject("Billing").AddComponent<IAPInterface>();
		IABAndroid.TestSetBillingSupported(true);
		Assert.True(IAPInterface.canMakePayments());
		// Resetting the engine with the same data folder stands for a new run of the app, and
		// billing support reads false again afterwards.
		Engine.Reset(Engine.DataFolder);
		Assert.False(IAPInterface.canMakePayments());
	}

	[Fact]
	public void SupportedBillingSellsAnOptionAndCoinsAndRestoresAfterAReinstall()
	{
		// With billing supported, buying item 60 makes it owned and active, and buying item 50
		// gives 1000 coins.
		IABAndroid.TestSetBillingSupported(true);
		Open();
		Tap("Item-60/Buy");
		Assert.Equal(0, Owned(60));
		Assert.Equal("Active", Shown(60));
		Tap("Item-50/Buy");
		Assert.Equal(1000, Ask<int>("GetCoins"));

		// Deleting all prefs stands for a reinstall. After opening again, item 60 is owned once
		// more, while the coins stay at 0.
		PlayerPrefs.DeleteAll();
		Open();
		Assert.Equal(0, Owned(60));
		Assert.Equal(0, Ask<int>("GetCoins"));
	}
}
