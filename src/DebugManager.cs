/*
 * A debug switch that tells anyone broadcasting the GetAllLevelsUnlocked query whether all levels
 * should be unlocked. The flag is set in the inspector, or by holding three touches at the moment
 * the component is enabled, with at least one near the bottom edge and one near the top.
 */
using UnityEngine;


public class DebugManager : MonoBehaviour
{
    public bool m_DEBUGUnlockAllLevels;

    void OnEnable() {
        Messenger<bool>.AddListener(gameObject, "GetAllLevelsUnlocked", OnGetAllLevelsUnlocked);
        // The touch check runs only here, so the three touches must already be down when the
        // object is enabled.
        CheckTouches();
    }

    void CheckTouches() {
	    if (Input.touchCount == 3) {
            bool touchAtBottom = false;
            bool touchAtTop = false;
	        for(int i = 0; i < Input.touchCount; ++i) {
	            // Touch y is measured from the bottom of the screen, so this band is the bottom 50
	            // pixels.
	            if( Input.touches[i].position.y < 50.0f ) {
	                touchAtBottom = true;
	            }
	            // With a 480-pixel-high screen, a touch counts as at the top when its y is above
	            // 430.
	            if( Input.touches[i].position.y > Screen.height - 50 ) {
	                touchAtTop = true;
	            }
	        }
	        if( touchAtBottom && touchAtTop ) {
	            Debug.LogWarning("Unlocked levels");
	            m_DEBUGUnlockAllLevels = true;
	        }
	    }
    }

    void OnDisable() {
        Messenger<bool>.RemoveListener(gameObject, "GetAllLevelsUnlocked", OnGetAllLevelsUnlocked);
    }

    void OnGetAllLevelsUnlocked( ref bool AllUnlocked ) {
        AllUnlocked = m_DEBUGUnlockAllLevels;
    }
}
