// J4 (bodies fall, bounce off bubbles, wind, pause) and J5 (stars and bricks), through the Box2D scripts as a level holds them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds a small level through Level, advances the engine by steps or seconds, and then
/// checks positions, speeds, the messages collected in m_Heard and the score text.
/// </summary>
public class PhysicsTests : GameTest
{
	// Records the physics step of the messages the Box2D scripts send to its object.
	class Probe : MonoBehaviour
	{
		/// <summary>
		/// Each list holds the physics step number current when a message arrived. Two equal
		/// entries in a row mean the message came twice in one step, and steps differing by one
		/// mean it came on consecutive steps. The tests count bounces by Impulses, wind pushes by
		/// Forces and sensor reports by Triggers.
		/// </summary>
		public List<uint> Triggers = new List<uint>(), Forces = new List<uint>(), Impulses = new List<uint>();
		/// <summary>
		/// The method names match the messages the Box2D scripts send. Only the step is kept, so
		/// PhysicsWorld.m_Inst must exist whenever one of them arrives.
		/// </summary>
		void HandleTrigger(GameObject other) { Triggers.Add(PhysicsWorld.m_Inst.m_Step); }
		void OnAddForce(Vector2 force) { Forces.Add(PhysicsWorld.m_Inst.m_Step); }
		void OnAddImpulse(RigidBodyBox2D.SImpulse impulse) { Impulses.Add(PhysicsWorld.m_Inst.m_Step); }
	}

	// Counts the instances made of the prefab it sits on.
	readonly List<string> m_Heard = new List<string>();
	/// <summary>
	/// The game manager made inside the scene builder, kept so a test can change its settings after
	/// the load, as the star test does with m_StarScoreMultiplier.
	/// </summary>
	GameModeStrategy m_Mode;

	/// <summary>
	/// Registers scene "W1-L1", whose builder creates the physics world, the game manager and the
	/// score display before the test's own objects, and then loads it. The listeners are added
	/// afterwards on an "ear" object that is not part of the builder.
	/// </summary>
	void Level(Action build)
	{
		Engine.RegisterScene("W1-L1", () => {
			new GameObject("Physics").AddComponent<PhysicsWorld>();
			m_Mode = new GameObject("GameManager").AddComponent<GameModeStrategy>();
			GameObject score = new GameObject("Score");
			score.AddComponent<SpriteText>();
			score.AddComponent<ScoreListener>();
			build();
		});
		Application.LoadLevel("W1-L1");
		GameObject ear = new GameObject("ear");
		// Each entry is the message name plus its first argument: the points for Bounced, the
		// bubble's tag for Popped and only the id for Achievement. This yields entries such as
		// "Bounced 10", "Popped Brick" and "Achievement 10".
		Messenger<int>.AddListener(ear, "Bounced", (ref int s) => m_Heard.Add("Bounced " + s));
		Messenger<string>.AddListener(ear, "Popped", (ref string tag) => m_Heard.Add("Popped " + tag));
		Messenger<int, float>.AddListener(ear, "Achievement", (ref int id, ref float p) => m_Heard.Add("Achievement " + id));
		Messenger.AddListener(ear, "CollectedStar", () => m_Heard.Add("CollectedStar"));
	}

	/// <summary>
	/// A dynamic ball of radius 0.5 centred at (x, y). The Probe records what the Box2D scripts
	/// send it.
	/// </summary>
	static GameObject Character(float x, float y)
	{
		GameObject c = new GameObject("Character");
		c.transform.position = new Vector3(x, y, 0);
		c.AddComponent<Rigidbody>();
		c.AddComponent<SphereCollider>().radius = 0.5f;
		c.AddComponent<RigidBodyBox2D>();
		c.AddComponent<PausePhysics>();
		c.AddComponent<Probe>();
		return c;
	}

	/// <summary>
	/// A box w by h centred at (x, y) with no Rigidbody. With trigger set it acts as a sensor zone,
	/// as the wind test uses it; otherwise it is solid ground.
	/// </summary>
	static GameObject Box(string name, float x, float y, float w, float h, bool trigger)
	{
		GameObject b = new GameObject(name);
		b.transform.position = new Vector3(x, y, 0);
		BoxCollider box = b.AddComponent<BoxCollider>();
		box.size = new Vector3(w, h, 1);
		box.isTrigger = trigger;
		b.AddComponent<ColliderBox2D>();
		return b;
	}

