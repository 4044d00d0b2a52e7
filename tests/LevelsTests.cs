// J10 achievements, J11 leaving and resuming a level, J14 level select.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using O = UnityEngine.Object;
using Feat = AchievementListener.SAchievement;

/// <summary>
/// Each test builds its scenes with Engine.RegisterScene, loads them and steps frames, then checks
/// messages, scores and saved data; the constructor and Dispose put static game state back so one
/// test's leftovers can't change another's result.
/// </summary>
public class LevelsTests : GameTest, IDisposable
{
	/// <summary>
	/// Covers static fields of any visibility, so the private statics of SocialAchievementInterface
	/// can be reached by reflection.
	/// </summary>
	const BindingFlags Statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
	/// <summary>
	/// m_Folder keeps the working directory from construction so Dispose can return to it;
	/// m_Content is a temp folder unique to this instance, named from a GUID in the N format (32
	/// hex digits, no dashes), and it exists only if a test creates it.
	/// </summary>
	readonly string m_Folder = Directory.GetCurrentDirectory(), m_Content = Path.Combine(Path.GetTempPath(), "levels-" + Guid.NewGuid().ToString("N"));

	// A run of the app starts the game's static state fresh.
	public LevelsTests()
	{
		// GetField returns null if no field matches these flags, and SetValue on that null then
		// throws, so every test here would fail in the constructor.
		typeof(SocialAchievementInterface).GetField("m_Init", Statics).SetValue(null, false);
		((IDictionary)typeof(SocialAchievementInterface).GetField("m_IndexedAchievements", Statics).GetValue(null)).Clear();
		// s_Enabled is static, so a test that switched feats off would otherwise leave them off
		// for the next test.
		Achievements.s_Enabled = true;
		// Also static; set back to false so each test starts from the same value whatever an
		// earlier test left.
		GotoLevelSelect.m_BeenHereDoneThat = false;
		// The tests compare this list exactly, so calls recorded by earlier tests must go.
		OpenFeintFacade.calls.Clear();
		// A logged-in user is set for every test here, which the first J10 test relies on to see
		// an UnlockAchievement call recorded; Dispose clears the user again.
		OpenFeintFacade.TestSetUser("tester");
		ForgetLevelList();
	}

	public new void Dispose()
	{
		// Done before the delete because the level-select test makes m_Content the current
		// directory.
		Directory.SetCurrentDirectory(m_Folder);
		// The recursive delete also removes the Assets/Data folder that the level-select test
		// creates inside it.
		if (Directory.Exists(m_Content)) Directory.Delete(m_Content, true);
		ForgetLevelList();
		OpenFeintFacade.TestSetUser(null);
		// LevelsTests lists IDisposable again, so the interface maps to this hiding Dispose rather
		// than the base one; the base cleanup therefore has to be called by hand, and it runs
		// last, after the folder and user are reset.
		base.Dispose();
	}

	/// <summary>
	/// Subscribes a listener to the Achievement message on a new probe object and returns the list
	/// it fills, one id:progress string per award; an award of id 5 at progress 100 is recorded as
	/// 5:100.
	/// </summary>
	static List<string> Awarded()
	{
		List<string> heard = new List<string>();
		Messenger<int, float>.AddListener(new GameObject("probe"), "Achievement", (ref int id, ref float p) => heard.Add(id + ":" + p));
		return heard;
	}

	/// <summary>
	/// Attaches an achievement judge of type T with its id and returns it, so the caller can set
	/// the fields that type checks.
	/// </summary>
	static T Add<T>(GameObject go, int id) where T : Achievement
	{
		T feat = go.AddComponent<T>();
		feat.m_Achievement = id;
		return feat;
	}

	/// <summary>
	/// Sends the same Launching message a launch would, with the mode passed by ref as the
	/// messenger's delegates take it.
	/// </summary>
	static void Launch(PlayerInput.ELaunchMode mode) { Messenger<PlayerInput.ELaunchMode>.BroadcastToAllListeners("Launching", ref mode); }

