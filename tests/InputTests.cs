// Drawing bubbles (J2), launching (J3) and the camera (J8): the level's objects built in code as its scene holds them,
// driven by mouse and touch input a frame at a time. Positions are given in world units on the play plane.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InputTests : GameTest
{
	GameObject m_Board, m_Character, m_Camera;
	UIProgressBar m_Gauge;

	// Camera at z -100 looking at the play plane, the UI manager, the physics world, the game mode with 1000 fuel and its
	// gauge, the springboard (launch clip of 1 s) under the character, the player input and the bubble prefab.
	void Level(bool cameraScript)
	{
		LayerMask.SetLayerName(8, "Player"); LayerMask.SetLayerName(9, "Bubble"); LayerMask.SetLayerName(10, "SpringBoard");
		GameObject bubble = Engine.Prefab(() => {
			GameObject b = new GameObject("Bubble");
			b.layer = 9;
			b.AddComponent<SphereCollider>();
			b.AddComponent<ColliderBox2D>();
			BubbleBounce bounce = b.AddComponent<BubbleBounce>();
			bounce.m_ShrinkTime = 0;
			bounce.m_InvalidBallMaterial = new Material { name = "invalid" };
			bounce.m_MovingBallMaterial = new Material { name = "moving" };
			b.AddComponent<MeshRenderer>().material = new Material { name = "bubble" };
			return b;
		});
		BasicEffect noFuel = Engine.Prefab(() => new GameObject("NoFuel", typeof(BasicEffect))).GetComponent<BasicEffect>();
		using (Engine.DeferAwake()) {
			m_Camera = new GameObject("Main Camera");
			m_Camera.tag = "MainCamera";
			m_Camera.AddComponent<Camera>();
			m_Camera.transform.position = new Vector3(0, 0, -100);
			if (cameraScript) {
				FollowXY follow = m_Camera.AddComponent<FollowXY>();
				follow.m_CameraBoundsMin = new Vector3(-400, -400, -300);
				follow.m_CameraBoundsMax = new Vector3(400, 400, -60);
			}
			new GameObject("UI").AddComponent<UIManager>();
			new GameObject("Physics").AddComponent<PhysicsWorld>();
			new GameObject("GameManager").AddComponent<GameModeStrategy>();
			GameObject gauge = new GameObject("Fuel Gauge");
			m_Gauge = gauge.AddComponent<UIProgressBar>();
			gauge.AddComponent<FuelListener>();
			m_Board = new GameObject("SpringBoard");
			m_Board.layer = 10;
			m_Board.transform.position = new Vector3(-40, -30, 0);
			m_Board.AddComponent<BoxCollider>().size = new Vector3(10, 4, 4);
			m_Board.AddComponent<MeshRenderer>().material = new Material();
			m_Board.AddComponent<Animation>().clip = new AnimationClip("Launch", 1f);
			m_Character = new GameObject("Character");
			m_Character.layer = 8;
			m_Character.transform.position = new Vector3(-40, -24, 0);
			m_Character.transform.localScale = new Vector3(6, 6, 6);
			m_Character.AddComponent<SphereCollider>();
			m_Character.AddComponent<LaunchedObject>();
			m_Character.AddComponent<RigidBodyBox2D>();
			m_Character.AddComponent<RestartableObject>().m_InformCamera = true;
			PlayerInput input = new GameObject("PlayerInput").AddComponent<PlayerInput>();
			input.m_BubblePrefab = bubble;
			input.m_SpringBoard = m_Board;
			input.m_EffectNoFuel = noFuel;
		}
		Engine.Step();
		if (!cameraScript) {
			// What the camera's FollowXY sends when its intro ends.
			bool show = true;
			Messenger<bool>.BroadcastToAllListeners("DisplayUI", ref show);
		}
	}

	// The screen point over (x, y) on the plane the input works on (z -1).
	static Vector3 Screen(float x, float y)
	{
		Camera camera = Camera.main;
		float depth = -1f - camera.transform.position.z;
		float halfHeight = depth * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), halfWidth = halfHeight * camera.aspect;
		return new Vector3((0.5f + (x - camera.transform.position.x) / (2 * halfWidth)) * UnityEngine.Screen.width,
			(0.5f + (y - camera.transform.position.y) / (2 * halfHeight)) * UnityEngine.Screen.height, 0);
	}

	static void Mouse(float x, float y, bool down, int frames = 1, int button = 0)
	{
		Input.mousePosition = Screen(x, y);
		Input.SetMouseButton(button, down);
		Engine.Step(frames);
	}

	// One frame with these fingers (x, y pairs), all in the same phase.
	static void Fingers(TouchPhase phase, params float[] xy)
	{
		Touch[] touches = new Touch[xy.Length / 2];
		for (int i = 0; i < touches.Length; i++) touches[i] = new Touch { fingerId = i, position = Screen(xy[2 * i], xy[2 * i + 1]), phase = phase };
		Input.SetTouches(touches);
		Engine.Step();
		if (phase == TouchPhase.Ended) { Input.SetTouches(); Engine.Step(); }
	}

	static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }
	static float Fuel() { return Ask<float>("GetFuel"); }
	static BubbleBounce[] Bubbles() { return Array.ConvertAll(UnityEngine.Object.FindObjectsOfType(typeof(BubbleBounce)), o => (BubbleBounce)o); }
	static float Size(BubbleBounce b) { return b.transform.localScale.x; }

	static List<T> Heard<T>(string message)
	{
		List<T> heard = new List<T>();
		Messenger<T>.AddListener(new GameObject("probe-" + message), message, (ref T value) => heard.Add(value));
		return heard;
	}

	[Fact]
	public void BubblesAreDrawnWithTheMouseOrAPinchPaidOnReleaseAndATapDeflatesThem()
	{
		Level(false);
		Input.multiTouchEnabled = false;
		Mouse(20, 20, true);
		Mouse(26, 20, true);
		BubbleBounce drawn = Assert.Single(Bubbles());
		Assert.Equal(12f, Size(drawn), 2);
		Assert.True(drawn.collider.isTrigger);
		Assert.Equal(0.988f, m_Gauge.Value, 3);
		Assert.Equal(1000f, Fuel());
		Mouse(40, 20, true);
		Assert.Equal(30f, Size(drawn));
		Mouse(40, 20, false);
		Assert.Equal(970f, Fuel());
		Assert.Equal(0.97f, m_Gauge.Value, 3);
		Assert.False(drawn.collider.isTrigger);
		Assert.Equal("bubble (Instance)", drawn.renderer.sharedMaterial.name);

		Input.multiTouchEnabled = true;
		Fingers(TouchPhase.Began, -40, 30, -10, 30);
		Fingers(TouchPhase.Moved, -45, 30, -5, 30);
		BubbleBounce pinched = Assert.Single(Bubbles(), b => b != drawn);
		Assert.Equal(25f, Size(pinched), 2);
		Assert.Equal(-25f, pinched.transform.position.x, 2);
		Fingers(TouchPhase.Ended, -45, 30, -5, 30);
		Assert.Equal(945f, Fuel(), 2);

		Fingers(TouchPhase.Began, 20, 20);
		Fingers(TouchPhase.Ended, 20, 20);
		Assert.Equal(975f, Fuel(), 2);
		Engine.StepSeconds(2f);
		Assert.Equal(new[] { pinched }, Bubbles());
	}

	[Fact]
	public void BadSpotsFallBackOrRemoveTheBubbleAndUndoBringsBackAMovedOne()
	{
		Level(false);
		Input.multiTouchEnabled = false;
		Mouse(-30, -24, true);
		Mouse(-24, -24, true);
		Mouse(-20, -24, true);
		BubbleBounce bubble = Assert.Single(Bubbles());
		Assert.Equal("invalid", bubble.renderer.sharedMaterial.name);
		Mouse(-20, -24, false);
		Assert.Equal(12f, Size(bubble), 2);
		Assert.Equal(988f, Fuel(), 2);
		Assert.Equal("bubble (Instance)", bubble.renderer.sharedMaterial.name);

		Mouse(-40, -20, true);
		Mouse(-38, -20, true);
		Assert.Equal(2, Bubbles().Length);
		Mouse(-38, -20, false);
		Assert.Single(Bubbles());
		Assert.Equal(988f, Fuel(), 2);
		Assert.Equal(0.988f, m_Gauge.Value, 3);

		Mouse(-30, -24, true, 6);
		Mouse(-30, 0, true);
		Mouse(-38, -28, true);
		Near(new Vector3(-38, -28, -1), bubble.transform.position);
		Mouse(-38, -28, false);
		Near(new Vector3(-30, 0, -1), bubble.transform.position);
		Messenger.BroadcastToAllListeners("Undo");
		Near(new Vector3(-30, -24, 0), bubble.transform.position);
		Assert.Equal(988f, Fuel(), 2);
	}

	[Fact]
	public void ATapMakesTheSmallestBubbleAPinchOnABubbleResizesItWithARefundAndADragPans()
	{
		Level(false);
		List<Vector3> pans = Heard<Vector3>("PanCamera");
		Fingers(TouchPhase.Began, 0, 0);
		Fingers(TouchPhase.Ended, 0, 0);
		BubbleBounce bubble = Assert.Single(Bubbles());
		Assert.Equal(10f, Size(bubble));
		Assert.Equal(990f, Fuel());

		Fingers(TouchPhase.Began, -20, 0, 20, 0);
		Assert.Equal(1000f, Fuel());
		Fingers(TouchPhase.Moved, -25, 0, 25, 0);
		Assert.Equal(20f, Size(bubble), 2);
		Fingers(TouchPhase.Ended, -25, 0, 25, 0);
		Assert.Equal(980f, Fuel(), 2);
		Assert.Single(Bubbles());

		Fingers(TouchPhase.Began, 30, -30);
		Fingers(TouchPhase.Moved, 32, -30);
		Fingers(TouchPhase.Ended, 34, -30);
		Assert.Single(Bubbles());
		Assert.Equal(-2f, pans[pans.Count - 1].x, 2);
	}

	[Fact]
	public void NothingIsDrawnWithoutFuelOrUnderTheUI()
	{
		Level(false);
		Input.multiTouchEnabled = false;
		float low = 3f;
		Messenger<float>.BroadcastToAllListeners("SetFuel", ref low);
		Mouse(20, 20, true);
		Mouse(30, 20, true);
		Mouse(30, 20, false);
		Assert.Empty(Bubbles());
		Assert.NotNull(GameObject.Find("NoFuel(Clone)"));
		Assert.Equal(3f, Fuel());

		low = 1000f;
		Messenger<float>.BroadcastToAllListeners("SetFuel", ref low);
		UIButton pause = new GameObject("Pause").AddComponent<UIButton>();
		pause.transform.position = Screen(20, 20);
		pause.width = pause.height = 100;
		Mouse(20, 20, true);
		Mouse(30, 20, true);
		Assert.Empty(Bubbles());
	}

	[Fact]
	public void APullOnTheSpringboardLaunchesTheCharacterWithTheScaledForce()
	{
		Level(false);
		Input.multiTouchEnabled = false;
		List<PlayerInput.ELaunchMode> modes = Heard<PlayerInput.ELaunchMode>("Launching");
		List<Vector3> shoves = Heard<Vector3>("ShovedOff");
		AnimationState launch = m_Board.animation["Launch"];
		Mouse(-40, -30, true);
		Assert.True(launch.enabled);
		Assert.Equal(Color.green, m_Board.renderer.material.color);
		Mouse(-40, -44, true);
		Assert.Equal(0.24f, launch.normalizedTime, 4);
		Mouse(-40, -44, false);
		Assert.Equal(new[] { PlayerInput.ELaunchMode.Normal }, modes);
		Near(new Vector3(4.8f, 4.8f, 0), Assert.Single(shoves));
		Assert.Equal(1f, launch.speed);
		Assert.Equal(Color.white, m_Board.renderer.material.color);
		Assert.True(Ask<bool>("IsShovedOff"));
		Engine.StepSeconds(0.5f);
		Assert.True(m_Character.transform.position.y > -23f && m_Character.transform.position.x > -40f);
	}

	[Fact]
	public void AShortPullTakesTheLastShoveOrTheMinimumAndUndoRestoresThePreviousLaunch()
	{
		Level(false);
		Input.multiTouchEnabled = false;
		new GameObject("Achievements").AddComponent<AchievementLaunching>().m_AchievementMax = 6;
		List<PlayerInput.ELaunchMode> modes = Heard<PlayerInput.ELaunchMode>("Launching");
		List<Vector3> shoves = Heard<Vector3>("ShovedOff");
		List<float> ghosts = Heard<float>("SetGhostedRotation");
		List<int> achievements = new List<int>();
		Messenger<int, float>.AddListener(new GameObject("probe-achievement"), "Achievement", (ref int id, ref float p) => achievements.Add(id));
		Messenger<float>.AddListener(new GameObject("Ghost"), "GetGhostedRotation", (ref float r) => r = 30f);
		Action launch = () => {
			Messenger.BroadcastToAllListeners("Restart");
			Mouse(-40, -30, true);
			Mouse(-40, -30, false, 2);
		};

		launch();
		Assert.Equal(0.1f, Ask<float>("GetLastShoveOff"), 4);
		Messenger.BroadcastToAllListeners("Restart");
		Mouse(-40, -30, true);
		Mouse(-40, -80, true);
		Mouse(-40, -80, false, 5);
		Assert.Single(shoves);
		Engine.Step(10);
		Assert.Equal(new[] { PlayerInput.ELaunchMode.Normal, PlayerInput.ELaunchMode.Maximum }, modes);
		Assert.Equal(new[] { 6 }, achievements);
		Near(new Vector3(2, 2, 0), shoves[0]);
		Near(new Vector3(10, 10, 0), shoves[1]);

		Messenger.BroadcastToAllListeners("Undo");
		Assert.Equal(new[] { 30f }, ghosts);
		launch();
		Near(new Vector3(2, 2, 0), shoves[2]);
		Messenger.BroadcastToAllListeners("Undo");
		Messenger.BroadcastToAllListeners("Undo");
		Assert.Equal(2, ghosts.Count);
	}
}
