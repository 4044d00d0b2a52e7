// The goodies store (J17) and in-app purchase (J18), run against the local server.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class StoreTests : GameTest, IDisposable
{
	static readonly string[] s_Buttons = { "Buy", "Dep", "Use", "Cooldown", "Active", "CantUse" };
	readonly LocalServer m_Server = new LocalServer();
	string m_Options = "store/options.xml";

	void IDisposable.Dispose()
	{
		IABAndroid.TestSetBillingSupported(false);
		IABAndroid.ownedProducts.Clear();
		OpenFeintFacade.TestSetUser(null);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		m_Server.Dispose();
		Dispose();
	}

	static GameObject Obj(string name, GameObject parent, params Type[] types)
	{
		GameObject go = new GameObject(name, types);
		if (parent != null) go.transform.parent = parent.transform;
		return go;
	}
	static T Get<T>(string path) where T : Component { return GameObject.Find(path).GetComponent<T>(); }
	static string Text(string path) { return Get<SpriteText>(path).Text; }
	static void Tap(string path) { Get<UIControl>(path).Tap(); Engine.Step(3); }
	static UIControl Button(string name, GameObject parent, MonoBehaviour script, string method, Type type = null)
	{
		UIControl b = (UIControl)Obj(name, parent, type ?? typeof(UIButton)).GetComponent(type ?? typeof(UIButton));
		b.scriptWithMethodToInvoke = script;
		b.methodToInvoke = method;
		return b;
	}
	static UIPanel Panel(string name, GameObject parent, int index)
	{
		UIPanel p = Obj(name, parent, typeof(UIPanel)).GetComponent<UIPanel>();
		p.index = index;
		return p;
	}
	static string Shown(int id) { return string.Join(",", s_Buttons.Where(b => GameObject.Find("Item-" + id + "/" + b) != null)); }
	static void Until(Func<bool> done) { for (int i = 0; i < 3000 && !done(); i++) { Engine.Step(); Thread.Sleep(1); } Assert.True(done()); }
	static int Owned(int id) { int last = -1; Messenger<int, int>.BroadcastToAllListeners("CanPlayerUse", ref id, ref last); return last; }

	static GameObject Character(string name)
	{
		return Engine.Prefab(() => {
			GameObject c = new GameObject(name, typeof(Rigidbody), typeof(BoxCollider), typeof(RestartableObject), typeof(LaunchedObject));
			c.GetComponent<RestartableObject>().m_InformCamera = true;
			return c;
		});
	}
	static PlayerGoodies.BounceSkins[] Skins(params (int id, GameObject prefab)[] skins)
	{
		return skins.Select(s => new PlayerGoodies.BounceSkins { m_OptionID = s.id, m_Prefab = s.prefab }).ToArray();
	}

	// The level with the game manager, the player's goodies, the spawn point, the tools and the two extras' objects,
	// its UI scene (panel manager, error, coin prompt and confirm panels, loading panel) and the goodies UI scene.
	void LoadLevel()
	{
		GameObject bouncer = Character("Bouncer"), rocket = Character("Rocket"), diver = Character("Diver");
		GameObject soap = Engine.Prefab(() => new GameObject("Soap"));
		Engine.RegisterScene("W1-L1", () => {
			Obj("GameManager", null, typeof(GameManager), typeof(GameModeStrategy), typeof(PhysicsWorld), typeof(SuccessListener));
			Get<GameManager>("GameManager").m_UIScene = "Level-UI";
			Get<SuccessListener>("GameManager").m_SuccessDelay = 1000f;
			Obj("Billing", null, typeof(IAPInterface));
			Obj("OpenFeint", null, typeof(OpenFeintInterface));
			PlayerGoodies goodies = Obj("PlayerGoodies", null, typeof(PlayerGoodies)).GetComponent<PlayerGoodies>();
			goodies.m_PlayerSkins = Skins((4, bouncer), (5, rocket), (12, diver));
			goodies.m_BubbleSkins = Skins((20, soap));
			Obj("Spawn", null, typeof(PlayerSelector)).GetComponent<PlayerSelector>().m_DefaultPrefab = bouncer;
			Obj("Main Camera", null, typeof(Camera)).tag = "MainCamera";
			GameObject spring = Obj("Springboard", null, typeof(MeshRenderer), typeof(ExtraSizeChanger));
			spring.renderer.sharedMaterial = new Material();
			spring.GetComponent<ExtraSizeChanger>().m_ExtraID = 41;
			spring.GetComponent<ExtraSizeChanger>().m_ScaleMultiplier = 2f;
			PlayerInput input = Obj("Input", null, typeof(PlayerInput)).GetComponent<PlayerInput>();
			input.m_SpringBoard = spring;
			input.m_BubblePrefab = Engine.Prefab(() => new GameObject("Bubble"));
			ExtraPortalFinish portal = Obj("Portal", null, typeof(ExtraPortalFinish)).GetComponent<ExtraPortalFinish>();
			portal.m_ExtraID = 40;
			portal.transform.position = new Vector3(50f, 2f, 0f);
		});
		Engine.RegisterScene("Level-UI", BuildLevelUI);
		Engine.RegisterScene("Goodies-UI", BuildGoodiesUI);
		Application.LoadLevel("W1-L1");
	}

	static void BuildLevelUI()
	{
		GameObject manager = Obj("Panel-Manager", null, typeof(UIPanelManager), typeof(GoodiesErrorListener), typeof(CoinPromptListener));
		Button("Btn-Goodies", Panel("Panel-Main", manager, 0).gameObject, null, "OnPress").gameObject.AddComponent<GoodiesLoader>();
		Get<UIButton>("Btn-Goodies").scriptWithMethodToInvoke = Get<GoodiesLoader>("Btn-Goodies");
		UIPanel error = Panel("Panel-Error", manager, 3);
		Obj("Error-Title", error.gameObject, typeof(SpriteText));
		Obj("Error-Body", error.gameObject, typeof(SpriteText));
		Button("Btn-Error", error.gameObject, manager.GetComponent<GoodiesErrorListener>(), "OnGotoPreviousPanel").gameObject.AddComponent<MeshRenderer>();
		manager.GetComponent<GoodiesErrorListener>().m_ErrorPanel = error;
		Button("Btn-ToCoins", Panel("Panel-CoinPrompt", manager, 4).gameObject, manager.GetComponent<CoinPromptListener>(), "OnGotoCoinsPanel");
		GameObject confirm = Panel("Panel-Confirm", manager, 5).gameObject;
		PurchaseConfirm purchase = confirm.AddComponent<PurchaseConfirm>();
		purchase._header = Obj("Confirm-Header", confirm, typeof(SpriteText)).GetComponent<SpriteText>();
		purchase._description = Obj("Confirm-Text", confirm, typeof(SpriteText)).GetComponent<SpriteText>();
		Button("Btn-Yes", confirm, purchase, "OnYes");
		Button("Btn-No", confirm, purchase, "OnNo");
		// Found by name whenever the store loads, so it stays active and only its contents come and go.
		UIPanel loading = Panel("Panel-Loading", null, 0);
		loading.deactivateAllOnDismiss = false;
		Obj("Loading-Text", loading.gameObject, typeof(SpriteText)).active = false;
	}

	// The store: the goodies panel (inactive until linked and brought in) with its coins, back button, tabs and items.
	void BuildGoodiesUI()
	{
		GameObject root = Obj("Goodies-UI", null);
		UIPanel panel = Panel("Goodies-Select-Panel", root, 2);
		GoodiesManager store = panel.gameObject.AddComponent<GoodiesManager>();
		root.AddComponent<LinkGoodies>().m_GoodiesObject = store;
		store.m_URL = m_Server.Url + m_Options;
		store.m_RefundURL = m_Server.Url + "store/refunds.xml?";
		store.m_Coins = Obj("Coins", panel.gameObject, typeof(SpriteText)).GetComponent<SpriteText>();
		GoodiesBackListener back = panel.gameObject.AddComponent<GoodiesBackListener>();
		store.m_BackButton = (UIBtnChangePanel)Button("Btn-Back", panel.gameObject, back, "OnBack", typeof(UIBtnChangePanel));
		store.m_BackButton.panel = "Panel-Main";
		Button("Tab-Coins", panel.gameObject, null, "", typeof(UIPanelTab));
		Obj("Hint", panel.gameObject, typeof(GoodieHintListener));
		GameObject tabs = Obj("Tab-Panel-Manager", panel.gameObject, typeof(UIPanelManager));
		store.m_TabPanel = back.m_TabPanel = tabs.GetComponent<UIPanelManager>();
		GameObject items = Panel("Panel-Items", tabs, 0).gameObject;
		foreach (int id in new[] { 4, 5, 12, 20, 28, 31, 40, 41, 50, 60 }) {
			GoodiesItem item = Obj("Item-" + id, items, typeof(GoodiesItem)).GetComponent<GoodiesItem>();
			item.m_OptionID = id;
			item.m_SecondsBetweenUse = id == 31 ? 3600f : 0f;
			item.m_CostText = Obj("Cost", item.gameObject, typeof(SpriteText)).GetComponent<SpriteText>();
			item.m_ProgressBar = (UIProgressBar)Button("Bar", item.gameObject, null, "", typeof(UIProgressBar));
			item.m_BtnCanBuy = Button("Buy", item.gameObject, item, "OnBuy").gameObject;
			item.m_BtnDepRequired = Button("Dep", item.gameObject, item, "OnConditionalUse").gameObject;
			item.m_BtnCanUse = Button("Use", item.gameObject, item, "OnUse").gameObject;
			item.m_BtnCooldown = Button("Cooldown", item.gameObject, item, "").gameObject;
			Obj("Timer", item.m_BtnCooldown, typeof(SpriteText));
			item.m_BtnActive = Button("Active", item.gameObject, item, "").gameObject;
			item.m_BtnCantUse = Button("CantUse", item.gameObject, item, "").gameObject;
		}
		panel.gameObject.SetActiveRecursively(false);
	}

	[Fact]
	public void StoreLinksOnDoneLoadingFetchesRefundsAndOptionsThenBuysAndUsesACharacterWithCoins()
	{
		OpenFeintFacade.TestSetUser("Tester");
		LoadLevel();
		Until(() => PlayerPrefs.HasKey("StoreData"));
		Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Server/www/store/options.xml")), PlayerPrefs.GetString("StoreData"));
		Assert.Equal(300, Ask<int>("GetCoins"));
		Assert.NotNull(GameObject.Find("Bouncer(Clone)"));

		Tap("Btn-Goodies");
		Assert.True(Ask<bool>("IsStoreActive"));
		Assert.Equal("300", Text("Coins"));
		Assert.Equal("Active", Shown(4));
		Assert.Equal("Buy", Shown(5));
		Assert.Equal("Dep", Shown(12));
		Assert.Equal("200", Get<SpriteText>("Item-5/Cost").Text);

		Tap("Item-5/Buy");
		Assert.Equal(100, Ask<int>("GetCoins"));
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
		Assert.Empty(Engine.Exceptions);
	}
}