	/// <summary>
	/// Reads the score from the stats returned by the GetStats query.
	/// </summary>
	static int Score() { return Ask<GameModeStrategy.TrackedStats>("GetStats").Score; }

	/// <summary>
	/// The child is parented under the given object, so names such as World 1/Score can later be
	/// found by path with GameObject.Find.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Builds a prefab carrying an AchievementListener whose table is the given entries; it is
	/// meant to be set as an Achievements component's m_AchievementsPrefab.
	/// </summary>
	static GameObject Feats(params Feat[] entries)
	{
		GameObject feats = Engine.Prefab(() => new GameObject("Achievements", typeof(AchievementListener)));
		feats.GetComponent<AchievementListener>().m_Achievements = entries;
		return feats;
	}

	/// <summary>
	/// Sets up a level's social objects, mapping one achievement id to an OpenFeint id; with
	/// SocialLayers("2", 22) an unlock of achievement 2 is expected to be recorded as
	/// UnlockAchievement 22.
	/// </summary>
	static void SocialLayers(string id, int openFeintId)
	{
		new GameObject("OpenFeint", typeof(OpenFeintInterface));
		new GameObject("Social", typeof(SocialAchievementInterface)).GetComponent<SocialAchievementInterface>().m_Achievements = new[] {
			new SocialAchievementInterface.SSocialLayerInfo { id = id, openfeintID = openFeintId, papayaID = "7" } };
	}

	// ---- J10 ----

	[Fact]
	public void FeatsAwardTheirBonusOncePerRunAndUnlockAchievementsOnTheSocialLayers()
	{
		// A prefab effect; the test expects an instance of it at the player's position (4, 2, 0)
		// once Short Hop is awarded.
		BasicEffect cheer = Engine.Prefab(() => new GameObject("Cheer", typeof(BasicEffect))).GetComponent<BasicEffect>();
		// Feat 1 is a trick paying a 250 bonus with the cheer effect; feat 2 is an achievement
		// with no score, which the test expects to pop up and reach the social layer while the
		// score stays put.
		GameObject feats = Feats(new Feat { name = "Short Hop", id = 1, score = 250, IsTrick = true, Effect = cheer }, new Feat { name = "Big Air", id = 2, IsAchievement = true });
		Add<AchievementLaunching>(feats, 1).m_AchievementMax = 2;
		Engine.RegisterScene("W1-L1", () => {
			SocialLayers("2", 22);
			new GameObject("GameManager", typeof(GameModeStrategy));
			GameObject player = new GameObject("Player");
			player.transform.position = new Vector3(4, 2, 0);
			player.AddComponent<Achievements>().m_AchievementsPrefab = feats;
		});
		Application.LoadLevel("W1-L1");
		// Two frames are stepped so the scene's objects have started before the first launch.
		Engine.Step(2);

		Launch(PlayerInput.ELaunchMode.Minimum);
		Assert.Equal(new Vector3(4, 2, 0), ((Component)O.FindObjectOfType(typeof(BasicEffect))).transform.position);
		// A second Minimum launch in the same run adds nothing: the score is 250, not 500.
		Launch(PlayerInput.ELaunchMode.Minimum);
		Assert.Equal(250, Score());
		// Restart begins a new attempt within the same run, and the bonus is still not paid a
		// second time.
		Messenger.BroadcastToAllListeners("Restart");
		Launch(PlayerInput.ELaunchMode.Minimum);
		Assert.Equal(250, Score());
		// A trick feat reports nothing to the social layer, so achievement 2 is still at 0.
		Assert.Equal(0f, SocialAchievementInterface.GetAchievement("2"));

		List<string> popUps = new List<string>();
		Messenger<string>.AddListener(new GameObject("pop-up"), "ShowAchievement", (ref string name) => popUps.Add(name));
		// Two Maximum launches: the test expects one Big Air pop-up, no change to the 250 score,
		// achievement 2 at 100 and a single UnlockAchievement 22.
		Launch(PlayerInput.ELaunchMode.Maximum);
		Launch(PlayerInput.ELaunchMode.Maximum);
		Assert.Equal(250, Score());
		Assert.Equal(100f, SocialAchievementInterface.GetAchievement("2"));
		Assert.Equal(new[] { "Big Air" }, popUps);   // once per run
		// Entries starting with Init are left out, so only the unlock is compared.
		Assert.Equal(new[] { "UnlockAchievement 22" }, OpenFeintFacade.calls.Where(c => !c.StartsWith("Init")));
	}

