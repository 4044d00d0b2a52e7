/*
 * On Pause true, records whether the object was already kinematic and then makes it kinematic. On
 * false, it restores the non-kinematic state and the saved motion only if the object was not
 * kinematic before.
 */
using UnityEngine;

public class PausePhysics : MonoBehaviour
{
    private Vector3 m_StoredVelocity;
    private Vector3 m_StoredAngular;

    /// <summary>
    /// Starting as true means an unpause before any pause changes nothing.
    /// </summary>
    private bool m_OldPauseState = true; //we just assume paused to start

    private void OnEnable()
    {
        Messenger<bool>.AddListener(this.gameObject, "Pause", OnPause);
    }

    private void OnDisable()
    {
        Messenger<bool>.RemoveListener(this.gameObject, "Pause", OnPause);
    }

    private void OnPause(ref bool Pause)
    {
        if (!Pause)
        {
            if (!m_OldPauseState)
            {
                SendMessage("OnSetKinematic", m_OldPauseState);
                SendMessage("RestoreMotion");
            }

        }
        else
        {
            Box2DHelpers.MessageArgs<bool> Args = new Box2DHelpers.MessageArgs<bool>();
            SendMessage("OnGetKinematic", Args);

            m_OldPauseState = Args.Value;
            
            SendMessage("OnSetKinematic", true);
        }
    }
}
