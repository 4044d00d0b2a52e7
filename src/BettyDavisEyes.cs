using UnityEngine;

[AddComponentMenu("Utilities/Betty Davis Eyes")]
public class BettyDavisEyes : MonoBehaviour
{
	//Left eye to rotate
    public Transform m_LeftEye;
    //Right eye to rotate
    public Transform m_RightEye;
    //Is this the player?
    public bool m_FollowPlayer;
	//Max rotation of an eye
    public float m_MaxRotate = 1.0f;
    //Track as to vertical scale
    public float m_VertScale = 75.0f;
    //Track as to horizontal scale
    public float m_HorzScale = 75.0f;
    
    //Base rotation for left eye
    private Quaternion m_LeftEyeBase;
    //Base rotation for right eye
    private Quaternion m_RightEyeBase;
    //Ok to update eyes?
    private bool m_OkToUpdate;
    //Transform to follow
    private Transform m_FollowTransform;
    //Point to track
    private Vector3 m_PointToView = Vector3.zero;

	//Get base transforms
    void Awake()
    {
        // Rest rotations are kept so that each frame rotates from rest instead of accumulating. They
        // are local, so the eyes turn with the character.
        m_LeftEyeBase = m_LeftEye.localRotation;
        m_RightEyeBase = m_RightEye.localRotation;
    }

	//Subscribe to FollowMe, ShovedOff and Bounced messages
    void OnEnable()
    {
        Messenger<Transform>.AddListener(this.gameObject, "FollowMe", OnFollowMe);
        Messenger<Vector3>.AddListener(this.gameObject, "ShovedOff", OnShovedOff);
        Messenger<int>.AddListener(this.gameObject, "Bounced", OnBounced);
    }

	//Unsubscribe
    void OnDisable()
    {
        Messenger<Transform>.RemoveListener(this.gameObject, "FollowMe", OnFollowMe);
        Messenger<Vector3>.RemoveListener(this.gameObject, "ShovedOff", OnShovedOff);
        Messenger<int>.RemoveListener(this.gameObject, "Bounced", OnBounced);
    }

	//Track transform
    void OnFollowMe(ref Transform trans)
    {
        // Only eyes flagged to follow the player store the transform; all eyes start updating.
        if (m_FollowPlayer)
        {
            m_FollowTransform = trans;
        }
        
        m_OkToUpdate = true;
    }

	//Yaw eyes up on shove
    void OnShovedOff(ref Vector3 Force)
    {
        // Eyes that follow no transform become more sensitive once the player is shoved off.
        if (null == m_FollowTransform)
        {
            m_VertScale = 20;
            m_HorzScale = 20;
        }
    }
    
    //Focus on own position when bounced
    void OnBounced(ref int Score)
    {
        // A bounce makes the eyes look at this object's own position.
        m_PointToView = transform.position;
    }

	//Update eyes
    void LateUpdate()
    {
        if (null == Camera.main || !m_OkToUpdate) return;
        
        Vector3 pointToTrack = m_PointToView;
        
        //Track the followed transform
        if (null != m_FollowTransform)
        {
            pointToTrack = m_FollowTransform.position;
        }
        //If the point to track hasn't been set or is invalid, use the mouse
        if (Vector3.zero ==  pointToTrack)
        {
        	// Depth is the camera-to-object distance so the mouse point lands on this object's
        	// plane.
        	Vector3 screenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, transform.position.z - Camera.main.transform.position.z);
        	pointToTrack = Camera.main.ScreenToWorldPoint(screenPoint);
        }
        
        pointToTrack -= transform.position;

        m_RightEye.localRotation = m_RightEyeBase;
        // Offset divided by scale, clamped to plus or minus m_MaxRotate; for example x 150 over 75
        // gives 2, clamped to 1.
        m_RightEye.RotateAround(m_RightEye.up, Mathf.Clamp(pointToTrack.x / m_HorzScale, m_MaxRotate * -1.0f, m_MaxRotate));
        m_RightEye.RotateAround(m_RightEye.forward, Mathf.Clamp(pointToTrack.y / m_VertScale, m_MaxRotate * -1.0f, m_MaxRotate));

        m_LeftEye.localRotation = m_LeftEyeBase;
        m_LeftEye.RotateAround(m_LeftEye.up, Mathf.Clamp(pointToTrack.x / m_HorzScale, m_MaxRotate * -1.0f, m_MaxRotate));
        m_LeftEye.RotateAround(m_LeftEye.forward, Mathf.Clamp(pointToTrack.y / m_VertScale, m_MaxRotate * -1.0f, m_MaxRotate));
    }
}
