using UnityEngine;

[AddComponentMenu("Achievements/AchievementRotation")]
public class AchievementRotation : Achievement
{
    public float m_Degrees = 360.0f;
    /// <summary>
    /// Number of full turns of m_Degrees needed before awarding.
    /// </summary>
    public float m_Count = 1;
    
    private float m_Progress = 100.0f;
    private bool m_Track;
    private float m_StartRotation;
    private int m_Times;
    private bool m_HitHalf;
    /// <summary>
    /// Once set, the award never repeats for this component.
    /// </summary>
    private bool m_Done;

    //Subscribes to Launching, Restart, Fail, and Success
    void OnEnable()
    {
        Messenger<PlayerInput.ELaunchMode>.AddListener(this.gameObject, "Launching", OnLaunching);
        Messenger.AddListener(this.gameObject, "Success", OnSuccess);
        Messenger.AddListener(this.gameObject, "Fail", OnFail);
        Messenger.AddListener(this.gameObject, "Restart", OnRestart);
    }

    //Unsubscribes when disabled
    void OnDisable()
    {
        Messenger<PlayerInput.ELaunchMode>.RemoveListener(this.gameObject, "Launching", OnLaunching);
        Messenger.RemoveListener(this.gameObject, "Success", OnSuccess);
        Messenger.RemoveListener(this.gameObject, "Fail", OnFail);
        Messenger.RemoveListener(this.gameObject, "Restart", OnRestart);
    }

    //Turn off tracking when the level is over
    void OnSuccess()
    {
        m_Track = false;
    }

    //Turn off tracking when the level is over
    void OnFail()
    {
        m_Track = false;
    }

    //Turn off tracking when the level is over
    void OnRestart()
    {
        m_Track = false;
    }

    //Start tracking the angular changes and record the starting angle
    void OnLaunching(ref PlayerInput.ELaunchMode Mode)
    {
        m_Track = true;
        ResetStats();
        // Turns are measured relative to the angle at launch.
        m_StartRotation = transform.eulerAngles.z;
    }

	//Reset stats when we've been hit
	void HandleCollision(GameObject collideObj) 
	{
		if (collideObj.collider && 
			collideObj.collider.isTrigger)
		{
			return;
		}
    	
    	// A solid collision restarts the turn count from the current angle.
    	ResetStats();
    	m_StartRotation = transform.eulerAngles.z;
	}

    //Internal utility to reset states
    void ResetStats()
    {
        m_HitHalf = false;
        m_Times = 0;
    }

    //Tracking state
    void FixedUpdate()
    {
        if (m_Track && m_Done == false)
        {
        	//Get current angle
            float currentAngle = transform.eulerAngles.z;
           
           	//Get current angular velocity
            Box2DHelpers.MessageArgs<float> args = new Box2DHelpers.MessageArgs<float>();
            SendMessage("OnGetAngularVelocity", args);
            // The per-step angular speed is used as the angle tolerance, so fast spins are not
            // missed between physics steps.
            float angularThreshold = Mathf.Abs(args.Value);
           
           	//Search for the next bounce
            if (m_HitHalf)
            {
            	//Search for the starting angle
                float endAngle = (m_StartRotation + m_Degrees) % 360;
                // Checking both directions lets clockwise and counter-clockwise spins count.
                float endAngle2 = (m_StartRotation - m_Degrees) % 360;
                if (Mathf.Abs(Mathf.DeltaAngle(currentAngle, endAngle2)) < angularThreshold || 
                    Mathf.Abs(Mathf.DeltaAngle(currentAngle, endAngle)) < angularThreshold)
                {
                    m_Times++;
                    
                    if (m_Times >= m_Count)
                    {
                        Messenger<int, float>.BroadcastToAllListeners("Achievement", ref m_Achievement, ref m_Progress);
                        m_Done = true;
                    }
                    else 
                    {
                        m_HitHalf = false;
                    }
                }
            }
            else
            {
            	//Search for the middle angle first
                float halfAngle = (m_StartRotation + (m_Degrees / 2.0f)) % 360;
                float halfAngle2 = (m_StartRotation - (m_Degrees / 2.0f)) % 360;
                float half1 = Mathf.Abs(Mathf.DeltaAngle(currentAngle, halfAngle));
                float half2 = Mathf.Abs(Mathf.DeltaAngle(currentAngle, halfAngle2));
                if (half2 < angularThreshold || half1 < angularThreshold)
                {
                    m_HitHalf = true;
                }
            }
        }
    }
}