	[Fact]
	public void AchievementsCopyOnceAndNothingIsAwardedWhileSwitchedOffUntilRestartOrANewLevel()
	{
		// Feat 3 is a 100-point trick, and its hit count of 1 means a single collision should earn
		// it.
		GameObject feats = Feats(new Feat { id = 3, score = 100, IsTrick = true });
		Add<AchievementHitCount>(feats, 3).m_Hits = 1;
		Engine.RegisterScene("W1-L2", () => {
			new GameObject("GameManager", typeof(GameModeStrategy));
			new GameObject("Player").AddComponent<Achievements>().m_AchievementsPrefab = feats;
		});
		// The player is looked up on each call, so the lambda still reaches the new player after
		// the level is loaded again.
		Action hit = () => GameObject.Find("Player").SendMessage("HandleCollision", new GameObject("Wall"));
		Application.LoadLevel("W1-L2");
		// Copying the player before its first frame must not copy the judges twice: the clone is
		// expected to carry exactly one AchievementHitCount, and it is destroyed at once so it
		// plays no part afterwards.
		GameObject copy = (GameObject)O.Instantiate(GameObject.Find("Player"));
		Assert.Single(copy.GetComponents<AchievementHitCount>());
		O.DestroyImmediate(copy);
		Engine.Step(2);

		// Switched off, the hit earns nothing and the score stays 0.
		Achievements.EnableAchievements(false);
		hit();
		Assert.Equal(0, Score());
		// After Restart the same hit pays the 100 bonus.
		Messenger.BroadcastToAllListeners("Restart");
		hit();
		Assert.Equal(100, Score());

		// Switched off again, then the level is loaded anew; the test expects one hit there to
		// leave the score at 100.
		Achievements.EnableAchievements(false);
		Application.LoadLevel("W1-L2");
		Engine.Step(2);
		hit();
		Assert.Equal(100, Score());
	}

	[Fact]
	public void BounceCountNeedsBouncesOffDifferentObjectsInDifferentFramesWithinTheTimeLimit()
	{
		List<string> awarded = Awarded();
		GameObject player = new GameObject("Player");
		// Judge 5 wants 3 bounces within 1 second.
		AchievementBounceCount count = Add<AchievementBounceCount>(player, 5);
		count.m_NumberOfBounces = 3;
		count.m_TimelimitForBounces = 1f;
		GameObject a = new GameObject("A", typeof(BoxCollider)), b = new GameObject("B", typeof(BoxCollider));
		GameObject bPart = Child<BoxCollider>(b, "B part").gameObject;
		Engine.Step();

		// Frames of hits: A; A again; a child of B, then A in the same frame. The repeated A and
		// the second hit of the third frame are not expected to count, so after these only two
		// bounces are in and nothing is awarded.
		foreach (GameObject[] frame in new[] { new[] { a }, new[] { a }, new[] { bPart, a } }) {
			foreach (GameObject hit in frame) player.SendMessage("HandleCollision", hit);
			Engine.Step();
		}
		Assert.Empty(awarded);
		// A hit on A in a new frame, after B's part, is the third bounce and awards 5 at 100.
		player.SendMessage("HandleCollision", a);
		Assert.Equal(new[] { "5:100" }, awarded);

		// Past the 1 second limit, two more bounces in separate frames bring no second award.
		Engine.StepSeconds(1.5f);
		player.SendMessage("HandleCollision", b);
		Engine.Step();
		player.SendMessage("HandleCollision", a);
		Assert.Single(awarded);
	}

