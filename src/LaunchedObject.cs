/*
 * Holds a physics object still until it is shoved off, then launches it. Start freezes every
 * rigidbody in the hierarchy and records each transform's local pose in depth-first order. A
 * ShovedOff message turns physics back on, restores those poses, switches animations and pushes
 * the body. A Success message snaps the children back to their first recorded poses. Once
 * PhysicsOveride is called, the impulse, force and query handlers do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaunchedObject : MonoBehaviour
{
	public BasicEffect				m_LaunchedEffect;
	
	public int						m_AnimToStopOnLaunch;
	public int						m_AnimToStartOnLaunch = -1;
	
	Vector3							m_StoredVelocity;
	Vector3							m_StoredAngular;
	
	bool							m_PhysicsOverride = false;
	
	/// <summary>
	/// Both lists hold poses in depth-first preorder, root first; they are read and removed from
	/// the front, so a restore pass must walk the same hierarchy in the same order.
	/// </summary>
	private List<SBoneInfo>			m_SavedBones = new List<SBoneInfo>();
	private List<SBoneInfo>			m_InitialBones = new List<SBoneInfo>();
	
	public struct SBoneInfo {
		public Vector3 Position;
		public Quaternion Rotation;
		
		public SBoneInfo (Vector3 pos, Quaternion rot)
		{
			Position = pos;
			Rotation = rot;
		}
	}
	
	void Awake()
	{
		Messenger<List<GameObject>>.AddListener(gameObject, "GatherForDestroy", OnGatherForDestroy);
	}
		
	void OnDestroy()
	{
		Messenger<List<GameObject>>.RemoveListener(gameObject, "GatherForDestroy", OnGatherForDestroy);
	}
	
	void OnGatherForDestroy(ref List<GameObject> Objs)
	{
		Objs.Add(gameObject);
	}
	
	void OnEnable()
	{
		Messenger.AddListener(gameObject, "Success", OnSuccess);
		Messenger<Vector3>.AddListener(gameObject, "ShovedOff", OnShovedOff);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "Success", OnSuccess);
		Messenger<Vector3>.RemoveListener(gameObject, "ShovedOff", OnShovedOff);
	}
	
	// Use this for initialization
	void Start ()
	{
		SendMessage("OnSetKinematic", true);
		
		bool first = true;
		
		// Skips the root's entry so the list lines up with OnSuccess, whose walk starts at the
		// children.
		foreach (SBoneInfo bone in m_SavedBones)
		{
			if (!first) {
				m_InitialBones.Add(bone);
			}
			
			first = false;
		}
	}
	
	void OnSuccess()
	{
		foreach (Transform child in transform)
		{
			RecursiveDeepSuccess(child);
		}
	}
	
	void RecursiveDeepSuccess(Transform trans)
	{
		// Each Success consumes entries, so once the list is empty later calls leave the
		// transforms as they are.
		if (m_InitialBones != null && m_InitialBones.Count > 0) {
			trans.localPosition	= m_InitialBones[0].Position;
			trans.localRotation = m_InitialBones[0].Rotation;
			
			m_InitialBones.RemoveAt(0);
		}
		
		foreach (Transform child in trans)
		{
			RecursiveDeepSuccess(child);
		}
	}
	
	void RecursiveDeepActivation(Transform trans, bool kinematic)
	{
		bool makeKinematic = kinematic;
		
		// Only a transform with no parent can be held kinematic by the override while physics is
		// being turned on.
		if (trans.parent == null && !kinematic) {
			makeKinematic = m_PhysicsOverride;
		}
		
		if (null != trans.rigidbody) {			
			trans.rigidbody.isKinematic = makeKinematic;
		}
		
		if (kinematic) {
			m_SavedBones.Add(new SBoneInfo(trans.localPosition, trans.localRotation));
		} else {
			// Pairs with an earlier kinematic pass: entries are taken from the front in the order
			// that pass added them.
			trans.localPosition	= m_SavedBones[0].Position;
			trans.localRotation = m_SavedBones[0].Rotation;
			
			m_SavedBones.RemoveAt(0);
		}
		
		foreach (Transform child in trans)
		{
			RecursiveDeepActivation(child, kinematic);
		}
	}
	
	void OnShovedOff(ref Vector3 Force)
	{
		SendMessage("OnSetKinematic", false);
		
		// Animations are counted from the hierarchy root; with stop index 0 and start index 2, the
		// first is stopped and the third played. The default start index of -1 plays none, and if
		// both indices match only the stop happens.
		Animation[] anims = transform.root.GetComponentsInChildren<Animation>();
		int i = 0;
		foreach (Animation anim in anims)
		{
			if (i == m_AnimToStopOnLaunch) {
				anim.Stop();
			}
			else if (i == m_AnimToStartOnLaunch) {
				anim.Play();
			}
			
			i++;
		}
		
		// The location (0,1) is in local space; OnAddImpulse turns it into a world point, so the
		// push lands one unit above the origin and can add spin.
		SendMessage("OnAddImpulse", new RigidBodyBox2D.SImpulse(new Vector2(Force.x, Force.y), new Vector2(0, 1)));
		
		if (null != m_LaunchedEffect) {
			BasicEffect.PlayEffect(gameObject, m_LaunchedEffect);
		}
	}
	
	void OnAddImpulse(RigidBodyBox2D.SImpulse Impulse)
	{
		if (!m_PhysicsOverride) {
			rigidbody.AddForceAtPosition(new Vector3(Impulse.Force.x, Impulse.Force.y, 0), transform.TransformPoint(new Vector3(Impulse.Location.x, Impulse.Location.y, 0)), ForceMode.Impulse);
		}
	}
	
	void OnAddForce(Vector2 Force)
	{
		if (!m_PhysicsOverride) {
			rigidbody.AddForce(new Vector3(Force.x, Force.y, 0), ForceMode.Force);
		}
	}
	
	/// <summary>
	/// When overridden, the caller's Args value is left as it was.
	/// </summary>
	void OnGetKinematic(Box2DHelpers.MessageArgs<bool> Args)
	{
		if (!m_PhysicsOverride) {
			Args.Value = rigidbody.isKinematic;
		}
	}
	
	void OnSetKinematic(bool Kinematic)
	{
		// Motion is stored before the body turns kinematic.
		if (Kinematic) {
			m_StoredVelocity = rigidbody.velocity;
			m_StoredAngular = rigidbody.angularVelocity;
		}

		RecursiveDeepActivation(transform, Kinematic);

	}
	
	void RestoreMotion()
	{
		if (!m_PhysicsOverride && !rigidbody.isKinematic) {
			rigidbody.velocity			= m_StoredVelocity;
			rigidbody.angularVelocity	= m_StoredAngular;
		}
	}
	
	void OnGetAngularVelocity(Box2DHelpers.MessageArgs<float> Args)
	{
		if (!m_PhysicsOverride) {
			Args.Value = rigidbody.angularVelocity.magnitude;
		}
	}
	
	void OnGetVelocity(Box2DHelpers.MessageArgs<float> Args)
	{
		if (!m_PhysicsOverride) {
			Args.Value = rigidbody.velocity.magnitude;
		}
	}
	
	/// <summary>
	/// Sets the flag for good; nothing here clears it.
	/// </summary>
	void PhysicsOveride()
	{
		m_PhysicsOverride = true;
	}
}
