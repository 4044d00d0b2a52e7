using UnityEngine;
using System;

[AddComponentMenu("Actions/BubbleBounce")]
public class BubbleBounce : MonoBehaviour 
{
	[Serializable]
	public class DamageMaterials
	{
		public Material material;
		public int bounceThreshold;
	}

    //downward force to apply upon a collision
    public float m_Force = 10.0f;

    //maximum number of hits allowed before destroyed
    public int m_MaxBounces = 3;
    
	//Shrinking factor
	public float m_ShrinkRate = 0.5f;
	/// <summary>
	/// Seconds until Die is invoked automatically; zero or less disables it.
	/// </summary>
	public float m_ShrinkTime = 2.0f;
    
    //Wobbling
    public bool m_Wobble = false;
    /// <summary>
    /// Each wobble turn multiplies the rate by this value, so -0.55 flips its sign and shrinks it
    /// to 0.55 of itself.
    /// </summary>
    public float m_WobbleDecay = -0.55f; 
    /// <summary>
    /// Per-step scale change at the start of a wobble; negative means it shrinks first.
    /// </summary>
    public float m_WobbleRate = -2.0f;
    public float m_WobbleStop = 0.2f;
    public float m_WobbleScalar = 2.0f;
    /// <summary>
    /// Same sign-flipping decay applied to the wobble amplitude.
    /// </summary>
    public float m_WobbleScalarDecay = -0.5f;

	//Effects
    public BasicEffect m_EffectCreate;
    public BasicEffect m_EffectDie;
    public BasicEffect m_EffectWobble;
    public Material m_InvalidBallMaterial;
    public Material m_MovingBallMaterial;
    public DamageMaterials[] m_DamageMaterials;
    
    public bool m_SizeEffectsBounce = false;
    public float m_SizeScaler = 0.1f;

    //Scoring
    public int m_Score = 10;
    public bool m_CanDeflate = true;
    public float m_MaxSize = 30.0f;
    private bool m_CountAsScoringBounce = true;
    private bool m_ReturnedEnergy = false;

	//Private state
	private bool m_Shrink = false;
	private int m_HitCounter = 0;
	private bool m_Wobbling = false;
	private float m_InitialScale = 0.0f;
    private float m_WobblingFactor = 0.0f;
    private float m_WobbleDest = 0.0f;
    /// <summary>
    /// Physics step of the last bounce, so several contacts in one step push only once.
    /// </summary>
    private uint m_LastTimeApplied = 0;
    private bool m_PhysicsOverride = false;
    private RandomizeUVs m_Randomizer;

    void Awake()
    {
        m_Randomizer = GetComponentInChildren<RandomizeUVs>();
    }

	void Start()
	{
		//Start shrinking
		if (m_ShrinkTime > 0)
		{
			Invoke("Die", m_ShrinkTime);
		}
		//Store the inital scale
		m_InitialScale = transform.localScale.x;
	}

	//Subscribe to Inflation message
	void OnEnable()
	{
		Messenger.AddListener(this.gameObject, "OnInflate", OnInflate);
		if (m_CanDeflate)
		{
			Messenger.AddListener(this.gameObject, "Deflate", OnDeflate);
		}
		Messenger<float, float>.AddListener(this.gameObject, "Scale", OnScale);
	}

	//Release subscription
	void OnDisable()
	{
		Messenger.RemoveListener(this.gameObject, "OnInflate", OnInflate);
		if (m_CanDeflate)
		{
			Messenger.RemoveListener(this.gameObject, "Deflate", OnDeflate);
		}
		Messenger<float, float>.RemoveListener(this.gameObject, "Scale", OnScale);
	}

	//Apply 
	void OnInflate()
	{
        BasicEffect.PlayEffect(gameObject, m_EffectCreate);
	}
	
	void OnDeflate()
	{
		Die();
		
		//only the initial hit pops
		if (!m_ReturnedEnergy)
		{
            // Negative fuel use returns fuel equal to the bubble's scale, and only on the first
            // deflate.
            float Rate = transform.localScale.x * -1.0f;
			Messenger<float>.BroadcastToAllListeners("UseFuel", ref Rate);
			m_ReturnedEnergy = true;
		}
	}

	void OnScale(ref float Scale, ref float FinalScale)
	{
        // Scale is clamped to 0.1..m_MaxSize and passed back to the sender as FinalScale; it also
        // becomes the wobble's rest size.
        FinalScale = m_InitialScale = Mathf.Clamp(Scale, 0.1f, m_MaxSize);
		transform.localScale = new Vector3(m_InitialScale, m_InitialScale, m_InitialScale);
		SendMessage("Scale", FinalScale);
	}

	//Collider collision
	void OnCollisionEnter(Collision collision) 
	{
		if (!m_PhysicsOverride)
		{
			HandleCollision(collision.collider.gameObject);
		}
	}

