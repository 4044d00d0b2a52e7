// The example's scenes, built in code from the game's own components as the Unity scenes would hold them.
// Art is left out: renderers carry blank materials. Units are the level's world units; the play plane is z = 0.
using System;
using UnityEngine;

/// <summary>
/// Register maps each scene name to the method that builds it and must run before
/// Application.LoadLevel asks for Level; BuildLevel hands LevelUI to the GameManager as its UI
/// scene.
/// </summary>
static class Scenes
{
	public const string Level = "W2-L5";
	public const string LevelUI = "Level-UI";

	public static void Register()
	{
		// Layers 8, 9 and 10 are named here and set by number on the character, the bubble and the
		// springboard below, so the two must agree.
		LayerMask.SetLayerName(8, "Player");
		LayerMask.SetLayerName(9, "Bubble");
		LayerMask.SetLayerName(10, "SpringBoard");
		Engine.RegisterScene(Level, BuildLevel);
		Engine.RegisterScene(LevelUI, BuildLevelUI);
		// The store's UI scene, which GameManager loads beside every level.
		Engine.RegisterScene("Goodies-UI", () => { });
	}

	/// <summary>
	/// Every object is placed on the z = 0 play plane, and its components are added as the object
	/// is made.
	/// </summary>
	static GameObject Make(string name, float x, float y, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.position = new Vector3(x, y, 0f);
		return go;
	}

	/// <summary>
	/// Width and height are full sizes centred on (x, y), and the depth of 10 spans the play plane;
	/// Ground, centred at y = -35 with height 6, has its top at -32.
	/// </summary>
	static GameObject Wall(string name, float x, float y, float width, float height)
	{
		GameObject wall = Make(name, x, y, typeof(BoxCollider), typeof(ColliderBox2D));
		wall.GetComponent<BoxCollider>().size = new Vector3(width, height, 10f);
		return wall;
	}

	static GameObject Zone(string name, float x, float y, float width, float height)
	{
		GameObject zone = Make(name, x, y, typeof(BoxCollider));
		zone.GetComponent<BoxCollider>().size = new Vector3(width, height, 10f);
		zone.GetComponent<BoxCollider>().isTrigger = true;
		return zone;
	}

	static GameObject CharacterPrefab()
	{
		GameObject character = Make("Character", 0f, 0f, typeof(Rigidbody), typeof(SphereCollider), typeof(RigidBodyBox2D),
			typeof(LaunchedObject), typeof(PausePhysics), typeof(RestartableObject));
		character.layer = 8;
		character.transform.localScale = Vector3.one * 6f;
		character.GetComponent<RestartableObject>().m_InformCamera = true;
		return character;
	}

	static GameObject BubblePrefab()
	{
		GameObject bubble = Make("Bubble", 0f, 0f, typeof(SphereCollider), typeof(MeshRenderer), typeof(ColliderBox2D), typeof(BubbleBounce), typeof(LevelSerialized));
		bubble.layer = 9;
		bubble.renderer.material = new Material();
		BubbleBounce bounce = bubble.GetComponent<BubbleBounce>();
		bounce.m_ShrinkTime = 0f;
		bounce.m_DamageMaterials = new BubbleBounce.DamageMaterials[0];
		bounce.m_InvalidBallMaterial = new Material();
		bounce.m_MovingBallMaterial = new Material();
		return bubble;
	}

	static void BuildLevel()
	{
		// Both prefabs are built before the objects that hold them: PlayerSelector, PlayerInput
		// and LevelSerializer.
		GameObject characterPrefab = Engine.Prefab(CharacterPrefab);
		GameObject bubblePrefab = Engine.Prefab(BubblePrefab);

		GameObject camera = Make("Main Camera", 0f, 0f, typeof(Camera), typeof(FollowXY));
		// The MainCamera tag is what Camera.main looks for.
		camera.tag = "MainCamera";
		FollowXY follow = camera.GetComponent<FollowXY>();
		// FollowXY gets x from -80 to 120, y from -20 to 60 and z from -160 to -100 as its bounds.
		follow.m_CameraBoundsMin = new Vector3(-80f, -20f, -160f);
		follow.m_CameraBoundsMax = new Vector3(120f, 60f, -100f);

		Make("GameManager", 0f, 0f, typeof(GameManager)).GetComponent<GameManager>().m_UIScene = LevelUI;
		GameModeStrategy mode = Make("GameMode", 0f, 0f, typeof(GameModeStrategy)).GetComponent<GameModeStrategy>();
		mode.m_Title = "Bubble Bounce";
		mode.m_BounceMultiplier = 10;
		Make("Physics", 0f, 0f, typeof(PhysicsWorld));

		// The board's 4-high box centred at y = -30 has its bottom at -32, on the ground's top,
		// and the player start sits 6 above its centre, at -24.
		GameObject board = Make("SpringBoard", -60f, -30f, typeof(BoxCollider), typeof(MeshRenderer), typeof(Animation));
		board.layer = 10;
		board.GetComponent<BoxCollider>().size = new Vector3(10f, 4f, 4f);
		board.renderer.material = new Material();
		board.animation.clip = new AnimationClip("Launch", 1f);
		Make("PlayerStart", -60f, -24f, typeof(PlayerSelector)).GetComponent<PlayerSelector>().m_DefaultPrefab = characterPrefab;

		PlayerInput input = Make("PlayerInput", 0f, 0f, typeof(PlayerInput)).GetComponent<PlayerInput>();
		input.m_BubblePrefab = bubblePrefab;
		input.m_SpringBoard = board;
		// Equal x and y parts give a shove at 45 degrees, up and to the right.
		input.m_ShoveOffForce = new Vector3(40f, 40f, 0f);

		Wall("Ground", -40f, -35f, 80f, 6f);
		Wall("Far Wall", 130f, 20f, 6f, 120f);
		// The ground ends at x = 0 and the ledge starts at 50; the pit trigger spans x 0 to 60 and
		// y -65 to -55, resting on the pit floor, whose top is at -65.
		FailConditions pit = Zone("Pit", 30f, -60f, 60f, 10f).AddComponent<FailConditions>();
		pit.m_FailOnCollide = true;
		Wall("Pit Floor", 30f, -68f, 60f, 6f);
		Wall("Ledge", 90f, -35f, 80f, 6f);
		// The star hangs over the gap at (35, -14).
		GameObject star = Zone("Star", 35f, -14f, 6f, 6f);
		star.tag = "Star";
		star.AddComponent<EatCarrot>();
		// Centred at (60, -26) and 12 high, the success zone spans x 50 to 70 and y -32 to -20, so
		// it rests on the ledge's top just past the gap.
		Zone("Success Zone", 60f, -26f, 20f, 12f).AddComponent<SuccessCollider>();

		LevelSerializer serializer = Make("LevelSerializer", 0f, 0f, typeof(LevelSerializer)).GetComponent<LevelSerializer>();
		// Only the bubble prefab is listed, and FuelUsed is the one global message field.
		serializer.m_PrefabList = new GameObject[] { bubblePrefab };
		serializer.m_GlobalMessageFields = new string[] { "FuelUsed" };
	}