	// Turns a step each physics step and reports that as its speed, as a spinning body would.
	public class Spinner : MonoBehaviour
	{
		public float m_Step;
		/// <summary>
		/// Adds m_Step degrees to the z angle each physics step; a negative step turns the other
		/// way.
		/// </summary>
		void FixedUpdate() { transform.rotation = Quaternion.Euler(0, 0, transform.eulerAngles.z + m_Step); }
		void OnGetAngularVelocity(Box2DHelpers.MessageArgs<float> args) { args.Value = m_Step; }
		/// <summary>
		/// The linear speed query gets the same number, which the velocity test uses to cross its
		/// threshold.
		/// </summary>
		void OnGetVelocity(Box2DHelpers.MessageArgs<float> args) { args.Value = m_Step; }
	}

	[Fact]
	public void RotationAwardsAFullTurnEitherWayAndAHitStartsTheTurnAgain()
	{
		List<string> awarded = Awarded();
		GameObject left = new GameObject("Left", typeof(Spinner)), right = new GameObject("Right", typeof(Spinner));
		// The two spinners turn at 7 degrees per physics step in opposite directions.
		left.GetComponent<Spinner>().m_Step = 7f;
		right.GetComponent<Spinner>().m_Step = -7f;
		Add<AchievementRotation>(left, 8);
		Add<AchievementRotation>(right, 9);
		Engine.Step();
		Launch(PlayerInput.ELaunchMode.Normal);

		Engine.StepSeconds(0.5f);
		// Half a second in, a hit on the right spinner is expected to start its turn over, while
		// the left one keeps going.
		right.SendMessage("HandleCollision", new GameObject("Wall", typeof(BoxCollider)));
		Engine.StepSeconds(0.6f);
		// By 1.1 seconds only the left spinner has finished a turn; the right one is expected to
		// finish by 1.6 seconds, 1.1 after its hit.
		Assert.Equal(new[] { "8:100" }, awarded);
		Engine.StepSeconds(0.5f);
		Assert.Equal(new[] { "8:100", "9:100" }, awarded);
		// A further 1.2 seconds of turning brings no more awards, so each judge is expected to
		// award only once.
		Engine.StepSeconds(1.2f);
		Assert.Equal(2, awarded.Count);
	}

	[Fact]
	public void CompletionReportsPercentagesFromTheSavedWorldRecordsAndProgressIsKept()
	{
		// Saved world records holding 30 and 15 super stars.
		Utilities.Save("world1", new GameModeStrategy.TrackedStats { SuperStars = 30 });
		Utilities.Save("world2", new GameModeStrategy.TrackedStats { SuperStars = 15 });
		List<string> awarded = Awarded();
		GameObject feats = Feats(new Feat { id = 12, IsAchievement = true }, new Feat { id = 22, IsAchievement = true });
		AchievementCompletion completion = Add<AchievementCompletion>(feats, 50);
		completion.m_AcheivementChampion = 60;
		completion.m_AchievementsLevels = new[] { 11, 12 };
		completion.m_AchievementsStars = new[] { 21, 22 };
		completion.m_LevelsPerWorld = 10;
		completion.m_StarsPerWorld = 30;
		completion.m_LastOriginalLevel = "3-10";
		Engine.RegisterScene("Level-UI", () => new GameObject("UI Root"));
		Engine.RegisterScene("W2-L5", () => {
			SocialLayers("12", 112);
			// m_UIScene names the Level-UI scene registered just above.
			new GameObject("GameManager", typeof(GameManager)).GetComponent<GameManager>().m_UIScene = "Level-UI";
			new GameObject("Player").AddComponent<Achievements>().m_AchievementsPrefab = feats;
		});
		Application.LoadLevel("W2-L5");
		// One frame so the player's feats are in place before the completion check is broadcast.
		Engine.Step();
		Messenger.BroadcastToAllListeners("CheckCompletionAchievements");

		// World 2's 15 of 30 stars is 50 percent, matching 22 at 50; the test also expects 12, 50
		// and 60 at 50, and no award for 11 or 21, which have no entry in the feats table.
		Assert.Equal(new[] { "12:50", "22:50", "50:50", "60:50" }, awarded);
		Assert.Equal(50f, SocialAchievementInterface.GetAchievement("12"));
		// Achievement 12 maps to OpenFeint id 112, so its 50 percent progress is expected there as
		// an update, not an unlock.
		Assert.Contains("UpdateAchievement 112 50", OpenFeintFacade.calls);
		Assert.False(PlayerPrefs.HasKey("ACHV-22"));
	}

