/*
 * Scales an effect's sound and particles by how hard a collision was and reports damage to the
 * source object. Play sets audio volume and pitch, then runs the base Play, which calls the
 * overridden PlayVisual. Only after that does Play broadcast the damage.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody))]
public class CollisionEffect : BasicEffect
{
	//
	// Public API
	//
	public float m_AudioVolumeMagnitudeFactor = 0.0f;
	public float m_AudioPitchMagnitudeFactor = 0.0f;
	public float m_CollisionSpeedThreshold = 1.0f;
	public float m_VisualMagnitudeFactor = 1.0f;
	public float m_DamageMagnitudeFactor = 1.0f;
	private bool m_Scaled;

	public override void Awake()
	{
		// Negative factors are clamped to zero before base Awake runs.
		m_CollisionSpeedThreshold = Mathf.Max(m_CollisionSpeedThreshold, 0.0f);
		m_VisualMagnitudeFactor = Mathf.Max(m_VisualMagnitudeFactor, 0.0f);
		m_DamageMagnitudeFactor = Mathf.Max(m_DamageMagnitudeFactor, 0.0f);

		base.Awake();
	}

	public bool Play(
		GameObject SourceGameObject,
		GameObject CollidingGameObject,
		float CollisionMagnitude)
	{
		if( Network.isServer ) return true;

		m_AudioEmitters = GetComponentsInChildren<AudioEmitter>();
		foreach( AudioEmitter Item in m_AudioEmitters )
		{
			if( m_AudioVolumeMagnitudeFactor > 0.0f )
			{
				Item.SetVolumeScalar(CollisionMagnitude * m_AudioVolumeMagnitudeFactor);
			}

			// Applied only for a positive factor; magnitude 4 with factor 0.05 gives a pitch
			// scalar of 1.2.
			if( m_AudioPitchMagnitudeFactor > 0.0f )
			{
				Item.SetPitchScalar(1.0f + CollisionMagnitude * m_AudioPitchMagnitudeFactor);
			}
		}

		if( !Play(SourceGameObject) ) return false;

		// Damage is sent to the source object, with the colliding object passed along.
		PlayDamage(CollidingGameObject, CollisionMagnitude);

		return true;
	}

	//
	// Protected API
	//
	protected override void PlayVisual()
	{
		// Scales the emitters' own values on the first play; a reused instance keeps that scale
		// rather than growing on every play.
		float Scale = m_Scaled ? 1.0f : m_VisualMagnitudeFactor;
		m_Scaled = true;

		foreach( ParticleEmitter Emitter in m_ParticleEmitters )
		{
			Emitter.rndVelocity *= Scale;
			Emitter.minEnergy *= Scale;
			Emitter.maxEnergy *= Scale;
			Emitter.maxSize *= Scale;
		}

		// Base Play sets m_SourceGameObject before calling PlayVisual; the effect's rigidbody
		// takes the source's velocity so the particles drift with it.
		if( null != m_SourceGameObject.rigidbody )
		{
			rigidbody.velocity = m_SourceGameObject.rigidbody.velocity;
		}

		base.PlayVisual();
	}

	protected void PlayDamage(GameObject CollidingGameObject, float CollisionMagnitude)
	{
		// Example: magnitude 4 and factor 1.5 broadcast an energy change of -6; a product of zero
		// or less sends nothing.
		float Damage = CollisionMagnitude * m_DamageMagnitudeFactor;

		if( Damage > 0.0f )
		{
			float EnergyDelta = -Damage;
			string DamageType = string.Empty;
			GameObject Instigator = null;

			Messenger<float, GameObject, string, GameObject>.Broadcast(
				m_SourceGameObject,
				"AlterEnergy",
				ref EnergyDelta,
				ref CollidingGameObject,
				ref DamageType,
				ref Instigator);
		}
	}
}