	/// <summary>
	/// Each panel is a child of the manager with its own index; panels that stay active get
	/// deactivateAllOnDismiss false, the others true.
	/// </summary>
	static GameObject Panel(UIPanelManager manager, string name, int index, bool staysActive)
	{
		GameObject panel = new GameObject(name, typeof(UIPanel));
		panel.transform.parent = manager.transform;
		panel.GetComponent<UIPanel>().index = index;
		panel.GetComponent<UIPanel>().deactivateAllOnDismiss = !staysActive;
		return panel;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static void BuildLevelUI()
	{
		new GameObject("UIManager", typeof(UIManager));
		UIPanelManager manager = new GameObject("Panel-Manager", typeof(UIPanelManager)).GetComponent<UIPanelManager>();
		// The HUD is index 0, fail 1, success 2 and intro 3; only the fail and success panels stay
		// active.
		GameObject intro = Panel(manager, "Intro-Panel", 3, false);
		GameObject hud = Panel(manager, "In-Game-UI-Panel", 0, false);
		manager.gameObject.AddComponent<DoneShowingOff>().m_StartPanel = hud.GetComponent<UIPanel>();
		Child<SpriteText>(hud, "Score").gameObject.AddComponent<ScoreListener>();
		Child<UIProgressBar>(hud, "Fuel").gameObject.AddComponent<FuelListener>();
		Child<SpriteText>(hud, "Title").gameObject.AddComponent<DisplayLevelName>();
		UIButton clear = Child<UIButton>(hud, "ClearBubbles");
		// The button calls OnPress by name on the listener added to its own object.
		clear.scriptWithMethodToInvoke = clear.gameObject.AddComponent<ClearBubblesListener>();
		clear.methodToInvoke = "OnPress";

		GameObject fail = Panel(manager, "Fail-Panel", 1, true);
		fail.AddComponent<FailListener>().m_ShowPanel = true;
		UIButton again = Child<UIButton>(fail, "PlayAgain");
		again.scriptWithMethodToInvoke = again.gameObject.AddComponent<PlayAgainListener>();
		again.methodToInvoke = "OnRestart";

		// Program.Status finds this panel's children by name, so Level Name, Stars, Fuel Left,
		// Fuel Bonus, Star Bonus and High Score must keep these names.
		GameObject success = Panel(manager, "Success-Panel", 2, true);
		SuccessListener tally = success.AddComponent<SuccessListener>();
		tally.m_StarsDisplay = Child<SpriteText>(success, "Stars");
		tally.m_FuelDisplay = Child<SpriteText>(success, "Fuel Left");
		tally.m_StarBonus = Child<SpriteText>(success, "Star Bonus");
		tally.m_StarBonus.gameObject.AddComponent<Animation>().clip = new AnimationClip("Star Bonus", 0.5f);
		tally.m_FuelBonus = Child<SpriteText>(success, "Fuel Bonus");
		tally.m_LevelName = Child<SpriteText>(success, "Level Name");
		tally.m_HighScore = Child<SpriteText>(success, "High Score");
		tally.m_CoinsDisplay = Child<SpriteText>(success, "Coins");
		tally.m_CoinsDisplay.gameObject.AddComponent<Animation>().clip = new AnimationClip("Coins", 0.3f);
		tally.m_TotalCoins = Child<SpriteText>(success, "Total Coins");
		tally.m_FuelGauge = Child<UIProgressBar>(success, "Fuel Gauge");
		tally.m_SuperStars = new SuccessListener.SuperStars[] {
			new SuccessListener.SuperStars { m_Star = new GameObject("Super Star"), m_ScorePercentage = 100, m_ScoreBonus = 500, m_CoinAward = 5 } };
		// The super star's object is made at the root and only then moved under the success panel.
		tally.m_SuperStars[0].m_Star.transform.parent = success.transform;
	}
}