	//Apply a force to the ball in the collision direction
	void HandleCollision(GameObject collideObj) 
	{
		// No bounce is counted while wobbling, because the collider is a trigger then.
		if ((null != PhysicsWorld.m_Inst && PhysicsWorld.m_Inst.m_Step == m_LastTimeApplied) || m_Wobbling)
		{
			return;
		}
		// Without a world there is no step to remember.
		if (null != PhysicsWorld.m_Inst) m_LastTimeApplied = PhysicsWorld.m_Inst.m_Step;

		float force = m_Force;
		//Adjust weight with size
		if (m_SizeEffectsBounce)
		{
			// Larger bubbles push harder; for example force 10, scale 20 and scaler 0.1 gives 20.
			force *= (transform.localScale.x * m_SizeScaler);
		}

		//Punt the ball with a force
        collideObj.SendMessage("OnAddImpulse", new RigidBodyBox2D.SImpulse(new Vector2(0, force)) );
		
		//Bounce or pop?
		if (m_CountAsScoringBounce)
		{
			Messenger<int>.BroadcastToAllListeners("Bounced", ref m_Score);
		}

		// The hit that reaches m_MaxBounces pops the bubble instead of wobbling.
		if (++m_HitCounter >= m_MaxBounces)
		{
			//Make a message
			string message = gameObject.tag;
			Messenger<string>.BroadcastToAllListeners("Popped", ref message);

			Die();
		}
		else 
		{
			//Change if needed
			if (m_Wobble)
			{
				Wobble();
			}
			ChangeMaterial();
		}
	}
	
	public void UpdateMaterial(Material mat, bool ApplyOffset)
	{
		Renderer rend = GetComponentInChildren<Renderer>();
		//Update the material
		rend.material = mat;
		//Update the rotation/offset per the new material
		if (null != m_Randomizer)
		{
			m_Randomizer.ApplyMaterialChange(rend.material);
			if (ApplyOffset)
			{
                m_Randomizer.ApplyRotation(transform);
			}
		}
	}
	
	void ChangeMaterial()
	{
		foreach (DamageMaterials mats in m_DamageMaterials)
		{
			// The first entry whose threshold covers the remaining bounces wins, so the array
			// should run from fewest bounces to most.
			if ((m_MaxBounces - m_HitCounter) <= mats.bounceThreshold)
			{
                UpdateMaterial(mats.material, true);
				break;
			}
		}
	}
	
	public void Wobble()
	{
		if (!m_Wobbling)
		{
			//Play effect
			if (null != m_EffectWobble)
			{
				BasicEffect.PlayEffect(gameObject, m_EffectWobble);
			}
			
			m_Wobbling = true;
			m_WobblingFactor = m_WobbleRate;
			// The wobble starts at amplitude m_WobbleScalar around the initial scale.
			m_WobbleDest = m_WobbleScalar;
			
			//Make above ball pass here...
			collider.isTrigger = true;
		}
	}

	//Shrinking?
	void FixedUpdate()
	{
		if (m_Shrink)
		{
			float currentScale = transform.localScale.x - m_ShrinkRate;
			if (currentScale < 0.1f)
			{
				currentScale = 0.01f;
				Destroy(this.gameObject);
			}
			transform.localScale = new Vector3(currentScale, currentScale, currentScale);
		}
		//Wobbling?
		else if (m_Wobbling)
		{
			float currentScale = transform.localScale.x + m_WobblingFactor;
			float destAbs = Mathf.Abs(m_WobbleDest);
			// Scale is kept within plus or minus the current amplitude around the rest size.
			currentScale = Mathf.Clamp(currentScale, m_InitialScale - destAbs, m_InitialScale + destAbs);
			
			float Diff = Mathf.Abs(currentScale - m_InitialScale);
			bool hitLimit = false;
			// A limit counts only when moving toward it, and only within 0.01 of the amplitude.
			if (m_WobblingFactor < 0.0f && currentScale < m_InitialScale && Mathf.Abs(Diff - destAbs) < 0.01f)
			{
				hitLimit = true;
			}
			else if (m_WobblingFactor > 0.0f && currentScale > m_InitialScale && Mathf.Abs(Diff - destAbs) < 0.01f)
			{
				hitLimit = true;
			}
			if (hitLimit)
			{
                m_WobblingFactor *= m_WobbleDecay;
                m_WobbleDest *= m_WobbleScalarDecay;

                // The wobble stops once the rate has decayed below m_WobbleStop, or grown above it
                // when the decay magnitude exceeds 1.
                if ((Mathf.Abs(m_WobbleDecay) < 1.0f && Mathf.Abs(m_WobblingFactor) < m_WobbleStop) ||
                	(Mathf.Abs(m_WobbleDecay) > 1.0f && Mathf.Abs(m_WobblingFactor) > m_WobbleStop))
                {
                    m_Wobbling = false;
                    //Crappy "necessary" thing for level 3
                    collider.isTrigger = false;
                    // Snaps back to rest size so the wobble ends exactly there.
                    currentScale = m_InitialScale;
                }
			}
			
			transform.localScale = new Vector3(currentScale, currentScale, currentScale);
		}
	}
	
	void SetTrigger(bool trigger)
	{
		collider.isTrigger = trigger;
	}

	//Self destroy and play effect
	void Die()
	{
		// Guarded so repeated pops play the effect and destroy the body only once.
		if (!m_Shrink)
		{
			//Just remove physics from here
			SendMessage("DestroyBody");
			m_Wobbling = false;
			
			//Pop effect
			BasicEffect.PlayEffect(gameObject, m_EffectDie);
			
			// FixedUpdate then shrinks the bubble each step until it drops below 0.1 and is
			// destroyed.
			m_Shrink = true;
		}
	}
	
	//Creating a second destroy method just to avoid the multiple physics changes within a frame problem
	void PhysicsOveride()
	{
		m_PhysicsOverride = true;
	}
}