	/// <summary>
	/// maxBounces is how many bounces it takes before popping: with 2, J4 hears two "Bounced"
	/// messages and then "Popped". With m_ShrinkTime at 0 and no damage materials, the bounce count
	/// alone decides this.
	/// </summary>
	static GameObject Bubble(string tag, float x, float y, float scale, int maxBounces)
	{
		GameObject b = new GameObject("Bubble");
		b.tag = tag;
		b.transform.position = new Vector3(x, y, 0);
		b.transform.localScale = Vector3.one * scale;
		b.AddComponent<SphereCollider>();
		BubbleBounce bounce = b.AddComponent<BubbleBounce>();
		bounce.m_ShrinkTime = 0;
		bounce.m_MaxBounces = maxBounces;
		bounce.m_DamageMaterials = new BubbleBounce.DamageMaterials[0];
		b.AddComponent<ColliderBox2D>();
		return b;
	}

	/// <summary>
	/// The body answers OnGetVelocity by filling the MessageArgs it is handed, and the value left
	/// in it is returned.
	/// </summary>
	static float Speed(GameObject go)
	{
		Box2DHelpers.MessageArgs<float> args = new Box2DHelpers.MessageArgs<float>();
		go.SendMessage("OnGetVelocity", args);
		return args.Value;
	}

	/// <summary>
	/// Each true adds one pause request and each false releases one. The world stays paused until
	/// all requests are released.
	/// </summary>
	static void Pause(bool pause) { Messenger<bool>.BroadcastToAllListeners("PauseWorld", ref pause); }

	/// <summary>
	/// The text that ScoreListener keeps on the Score object, for example "Score: 10" after one
	/// bounce.
	/// </summary>
	static string ScoreText() { return GameObject.Find("Score").GetComponent<SpriteText>().Text; }

	[Fact]
	public void J4_CharacterFallsBouncesOffABubbleUntilItPopsThenLandsOnTheGroundAndRests()
	{
		GameObject character = null, bubble = null;
		Level(() => {
			Box("Ground", 0, -4, 20, 1, false);
			bubble = Bubble("Untagged", 0, 0, 2, 2);
			// The shrink is slow enough that the bubble is still between 0.1 and 1.5 in scale six
			// seconds after popping, and it is gone six seconds later.
			bubble.GetComponent<BubbleBounce>().m_ShrinkRate = 0.003f;
			character = Character(0, 3);
		});
		Engine.Step(30);
		Assert.InRange(character.transform.position.y, 1.6f, 2.6f);
		Assert.Empty(m_Heard);

		Engine.StepSeconds(1f);
		// One bounce in the first second, worth 10 points.
		Assert.Equal(new[] { "Bounced 10" }, m_Heard);
		Assert.Equal("Score: 10", ScoreText());
		Assert.Single(character.GetComponent<Probe>().Impulses);
		Assert.True(character.transform.position.y > 2.6f);

		Engine.StepSeconds(4f);
		Assert.Equal(new[] { "Bounced 10", "Bounced 10", "Popped Untagged" }, m_Heard);
		Assert.Equal("Score: 20", ScoreText());

		// Its body goes at once while it shrinks: the character falls through to the ground and stays there.
		Engine.StepSeconds(6f);
		Assert.InRange(bubble.transform.localScale.x, 0.1f, 1.5f);
		// The ground's top is at -4 + 0.5 = -3.5, so a ball of radius 0.5 resting on it has its
		// centre at -3.
		Assert.Equal(-3f, character.transform.position.y, 2);
		Assert.Equal(0f, character.transform.position.x, 3);
		Assert.True(Speed(character) < 0.2f);
		Engine.StepSeconds(6f);
		Assert.True(bubble == null);
	}

	// A box lying on a face touches at the face's middle, so its weight neither turns nor moves it.
	[Fact]
	public void BoxLyingOnItsFaceStaysAtRest()
	{
		GameObject crate = null;
		Level(() => {
			Box("Ground", 0, -1, 40, 2, false);
			crate = new GameObject("Crate");
			crate.transform.position = new Vector3(0, 1, 0);
			crate.AddComponent<Rigidbody>();
			crate.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
			crate.AddComponent<RigidBodyBox2D>();
		});
		Engine.StepSeconds(3f);
		// The ground's top is at -1 + 1 = 0 and the crate's half height is 1. It starts exactly at
		// rest at y = 1, so any drift would show here.
		Assert.Equal(new Vector3(0, 1, 0), crate.transform.position);
		Assert.Equal(0f, crate.transform.rotation.eulerAngles.z);
		Assert.Equal(0f, Speed(crate));
	}

