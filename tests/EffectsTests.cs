/*
 * Tests for pooled effect prefabs (sound, particles, lightning, chained effects and clips added to
 * the source), effects started by collisions and by animation events, UV randomizing, mesh
 * combining and the audio mix settings. Each test builds its objects in code, advances the engine
 * by frames or seconds, and checks positions, playing state and pooling by reading the objects
 * back. Camera, EffectPrefab and Playing are shared by most effect tests, so a test's timing rests
 * on the sound and particle lengths passed to EffectPrefab. AudioSettingsTests reads the music
 * through the mixer's own AudioSource and drives mixes with Messenger broadcasts.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectsTests : GameTest
{
	/// <summary>
	/// Internal so that AudioSettingsTests can also set up a main camera, ten units back from the
	/// origin, before it builds objects.
	/// </summary>
	internal static void Camera()
	{
		new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0f, 0f, -10f);
	}

	/// An effect prefab: a sound and particles living that long; looping ones with loop.
	static T EffectPrefab<T>(string name, float soundLength, float particleLife, bool loop = false) where T : BasicEffect
	{
		// The prefab's lifetime comes from its parts. The sound lasts soundLength, and every
		// particle lives particleLife, because minimum and maximum energy are equal. A test can
		// therefore count in seconds when an instance finishes.
		return Engine.Prefab(() => {
			GameObject go = new GameObject(name);
			// Looping is set on the particles and on the sound together, so a looping prefab loops
			// in both parts.
			go.AddComponent<T>().m_LoopParticles = loop;
			AudioSource sound = go.AddComponent<AudioSource>();
			sound.clip = AudioClip.Create(name, soundLength);
			sound.loop = loop;
			ParticleEmitter particles = go.AddComponent<ParticleEmitter>();
			particles.minEnergy = particles.maxEnergy = particleLife;
			particles.emit = true;
			go.AddComponent<ParticleAnimator>().autodestruct = true;
			return go;
		}).GetComponent<T>();
	}

	static BasicEffect[] Playing(string name)
	{
		// Clones carry the "(Clone)" suffix and the prefab does not, so only spawned instances are
		// counted.
		return UnityEngine.Object.FindObjectsOfType(typeof(BasicEffect)).Cast<BasicEffect>().Where(e => e.name == name + "(Clone)").ToArray();   // active ones
	}

	[Fact]
	public void PlayedEffectRunsItsPartsThenGoesBackToItsPoolAndIsReusedElsewhere()
	{
		Camera();
		// Smoke lasts 1 s through its particles. It is started by the spark through m_ChainEffect.
		BasicEffect smoke = EffectPrefab<BasicEffect>("Smoke", 0.1f, 1f);
		// The spark's own parts last 0.3 s (sound), 0.5 s (particles), 0.2 s (lightning) and 0.4 s
		// (clip on the source). Its longest part is 0.5 s.
		BasicEffect spark = Engine.Prefab(() => {
			GameObject go = EffectPrefab<BasicEffect>("Spark", 0.3f, 0.5f).gameObject;
			go.AddComponent<LineRenderer>();
			go.AddComponent<Lightning>().m_Duration = 0.2f;
			BasicEffect effect = go.GetComponent<BasicEffect>();
			effect.m_AnimationToPlayOnObject = new AnimationClip("wobble", 0.4f);
			effect.m_ChainEffect = smoke;
			return go;
		}).GetComponent<BasicEffect>();
		GameObject bubble = new GameObject("Bubble"), star = new GameObject("Star");
		bubble.transform.position = new Vector3(3f, 4f, 0f);
		star.transform.position = new Vector3(8f, 4f, 0f);

		// The source places the effect, and the target gives the end of the lightning bolt. The
		// chained smoke starts at once.
		BasicEffect first = BasicEffect.PlayEffect(bubble, spark, star);
		Assert.Equal(new Vector3(3f, 4f, 0f), first.transform.position);
		Assert.True(first.audio.isPlaying && first.particleEmitter.particleCount > 0);
		LineRenderer bolt = first.GetComponent<LineRenderer>();
		Assert.Equal(new Vector3(8f, 4f, 0f), bolt.GetPosition(bolt.positionCount - 1));
		Assert.Single(Playing("Smoke"));
		// This is the name under which the play added its wobble clip to the source's animation.
		// It is checked again after the effect ends.
		string firstClip = bubble.animation.Cast<AnimationState>().Single(s => s.enabled).name;

		// At 0.6 s the spark's 0.5 s parts are over, but the smoke's 1 s particles are not.
		Engine.StepSeconds(0.6f);
		Assert.True(first.gameObject.active);   // the chained smoke still lives
		// At 1.2 s the smoke is also done. The spark goes back to the pool, and the clip it added
		// is gone from the source.
		Engine.StepSeconds(0.6f);
		Assert.False(first.gameObject.active || Playing("Smoke").Any());
		Assert.Null(bubble.animation[firstClip]);

		// The second play returns the same pooled instance, now at the star.
		Assert.Same(first, BasicEffect.PlayEffect(star, spark));
		Assert.Equal(new Vector3(8f, 4f, 0f), first.transform.position);
		Assert.True(first.audio.isPlaying);
		Assert.Null(first.GetComponent<Lightning>().targetTransform);   // played with no target: no bolt to the last one
		Assert.Equal(0, bolt.positionCount);
		// The clip added to the star has a different name from the one the first play added to the
		// bubble.
		Assert.NotEqual(firstClip, star.animation.Cast<AnimationState>().Single(s => s.enabled).name);
	}

	[Fact]
	public void AnAttachedEffectFollowsItsSourceAndLeavesItWhereItIs()
	{
		Camera();
		BasicEffect flame = EffectPrefab<BasicEffect>("Flame", 0.3f, 0.5f);
		flame.m_Attach = true;
		GameObject character = new GameObject("Character"), jetpack = new GameObject("Jetpack");
		character.transform.position = new Vector3(2f, 1f, 0f);
		jetpack.transform.parent = character.transform;
		// The jetpack's world position is (2, 1.5, 0). The played effect must start there and must
		// not move the jetpack itself.
		jetpack.transform.localPosition = new Vector3(0f, 0.5f, 0f);

		BasicEffect played = BasicEffect.PlayEffect(jetpack, flame);
		Assert.Equal(new Vector3(0f, 0.5f, 0f), jetpack.transform.localPosition);
		Assert.Equal(new Vector3(2f, 1.5f, 0f), played.transform.position);
		// Only the parent moves, by 2 in x. The effect still follows one frame later.
		character.transform.position = new Vector3(4f, 1f, 0f);
		Engine.Step();
		Assert.Equal(new Vector3(4f, 1.5f, 0f), played.transform.position);
	}

	[Fact]
	public void StopEffectStopsOnlyTheLoopingParts()
	{
		Camera();
		BasicEffect hum = Engine.Prefab(() => {
			// Looping hum, with 1 s sound and 0.5 s particles. Its child ping has a 0.8 s clip
			// that does not loop.
			GameObject go = EffectPrefab<BasicEffect>("Hum", 1f, 0.5f, true).gameObject;
			GameObject ping = new GameObject("Ping");
			ping.AddComponent<AudioSource>().clip = AudioClip.Create("ping", 0.8f);
			ping.AddComponent<AudioEmitter>();
			ping.transform.parent = go.transform;
			return go;
		}).GetComponent<BasicEffect>();
		BasicEffect instance = BasicEffect.PlayEffect(new GameObject("Source"), hum);
		BasicEffect kept = instance;
		AudioSource ping = instance.transform.Find("Ping").audio;
		Engine.StepSeconds(0.2f);
		// The ref variable is set to null; kept still holds the instance, so the test can check
		// it.
		BasicEffect.StopEffect(ref instance);
		Assert.Null(instance);
		// Stopping ends the looping sound and further emission, while the non-looping ping keeps
		// playing and particles already emitted live on.
		Assert.False(kept.audio.isPlaying || kept.particleEmitter.emit);
		Assert.True(ping.isPlaying && kept.particleEmitter.particleCount > 0);
		// At 0.6 s since play, the ping (0.8 s) is still going and the particles emitted up to 0.2
		// s live until 0.7 s, so the instance stays active. By 1.2 s all have ended.
		Engine.StepSeconds(0.4f);
		Assert.True(kept.gameObject.active);
		Engine.StepSeconds(0.6f);
		Assert.False(kept.gameObject.active);
	}

	[Fact]
	public void HiddenOrFarSourcesPlayNothingAndHidingStopsAndRecycles()
	{
		Camera();
		BasicEffect spark = EffectPrefab<BasicEffect>("Spark", 0.3f, 0.5f);
		GameObject hidden = new GameObject("Hidden"), far = new GameObject("Far"), shown = new GameObject("Shown");
		// A disabled renderer counts as hidden; the far source sits 400 units off to the side of
		// the camera.
		hidden.AddComponent<MeshRenderer>().enabled = false;
		far.transform.position = new Vector3(400f, 0f, 0f);
		Assert.Null(BasicEffect.PlayEffect(hidden, spark));
		Assert.Null(BasicEffect.PlayEffect(far, spark));

		shown.AddComponent<MeshRenderer>();
		BasicEffect instance = BasicEffect.PlayEffect(shown, spark);
		// Hiding a source while its effect plays stops the sound on the next frame. After 0.6 s,
		// longer than the 0.5 s particles, the instance is back in the pool and is handed out
		// again.
		Engine.Step(2);
		shown.renderer.enabled = false;
		Engine.Step();
		Assert.False(instance.audio.isPlaying);
		Engine.StepSeconds(0.6f);
		Assert.False(instance.gameObject.active);

		shown.renderer.enabled = true;
		Assert.Same(instance, BasicEffect.PlayEffect(shown, spark));
	}

	/// A ball with a CollisionHandler falls onto a static floor (layer 8) in the Box2D world.
	static GameObject DropBallOnFloor(GameObject floorPrefab, params CollisionHandler.CollisionMapping[] mappings)
	{
		// The ball's bottom starts at y 2.5 and the floor's top is at y 0.5, so it falls 2 units.
		// Under gravity 9.81 that takes about 0.64 s and gives about 6.3 units/s, which are the
		// ranges the collision test checks. The floor's PrefabPointer lets mappings filter on
		// floorPrefab.
		Camera();
		new GameObject("Physics").AddComponent<PhysicsWorld>();
		GameObject floor = new GameObject("Floor") { layer = 8 };
		floor.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 1f);
		floor.AddComponent<ColliderBox2D>();
		floor.AddComponent<PrefabPointer>().m_Prefab = floorPrefab;
		GameObject ball = new GameObject("Ball");
		ball.transform.position = new Vector3(0f, 3f, 0f);
		ball.AddComponent<SphereCollider>().radius = 0.5f;
		ball.AddComponent<RigidBodyBox2D>();
		ball.AddComponent<CollisionHandler>().m_CollisionMappings = mappings;
		return ball;
	}

	static CollisionHandler.CollisionMapping Map(int layerMask, GameObject prefabFilter, CollisionEffect effect)
	{
		// With no prefabFilter, the mapping has no collider filter. The mapping test shows that
		// such a mapping matches any collider.
		PrefabPointer filter = prefabFilter ? Engine.Prefab(() => new GameObject("Filter")).AddComponent<PrefabPointer>() : null;
		if (filter) filter.m_Prefab = prefabFilter;
		return new CollisionHandler.CollisionMapping { m_LayerFilter = layerMask, m_ColliderPrefabFilter = filter, m_CollisionEffectPrefab = effect };
	}

	/// Hears the speed the Box2D body gives when its object is asked (it sits after RigidBodyBox2D).
	class Speedometer : MonoBehaviour
	{
		public float m_Speed;
		/// <summary>
		/// Copies the value carried by the message, so the test can compare the effect's scaling
		/// with the same speed.
		/// </summary>
		void OnGetVelocity(Box2DHelpers.MessageArgs<float> args) { m_Speed = args.Value; }
	}

	[Fact]
	public void BallHittingTheFloorPlaysTheMappedCollisionEffectScaledByTheHit()
	{
		GameObject floorPrefab = Engine.Prefab(() => new GameObject("FloorPrefab"));
		CollisionEffect thud = EffectPrefab<CollisionEffect>("Thud", 0.2f, 0.5f);
		// Threshold 2 is well below the landing speed. The visual factor 2 doubles maxSize, and
		// the 0.1 audio factors scale volume and pitch by the speed.
		thud.m_CollisionSpeedThreshold = thud.m_VisualMagnitudeFactor = 2f;
		thud.m_AudioVolumeMagnitudeFactor = thud.m_AudioPitchMagnitudeFactor = 0.1f;
		thud.particleEmitter.maxSize = 1f;
		Speedometer hit = DropBallOnFloor(floorPrefab, Map(1 << 8, floorPrefab, thud)).AddComponent<Speedometer>();
		float energy = 0f;   // the hit's damage, by the default damage factor of 1
		// Sums every AlterEnergy delta sent to the ball.
		Messenger<float, GameObject, string, GameObject>.AddListener(hit.gameObject, "AlterEnergy", (ref float delta, ref GameObject by, ref string type, ref GameObject instigator) => energy += delta);

		// Steps one frame at a time, at most 100, until a Thud clone exists, so Time.time
		// afterwards is the landing time.
		for (int frame = 0; frame < 100 && Playing("Thud").Length == 0; frame++) Engine.Step();
		Assert.InRange(Time.time, 0.6f, 0.9f);   // when it lands, not before
		Assert.InRange(hit.m_Speed, 5.5f, 7f);   // the Box2D body's speed after a fall of 2
		BasicEffect played = Playing("Thud").Single();   // volume and pitch by that speed, particles by the factor
		Assert.True(played.audio.isPlaying);
		// At a speed of about 6.3, the volume is 0.63, the pitch is 1 + 0.63 = 1.63, and the
		// particle size is the prefab's 1 × 2.
		Assert.Equal(new[] { 0.1f * hit.m_Speed, 1f + 0.1f * hit.m_Speed, 2f }, new[] { played.audio.volume, played.audio.pitch, played.particleEmitter.maxSize });
		// The energy lost equals the hit speed, which the existing comment calls the default
		// damage factor of 1.
		Assert.Equal(-hit.m_Speed, energy);
	}

	[Fact]
	public void AReusedCollisionEffectScalesFromItsOwnParticleValuesEachPlay()
	{
		Camera();
		CollisionEffect sparks = EffectPrefab<CollisionEffect>("Sparks", 0.1f, 0.2f);
		sparks.m_VisualMagnitudeFactor = 1.5f;
		sparks.particleEmitter.maxSize = 0.4f;
		GameObject ball = new GameObject("Ball");
		CollisionEffect[] plays = new CollisionEffect[3];
		for (int i = 0; i < plays.Length; i++) {
			// The instance is taken from the pool and played by hand with a magnitude of 5. Each
			// second of stepping returns it before the next take.
			plays[i] = (CollisionEffect)BasicEffect.GetEffect(sparks, Vector3.zero, Quaternion.identity);
			plays[i].Play(ball, null, 5f);
			// Each time the size is 0.4 × 1.5 = 0.6. Scaling the previous play's value would give
			// 0.9 and then 1.35.
			Assert.Equal(0.6f, plays[i].particleEmitter.maxSize, 4);
			Engine.StepSeconds(1f);   // done: back to the pool
		}
		Assert.Single(plays.Distinct());
	}

	[Fact]
	public void EveryMappingThatMatchesLayerPrefabAndSpeedPlaysItsOwnEffect()
	{
		GameObject floorPrefab = Engine.Prefab(() => new GameObject("FloorPrefab")), otherPrefab = Engine.Prefab(() => new GameObject("Other"));
		Func<string, CollisionEffect> fx = name => EffectPrefab<CollisionEffect>(name, 0.2f, 0.5f);
		CollisionEffect hard = fx("Hard");
		hard.m_CollisionSpeedThreshold = 50f;
		// Only the first two mappings match. The floor is layer 8, not 9; the Other filter names a
		// prefab the floor does not point to; and Hard's threshold of 50 is far above the speed of
		// about 6.3.
		DropBallOnFloor(floorPrefab, Map(~0, null, fx("Any")), Map(1 << 8, floorPrefab, fx("Same")), Map(1 << 9, null, fx("Layer")),
			Map(~0, otherPrefab, fx("Other")), Map(~0, null, hard));

		Engine.StepSeconds(1f);
		Assert.Equal(new[] { 1, 1, 0, 0, 0 }, new[] { "Any", "Same", "Layer", "Other", "Hard" }.Select(n => Playing(n).Length));
	}

	[Fact]
	public void AnimationEventPlaysAnEffectOnlyWhileTheObjectIsVisible()
	{
		Camera();
		BasicEffect splash = EffectPrefab<BasicEffect>("Splash", 0.3f, 0.5f);
		GameObject fish = new GameObject("Fish"), body = new GameObject("Body");
		body.transform.parent = fish.transform;
		body.AddComponent<MeshRenderer>();
		body.AddComponent<AnimationEventHandler>();

		// Sent in the frame the objects are made, nothing plays. After one step, the same message
		// plays the splash.
		body.SendMessage("PlayBasicEffect", splash.gameObject);
		Assert.Empty(Playing("Splash"));
		Engine.Step();
		body.SendMessage("PlayBasicEffect", splash.gameObject);
		Assert.Single(Playing("Splash"));
		// The splash's 0.5 s parts end within this second, so the next Playing count only sees new
		// plays.
		Engine.StepSeconds(1f);
		body.renderer.enabled = false;
		Engine.Step();
		body.SendMessage("PlayBasicEffect", splash.gameObject);
		Assert.Empty(Playing("Splash"));
	}

	[Fact]
	public void RandomizeUVsSetsItsOwnMaterialOffsetScaleAndRotation()
	{
		Material shared = new Material();
		shared.mainTextureScale = new Vector2(4f, 4f);
		GameObject rock = new GameObject("Rock"), pebble = new GameObject("Pebble");
		rock.AddComponent<MeshRenderer>().sharedMaterial = shared;
		RandomizeUVs uvs = rock.AddComponent<RandomizeUVs>();
		uvs.m_MaxTexOffset = new Vector2(1f, 2f);
		uvs.m_RandomRotate = true;
		pebble.AddComponent<MeshRenderer>().sharedMaterial = shared;
		// Only a scale range of (3, 5) is set on the pebble, so it keeps its rotation and offset.
		pebble.AddComponent<RandomizeUVs>().m_MaxTexScale = new Vector2(3f, 5f);
		Engine.Step();

		Material own = rock.renderer.sharedMaterial;
		Vector2 offset = own.mainTextureOffset, scale = pebble.renderer.sharedMaterial.mainTextureScale;
		Assert.NotSame(shared, own);
		// One random fraction scales both offset limits, so y is always twice x for limits of 1
		// and 2.
		Assert.Equal(2f * offset.x, offset.y, 4);
		Assert.Equal(new Vector2(4f, 4f), own.mainTextureScale);   // no scale range: the material's own
		Assert.Equal(Vector2.zero, shared.mainTextureOffset);
		// The scale runs from 1 toward the limit with one fraction t: x = 1 + 2t and y = 1 + 4t,
		// so y − 1 = 2(x − 1).
		Assert.Equal(2f * (scale.x - 1f), scale.y - 1f, 4);
		Assert.NotEqual(Quaternion.identity, rock.transform.rotation);
		Assert.Equal(Quaternion.identity, pebble.transform.rotation);
	}

	[Fact]
	public void ZProjectionUVsSpanTheMeshAsItIsTurned()
	{
		Mesh sliver = new Mesh();   // flat on x, half a unit tall
		// The sliver has zero width in x and spans 0 to 0.5 in y.
		sliver.vertices = new[] { Vector3.zero, new Vector3(0f, 0.5f, 0f), new Vector3(0f, 0.5f, 1f) };
		Func<bool, Vector2[]> project = turn => {
			GameObject go = new GameObject("Sliver");
			go.AddComponent<MeshFilter>().sharedMesh = sliver;
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material();
			RandomizeUVs uvs = go.AddComponent<RandomizeUVs>();
			uvs.m_CreateZProjectionUVs = true;
			uvs.m_RandomRotate = turn;
			Engine.Step();
			return go.GetComponent<MeshFilter>().sharedMesh.uv2;
		};
		// Unturned, y is stretched from 0 to 1 over the mesh's 0.5 height, and the zero-width x
		// axis gives 0 rather than a division by zero.
		Assert.Equal(new[] { Vector2.zero, Vector2.up, Vector2.up }, project(false));
		Vector2[] turned = project(true);
		// Turned, the projection still spans the full 0 to 1 on both axes.
		Assert.Equal(new[] { 0f, 1f, 0f, 1f }, new[] { turned.Min(u => u.x), turned.Max(u => u.x), turned.Min(u => u.y), turned.Max(u => u.y) });
	}

	[Fact]
	public void MeshCombineMergesTheChildrenMeshesPerMaterial()
	{
		Material stone = new Material(), moss = new Material();
		Mesh triangle = new Mesh();
		triangle.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
		triangle.triangles = new[] { 0, 1, 2 };
		GameObject wall = new GameObject("Wall");
		wall.transform.position = new Vector3(10f, 0f, 0f);
		wall.AddComponent<MeshRenderer>().sharedMaterial = stone;
		// The bricks sit at wall-local x 2, 4 and 6: two with stone, one with moss.
		foreach (var part in new[] { (2f, stone), (4f, stone), (6f, moss) }) {
			GameObject brick = new GameObject("Brick");
			brick.transform.position = new Vector3(10f + part.Item1, 0f, 0f);
			brick.transform.parent = wall.transform;
			brick.AddComponent<MeshFilter>().sharedMesh = triangle;
			brick.AddComponent<MeshRenderer>().sharedMaterial = part.Item2;
		}
		wall.AddComponent<MeshCombine>();
		Engine.Step();

		Mesh stoneMesh = wall.GetComponent<MeshFilter>().sharedMesh;
		// The two stone bricks become six indices in the wall's own filter, because the wall's
		// renderer already uses stone.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, stoneMesh.triangles);
		// Vertex 4 is the right corner of the second brick: local x 4 + 1.
		Assert.Equal(new Vector3(5f, 0f, 0f), stoneMesh.vertices[4]);   // in the wall's own space
		Assert.True(wall.renderer.enabled);
		Transform mossy = wall.transform.Find("Combined mesh");
		Assert.Same(moss, mossy.renderer.sharedMaterial);
		// The moss brick goes to a child named "Combined mesh". Its up vertex is at local (6, 1,
		// 0).
		Assert.Equal(new Vector3(6f, 1f, 0f), mossy.GetComponent<MeshFilter>().sharedMesh.vertices[2]);
		Assert.All(wall.transform.Cast<Transform>().Where(t => t.name == "Brick"), t => Assert.False(t.renderer.enabled));

		// A parent with no renderer gets a child holding the combined mesh, even for a material
		// that a parent with a renderer would hold itself.
		GameObject heap = new GameObject("Heap"), rubble = new GameObject("Rubble");   // no renderer of its own: the material gets a child
		rubble.transform.parent = heap.transform;
		rubble.AddComponent<MeshFilter>().sharedMesh = triangle;
		rubble.AddComponent<MeshRenderer>().sharedMaterial = stone;
		heap.AddComponent<MeshCombine>();
		Engine.Step();
		Assert.True(heap.transform.Find("Combined mesh").renderer.enabled);
	}

	[Fact]
	public void SeriouslyPlayAnimationPlaysTheDefaultClip()
	{
		GameObject flag = new GameObject("Flag");
		flag.AddComponent<Animation>().clip = new AnimationClip("wave", 0.5f);
		flag.AddComponent<SeriouslyPlayAnimation>();
		Engine.Step();
		Assert.True(flag.animation.IsPlaying("wave"));
	}
}

public class AudioSettingsTests : GameTest
{
	static AudioControlPanel Panel()
	{
		// Each toggle names a panel method to call. The step lets the panel apply saved settings
		// to its buttons.
		AudioControlPanel panel = new GameObject("Audio Panel").AddComponent<AudioControlPanel>();
		Func<string, UIStateToggleBtn> toggle = method => {
			UIStateToggleBtn button = new GameObject(method).AddComponent<UIStateToggleBtn>();
			button.scriptWithMethodToInvoke = panel;
			button.methodToInvoke = method;
			return button;
		};
		panel.m_MuteAudioToggleButton = toggle("ToggleAudioMute");
		panel.m_MuteMusicToggleButton = toggle("ToggleMusicMute");
		panel.m_MuteMusicSpriteText = new GameObject("Music Label").AddComponent<SpriteText>();
		Engine.Step();
		return panel;
	}

	static AudioMix Mix(string name, float fadeOut = 1f)
	{
		AudioMix mix = new GameObject(name).AddComponent<AudioMix>();
		mix.m_Music = AudioClip.Create(name, 30f);
		mix.m_FadeOutTime = fadeOut;
		return mix;
	}

	static string Music()
	{
		AudioSource source = AudioMixer.GetAudioMixerGameObject().audio;
		// Reports the mixer's clip name, marked when muted, or "silence" when nothing plays.
		return source.isPlaying ? source.clip.name + (source.mute ? " (muted)" : "") : "silence";
	}

	[Fact]
	public void PanelTogglesMuteSoundAndMusicHideMusicWhileSoundIsOffAndAreRemembered()
	{
		AudioControlPanel panel = Panel();
		UIStateToggleBtn sound = panel.m_MuteAudioToggleButton, music = panel.m_MuteMusicToggleButton;
		// State 1 means sound on.
		Assert.Equal(1, sound.StateNum);
		Assert.False(music.IsHidden());

		sound.Tap();
		Assert.Equal(0f, AudioListener.volume);
		Assert.Equal(0, sound.StateNum);
		Assert.True(music.IsHidden() && panel.m_MuteMusicSpriteText.IsHidden());
		sound.Tap();
		Assert.Equal(1f, AudioListener.volume);
		Assert.False(music.IsHidden() || panel.m_MuteMusicSpriteText.IsHidden());

		AudioMix menu = Mix("Menu");
		// The music mute is applied to a playing mix: it keeps playing, silenced.
		Messenger<AudioMix>.Broadcast(AudioMixer.GetAudioMixerGameObject(), "ActivateAudioMix", ref menu);
		music.Tap();
		Assert.Equal("Menu (muted)", Music());
		Assert.Equal(0, music.StateNum);
		// Sound is turned off again, so both mutes are saved before the restart.
		sound.Tap();

		// The same data folder keeps the saved settings. The volume stays at 1 until a new panel
		// applies them.
		Engine.Reset(Engine.DataFolder);   // the program starts again
		MessengerInternal.s_EventRegistry.Clear();
		Assert.Equal(1f, AudioListener.volume);
		panel = Panel();
		Assert.Equal(0f, AudioListener.volume);
		Assert.Equal(0, panel.m_MuteAudioToggleButton.StateNum + panel.m_MuteMusicToggleButton.StateNum);
		Assert.True(panel.m_MuteMusicToggleButton.IsHidden());
		menu = Mix("Menu");
		Messenger<AudioMix>.Broadcast(AudioMixer.GetAudioMixerGameObject(), "ActivateAudioMix", ref menu);
		Assert.Equal("Menu (muted)", Music());
	}

	[Fact]
	public void ADestroyedMixGivesWayToTheOneBeforeAndDeactivatingAnotherLeavesAFadeRunning()
	{
		GameObject mixer = AudioMixer.GetAudioMixerGameObject();
		Action<AudioMix> on = mix => Messenger<AudioMix>.Broadcast(mixer, "ActivateAudioMix", ref mix);
		// Every deactivation here asks for a fade.
		Action<AudioMix> off = mix => { bool fade = true; Messenger<AudioMix, bool>.Broadcast(mixer, "DeactivateAudioMix", ref mix, ref fade); };
		AudioMix menu = Mix("Menu"), win = Mix("Win"), store = Mix("Store");
		on(menu);
		on(win);
		// With the top mix destroyed, the mixer falls back to the menu mix within two frames.
		UnityEngine.Object.Destroy(win.gameObject);   // the won level is left with no Restart
		Engine.Step(2);
		Assert.Equal("Menu", Music());

		on(store);
		off(store);   // fades out over 1 s
		Engine.StepSeconds(0.4f);
		// Deactivating the menu mix, which is not playing, leaves the store's 1 s fade running. At
		// 0.4 s its volume is between 0.4 and 0.7, and by 1.1 s it is silent.
		off(menu);
		Assert.Equal("Store", Music());
		Assert.InRange(mixer.audio.volume, 0.4f, 0.7f);
		Engine.StepSeconds(0.7f);
		Assert.Equal("silence", Music());
	}

	[Fact]
	public void StoreAndWinningSwitchTheirMixesOnAndOffTheMixer()
	{
		NetworkReachability reachable = Application.internetReachability;
		// The setting is restored in the finally block, so later tests see the original value.
		Application.internetReachability = NetworkReachability.NotReachable;   // the store's fetch gives up at once
		try {
			EffectsTests.Camera();
			new GameObject("Panel-Loading").AddComponent<UIPanel>();
			GameObject store = new GameObject("Goodies");
			GoodiesManager goodies;
			// The manager's fields are all assigned inside this scope, before the step that
			// follows.
			using (Engine.DeferAwake()) {
				goodies = store.AddComponent<GoodiesManager>();
				goodies.m_AudioMix = Mix("Store");
				goodies.m_Coins = new GameObject("Coins").AddComponent<SpriteText>();
				goodies.m_TabPanel = new GameObject("Tabs").AddComponent<UIPanelManager>();
				goodies.m_BackButton = new GameObject("Back").AddComponent<UIBtnChangePanel>();
			}
			Engine.Step();
			Assert.Equal("Store", Music());

			GameObject character = new GameObject("Character");
			// The win mix fades out over 0.5 s.
			character.AddComponent<Winning>().m_WinAudioMix = Mix("Win", 0.5f);
			Messenger.BroadcastToAllListeners("Success");
			Engine.Step();
			Assert.Equal("Win", Music());
			Messenger.BroadcastToAllListeners("Restart");
			Engine.StepSeconds(0.3f);
			Assert.Equal("Win", Music());
			Assert.True(AudioMixer.GetAudioMixerGameObject().audio.volume < 0.5f);
			Messenger.BroadcastToAllListeners("Success");   // won again while the music fades
			// A second win while the first fades brings the volume straight back to 1.
			Assert.Equal(1f, AudioMixer.GetAudioMixerGameObject().audio.volume);
			Messenger.BroadcastToAllListeners("Restart");
			// 0.6 s is longer than the 0.5 s fade, so the store mix returns at full volume.
			Engine.StepSeconds(0.6f);
			Assert.Equal("Store", Music());
			Assert.Equal(1f, AudioMixer.GetAudioMixerGameObject().audio.volume);

			// Deactivating the store fades its mix over the default 1 s: at 0.5 s it still plays,
			// and by 1.1 s it is silent.
			store.SetActiveRecursively(false);
			Engine.StepSeconds(0.5f);
			Assert.Equal("Store", Music());
			Engine.StepSeconds(0.6f);
			Assert.Equal("silence", Music());
		}
		finally {
			Application.internetReachability = reachable;
		}
	}
}
