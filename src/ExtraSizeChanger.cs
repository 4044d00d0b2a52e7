/*
 * Scales this object by m_ScaleMultiplier at most once, when a HasExtra query answers true for
 * m_ExtraID, and passes the multiplier to its own components through a Scale message. The check
 * runs one frame after Start and again shortly after each matching ActivateExtra. m_Scaled turns
 * every later check into a no-op.
 */
using UnityEngine;
using System.Collections;

public class ExtraSizeChanger : MonoBehaviour
{
    public int m_ExtraID;
    public float m_ScaleMultiplier;

    private bool m_Scaled;

    private IEnumerator Start() {
        // HACK: Wait for all ExtraX components to register for their messages
        yield return null;

        UpdateSize();
    }

    void OnEnable() {
        Messenger<int>.AddListener(gameObject, "ActivateExtra", OnActivateExtra);
    }

    public void OnDisable() {
        Messenger<int>.RemoveListener(gameObject, "ActivateExtra", OnActivateExtra);
    }

    void OnActivateExtra( ref int Extra ) {
        // HACK: Call UpdateSize later, since the player might not be dealing with extras
        if (Extra == m_ExtraID) {
            Invoke("UpdateSize", 0.01f);
        }
    }

    void UpdateSize() {
        if (m_Scaled)
            return;

        bool hasExtra = false;
        // hasExtra stays false unless a listener sets it, and then nothing is scaled.
        Messenger<int,bool>.BroadcastToAllListeners("HasExtra", ref m_ExtraID, ref hasExtra);
        if (hasExtra) {
            m_Scaled = true;
            // For example, a scale of (1, 2, 1) with a multiplier of 2 becomes (2, 4, 2).
            transform.localScale = new Vector3(
                transform.localScale.x,
                transform.localScale.y,
                transform.localScale.z ) * m_ScaleMultiplier;
            // Because the SendMessage does not require a receiver, objects without a Scale handler
            // are only resized.
            SendMessage("Scale", m_ScaleMultiplier, SendMessageOptions.DontRequireReceiver);
        }
    }
}
