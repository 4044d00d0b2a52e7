/*
 * Answers GetSuccessPosition with this object's world position and broadcasts Success when any
 * collider enters its trigger, without checking what entered.
 */
using UnityEngine;

public class SuccessCollider : MonoBehaviour
{
    void OnEnable()
    {
        Messenger<Vector3>.AddListener(gameObject, "GetSuccessPosition", OnGetSuccessPosition);
    }
 
    void OnDisable()
    {
        Messenger<Vector3>.RemoveListener(gameObject, "GetSuccessPosition", OnGetSuccessPosition);
    }

    void OnGetSuccessPosition(ref Vector3 Position)
    {
        Position = transform.position;
    }

    void OnTriggerEnter(Collider CollidingObj)
    {
        Messenger.BroadcastToAllListeners("Success");
    }
}