	[Fact]
	public void FeatsJudgedOnCollisionsSpeedTheOceanAndSuccess()
	{
		List<string> awarded = Awarded();
		new GameObject("GameManager", typeof(GameModeStrategy));
		GameObject player = new GameObject("Player", typeof(Rigidbody), typeof(SphereCollider));
		// Judge 1 wants 2 hits; judge 2 wants 1 second between bounces.
		Add<AchievementHitCount>(player, 1).m_Hits = 2;
		Add<AchievementBounceTime>(player, 2).m_TimeBetweenBounces = 1f;
		// The level's feats prefab: the three judged on success are copied onto the player, and each hears it.
		GameObject feats = Feats();
		Add<AchievementConservationist>(feats, 3).m_Percent = 0.9f;
		Add<AchievementLevelTime>(feats, 4).m_CompletionTime = 1f;
		Add<AchievementSuccessProximity>(feats, 5).m_SuccessProximity = 5f;
		// Unity runs Awake inside AddComponent, before m_AchievementsPrefab is assigned; here the
		// call is made inside Engine.DeferAwake's scope, which is disposed only after the
		// assignment.
		using (Engine.DeferAwake()) player.AddComponent<Achievements>().m_AchievementsPrefab = feats;
		// The ceiling judge sits on its own object and is sent a collision with the zone directly.
		AchievementCeiling ceiling = Add<AchievementCeiling>(new GameObject("Ceiling"), 6);
		Spinner fast = new GameObject("Fast", typeof(Spinner)).GetComponent<Spinner>();
		Add<AchievementVelocity>(fast.gameObject, 7).m_VelocityThreshold = 5f;
		// The ocean lies 20 below the origin and the goal 20 to the right; both become triggers
		// below.
		GameObject ocean = new GameObject("Ocean", typeof(BoxCollider)), goal = new GameObject("Goal", typeof(BoxCollider), typeof(SuccessCollider));
		Add<AchievementOcean>(ocean, 8);
		ocean.transform.position = new Vector3(0, -20, 0);
		goal.transform.position = new Vector3(20, 0, 0);
		ocean.collider.isTrigger = goal.collider.isTrigger = true;
		Engine.Step();

		GameObject wall = new GameObject("Wall", typeof(BoxCollider)), zone = new GameObject("Zone", typeof(BoxCollider));
		// Both sit at x = -50, away from everything, so the player only meets them through the
		// sent messages.
		wall.transform.position = zone.transform.position = new Vector3(-50, 0, 0);
		zone.collider.isTrigger = true;
		// Wall, trigger zone, wall, then after 1.2 seconds, more than the 1 second judge 2 asks,
		// another wall hit; the test expects judges 1, 2 and 6 to award once each.
		foreach (GameObject hit in new[] { wall, zone, wall }) player.SendMessage("HandleCollision", hit);
		Engine.StepSeconds(1.2f);
		player.SendMessage("HandleCollision", wall);
		ceiling.SendMessage("HandleCollision", zone);
		Assert.Equal(new[] { "1:100", "2:100", "6:100" }, awarded);

		awarded.Clear();
		// A spin of 6 for 0.1 seconds, above the threshold of 5, then still; the test expects only
		// judge 7 to award, perhaps more than once, hence Distinct.
		fast.m_Step = 6f;
		Engine.StepSeconds(0.1f);
		fast.m_Step = 0f;
		Engine.StepSeconds(0.1f);
		Assert.Equal("7:100", awarded.Distinct().Single());

		awarded.Clear();
		// Two dips into the ocean and back, the first with no fuel used and the second after using
		// 50; only one ocean award is expected.
		foreach (float used in new[] { 0f, 50f }) {
			float fuel = used;
			Messenger<float>.BroadcastToAllListeners("UseFuel", ref fuel);
			player.transform.position = ocean.transform.position;
			Engine.Step();
			player.transform.position = Vector3.zero;
			Engine.Step();
		}
		Assert.Equal(new[] { "8:100" }, awarded);
		// After a launch and 1.2 seconds the player is put half a unit above the goal, inside the
		// 5 unit proximity, and the three judges copied from the prefab are expected to award
		// together.
		Launch(PlayerInput.ELaunchMode.Normal);
		Engine.StepSeconds(1.2f);
		player.transform.position = goal.transform.position + new Vector3(0, 0.5f, 0);
		Engine.Step();
		// Sorted because those three arrive in no order the test relies on; 8 is still in the list
		// from the ocean step.
		Assert.Equal(new[] { "3:100", "4:100", "5:100", "8:100" }, awarded.OrderBy(a => a));
	}

