/*
 * Shows a tip once the UI is displayed and deactivates its object when the player shoves off.
 */
using UnityEngine;

public class ShoveoffTipListener : MonoBehaviour {

    // Use this for initialization
    void Awake () 
    {
		// Starts hidden until DisplayUI arrives.
		renderer.enabled = false;
	}

    void OnEnable() {
        Messenger<Vector3>.AddListener( gameObject, "ShovedOff", OnShovedOff );
        Messenger<bool>   .AddListener( gameObject, "DisplayUI", OnDisplayUI );
    }
    void OnDisable() {
        Messenger<Vector3>.RemoveListener( gameObject, "ShovedOff", OnShovedOff );
        Messenger<bool>   .RemoveListener( gameObject, "DisplayUI", OnDisplayUI );
    }
    void OnShovedOff(ref Vector3 Force) 
    {
        // Deactivating runs OnDisable, which removes both listeners.
        gameObject.active = false;
    }
    void OnDisplayUI(ref bool Ready)
    {
        renderer.enabled = true;
	}
}
