/*
 * Plays a pooled effect made of particle emitters, audio emitters, lightning, a line renderer, an
 * animation clip added to the source object and an optional chained effect. PlayEffect skips
 * hidden or distant sources. GetEffect reuses an inactive instance of the same prefab or
 * instantiates one, and Play binds the instance to its source and target before starting each
 * part. Update follows or watches the source and target. From the second frame after Play, Update
 * parks the instance in the cache once nothing is playing, and instances not made by GetEffect are
 * destroyed instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent (typeof(AudioEmitter))]
public class BasicEffect : ActOnDisable
{
	//
	// Public operator API
	//
	public static BasicEffect GetEffect(
		BasicEffect Prefab,
		Vector3 Position,
		Quaternion Rotation)
	{
		BasicEffect EffectInstance = null;

		// The per-prefab list is created on first request, and its existence is what later lets
		// Destroy park instances of this prefab instead of destroying them.
		List<BasicEffect> InactiveEffectCache = null;
		if( !m_CachedFX.TryGetValue(Prefab, out InactiveEffectCache) )
		{
			InactiveEffectCache = new List<BasicEffect>(1);
			m_CachedFX.Add(Prefab, InactiveEffectCache);
		}

		// Entries are taken from the front; destroyed objects compare equal to null and are
		// dropped, so the loop ends with a reused instance or an empty list.
		while( InactiveEffectCache.Count > 0 )
		{
			EffectInstance = InactiveEffectCache[0];
			InactiveEffectCache.RemoveAt(0);

			if( null == EffectInstance ) continue;

			EffectInstance.transform.position = Position;
			EffectInstance.transform.rotation = Rotation;
			EffectInstance.gameObject.SetActiveRecursively(true);
			// A fresh tag keeps this run's clip name apart from the one an earlier run added to
			// the same Animation.
			EffectInstance.GenerateClipTag();

			break;
		}

		if( null == EffectInstance )
		{
			EffectInstance = Instantiate(Prefab, Position, Rotation) as BasicEffect;
			// Ties the new instance to this prefab's cache list so Destroy can return it there.
			EffectInstance.m_ParentFX = Prefab;
		}

		return EffectInstance;
	}

	public static BasicEffect PlayEffect(
		GameObject SourceGameObject,
		BasicEffect Effect,
		GameObject TargetGameObject)
	{
		// Returns null on the server, and when the source's root renderer exists but is disabled.
		if( Network.isServer
		 || (null != SourceGameObject
		 && null != SourceGameObject.transform.root.renderer
		 && !SourceGameObject.transform.root.renderer.enabled) )
		{
			return null;
		}

		BasicEffect EffectInstance = null;

		if( null != Effect
		 && null != SourceGameObject )
		{
			// Optimization to not process effects that would not be seen anyway
			if( !Effect.m_LoopParticles && Camera.main )
			{
				Vector3 CamToSource = SourceGameObject.transform.position - Camera.main.transform.position;
				CamToSource.z = 0.0f;

				// Only the XY offset counts; 100*100*10 is 100000, so a one-shot effect more than
				// about 316 units from the main camera is skipped, while looping effects always
				// play.
				if( CamToSource.sqrMagnitude > (100.0f * 100.0f * 10.0f) )
				{
					return null;
				}
			}

			EffectInstance = GetEffect(
				Effect,
				SourceGameObject.transform.position,
				SourceGameObject.transform.rotation);

			EffectInstance.Play(SourceGameObject, TargetGameObject);
		}

		return EffectInstance;
	}

	public static BasicEffect PlayEffect(GameObject SourceGameObject, BasicEffect Effect)
	{
		return PlayEffect(SourceGameObject, Effect, null);
	}

	public bool Play(GameObject SourceGameObject, GameObject TargetGameObject)
	{
		if( Network.isServer ) return true;

		if( null == SourceGameObject )
		{
			Debug.LogError("Cannot play BasicEffect without source GameObject!");
			return false;
		}

		// Clears whatever the previous run left, including its animation clip, before the fields
		// below are replaced.
		Stop();

		m_SourceGameObject = SourceGameObject;
		m_SourceTransform = m_SourceGameObject.transform;
		m_RootRenderer = m_SourceGameObject.transform.root.renderer;
		// These flags let UpdateRegardingGameObjects tell a destroyed object from one never given,
		// so loops are stopped only once per loss.
		m_SourceGameObjectExists = true;

		m_TargetGameObject = TargetGameObject;
		m_TargetGameObjectExists = null != TargetGameObject;

		if( m_Attach )
		{
			// Snaps to the source at once so the first frame already shows the effect in place.
			UpdateRegardingGameObjects();
		}

		PlayAudio();
		PlayVisual();
		PlayAnimation(SourceGameObject);

		if( null != m_ChainEffect )
		{
			// The chained effect is instantiated directly, not taken from the cache.
			m_ChainEffectInstance = Instantiate(m_ChainEffect, transform.position, transform.rotation)
									as BasicEffect;

			m_ChainEffectInstance.Play(SourceGameObject);
		}

		// Resetting the timer makes the next Update skip DestroyIfDone.
		m_TimeSincePlay = 0.0f;

		return true;
	}

	public bool Play(GameObject SourceGameObject)
	{
		return Play(SourceGameObject, null);
	}

	public static void StopEffect(ref BasicEffect EffectInstance)
	{
		if( null != EffectInstance )
		{
			// Stops looping parts only and clears the caller's reference; one-shot parts finish
			// and Update cleans the instance up.
			EffectInstance.Stop(true);
			EffectInstance = null;
		}
	}

	public void Stop(bool OnlyLoops)
	{
		StopAudio(OnlyLoops);
		StopVisual(OnlyLoops);
		StopAnimation(OnlyLoops);

		if( null != m_ChainEffectInstance )
		{
			m_ChainEffectInstance.Stop(OnlyLoops);
		}
	}

	public void Stop()
	{
		Stop(false);
	}

	public void Update()
	{
		// Stops everything while the source's root renderer is hidden; DestroyIfDone then parks or
		// destroys the instance once nothing plays.
		if( m_SourceGameObject
		 && null != m_RootRenderer
		 && !m_RootRenderer.enabled )
		{
			Stop();
		}

		UpdateAudio();
		UpdateVisual();
		UpdateAnimation();
		UpdateRegardingGameObjects();

		// Skipped on the first frame after Play, while the timer is still zero, so parts just
		// started get a frame before GetIsPlaying is checked.
		if( !Utilities.AreFloatsEqual(0.0f, m_TimeSincePlay) )
		{
			DestroyIfDone();
		}

		m_TimeSincePlay += Time.deltaTime;
	}

	/// <summary>
	/// True while any audio emitter plays, any emitter has live particles, the tagged clip plays,
	/// the chained instance plays or the lightning runs.
	/// </summary>
	public virtual bool GetIsPlaying()
	{
		foreach( AudioEmitter Item in m_AudioEmitters )
		{
			if( Item.GetIsPlaying() ) return true;
		}

		foreach( ParticleEmitter Emitter in m_ParticleEmitters )
		{
			if( 0 != Emitter.particleCount ) return true;
		}

		if( null != m_AnimationComponent
		&&  m_AnimationComponent.IsPlaying(m_AnimationClipTag) )
		{
			return true;
		}

		if( null != m_ChainEffectInstance
		&&  m_ChainEffectInstance.GetIsPlaying() )
		{
			return true;
		}

		if( null != m_LightningComponent
		&&  m_LightningComponent.GetIsPlaying() )
		{
			return true;
		}

		return false;
	}

	//
	// Public API
	//
	public bool m_Attach = false;
	public bool m_LoopParticles = false;

	public AnimationClip m_AnimationToPlayOnObject;

	public BasicEffect m_ChainEffect;

	//
	// Protected API
	//
	public override void Awake()
	{
		base.Awake();

		m_MyTransform = transform;

		m_ParticleEmitters = GetComponentsInChildren<ParticleEmitter>();
		m_ParticleAnimators = GetComponentsInChildren<ParticleAnimator>();
		foreach( ParticleAnimator PA in m_ParticleAnimators )
		{
			// Finished particle systems must not destroy the object, which has to stay alive to be
			// cached.
			PA.autodestruct = false;
		}

		m_ParticleRenderers = GetComponentsInChildren<ParticleRenderer>();

		m_AudioEmitters = GetComponentsInChildren<AudioEmitter>();
		foreach( AudioEmitter AE in m_AudioEmitters )
		{
			// Audio then starts only through Play.
			AE.m_PlayAtStart = false;
		}

		m_LightningComponent = GetComponentInChildren<Lightning>();
		m_LineRendererComponent = GetComponentInChildren<LineRenderer>();

		GenerateClipTag();

		// Emitters stay off until Play.
		StopParticles(false);
	}

	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<string>.AddListener(this.gameObject, "PreSceneLoad", OnScenePreLoad);
	}

	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<string>.RemoveListener(this.gameObject, "PreSceneLoad", OnScenePreLoad);
	}

	protected override void OnDisableAction()
	{
		base.OnDisableAction();

		// NOTHING TO DO
	}

	protected virtual void PlayAudio()
	{
		foreach( AudioEmitter Item in m_AudioEmitters )
		{
			Item.Play();
		}
	}

	protected virtual void PlayVisual()
	{
		StartParticles();
		SetTargets();
		StartLightning();
	}

	protected void SetTargets()
	{
		if( null != m_LightningComponent )
		{
			m_LightningComponent.targetTransform = null != m_TargetGameObject ? m_TargetGameObject.transform : null;
		}
	}

	protected virtual void PlayAnimation(GameObject SourceGameObject)
	{
		if( null != m_AnimationToPlayOnObject )
		{
			if( null == m_AnimationComponent )
			{
				// Tries the source, then its children, and adds an Animation to the source as a
				// last resort; the component found is kept for later plays.
				m_AnimationComponent = SourceGameObject.GetComponent<Animation>();

				if( null == m_AnimationComponent )
				{
					m_AnimationComponent = SourceGameObject.GetComponentInChildren<Animation>();

					if( null == m_AnimationComponent )
					{
						m_AnimationComponent = SourceGameObject.AddComponent<Animation>();
					}
				}
			}

			GenerateClipTag();
			m_AnimationComponent.AddClip(m_AnimationToPlayOnObject, m_AnimationClipTag);
			m_AnimationComponent.Play(m_AnimationClipTag);
		}
	}

	protected virtual void UpdateAudio()
	{
		// NOTHING TO DO
	}

	protected virtual void UpdateVisual()
	{
		// NOTHING TO DO
	}

	protected virtual void UpdateAnimation()
	{
		// NOTHING TO DO
	}

	protected virtual void StopAudio(bool OnlyLoops)
	{
		foreach( AudioEmitter Item in m_AudioEmitters )
		{
			Item.Stop(OnlyLoops);
		}
	}

	protected virtual void StopVisual(bool OnlyLoops)
	{
		StopParticles(OnlyLoops);
		StopLightning();
	}

	protected void StartLightning()
	{
		if( null != m_LightningComponent )
		{
			m_LightningComponent.Run();
		}

		if( null != m_LineRendererComponent )
		{
			m_LineRendererComponent.enabled = true;
		}
	}

	protected void StopLightning()
	{
		if( null != m_LightningComponent )
		{
			m_LightningComponent.Clear();
		}
	}

	protected virtual void StopAnimation(bool OnlyLoops)
	{
		if( null != m_AnimationComponent )
		{
			// The clip is gone once an earlier stop removed it.
			if( !OnlyLoops
			|| null == m_AnimationComponent[m_AnimationClipTag]
			|| WrapMode.Loop != m_AnimationComponent[m_AnimationClipTag].wrapMode )
			{
				m_AnimationComponent.Stop(m_AnimationClipTag);
			}

			// The clip is removed on every stop, so the next Play adds it again under a new tag.
			m_AnimationComponent.RemoveClip(m_AnimationClipTag);
		}
	}

	protected GameObject m_SourceGameObject;
	protected GameObject m_TargetGameObject;

	protected ParticleEmitter[] m_ParticleEmitters;
	protected ParticleAnimator[] m_ParticleAnimators;
	protected ParticleRenderer[] m_ParticleRenderers;
	protected AudioEmitter[] m_AudioEmitters;

	//
	// Event handlers
	//
	private void OnScenePreLoad(ref string LoadingSceneName)
	{
		// Before a scene loads, the effect is stopped and parked in the cache or destroyed.
		Stop();
		Destroy();
	}

	//
	// Internals
	//
	private static int s_AnimClipSeed = 0;
	/// <summary>
	/// Static, so one cache of inactive instances, keyed by prefab, is shared by all effects.
	/// </summary>
	private static Dictionary<BasicEffect, List<BasicEffect>> m_CachedFX = new Dictionary<BasicEffect, List<BasicEffect>>();

	private string m_AnimationClipTag;
	private bool m_SourceGameObjectExists = false;
	private bool m_TargetGameObjectExists = false;

	private Animation m_AnimationComponent;
	private BasicEffect m_ChainEffectInstance;
	private float m_TimeSincePlay = 0.0f;

	private Lightning m_LightningComponent;
	private LineRenderer m_LineRendererComponent;

	private Transform m_SourceTransform;
	private Transform m_MyTransform;

	private Renderer m_RootRenderer;

	private void StartParticles()
	{
		foreach( ParticleEmitter Emitter in m_ParticleEmitters )
		{
			// Looping effects keep emitting until stopped; one-shot ones emit a single burst.
			if( m_LoopParticles ) Emitter.emit = true;
			else Emitter.Emit();
		}
	}

	private void StopParticles(bool OnlyLoops)
	{
		// With OnlyLoops set, one-shot bursts are left to fade out.
		if( !OnlyLoops || m_LoopParticles )
		{
			// OnScenePreLoad() can cause particles to be destroyed before stop call
			foreach( ParticleEmitter Emitter in m_ParticleEmitters )
			{
				if( null != Emitter ) Emitter.emit = false;
			}
		}
	}

	private void UpdateRegardingGameObjects()
	{
		// A destroyed source tests false here.
		if( m_SourceGameObject )
		{
			if( m_Attach )
			{
				m_MyTransform.position = m_SourceTransform.position;
				m_MyTransform.rotation = m_SourceTransform.rotation;
			}

		}
		else if( m_SourceGameObjectExists )
		{
			Stop(true);
			m_SourceGameObjectExists = false;
		}

		if( m_TargetGameObjectExists && !m_TargetGameObject )
		{
			Stop(true);
			m_TargetGameObjectExists = false;
		}
	}

	private void DestroyIfDone()
	{
		if( false == GetIsPlaying() )
		{
			// The reference is dropped so a reused instance looks up the Animation again on its
			// next source.
			if( null != m_AnimationComponent )
			{
				m_AnimationComponent.RemoveClip(m_AnimationClipTag);
				m_AnimationComponent = null;
			}

			Destroy();
		}
	}

	private void Destroy()
	{
		List<BasicEffect> InactiveEffectCache = null;

		// Parked only when the instance came from GetEffect; deactivating it also runs OnDisable,
		// which removes the scene-load listener until reuse.
		if( null != m_ParentFX
		 && m_CachedFX.TryGetValue(m_ParentFX, out InactiveEffectCache) )
		{
			gameObject.SetActiveRecursively(false);
			InactiveEffectCache.Add(this);
		}
		else UnityEngine.Object.Destroy(gameObject);
	}

	private void GenerateClipTag()
	{
		// Example: with the counter at 7 the tag is BEAnim7 and the counter becomes 8.
		m_AnimationClipTag = "BEAnim" + s_AnimClipSeed;
		s_AnimClipSeed++;
	}

	/// <summary>
	/// The prefab this instance was created from; used as the key into the cache of inactive instances.
	/// </summary>
	protected BasicEffect m_ParentFX;
}