	// ---- J11 ----

	static GameObject Bubble(string name) { return Engine.Prefab(() => new GameObject(name, typeof(SphereCollider), typeof(LevelSerialized))); }

	/// <summary>
	/// Registers and loads a level whose LevelSerializer knows only the given prefab, keeps the
	/// FuelUsed global and has auto save off, along with the UI and menu scenes it may load.
	/// </summary>
	static void LoadLevel(GameObject bubble)
	{
		Engine.RegisterScene("W2-L3", () => {
			GameObject manager = new GameObject("GameManager", typeof(GameManager), typeof(GameModeStrategy));
			manager.GetComponent<GameManager>().m_UIScene = "Level-UI";
			LevelSerializer serializer = manager.AddComponent<LevelSerializer>();
			serializer.m_PrefabList = new[] { bubble };
			serializer.m_GlobalMessageFields = new[] { "FuelUsed" };
			serializer.m_DoAutoSave = false;
			new GameObject("Fail", typeof(FailListener));
		});
		// Each foreach pass has its own scene variable, so each registered lambda names its own
		// root.
		foreach (string scene in new[] { "Level-UI", "Goodies-UI", "Menu" }) Engine.RegisterScene(scene, () => new GameObject(scene + " root"));
		Application.LoadLevel("W2-L3");
		// A second of play so the level has started before the test changes it.
		Engine.StepSeconds(1f);
	}

	/// <summary>
	/// Sorted by x, so index 0 is the bubble at -5 and index 1 the one at 3.
	/// </summary>
	static Transform[] Bubbles() { return O.FindObjectsOfType(typeof(LevelSerialized)).Select(s => ((Component)s).transform).OrderBy(t => t.position.x).ToArray(); }

	[Fact]
	public void LeavingALevelAndComingBackRestoresItsBubblesAndFuelButNotThoseOfAnUnknownPrefab()
	{
		GameObject bubble = Bubble("Bubble");
		LoadLevel(bubble);
		// Made from a prefab the serializer doesn't list, so it isn't expected back.
		Utilities.InstantiatePrefab(Bubble("Skin bubble"), new Vector3(1, 1, 0), Quaternion.identity);
		Utilities.InstantiatePrefab(bubble, new Vector3(3, 4, 0), Quaternion.identity).transform.localScale = new Vector3(6, 6, 6);
		Utilities.InstantiatePrefab(bubble, new Vector3(-5, 2, 0), Quaternion.Euler(0, 0, 30));
		float fuel = 120f;
		Messenger<float>.BroadcastToAllListeners("UseFuel", ref fuel);
		// Failing and then going to the menu leaves no bubble of the level in the menu scene.
		Messenger.BroadcastToAllListeners("Fail");
		Application.LoadLevel("Menu");
		Assert.Empty(Bubbles());

		Application.LoadLevel("W2-L3");
		Engine.Step(2);
		Transform[] back = Bubbles();
		// Two, not three: the skin bubble is gone.
		Assert.Equal(2, back.Length);
		Assert.Equal(new Vector3(-5, 2, 0), back[0].position);
		// The angle is compared to 3 decimal places, since it comes back through a rotation.
		Assert.Equal(30f, back[0].eulerAngles.z, 3);
		Assert.Equal(new Vector3(3, 4, 0), back[1].position);
		Assert.Equal(new Vector3(6, 6, 6), back[1].localScale);
		// 880 plus the 120 used before leaving is 1000; the used fuel is expected back along with
		// the bubbles.
		Assert.Equal(880f, Ask<float>("GetFuel"));
	}

