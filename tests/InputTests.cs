// Drawing bubbles (J2), launching (J3) and the camera (J8): the level built in code as its scene holds it, driven by mouse
// and touch input a frame at a time. Positions are world units on the play plane.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InputTests : GameTest
{
	/// <summary>
	/// Set by Level and read by the tests.
	/// </summary>
	GameObject m_Board, m_Character, m_Camera;
	UIProgressBar m_Gauge;

	static GameObject Make(string name, Vector3 position, int layer, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.position = position;
		go.layer = layer;
		return go;
	}

	// Camera at z -100 over the play plane, the UI manager, the physics world, the game mode with 1000 fuel and its gauge,
	// the springboard (launch clip of 1 s) under the character, the player input and its bubble prefab; mouse input.
	void Level(bool cameraScript)
	{
		// Layer 9 is used by the bubble prefab, layer 8 by the character and layer 10 by the
		// springboard.
		LayerMask.SetLayerName(8, "Player"); LayerMask.SetLayerName(9, "Bubble"); LayerMask.SetLayerName(10, "SpringBoard");
		GameObject bubble = Engine.Prefab(() => Make("Bubble", Vector3.zero, 9, typeof(SphereCollider), typeof(ColliderBox2D), typeof(BubbleBounce), typeof(MeshRenderer)));
		BubbleBounce bounce = bubble.GetComponent<BubbleBounce>();
		// The materials get names because the tests tell a bubble's state by its material's name.
		bounce.m_ShrinkTime = 0;
		bounce.m_InvalidBallMaterial = new Material { name = "invalid" };
		bounce.m_MovingBallMaterial = new Material { name = "moving" };
		bubble.renderer.material = new Material { name = "bubble" };
		// All level objects are created and wired within this scope, before the engine step after
		// it.
		using (Engine.DeferAwake()) {
			m_Camera = Make("Main Camera", new Vector3(0, 0, -100), 0, typeof(Camera));
			m_Camera.tag = "MainCamera";
			if (cameraScript) {
				FollowXY follow = m_Camera.AddComponent<FollowXY>();
				// The pan test depends on these bounds: x is clamped to ±400 at normal zoom, and z
				// ranges from -300 to -60.
				follow.m_CameraBoundsMin = new Vector3(-400, -400, -300);
				follow.m_CameraBoundsMax = new Vector3(400, 400, -60);
			}
			new GameObject("UI", typeof(UIManager));
			new GameObject("Physics", typeof(PhysicsWorld));
			new GameObject("GameManager", typeof(GameModeStrategy));
			m_Gauge = new GameObject("Fuel Gauge", typeof(UIProgressBar), typeof(FuelListener)).GetComponent<UIProgressBar>();
			m_Board = Make("SpringBoard", new Vector3(-40, -30, 0), 10, typeof(BoxCollider), typeof(MeshRenderer), typeof(Animation));
			m_Board.GetComponent<BoxCollider>().size = new Vector3(10, 4, 4);
			m_Board.renderer.material = new Material();
			m_Board.animation.clip = new AnimationClip("Launch", 1f);
			m_Character = Make("Character", new Vector3(-40, -24, 0), 8, typeof(SphereCollider), typeof(LaunchedObject), typeof(RigidBodyBox2D), typeof(RestartableObject));
			m_Character.transform.localScale = Vector3.one * 6;
			m_Character.GetComponent<RestartableObject>().m_InformCamera = true;
			PlayerInput input = new GameObject("PlayerInput").AddComponent<PlayerInput>();
			input.m_BubblePrefab = bubble;
			input.m_SpringBoard = m_Board;
			input.m_EffectNoFuel = Engine.Prefab(() => new GameObject("NoFuel", typeof(BasicEffect))).GetComponent<BasicEffect>();
		}
		Engine.Step();
		// Tests that use fingers turn this on themselves.
		Input.multiTouchEnabled = false;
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
		// The camera is at z -100, so the plane is 99 units away. The half height is 99 × tan(fov
		// / 2). A point at the camera's x and y maps to the screen centre, and one half-width to
		// the right maps to the screen's right edge.
		float depth = -1f - camera.transform.position.z;
		float halfHeight = depth * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), halfWidth = halfHeight * camera.aspect;
		return new Vector3((0.5f + (x - camera.transform.position.x) / (2 * halfWidth)) * UnityEngine.Screen.width,
			(0.5f + (y - camera.transform.position.y) / (2 * halfHeight)) * UnityEngine.Screen.height, 0);
	}

	static void Mouse(float x, float y, bool down, int frames = 1)
	{
		Input.mousePosition = Screen(x, y);
		Input.SetMouseButton(0, down);
		Engine.Step(frames);
	}

	// Press, drag to, release: a frame each.
	static void Stroke(float x0, float y0, float x1, float y1)
	{
		Mouse(x0, y0, true);
		Mouse(x1, y1, true);
		Mouse(x1, y1, false);
	}

	// One frame with these fingers (x, y pairs), all in the same phase.
	static void Fingers(TouchPhase phase, params float[] xy)
	{
		Touch[] touches = new Touch[xy.Length / 2];
		// Fingers keep their index as fingerId from frame to frame. An Ended frame is followed by
		// a frame with no touches, so the next Began starts afresh.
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
		// The size is twice the drag distance: 6 gives 12. The gauge previews 1 − 12/1000, while
		// fuel is only paid on release.
		Mouse(20, 20, true);
		Mouse(26, 20, true);
		BubbleBounce drawn = Assert.Single(Bubbles());
		Assert.Equal(12f, Size(drawn), 2);
		Assert.True(drawn.collider.isTrigger);
		Assert.Equal(0.988f, m_Gauge.Value, 3);
		Assert.Equal(1000f, Fuel());
		Mouse(40, 20, true);
		// A drag of 20 gives 30, not 40, and that 30 is paid on release.
		Assert.Equal(30f, Size(drawn));
		Mouse(40, 20, false);
		Assert.Equal(970f, Fuel());
		Assert.Equal(0.97f, m_Gauge.Value, 3);
		Assert.False(drawn.collider.isTrigger);

		Input.multiTouchEnabled = true;
		Fingers(TouchPhase.Began, -40, 30, -10, 30);
		Fingers(TouchPhase.Moved, -45, 30, -5, 30);
		BubbleBounce pinched = Assert.Single(Bubbles(), b => b != drawn);
		Assert.Equal(25f, Size(pinched), 2);
		Assert.Equal(-25f, pinched.transform.position.x, 2);
		Fingers(TouchPhase.Ended, -45, 30, -5, 30);
		// The pinched bubble of 25 takes the fuel from 970 to 945.
		Assert.Equal(945f, Fuel(), 2);

		Fingers(TouchPhase.Began, 20, 20);
		Fingers(TouchPhase.Ended, 20, 20);
		// Tapping the drawn bubble refunds its 30, and after 2 s it is gone.
		Assert.Equal(975f, Fuel(), 2);
		Engine.StepSeconds(2f);
		Assert.Equal(new[] { pinched }, Bubbles());
	}

	[Fact]
	public void BadSpotsNoFuelAndTheUIRefuseBubblesAndUndoBringsBackAMovedOne()
	{
		Level(false);
		// Drawn toward the character, the spot is invalid. On release the bubble falls back to 12,
		// its size at the drag of 6, and only that is paid.
		Mouse(-30, -24, true);
		Mouse(-24, -24, true);
		Mouse(-20, -24, true);
		BubbleBounce bubble = Assert.Single(Bubbles());
		Assert.Equal("invalid", bubble.renderer.sharedMaterial.name);
		Mouse(-20, -24, false);
		Assert.Equal(12f, Size(bubble), 2);
		Assert.Equal(988f, Fuel(), 2);
		Assert.Equal("bubble (Instance)", bubble.renderer.sharedMaterial.name);

		// A stroke that starts on the character makes nothing and costs nothing.
		Stroke(-40, -20, -38, -20);
		Assert.Single(Bubbles());
		Assert.Equal(0.988f, m_Gauge.Value, 3);

		// Holding for six frames on a bubble picks it up to move it. Released at the invalid spot,
		// it goes back to the last valid one on the input plane.
		Mouse(-30, -24, true, 6);
		Mouse(-30, 0, true);
		Mouse(-38, -28, true);
		Near(new Vector3(-38, -28, -1), bubble.transform.position);
		Mouse(-38, -28, false);
		Near(new Vector3(-30, 0, -1), bubble.transform.position);
		Messenger.BroadcastToAllListeners("Undo");
		// Undo returns the bubble to where it was drawn, at z 0.
		Near(new Vector3(-30, -24, 0), bubble.transform.position);
		// Dragged twice, it stays on the plane the input works on.
		for (int y = -24; y < 0; y += 12) {
			Mouse(-30, y, true, 6);
			Mouse(-30, y + 12, true);
			Mouse(-30, y + 12, false);
		}
		Near(new Vector3(-30, 0, -1), bubble.transform.position);

		UIButton pause = new GameObject("Pause").AddComponent<UIButton>();
		// The button covers the stroke's start, so the press goes to the UI.
		pause.transform.position = Screen(20, 20);
		pause.width = pause.height = 100;
		Stroke(20, 20, 30, 20);
		float low = 3f;
		Messenger<float>.BroadcastToAllListeners("SetFuel", ref low);
		// With 3 fuel the stroke is refused, the no-fuel effect is spawned and fuel is unchanged.
		Stroke(20, -20, 30, -20);
		Assert.Single(Bubbles());
		Assert.NotNull(GameObject.Find("NoFuel(Clone)"));
		Assert.Equal(3f, Fuel());
	}

	[Fact]
	public void ATapMakesTheSmallestBubbleAPinchOnABubbleResizesItWithARefundAndADragPans()
	{
		Level(false);
		Input.multiTouchEnabled = true;
		List<Vector3> pans = Heard<Vector3>("PanCamera");
		Fingers(TouchPhase.Began, 0, 0);
		Fingers(TouchPhase.Ended, 0, 0);
		BubbleBounce bubble = Assert.Single(Bubbles());
		// A tap makes the smallest bubble, size 10, costing 10.
		Assert.Equal(10f, Size(bubble));
		Assert.Equal(990f, Fuel());

		Fingers(TouchPhase.Began, -20, 0, 20, 0);
		// Two fingers on either side of the bubble refund its 10 as soon as they touch. Resizing
		// it to 20 then costs 20 on release.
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
		// The last move of a single finger was +2, and the pan goes the other way.
		Assert.Equal(-2f, pans[pans.Count - 1].x, 2);
	}

	[Fact]
	public void APullOnTheSpringboardLaunchesTheCharacterWithTheScaledForce()
	{
		Level(false);
		List<PlayerInput.ELaunchMode> modes = Heard<PlayerInput.ELaunchMode>("Launching");
		List<Vector3> shoves = Heard<Vector3>("ShovedOff");
		AnimationState launch = m_Board.animation["Launch"];
		// A quick tap deflates a bubble and lets go of it: the next press reaches the springboard.
		Stroke(20, 20, 26, 20);
		Mouse(20, 20, true);
		Mouse(20, 20, false);
		// The press lands on the springboard, 14 units above where the pull ends.
		Mouse(-40, -30, true);
		Assert.Equal(Color.green, m_Board.renderer.material.color);
		Mouse(-40, -44, true);
		Assert.Equal(0.24f, launch.normalizedTime, 4);
		Mouse(-40, -44, false);
		Assert.Equal(new[] { PlayerInput.ELaunchMode.Normal }, modes);
		// A pull of 14 gives a launch in Normal mode with this force.
		Near(new Vector3(4.8f, 4.8f, 0), Assert.Single(shoves));
		Assert.Equal(Color.white, m_Board.renderer.material.color);
		Assert.True(Ask<bool>("IsShovedOff"));
		Engine.StepSeconds(0.5f);
		Assert.True(m_Character.transform.position.y > -23f && m_Character.transform.position.x > -40f);
	}

	[Fact]
	public void AShortPullTakesTheLastShoveOrTheMinimumAndUndoRestoresThePreviousLaunch()
	{
		Level(false);
		AchievementLaunching launching = new GameObject("Achievements").AddComponent<AchievementLaunching>();
		launching.m_Achievement = 5; launching.m_AchievementMax = 6;
		List<PlayerInput.ELaunchMode> modes = Heard<PlayerInput.ELaunchMode>("Launching");
		List<Vector3> shoves = Heard<Vector3>("ShovedOff");
		List<int> achievements = new List<int>();
		Messenger<int, float>.AddListener(new GameObject("probe-achievement"), "Achievement", (ref int id, ref float p) => achievements.Add(id));
		GameObject launcher = new GameObject("Launcher"), ghost = new GameObject("Ghost", typeof(MeshRenderer), typeof(ShowGhostedPosition));
		launcher.transform.rotation = Quaternion.Euler(0, 0, 20);
		ghost.transform.parent = launcher.transform;
		Action launch = () => {
			Messenger.BroadcastToAllListeners("Restart");
			Stroke(-40, -30, -40, -30);
			Engine.Step();
		};

		launch();
		// With no pull at all, the launch uses Minimum mode and a force of (2, 2).
		Assert.Equal(0.1f, Ask<float>("GetLastShoveOff"), 4);
		launcher.transform.rotation = Quaternion.Euler(0, 0, 50);
		Engine.Step();
		// The ghost keeps the launcher's rotation from the last launch, not the launcher's current
		// one.
		Assert.Equal(20f, ghost.transform.eulerAngles.z, 2);
		Messenger.BroadcastToAllListeners("Restart");
		Mouse(-40, -30, true);
		Mouse(-40, -80, true);
		Mouse(-40, -80, false, 5);
		// Five frames after the long pull, only the first shove has been heard. The second comes
		// within ten more.
		Assert.Single(shoves);
		Engine.Step(10);
		Assert.Equal(new[] { PlayerInput.ELaunchMode.Minimum, PlayerInput.ELaunchMode.Maximum }, modes);
		// Minimum and Maximum launches give achievements 5 and 6.
		Assert.Equal(new[] { 5, 6 }, achievements);
		Near(new Vector3(2, 2, 0), shoves[0]);
		Near(new Vector3(10, 10, 0), shoves[1]);
		Assert.Equal(50f, Ask<float>("GetGhostedRotation"), 2);

		Messenger.BroadcastToAllListeners("Undo");
		Engine.Step();
		// Undo restores the ghosted rotation from before the last launch.
		Assert.Equal(20f, Ask<float>("GetGhostedRotation"), 2);
		launch();
		Near(new Vector3(2, 2, 0), shoves[2]);
		float ahead = 80f;
		Messenger<float>.BroadcastToAllListeners("SetGhostedRotation", ref ahead);
		Assert.Equal(80f, Ask<float>("GetGhostedRotation"), 2);
	}

	static T Control<T>(string name, Type listener) where T : UIControl
	{
		GameObject go = new GameObject(name, typeof(MeshRenderer), typeof(T), listener);
		T control = go.GetComponent<T>();
		// The button calls OnPress on the listener component of its own object.
		control.scriptWithMethodToInvoke = (MonoBehaviour)go.GetComponent(listener);
		control.methodToInvoke = "OnPress";
		return control;
	}

	[Fact]
	public void TheCameraIntroEndsOnAClickThenTheCameraFollowsZoomsPansAndRefocuses()
	{
		List<bool> shown = Heard<bool>("DisplayUI");
		Level(true);
		UIStateToggleBtn zoom = Control<UIStateToggleBtn>("Zoom", typeof(ZoomListener));
		zoom.stateCount = 3;
		UIButton focus = Control<UIButton>("Focus", typeof(FocusListener));
		// The intro starts with the camera at z -300 and ends only after a click.
		Near(new Vector3(0, 0, -300), m_Camera.transform.position);
		Engine.StepSeconds(1f);
		Assert.Empty(shown);
		Mouse(0, 0, true);
		Mouse(0, 0, false);
		Engine.StepSeconds(2f);
		Assert.Single(shown);
		Near(new Vector3(-40, -24, -100), m_Camera.transform.position);

		foreach (int level in new[] { 2, 1, 0 }) {
			zoom.Tap();
			Engine.StepSeconds(3f);
			Assert.Equal(level, zoom.StateNum);
			// The zoom states map to z values: state 0 to -100, state 1 to -60 and state 2 to
			// -300.
			Assert.Equal(new[] { -100f, -60f, -300f }[level], m_Camera.transform.position.z, 2);
		}
		// A drag with the right button pans; the camera moves against it.
		Input.SetMouseButton(1, true);
		// All three screen points are computed before any step, so they are measured from the
		// camera at x -40. Dragging 10 units right moves the camera 10 to the left.
		foreach (Vector3 p in new[] { Screen(0, 0), Screen(5, 0), Screen(10, 0) }) { Input.mousePosition = p; Engine.Step(); }
		Input.SetMouseButton(1, false);
		Near(new Vector3(-50, -24, -100), m_Camera.transform.position);
		focus.Tap();
		Engine.StepSeconds(2f);
		Near(new Vector3(-40, -24, -100), m_Camera.transform.position);
	}

	[Fact]
	public void PansAreClampedToBoundsThatWidenWhenZoomedInAndStopInACinematic()
	{
		List<bool> shown = Heard<bool>("DisplayUI");
		Level(true);
		Engine.StepSeconds(5f);
		Assert.Single(shown);
		Vector3 pan = new Vector3(500, 0, 0);
		Messenger<Vector3>.BroadcastToAllListeners("PanCamera", ref pan);
		// The pan of 500 is clamped to the bound of 400.
		Near(new Vector3(400, -24, -100), m_Camera.transform.position);
		Messenger.BroadcastToAllListeners("Zoom");
		Messenger.BroadcastToAllListeners("Zoom");
		Messenger<Vector3>.BroadcastToAllListeners("PanCamera", ref pan);
		Engine.StepSeconds(3f);
		// Zoomed in to z -60, the clamp allows more than 400.
		Near(new Vector3(434.64f, -24, -60), m_Camera.transform.position);

		m_Character.transform.position = new Vector3(0, 10, 0);
		Engine.StepSeconds(3f);
		Near(new Vector3(0, 10, -100), m_Camera.transform.position);
		Vector3 shot = new Vector3(100, 50, -150);
		// A centred shot holds the camera there: the pan and the character's move are both
		// ignored.
		Messenger<Vector3>.BroadcastToAllListeners("CenterCamera", ref shot);
		Messenger<Vector3>.BroadcastToAllListeners("PanCamera", ref pan);
		m_Character.transform.position = new Vector3(-20, 0, 0);
		Engine.StepSeconds(3f);
		Near(shot, m_Camera.transform.position);
	}

	[Fact]
	public void TheTrailClearsOnShoveOffThenFollowsAndIsKeptOnFail()
	{
		Level(false);
		GameObject trail = new GameObject("Trail", typeof(TrailRenderer), typeof(Animation));
		trail.layer = 12;
		TrailRenderer renderer = trail.GetComponent<TrailRenderer>();
		renderer.time = 2f;
		PreviousTrail previous = trail.AddComponent<PreviousTrail>();
		previous.m_CameraBoundsMin = new Vector3(-1000, -1000, -10);
		previous.m_CameraBoundsMax = new Vector3(1000, 1000, 10);
		Transform target = new GameObject("Target").transform;
		Messenger<Transform>.BroadcastToAllListeners("FollowMe", ref target);
		Engine.StepSeconds(3f);
		Vector3 force = new Vector3(10, 10, 0);
		Messenger<Vector3>.BroadcastToAllListeners("ShovedOff", ref force);
		// On shove-off the trail time drops to 0, clearing the trail, and is back to 2 on the next
		// frame. During flight the camera culls the trail's layer 12.
		Assert.Equal(0f, renderer.time);
		Engine.Step();
		Assert.Equal(2f, renderer.time);
		Assert.Equal(~(1 << 12), Camera.main.cullingMask);
		target.position = new Vector3(-30, -10, 0);
		Engine.StepSeconds(3f);
		Near(new Vector3(-30, -10, 0), trail.transform.position);

		Messenger.BroadcastToAllListeners("Fail");
		// On Fail the trail keeps its points and stops following the target. Restart culls nothing
		// again.
		Assert.Equal(9999f, renderer.time);
		target.position = new Vector3(0, 30, 0);
		Engine.StepSeconds(1f);
		Near(new Vector3(-30, -10, 0), trail.transform.position);
		Messenger.BroadcastToAllListeners("Restart");
		Assert.Equal(-1, Camera.main.cullingMask);
	}

	[Fact]
	public void TheEyesLookAtTheFollowedTargetOrElseAtThePointer()
	{
		Level(false);
		BettyDavisEyes[] eyes = new BettyDavisEyes[2];
		using (Engine.DeferAwake())
			for (int i = 0; i < 2; i++) {
				eyes[i] = new GameObject("Eyes").AddComponent<BettyDavisEyes>();
				eyes[i].m_LeftEye = new GameObject("Left Eye").transform;
				eyes[i].m_RightEye = new GameObject("Right Eye").transform;
				eyes[i].m_RightEye.parent = eyes[i].transform;
				eyes[i].m_FollowPlayer = i == 0;
			}
		// The first pair of eyes follows the character at x -40. The second pair follows the
		// pointer.
		Transform target = m_Character.transform;
		Messenger<Transform>.BroadcastToAllListeners("FollowMe", ref target);
		Input.mousePosition = Screen(50, 0);
		Engine.Step(2);
		// Turned by the offset over 75, in radians: -40 gives -0.53, the pointer's 50.5 gives 0.67.
		Assert.Equal(Mathf.Sin(-40f / 75f), eyes[0].m_LeftEye.forward.x, 2);
		Assert.Equal(Mathf.Sin(50.5f / 75f), eyes[1].m_RightEye.forward.x, 2);
		// The character turns after Awake: its eyes turn with it.
		eyes[1].transform.rotation = Quaternion.Euler(0, 0, 90);
		Engine.Step();
		Near(eyes[1].transform.up, eyes[1].m_RightEye.up);
	}
}