	// A body whose collider sits off its origin turns about the collider's middle: it lands without spinning,
	// even after a pause.
	[Fact]
	public void BodyWithAnOffCentreColliderLandsWithoutSpinning()
	{
		GameObject ball = null;
		Level(() => { Box("Ground", 0, -1, 40, 2, false); ball = Character(0, 3); ball.GetComponent<SphereCollider>().center = new Vector3(1, 0, 0); });
		Engine.Step(10);
		Pause(true);
		Pause(false);
		Engine.StepSeconds(2f);
		Assert.Equal(0f, Mathf.DeltaAngle(0f, ball.transform.eulerAngles.z), 2);
		// The collider is offset along x only, so resting on ground whose top is at 0 puts the
		// ball at y = 0.5.
		Assert.Equal(0.5f, ball.transform.position.y, 2);
	}

	[Fact]
	public void ImpulseMovesAndSpinsTheCharacterAndPauseFreezesThenGivesBackItsVelocity()
	{
		GameObject character = null;
		Level(() => { Box("Ground", 0, 0, 40, 1, false); character = Character(0, 1); });
		Engine.Step(20);
		// The ground's top is at 0.5, so the ball of radius 0.5 rests at y = 1.
		Assert.Equal(1f, character.transform.position.y, 2);

		// A push of (2, 6) applied off the centre. It lifts the character, moves it right and
		// spins it with a negative angular velocity.
		character.SendMessage("OnAddImpulse", new RigidBodyBox2D.SImpulse(new Vector2(2, 6), new Vector2(0, 0.5f)));
		Engine.Step(10);
		Assert.True(character.transform.position.y > 1.8f && character.transform.position.x > 0.2f);
		Box2DHelpers.MessageArgs<float> spin = new Box2DHelpers.MessageArgs<float>();
		character.SendMessage("OnGetAngularVelocity", spin);
		Assert.True(spin.Value < -0.5f);
		Assert.NotEqual(0f, character.transform.rotation.eulerAngles.z);

		float speed = Speed(character);
		Vector3 at = character.transform.position;
		// Two requests are made here, so two releases are needed before the velocity returns.
		Pause(true);
		Pause(true);
		Assert.True(Ask<bool>("IsPaused"));
		Engine.Step(20);
		Assert.Equal(at, character.transform.position);
		Assert.Equal(0f, Speed(character));

		// Requests nest: the first release leaves the world paused.
		Pause(false);
		Engine.Step(5);
		Assert.True(Ask<bool>("IsPaused"));
		Assert.Equal(at, character.transform.position);

		Pause(false);
		Assert.False(Ask<bool>("IsPaused"));
		// Release hands back the speed the body had when it was paused.
		Assert.Equal(speed, Speed(character), 4);
		Engine.Step(5);
		Assert.True(character.transform.position.x > at.x);

		// Restart drops the requests; an unmatched release does not count below zero.
		Pause(true);
		// Restart clears all pending requests. The release that follows then has nothing to undo,
		// and a single new request is enough to pause again.
		Messenger.BroadcastToAllListeners("Restart");
		Assert.False(Ask<bool>("IsPaused"));
		Pause(false);
		Pause(true);
		Assert.True(Ask<bool>("IsPaused"));
	}