	// ---- J14 ----

	static LvlButton Button(string title, LvlButton previous, Transform panel)
	{
		// Each level button loads through UIBtnLoadScene, which calls LvlButton.LoadLevel when
		// tapped; previous is the level listed before it.
		UIBtnLoadScene load = Child<UIBtnLoadScene>(panel.gameObject, "Level " + title);
		LvlButton button = load.gameObject.AddComponent<LvlButton>();
		load.scriptWithMethodToInvoke = button;
		load.methodToInvoke = "LoadLevel";
		button.m_LevelTitle = title;
		button.m_PreviousLevel = previous;
		button.m_Score = Child<SpriteText>(load.gameObject, "Score");
		button.m_Lock = Child<PackedSprite>(load.gameObject, "Lock");
		button.m_AudioOnLocked = load.gameObject.AddComponent<AudioSource>();
		// A one second clip, so isPlaying can be checked right after a locked tap.
		button.m_AudioOnLocked.clip = AudioClip.Create("locked", 1f);
		// Three star sprites, shown at 30, 60 and 90 percent.
		button.m_Stars = new[] { 30, 60, 90 }.Select(p => new SuccessListener.SuperStars { m_Star = Child<PackedSprite>(load.gameObject, "Star").gameObject, m_ScorePercentage = p }).ToArray();
		return button;
	}

	/// <summary>
	/// Found by the name Button gives it.
	/// </summary>
	static LvlButton Find(string title) { return GameObject.Find("Level " + title).GetComponent<LvlButton>(); }

