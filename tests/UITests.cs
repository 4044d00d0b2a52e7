// The in-level UI: HUD and panels (J9), fail and retry (J7), the success tally (J6).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Stats = GameModeStrategy.TrackedStats;

public class UITests : GameTest
{
	// On an effect prefab: how often the effect plays. On a restartable object: its live copies.
	class Plays : MonoBehaviour { public static int s_Count; void OnEnable() { s_Count++; } }
	class Copies : MonoBehaviour { public static List<Copies> s_All = new List<Copies>(); void Awake() { s_All.Add(this); } }

	readonly List<string> m_Heard = new List<string>();
	readonly List<int> m_Bonuses = new List<int>();
	UIPanelManager m_Manager;
	SuccessListener m_Success;
	GameObject m_Character;

	public UITests() { Plays.s_Count = 0; Copies.s_All.Clear(); Achievements.s_Enabled = true; }

	static GameObject Obj(string name, GameObject parent = null, float x = 0f, float y = 0f)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}
	static T Add<T>(string name, GameObject parent = null) where T : Component { return Obj(name, parent).AddComponent<T>(); }
	void Manager() { m_Manager = Add<UIPanelManager>("Panel-Manager"); }
	GameObject Panel(string name, int index, bool staysActive = false)
	{
		UIPanel p = Add<UIPanel>(name, m_Manager.gameObject);
		p.index = index;
		p.deactivateAllOnDismiss = !staysActive;
		return p.gameObject;
	}
	// Buttons are shown (they have a renderer): one invokes a method of script T beside it, the other changes panel on Escape.
	static UIButton Button<T>(string name, GameObject panel, string method) where T : MonoBehaviour
	{
		UIButton b = Add<MeshRenderer>(name, panel).gameObject.AddComponent<UIButton>();
		b.scriptWithMethodToInvoke = b.gameObject.AddComponent<T>();
		b.methodToInvoke = method;
		return b;
	}
	void EscapeButton(string name, GameObject panel, string target, int priority)
	{
		UIBtnChangePanel b = Add<MeshRenderer>(name, panel).gameObject.AddComponent<UIBtnChangePanel>();
		b.panelManager = m_Manager; b.panel = target;
		b.gameObject.AddComponent<ButtonHotkeyListener>().m_PriorityIndex = priority;
	}
	static BasicEffect Effect()
	{
		return Engine.Prefab(() => { GameObject e = new GameObject("FX"); e.AddComponent<AudioEmitter>(); e.AddComponent<BasicEffect>(); e.AddComponent<Plays>(); return e; }).GetComponent<BasicEffect>();
	}
	static GameObject Body(string name, float y)
	{
		GameObject go = Obj(name, null, 0f, y);
		go.AddComponent<Rigidbody>();
		go.AddComponent<SphereCollider>().radius = 0.5f;
		go.AddComponent<RigidBodyBox2D>();
		return go;
	}
	static GameObject Box(string name, float x, float y, float width, bool trigger)
	{
		GameObject go = Obj(name, null, x, y);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(width, 1f, 4f);
		box.isTrigger = trigger;
		if (!trigger) go.AddComponent<ColliderBox2D>();
		return go;
	}
	void Hear(params string[] names)
	{
		foreach (string n in names) { string name = n; Messenger.AddListener(Obj("probe-" + n), n, () => m_Heard.Add(name)); }
	}
	int Heard(string name) { return m_Heard.Count(h => h == name); }
	static void Send(string name) { Messenger.BroadcastToAllListeners(name); }
	static void Send<T>(string name, T value) { Messenger<T>.BroadcastToAllListeners(name, ref value); }
	static bool Shown(UIButton b) { return b.gameObject.active && b.controlIsEnabled && (b.renderer == null || b.renderer.enabled); }
	string Current { get { return m_Manager.CurrentPanel.name; } }

	// The level W2-L5 as the game loads it (LvlButton names it), with its UI scene.
	void LoadLevel(Action level, Action ui)
	{
		Engine.RegisterScene("W2-L5", () => {
			Obj("Camera", null, 0f, 0f).AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
			GameObject.Find("Camera").tag = "MainCamera";
			Add<GameManager>("GameManager").m_UIScene = "Level-UI";
			GameModeStrategy mode = GameObject.Find("GameManager").AddComponent<GameModeStrategy>();
			mode.m_Title = "Bounce"; mode.m_BounceMultiplier = 10;
			Add<PlayerGoodies>("Goodies");
			Add<PhysicsWorld>("Physics");
			level();
		});
		Engine.RegisterScene("Level-UI", () => { Manager(); ui(); });
		Engine.RegisterScene("Goodies-UI", () => { });
		StreamingLevels.loadedLevelName = "W2-L5";
		Application.LoadLevel("W2-L5");
		Engine.StepSeconds(1.5f);
	}

	// J9: DisplayUI ends the intro: the HUD comes in (title, score, fuel, coins), then the help panel, which
	// pauses and saves until Escape presses its button with the highest priority.
	[Fact]
	public void HudFollowsTheGameAndTheHelpPanelPausesUntilClosed()
	{
		SpriteText title = null, score = null, coins = null;
		UIProgressBar fuel = null;
		LoadLevel(() => Add<AutoDisplayHelp>("Help"), () => {
			Panel("Intro-Panel", 3);
			GameObject hud = Panel("In-Game-UI-Panel", 0), help = Panel("Help-Panel", 4);
			m_Manager.gameObject.AddComponent<DoneShowingOff>().m_StartPanel = hud.GetComponent<UIPanel>();
			(title = Add<SpriteText>("Title", hud)).gameObject.AddComponent<DisplayLevelName>();
			(score = Add<SpriteText>("Score", hud)).gameObject.AddComponent<ScoreListener>();
			(coins = Add<SpriteText>("Coins", hud)).gameObject.AddComponent<CoinListener>();
			(fuel = Add<UIProgressBar>("Fuel", hud)).gameObject.AddComponent<FuelListener>();
			Add<OnBringinListener>("Pauser", help);
			EscapeButton("Close", help, "In-Game-UI-Panel", 1);
			EscapeButton("Intro", help, "Intro-Panel", 0);
		});
		Hear("SaveGameState");
		Send("DisplayUI", true);
		Assert.Equal("In-Game-UI-Panel", Current);
		Send("Bounced", 5);
		Send("UseFuel", 250f);
		Send("AddCoins", 30);
		Engine.Step();
		Assert.Equal(new[] { "2-5: Bounce", "Score: 15", "30" }, new[] { title.Text, score.Text, coins.Text });
		Assert.Equal(0.75f, fuel.Value, 3);

		Engine.StepSeconds(0.2f);
		Assert.Equal("Help-Panel", Current);
		Assert.True(Ask<bool>("IsPaused"));
		Assert.Equal(1, Heard("SaveGameState"));
		Input.SetKey(KeyCode.Escape, true);
		Engine.Step();
		Input.SetKey(KeyCode.Escape, false);
		Assert.Equal("In-Game-UI-Panel", Current);
		Assert.False(Ask<bool>("IsPaused"));
	}

	// J9: a panel that pauses and unpauses as the UI scene loads leaves the character PlayerSelector makes at its start.
	[Fact]
	public void CharacterStaysAtItsStartWhileTheUISceneLoads()
	{
		GameObject prefab = Engine.Prefab(() => { GameObject c = Body("Character", 0f); c.AddComponent<LaunchedObject>(); c.AddComponent<PausePhysics>(); return c; });
		LoadLevel(() => {
			GameObject.Find("Goodies").GetComponent<PlayerGoodies>().m_PlayerSkins = new PlayerGoodies.BounceSkins[0];
			Add<PlayerSelector>("PlayerStart").m_DefaultPrefab = prefab;
		}, () => { Panel("In-Game-UI-Panel", 0); Add<OnBringinListener>("Pauser", Panel("Help-Panel", 4)); });
		Assert.Equal(Vector3.zero, GameObject.Find("Character(Clone)").transform.position);
	}

	// Bonus and achievement pop-ups come one at a time (blank names are skipped); Restart drops queued bonuses.
	[Fact]
	public void PopupsShowOneAtATimeAndRestartDropsQueuedBonuses()
	{
		UIPanel bonus = Add<UIPanel>("Bonus-Popup"), feat = Add<UIPanel>("Achievement-Popup");
		SpriteText bonusText = Add<SpriteText>("Text", bonus.gameObject), featText = Add<SpriteText>("Text", feat.gameObject);
		using (Engine.DeferAwake()) {
			ScoreListener score = Add<SpriteText>("Score").gameObject.AddComponent<ScoreListener>();
			score.m_BonusPanel = bonus; score.m_AchievementPanel = feat;
		}
		bonus.gameObject.active = feat.gameObject.active = false;
		foreach (string name in new[] { "Triple", "", "Combo", "Long Jump" }) {
			int points = name.Length * 10; string n = name;
			Messenger<int, string>.BroadcastToAllListeners("AddBonus", ref points, ref n);
		}
		Send("ShowAchievement", "Flyer");
		Send("ShowAchievement", "Bricklayer");
		Assert.Equal(new[] { "Triple! +60", "Flyer" }, new[] { bonusText.Text, featText.Text });
		Engine.StepSeconds(0.54f);
		Assert.Equal(new[] { "Combo! +50", "Bricklayer" }, new[] { bonusText.Text, featText.Text });
		Send("Restart");
		Engine.StepSeconds(1f);
		Assert.Equal("Combo! +50", bonusText.Text);
		Assert.False(bonus.gameObject.active || feat.gameObject.active);
	}

	// The plain bar shows the base tank, the bonus bar the bonus share (moved up past a position), the
	// overdrive bar shows with an extra; the low-fuel effect plays at most once per m_FXFailDelay.
	[Fact]
	public void FuelGaugesFollowTheTankInTheirModes()
	{
		Add<GameModeStrategy>("GameMode").m_StartingFuel = 1000f;
		UIProgressBar plain = Add<UIProgressBar>("Plain"), bonus = Add<UIProgressBar>("Bonus"), overdrive = Add<UIProgressBar>("Overdrive");
		overdrive.gameObject.AddComponent<MeshRenderer>();
		using (Engine.DeferAwake()) {
			plain.gameObject.AddComponent<FuelListener>().m_EffectMagicLow = Effect();
			FuelListener b = bonus.gameObject.AddComponent<FuelListener>(), o = overdrive.gameObject.AddComponent<FuelListener>();
			b.m_BonusDisplayOnly = o.m_BonusDisplayOnly = o.m_IsOverdrive = true;
			b.m_Positions = new[] { new FuelListener.BonusPosition { Percent = 0.2f, Y = 10f } };
			o.m_Positions = new FuelListener.BonusPosition[0];
		}
		Engine.StepSeconds(1.2f);
		Assert.False(overdrive.renderer.enabled);
		Send("AddOption", 28);
		Assert.Equal(new[] { 1f, 1f, 10f }, new[] { plain.Value, bonus.Value, bonus.transform.localPosition.y });
		Send("UseFuel", 500f);
		Assert.Equal(new[] { 0.83f, 0f }, new[] { plain.Value, bonus.Value });
		Send("ActivateExtra", 31);
		Assert.True(overdrive.renderer.enabled);
		Assert.Equal(new[] { 1f, 1f, 0f }, new[] { plain.Value, bonus.Value, overdrive.Value });

		Send("UseFuel", 1250f);
		Assert.Equal(0.08f, plain.Value, 3);
		Assert.Equal(1, Plays.s_Count);
		Engine.StepSeconds(0.5f);
		Send("UseFuel", 10f);
		Assert.Equal(1, Plays.s_Count);
		Engine.StepSeconds(0.6f);
		Send("UseFuel", 10f);
		Assert.Equal(2, Plays.s_Count);
	}

	// A cooldown shows only its largest unit of time: an hour left reads "01h".
	[Fact]
	public void CooldownTimeShowsItsLargestUnit()
	{
		UIGaugeTime gauge = Add<UIGaugeTime>("Cooldown");
		gauge.SetTimer(new Timer(3600f, false));
		gauge.RefreshValueFromTimer();
		Assert.Equal("01h", gauge.GetComponent<SpriteText>().Text);
	}

	// Focus turns into Retry half way through the launch animation; results hide the buttons and restart
	// brings them back; the shove-off tip shows with DisplayUI and goes at launch; Undo hides once launched.
	[Fact]
	public void ButtonsHideAndShowWithTheGameState()
	{
		bool shovedOff = false;
		Messenger<bool>.AddListener(Obj("PlayerInput"), "IsShovedOff", (ref bool s) => s = shovedOff);
		Manager();
		GameObject hud = Panel("In-Game-UI-Panel", 0);
		UIButton focus = Add<UIButton>("Focus", hud), retry = Add<UIButton>("Retry", hud);
		UIButton zoom = Button<PauseVisibleListener>("Zoom", hud, ""), menu = Button<SuccessHideListener>("Menu", hud, "");
		UIButton undo = Button<UndoListener>("Undo", Panel("Pause-Panel", 1), "OnUndo");
		Renderer tip = Add<MeshRenderer>("Tip", hud);
		using (Engine.DeferAwake()) {
			ToggleFocusRetryListener toggle = Add<ToggleFocusRetryListener>("Toggle", hud);
			toggle.gameObject.AddComponent<Animation>().clip = new AnimationClip("swap", 0.4f);
			toggle.m_FocusBtn = focus; toggle.m_RetryBtn = retry;
			tip.gameObject.AddComponent<ShoveoffTipListener>();
		}
		UIButton[] buttons = { focus, retry, zoom, menu };
		Engine.Step();
		Assert.Equal(new[] { true, false, true, true }, buttons.Select(Shown));
		Assert.False(tip.enabled);
		Send("DisplayUI", true);
		Assert.True(tip.enabled);

		shovedOff = true;
		Send("ShovedOff", Vector3.zero);
		Assert.Equal(new[] { true, false, false, true, false }, buttons.Select(Shown).Concat(new[] { tip.gameObject.active }));
		Engine.StepSeconds(0.22f);
		Assert.Equal(new[] { false, true, false, true }, buttons.Select(Shown));
		m_Manager.BringIn(1);
		Assert.False(Shown(undo));
		m_Manager.BringIn(0);
		Send("Fail");
		Assert.Equal(new[] { false, false, false }, new[] { focus, retry, menu }.Select(Shown));

		shovedOff = false;
		Send("Restart");
		Engine.StepSeconds(0.22f);
		Assert.Equal(new[] { true, false, true, true }, buttons.Select(Shown));
		m_Manager.BringIn(1);
		Assert.True(Shown(undo));
	}

	// J7: after launch the character comes to rest; Fail saves, then the fail panel comes in and pauses;
	// Retry restarts: the used character goes, its spare takes the start pose and a new spare is made.
	// FailConditions hears ShovedOff and Pause beside LaunchedObject and PausePhysics on the character.
	[Fact]
	public void StationaryCharacterFailsAndRetryRestoresIt()
	{
		Hear("Fail", "SaveGameState", "Restart");
		using (Engine.DeferAwake()) {
			Add<PhysicsWorld>("Physics");
			Box("Ground", 0f, -1f, 40f, false);
			Box("Kerb", 2f, 0f, 1f, false);
			m_Character = Body("Character", 3f);
			m_Character.AddComponent<FailConditions>().m_FailOnStationary = true;
			m_Character.AddComponent<LaunchedObject>();
			m_Character.AddComponent<PausePhysics>();
			RestartableObject restart = m_Character.AddComponent<RestartableObject>();
			restart.m_RestartEffect = Effect(); restart.m_PlayRestartIfParent = true;
			m_Character.AddComponent<Copies>();
			Manager();
			Panel("In-Game-UI-Panel", 0);
			GameObject fail = Panel("Fail-Panel", 1, true);
			fail.AddComponent<FailListener>().m_ShowPanel = true;
			Button<PlayAgainListener>("Retry", fail, "OnRestart");
		}
		Engine.StepSeconds(3f);
		Assert.Equal(3f, m_Character.transform.position.y);
		// The launch impulse acts above the centre, so the character spins; the kerb stops its roll.
		Send("ShovedOff", Vector3.right);
		Engine.StepSeconds(2.5f);
		Assert.Equal(1f, m_Character.transform.position.x, 1);
		Assert.Equal(0f, m_Character.transform.position.y, 1);
		Assert.Empty(m_Heard);
		Engine.StepSeconds(2f);
		Assert.Equal(new[] { "Fail", "SaveGameState" }, m_Heard);
		Assert.False(Ask<bool>("IsPaused"));
		Engine.StepSeconds(1f);
		Assert.Equal("Fail-Panel", Current);
		Assert.True(Ask<bool>("IsPaused"));

		GameObject.Find("Retry").GetComponent<UIButton>().Tap();
		Engine.Step();
		Assert.Equal("In-Game-UI-Panel", Current);
		Assert.Equal(1, Heard("Restart"));
		Assert.True(m_Character == null);
		Assert.Equal(3f, GameObject.Find("Character(Clone)").transform.position.y);
		Assert.Equal(new[] { 2, 1 }, new[] { Copies.s_All.Count(c => c != null), Plays.s_Count });
		Assert.False(Ask<bool>("IsPaused"));
	}

	// No fail before launch or after success; a kill zone fails on contact and the others then stay quiet
	// until the next launch; a pause holds the stationary count.
	[Fact]
	public void FailConditionsRaiseFailOnceBetweenLaunchAndResult()
	{
		Hear("Fail");
		using (Engine.DeferAwake()) {
			Add<PhysicsWorld>("Physics");
			Box("Ground", 0f, -1f, 4f, false);
			Body("Character", 0f).AddComponent<FailConditions>().m_FailOnStationary = true;
			Box("Spikes", 10f, -3f, 4f, true).AddComponent<FailConditions>().m_FailOnCollide = true;
			Box("Water", 10f, -5f, 4f, true).AddComponent<FailConditions>().m_FailOnCollide = true;
		}
		Engine.StepSeconds(3f);
		Send("ShovedOff", Vector3.zero);
		Send("Success");
		Engine.StepSeconds(3f);
		Assert.Equal(0, Heard("Fail"));

		Send("ShovedOff", Vector3.zero);
		Body("Rock", 0f).transform.position = new Vector3(10f, 0f, 0f);
		Engine.StepSeconds(1.2f);
		Assert.Equal(1, Heard("Fail"));
		Engine.StepSeconds(3f);
		Assert.Equal(1, Heard("Fail"));

		Send("ShovedOff", Vector3.zero);
		Send("PauseWorld", true);
		Engine.StepSeconds(3f);
		Assert.Equal(1, Heard("Fail"));
		Send("PauseWorld", false);
		Engine.StepSeconds(2.5f);
		Assert.Equal(2, Heard("Fail"));
	}

	// From the pause panel: Undo undoes and returns to the game; Clear restarts, deflates every bubble and
	// refills the fuel; a Fail without a fail panel saves, then brings in panel 0 and restarts.
	[Fact]
	public void PanelButtonsAndFailWithoutPanelReturnToTheGame()
	{
		Hear("Undo", "Restart", "SaveGameState");
		GameObject[] bubbles;
		using (Engine.DeferAwake()) {
			Add<GameModeStrategy>("GameMode").m_StartingFuel = 1000f;
			Add<PhysicsWorld>("Physics");
			bubbles = new[] { 2f, 5f }.Select(y => Body("Bubble", y)).ToArray();
			foreach (GameObject b in bubbles) { b.AddComponent<ColliderBox2D>(); b.AddComponent<BubbleBounce>().m_ShrinkTime = 0f; }
			Manager();
			m_Manager.gameObject.AddComponent<FailListener>().m_FailDelay = 0.5f;
			Panel("In-Game-UI-Panel", 0);
			GameObject pause = Panel("Pause-Panel", 1);
			Button<UndoListener>("Undo", pause, "OnUndo");
			Button<ClearBubblesListener>("Clear", pause, "OnPress");
		}
		Engine.Step();
		Send("UseFuel", 300f);
		foreach (string button in new[] { "Undo", "Clear" }) {
			m_Manager.BringIn(1);
			GameObject.Find(button).GetComponent<UIButton>().Tap();
			Assert.Equal(0, m_Manager.CurrentPanel.index);
		}
		Assert.Equal(new[] { "Undo", "Restart" }, m_Heard);
		Assert.Equal(1000f, Ask<float>("GetFuel"));
		Engine.StepSeconds(2f);
		Assert.True(bubbles.All(b => b == null));

		m_Manager.BringIn(1);
		Send("Fail");
		Assert.Equal(1, Heard("SaveGameState"));
		Engine.StepSeconds(0.6f);
		Assert.Equal(0, m_Manager.CurrentPanel.index);
		Assert.Equal(2, Heard("Restart"));
	}

	// The success panel stays active to hear Success; tiers at 30, 60 and 100 % of the stars.
	SuccessListener SuccessPanel()
	{
		GameObject p = Panel("Success-Panel", 2, true);
		SuccessListener s = p.AddComponent<SuccessListener>();
		Func<string, float, SpriteText> text = (name, anim) => {
			SpriteText t = Add<SpriteText>(name, p);
			if (anim > 0f) t.gameObject.AddComponent<Animation>().clip = new AnimationClip(name, anim);
			return t;
		};
		s.m_StarsDisplay = text("Stars", 0f); s.m_FuelDisplay = text("Fuel", 0f); s.m_StarBonus = text("StarBonus", 0.5f);
		s.m_FuelBonus = text("FuelBonus", 0f); s.m_LevelName = text("Level", 0f); s.m_HighScore = text("HighScore", 0f);
		s.m_CoinsDisplay = text("Coins", 0.3f); s.m_TotalCoins = text("TotalCoins", 0f);
		s.m_FuelGauge = Add<UIProgressBar>("Gauge", p);
		s.m_SuperStars = new[] { 30, 60, 100 }.Select((pct, i) => new SuccessListener.SuperStars {
			m_Star = Obj("Tier" + i, p), m_ScorePercentage = pct, m_ScoreBonus = 1000 * (i + 1), m_CoinAward = 5 * (i + 1) }).ToArray();
		s.m_LevelToRateOn = "2-5";
		return s;
	}

	// The character falls into the success zone of W2-L5 with two of three stars and 400 of 1000 fuel used.
	void PlayToSuccess()
	{
		LoadLevel(() => {
			for (int i = 0; i < 3; i++) Obj("Star").tag = "Star";
			Box("SuccessZone", 0f, -4f, 4f, true).AddComponent<SuccessCollider>();
			m_Character = Body("Character", 20f);
			m_Character.transform.rotation = Quaternion.AngleAxis(40f, Vector3.forward);
			m_Character.AddComponent<PausePhysics>();
			m_Character.AddComponent<Winning>().m_CameraOffset = new Vector3(0f, 1f, 2f);
		}, () => { Panel("In-Game-UI-Panel", 0); m_Success = SuccessPanel(); });
		Hear("Success", "PopupRateThisApp");
		Messenger<int, string>.AddListener(Obj("probe-bonus"), "AddBonus", (ref int b, ref string n) => m_Bonuses.Add(b));
		Send("UseFuel", 400f);
		Send("CollectedStar"); Send("CollectedStar");
		while (Heard("Success") == 0 && Time.time < 5f) Engine.Step();
	}

	// J6: the world pauses, the character stands upright, the camera centres on it; fuel and stars are counted
	// into bonuses, the level and world records saved, the tiers' coins paid and the high score marked.
	[Fact]
	public void ReachingTheSuccessZoneTalliesAndSavesTheRecords()
	{
		Vector3 centre = Vector3.zero;
		Messenger<Vector3>.AddListener(Obj("FollowXY"), "CenterCamera", (ref Vector3 c) => centre = c);
		PlayToSuccess();
		// A second collider of the character enters the zone: the tally runs once.
		Send("Success");
		Engine.Step();
		Assert.True(Ask<bool>("IsPaused"));
		Assert.Equal(Quaternion.identity, m_Character.transform.rotation);
		Assert.Equal(new[] { m_Character.transform.position.y + 1f, -8f }, new[] { centre.y, centre.z });

		Engine.StepSeconds(5f);
		Assert.Equal(new[] { "Success-Panel", "+600", "2/3" }, new[] { Current, m_Success.m_FuelBonus.Text, m_Success.m_StarsDisplay.Text });
		Assert.Equal(new[] { 600, 3000 }, new[] { m_Bonuses.Take(m_Bonuses.Count - 1).Sum(), m_Bonuses.Last() });
		Assert.Equal(new[] { false, true, false, true }, m_Success.m_SuperStars.Select(t => t.m_Star.active).Concat(new[] { m_Success.m_HighScore.gameObject.active }));
		Stats level = Utilities.Load<Stats>("lvl2-5"), world = Utilities.Load<Stats>("world2");
		Assert.Equal(new[] { 3800, 2, 2, 3800, 2, 2 }, new[] { level.Score, level.SuperStars, level.m_StarsCollected, world.Score, world.SuperStars, world.m_StarsCollected });
		Assert.Equal(15, Ask<int>("GetCoins"));
		Assert.Equal(1, Heard("PopupRateThisApp"));
	}

	// A click during the tally finishes it at once; a worse second clear keeps the best record, adds only the
	// gains to the world, shows no high score and pays only the tiers not paid before.
	[Fact]
	public void ClickSnapsTheTallyAndRecordsKeepTheBest()
	{
		Utilities.Save("lvl2-5", new Stats { Score = 90000, m_StarsCollected = 1, m_TotalStars = 3, SuperStars = 1 });
		PlayToSuccess();
		string title = "2-5"; int tier = 0;
		Messenger<string, int>.BroadcastToAllListeners("AwardBonus", ref title, ref tier);
		Engine.StepSeconds(1.3f);
		Assert.InRange(m_Bonuses.Sum(), 100, 500);
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.SetMouseButton(0, false);
		Engine.StepSeconds(0.7f);
		Assert.Equal(new[] { 3600, 3000 }, new[] { m_Bonuses.Sum(), m_Bonuses.Last() });
		Stats level = Utilities.Load<Stats>("lvl2-5"), world = Utilities.Load<Stats>("world2");
		Assert.Equal(new[] { 90000, 2, 2, 0, 1, 1 }, new[] { level.Score, level.SuperStars, level.m_StarsCollected, world.Score, world.SuperStars, world.m_StarsCollected });
		Assert.Equal(10, Ask<int>("GetCoins"));
		Assert.False(m_Success.m_HighScore.gameObject.active);
	}

}