	[Fact]
	public void BubblePushesOncePerStepWhenTwoOfItsShapesAreHitAndFollowsItsMovesAndScale()
	{
		GameObject character = null, twin = null, moved = null;
		Level(() => {
			// A bubble at x = -0.4 with a child sphere at +0.8 has shapes centred at -0.4 and 0.4.
			// A character dropped at x = 0 touches both, yet gets one impulse.
			twin = Bubble("Untagged", -0.4f, 0, 1, 3);
			GameObject second = new GameObject("Second");
			second.transform.parent = twin.transform;
			second.transform.localPosition = new Vector3(0.8f, 0, 0);
			second.AddComponent<SphereCollider>();
			character = Character(0, 3);
			moved = Bubble("Untagged", 10, 0, 1, 3);
		});
		Engine.StepSeconds(2f);
		Probe probe = character.GetComponent<Probe>();
		Assert.Equal(new[] { "Bounced 10" }, m_Heard);
		Assert.Single(probe.Impulses);

		// The player drags the other bubble under the character and inflates it.
		UnityEngine.Object.Destroy(twin);
		Engine.Step();
		float scale = 4f, final = 0f;
		// Scales the other bubble to 4 before it is moved under the character. The second impulse
		// must then come from this bubble at its new place and size.
		Messenger<float, float>.Broadcast(moved, "Scale", ref scale, ref final);
		Engine.Step();
		moved.transform.position = new Vector3(0, -3, 0);
		for (int i = 0; i < 300 && probe.Impulses.Count < 2; i++) Engine.Step();
		Assert.Equal(2, probe.Impulses.Count);
		Assert.InRange(character.transform.position.y, -1.3f, -0.9f);
	}

	// With no Box2D world, Unity's own collision reaches the bubble: it bounces, and its wobble swings below and
	// above its size before it rests there.
	[Fact]
	public void BubbleWithoutABox2DWorldBouncesAndWobblesBothWaysAroundItsSize()
	{
		PhysicsWorld.m_Inst = null; // as in a run where no level has made one yet
		int bounces = 0;
		Messenger<int>.AddListener(new GameObject("ear"), "Bounced", (ref int s) => bounces++);
		GameObject bubble = Bubble("Untagged", 0, 0, 4, 3);
		bubble.GetComponent<BubbleBounce>().m_Wobble = true;
		Engine.Step();
		// Sends the collision message straight to the bubble, as Unity's own collision would
		// without a Box2D world.
		bubble.SendMessage("OnCollisionEnter", new Collision { collider = new GameObject("Character").AddComponent<SphereCollider>() });
		Assert.Equal(1, bounces);
		float min = 4f, max = 4f;
		for (int i = 0; i < 50; i++) { Engine.Step(); min = Mathf.Min(min, bubble.transform.localScale.x); max = Mathf.Max(max, bubble.transform.localScale.x); }
		// From a size of 4, the wobble reaches half the size (2) and 1.25 times it (5) before
		// settling back at 4.
		Assert.Equal(new[] { 2f, 5f, 4f }, new[] { min, max, bubble.transform.localScale.x });
		Assert.False(bubble.collider.isTrigger);
	}

	// A root with no collider of its own: each child's shape sits and turns by the child's own transform, the
	// root's turn coming once, from the body.
	[Fact]
	public void BodyFromChildCollidersOnlyPlacesAndTurnsEachShapeByItsChild()
	{
		Level(() => { });
		GameObject root = new GameObject("Root"), cap = new GameObject("Capsule");
		root.transform.rotation = Quaternion.Euler(0, 0, 90);
		cap.transform.parent = root.transform;
		cap.transform.localPosition = new Vector3(2, 0, 0);
		cap.transform.localRotation = Quaternion.identity;
		CapsuleCollider capsule = cap.AddComponent<CapsuleCollider>();
		capsule.direction = 0; capsule.height = 6; capsule.radius = 1;
		// The body takes the root's 90 degree turn as its angle, pi / 2.
		Box2DX.Dynamics.Body body = Box2DHelpers.CreateBodyFromObject(root, true, 0);
		Assert.Equal(Mathf.PI / 2, body.GetAngle(), 4);
		// For the capsule along x with height 6 and radius 1, the straight middle spans 6 - 2 = 4,
		// centred at local x = 2. That gives corners (0, -1) and (4, 1) in the child's own frame,
		// with the root's turn not applied a second time.
		Box2DX.Common.Vec2[] box = ((Box2DX.Collision.PolygonShape)body.GetShapeList().GetNext().GetNext()).GetCoreVertices();
		Assert.Equal(new[] { 0f, -1f, 4f, 1f }, new[] { box[0].X, box[0].Y, box[2].X, box[2].Y }.Select(f => (float)Math.Round(f, 4)));
	}