	[Fact]
	public void LevelSelectUnlocksInOrderShowsRecordsLoadsALevelThroughItsIntroOnceAndUnlocksAllOnTheGesture()
	{
		// The level list is written into m_Content and the working directory moved there, so
		// StreamingLevels reads this list, with the intro and its level after W1-L1.
		Directory.CreateDirectory(Path.Combine(m_Content, "Assets/Data"));
		File.WriteAllLines(Path.Combine(m_Content, StreamingLevels.CFileName), new[] { "W1-L1.unity", "W1-L2intro.unity", "W1-L2.unity" });
		Directory.SetCurrentDirectory(m_Content);
		// Level 1-1 has been played: 1234 points, 2 of 3 stars. World 1 holds 12345 points and 7
		// super stars.
		Utilities.Save("lvl1-1", new GameModeStrategy.TrackedStats { Score = 1234, m_StarsCollected = 2, m_TotalStars = 3 });
		Utilities.Save("world1", new GameModeStrategy.TrackedStats { Score = 12345, SuperStars = 7 });
		UIPanelManager panels = null;
		Engine.RegisterScene("Menu", () => {
			new GameObject("Debug", typeof(DebugManager));
			panels = new GameObject("Panels").AddComponent<UIPanelManager>();
			UIBtnChangePanel play = Child<UIBtnChangePanel>(Child<UIPanel>(panels.gameObject, "Main").gameObject, "Play");
			play.panelManager = panels;
			play.panel = "Levels";
			play.gameObject.AddComponent<GotoLevelSelect>();
			Transform levels = Child<UIPanel>(panels.gameObject, "Levels").transform;
			// Built inside out: 1-1 first, then 1-2 after it, then 1-3 after 1-2.
			Button("1-3", Button("1-2", Button("1-1", null, levels), levels), levels);
			Find("1-2").m_HasIntro = true;
			WorldPanel world = Child<WorldPanel>(levels.gameObject, "World 1");
			world.m_WorldNo = 1;
			world.m_Score = Child<SpriteText>(world.gameObject, "Score");
			world.m_Stars = Child<SpriteText>(world.gameObject, "Stars");
		});
		Engine.RegisterScene("W1-L2intro", () => {
			CinematicScene cinematic = new GameObject("Cinematic").AddComponent<CinematicScene>();
			cinematic.m_MarkAsSeen = true;
			cinematic.m_LoadingBtn = new GameObject("Skip").AddComponent<UIBtnLoadScene>();
			cinematic.m_LoadingBtn.scene = "W1-L2";
		});
		Engine.RegisterScene("W1-L2", () => new GameObject("Level"));

		// Three fingers held while the menu loads unlock every level, when one is at the top and one at the bottom.
		Action<float> load = top => {
			Input.SetTouches(new Touch { position = new Vector2(100, 10) }, new Touch { position = new Vector2(200, 20) }, new Touch { position = new Vector2(300, top) });
			Application.LoadLevel("Menu");
			Input.SetTouches();
			// Touches are cleared right after the load, so only the menu's start-up sees them; the
			// test expects a top finger at 500 to unlock nothing and one at 630 to unlock all.
			Engine.Step(3);
		};
		load(500);
		Assert.Equal("Main", panels.CurrentPanel.name);
		// The first visit opens on Main, and Play moves to the levels panel.
		GameObject.Find("Play").GetComponent<UIButton>().Tap();
		Engine.Step(3);
		string[] titles = { "1-1", "1-2", "1-3" };
		// Played level green, the next one open in orange, the one after it grey.
		Assert.Equal(new[] { new Color(0, 1, 0), new Color(1, 0.59f, 0), new Color(0.41f, 0.41f, 0.41f) }, titles.Select(t => Find(t).GetComponent<UIButton>().color));
		Assert.Equal(new[] { "1234", "", "" }, titles.Select(t => Find(t).m_Score.Text));
		// 2 of 3 stars is about 67 percent: past 30 and 60 but not 90, so two stars show.
		Assert.Equal(new[] { "**-", "---", "---" }, titles.Select(t => string.Concat(Find(t).m_Stars.Select(s => s.m_Star.active ? "*" : "-"))));
		Assert.Equal(new[] { false, false, true }, titles.Select(t => Find(t).m_Lock.gameObject.active));
		// The world score is shown with a thousands separator.
		Assert.Equal("12,345 7/45", GameObject.Find("World 1/Score").GetComponent<SpriteText>().Text + " " + GameObject.Find("World 1/Stars").GetComponent<SpriteText>().Text);

		// Locked: the tap plays the locked sound and the menu stays loaded.
		Find("1-3").GetComponent<UIButton>().Tap();
		Assert.True(Find("1-3").m_AudioOnLocked.isPlaying);
		Assert.Equal("Menu", Application.loadedLevelName);

		// 1-2 has an intro, so its tap loads W1-L2intro; a mouse press there moves on to W1-L2.
		Find("1-2").GetComponent<UIButton>().Tap();
		Engine.Step(2);
		Assert.Equal("W1-L2intro", Application.loadedLevelName);
		Input.SetMouseButton(0, true);
		Engine.Step(2);
		Input.SetMouseButton(0, false);
		Assert.Equal("W1-L2", Application.loadedLevelName);
		Assert.Equal("W1-L2", StreamingLevels.loadedLevelName);
		// W1-L2 is the third line of the list, index 2, numbered after the build's own scenes.
		Assert.Equal(Application.levelCount + 2, StreamingLevels.loadedLevel);

		// Back at the menu with the unlock gesture: the test expects it to open on Levels this
		// time and 1-3 to be open.
		load(630);
		Assert.Equal("Levels", panels.CurrentPanel.name);
		Assert.False(Find("1-3").m_Lock.gameObject.active);
		// The intro was marked as seen, so 1-2 now loads its level straight away, with no frame
		// stepped.
		Find("1-2").GetComponent<UIButton>().Tap();
		Assert.Equal("W1-L2", Application.loadedLevelName);
	}
}
