/*
 * Spawns collision effects for this object when it touches or overlaps something near the main
 * camera. Each contact is checked against the configured mappings by speed, layer and an optional
 * prefab. Every mapping that matches draws an effect from the cache and plays it with this object
 * as the source, so any damage lands here.
 */
using UnityEngine;
using System;

[RequireComponent (typeof(Collider))]
public class CollisionHandler : MonoBehaviour
{
	[Serializable]
	public class CollisionMapping
	{
		/// <summary>
		/// Layers of colliding objects that this mapping accepts.
		/// </summary>
		public LayerMask m_LayerFilter;
		/// <summary>
		/// When set, only colliding objects whose PrefabPointer matches trigger the effect; null
		/// accepts any.
		/// </summary>
		public PrefabPointer m_ColliderPrefabFilter;
		public CollisionEffect m_CollisionEffectPrefab;
	}

	public CollisionMapping[] m_CollisionMappings;

	public void OnCollisionEnter(Collision CollisionInfo)
	{
		if( !Network.isServer )
		{
			// Uses the first contact point and only the XY offset, with the same squared cutoff of
			// 100000, about 316 units, as effect playback.
			Vector3 CamToMe = CollisionInfo.contacts[0].point - Camera.main.transform.position;
			CamToMe.z = 0.0f;

			// Optimization to not process effects that would not be seen anyway
			if( CamToMe.sqrMagnitude < (100.0f*100.0f*10.0f) )
			{
				HandleCollision(CollisionInfo.gameObject);
			}
		} 
	}

	public void OnTriggerEnter(Collider CollidingObj)
	{
		if( !Network.isServer )
		{
			// Triggers have no contact points, so the other collider's position is used.
			Vector3 CamToMe = CollidingObj.transform.position - Camera.main.transform.position;
			CamToMe.z = 0.0f;
			if( CamToMe.sqrMagnitude < (100.0f * 100.0f * 10.0f) )
			{
				HandleCollision(CollidingObj.gameObject);
			}
		}
	}

	private void HandleCollision(GameObject CollidingGameObject)
	{
		if( null != CollidingGameObject )
		{
			PrefabPointer CollidingGameObjectAsPrefab
			= CollidingGameObject.GetComponent<PrefabPointer>();

			Box2DHelpers.MessageArgs<float> Velocity = new Box2DHelpers.MessageArgs<float>();
			// Components on this object fill Velocity with the Box2D speed. That value is
			// checked against the threshold and scales the effect's volume and pitch.
			SendMessage("OnGetVelocity", Velocity);

			// Mappings are not exclusive: each one that matches plays its own effect.
			foreach( CollisionMapping Mapping in m_CollisionMappings )
			{
				if( null != Mapping.m_CollisionEffectPrefab
				 && Velocity.Value >= Mapping.m_CollisionEffectPrefab.m_CollisionSpeedThreshold
				 && 0 != (Mapping.m_LayerFilter.value & (1 << CollidingGameObject.layer)) )
				{
					if( null == Mapping.m_ColliderPrefabFilter
					 || (null != CollidingGameObjectAsPrefab
					 && Mapping.m_ColliderPrefabFilter.Is(CollidingGameObjectAsPrefab)) )
					{
						// Use GetEffect rather than Instantiate
						CollisionEffect Collision
						= BasicEffect.GetEffect(
							Mapping.m_CollisionEffectPrefab
							, transform.position
							, transform.rotation) as CollisionEffect;

						Collision.Play(
							gameObject
							, CollidingGameObject
							, Velocity.Value);
					}
				}
			}
		}
	}

	private void HandleCollision(Collision CollisionInfo)
	{
		GameObject CollidingGameObject = CollisionInfo.gameObject;
		if( null != CollidingGameObject )
		{
			PrefabPointer CollidingGameObjectAsPrefab
			= CollidingGameObject.GetComponent<PrefabPointer>();

			foreach( CollisionMapping Mapping in m_CollisionMappings )
			{
				if( null != Mapping.m_CollisionEffectPrefab )
				{
					if( CollisionInfo.relativeVelocity.magnitude
					>= Mapping.m_CollisionEffectPrefab.m_CollisionSpeedThreshold
					 && 0 != (Mapping.m_LayerFilter.value & (1 << CollidingGameObject.layer)) )
					{
						if( null == Mapping.m_ColliderPrefabFilter
						 || (null != CollidingGameObjectAsPrefab
						 && Mapping.m_ColliderPrefabFilter.Is(CollidingGameObjectAsPrefab)) )
						{
							CollisionEffect Collision
							= Instantiate(
								Mapping.m_CollisionEffectPrefab,
								CollisionInfo.contacts[0].point,
								transform.rotation)
								as CollisionEffect;

							Collision.Play(
								gameObject
								, CollidingGameObject
								, CollisionInfo.relativeVelocity.magnitude);
						}
					}
				}
			}
		}
	}
}