	[Fact]
	public void WindPushesOncePerStepWhileItsSensorReportsEveryStepOfTheOverlap()
	{
		GameObject character = null, wind = null;
		Level(() => {
			// The zone has two sensor shapes, its own 4 by 4 box and the child Gust's. The
			// character starts at y = 4, above the zone's top at 2, and falls in.
			wind = Box("Wind", 0, 0, 4, 4, true);
			GameObject gust = new GameObject("Gust");
			gust.transform.parent = wind.transform;
			gust.transform.localPosition = Vector3.zero;
			gust.AddComponent<BoxCollider>().size = new Vector3(4, 4, 1);
			wind.AddComponent<WindForce>().m_Force = new Vector3(0, 20, 0);
			wind.AddComponent<Probe>();
			character = Character(0, 4);
		});
		Engine.StepSeconds(1.5f);
		List<uint> triggers = wind.GetComponent<Probe>().Triggers, forces = character.GetComponent<Probe>().Forces;
		Assert.True(forces.Count > 20);
		// Two sensor shapes report each step, the zone pushes once, on every step after the first contact.
		Assert.Equal(2 * forces.Count, triggers.Count);
		// Pushes come on consecutive steps, and the first push shares its step with the first
		// sensor report.
		for (int i = 1; i < forces.Count; i++) Assert.Equal(forces[i - 1] + 1, forces[i]);
		Assert.Equal(forces[0], triggers[0]);
		// The push beats gravity: the character comes back up inside the zone instead of falling through.
		Assert.InRange(character.transform.position.y, -2.5f, 2.5f);

		UnityEngine.Object.Destroy(wind);
		Engine.StepSeconds(2f);
		// With the zone destroyed, nothing holds the character up, and it falls below -5.
		Assert.True(character.transform.position.y < -5f);
	}

	[Fact]
	public void J5_StarOnTheCharactersPathIsCollectedOnceAndScores()
	{
		GameObject character = null, star = null;
		Level(() => {
			star = new GameObject("Star");
			star.tag = "Star";
			// The star lies on the arc that the (4, 6) impulse gives a character starting at the
			// origin. It is still there after 0.3 seconds and collected by 0.6.
			star.transform.position = new Vector3(2, 2.2f, 0);
			star.AddComponent<SphereCollider>().isTrigger = true;
			star.AddComponent<EatCarrot>();
			character = Character(0, 0);
		});
		// Set after the load because m_Mode only exists once the scene builder has run. One star
		// then scores 250.
		m_Mode.m_StarScoreMultiplier = 250;
		character.SendMessage("OnAddImpulse", new RigidBodyBox2D.SImpulse(new Vector2(4, 6)));
		Engine.StepSeconds(0.3f);
		Assert.True(star != null);
		Assert.Empty(m_Heard);

		Engine.StepSeconds(0.3f);
		Assert.Equal(new[] { "CollectedStar" }, m_Heard);
		Assert.True(star == null);
		Assert.Equal("Score: 250", ScoreText());
		float x = character.transform.position.x;

		// The star does not stop the character.
		Engine.StepSeconds(0.5f);
		Assert.True(character.transform.position.x > x + 1f);
		Assert.Equal(new[] { "CollectedStar" }, m_Heard);
	}

	[Fact]
	public void OnlyPoppingTheLastBrickAwardsAchievement10()
	{
		GameObject character = null;
		Level(() => {
			// Bricks at y = 0 and -10 with an untagged bubble between them, each popping after one
			// bounce. The character drops through all three in turn.
			Bubble("Brick", 0, 0, 1, 1);
			Bubble("Untagged", 0, -5, 1, 1);
			Bubble("Brick", 0, -10, 1, 1);
			character = Character(0, 2);
		});
		Engine.StepSeconds(1f);
		Assert.Equal(new[] { "Bounced 10", "Popped Brick" }, m_Heard);

		// Steps until the third impulse or a cap of 1000 steps. The expected sequence shows
		// Achievement 10 only for the last brick, just before it pops.
		for (int i = 0; i < 1000 && character.GetComponent<Probe>().Impulses.Count < 3; i++) Engine.Step();
		Assert.Equal(new[] { "Bounced 10", "Popped Brick", "Bounced 10", "Popped Untagged", "Bounced 10", "Achievement 10", "Popped Brick" }, m_Heard);
		Engine.Step(10);
		// Ten more steps leave no object tagged Brick.
		Assert.Empty(GameObject.FindGameObjectsWithTag("Brick"));
	}
}
