/*
 * Decides when a run fails and broadcasts Fail. This happens on any trigger contact when
 * m_FailOnCollide is set. When m_FailOnStationary is set, it also happens once the body has stayed
 * slow and barely rotating for longer than m_TimeForFailStationary. Failing is enabled by
 * ShovedOff and disabled by Success and Fail. Unless m_FailOnCollide is set, it is also held off
 * during pause, with m_WasOkOnPause remembering the state to restore. The CheckBody coroutine
 * polls every 0.2 s.
 */
using UnityEngine;
using System.Collections;

public class FailConditions : MonoBehaviour
{
    public float m_TimeForFailStationary = 2.0f;
    public bool m_FailOnCollide;
    public bool m_FailOnStationary;
    bool m_OkToFail = false;
    /// <summary>
    /// Time idleness began, with zero meaning the body is not idle.
    /// </summary>
    float m_TimeDetectedIdle = 0;

    public void OnTriggerEnter( Collider CollidingObj ) {
        if (m_FailOnCollide) {
            Fail();
        }
    }

    void Start() {
        StartCoroutine(CheckBody());
    }

    IEnumerator CheckBody() {
        while (true) {
            if (m_FailOnStationary && m_OkToFail) {
                const float ANGULAR_MIN = 0.1f;
                const float VELOCITY_MIN = 1.0f;
                Box2DHelpers.MessageArgs<float> Args = new Box2DHelpers.MessageArgs<float>();
                // Speed and angular speed come from components on this object that fill the same
                // reused Args.
                SendMessage("OnGetVelocity", Args);
                if (Args.Value < VELOCITY_MIN) {
                    SendMessage("OnGetAngularVelocity", Args);
                    if (Mathf.Abs(Args.Value) < ANGULAR_MIN) {
                        if (m_TimeDetectedIdle == 0) {
                            m_TimeDetectedIdle = Time.time;
                        }
                    } else {
                        m_TimeDetectedIdle = 0;
                    }
                } else {
                    m_TimeDetectedIdle = 0;
                }
                // With idleness starting at 10.0 s and a 2 s limit, the poll at 12.0 gives exactly
                // 2.0, which is not over, so Fail fires at 12.2.
                if (m_TimeDetectedIdle != 0 && Time.time - m_TimeDetectedIdle > m_TimeForFailStationary) {
                    Fail();
                }
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    void Fail() {
        if (m_OkToFail) { 
            // This object also listens for Fail, so OnFail clears m_OkToFail and stops repeat
            // broadcasts.
            Messenger.BroadcastToAllListeners("Fail");
        }
    }

    void OnEnable() {
        Messenger.AddListener(gameObject, "Success", OnSuccess);
        Messenger<Vector3>.AddListener(gameObject, "ShovedOff", OnShovedOff);
        Messenger.AddListener(gameObject, "Fail", OnFail);
        Messenger<bool>.AddListener(gameObject, "Pause", OnPause);
    }

    void OnDisable() {
        Messenger.RemoveListener(gameObject, "Success", OnSuccess);
        Messenger<Vector3>.RemoveListener(gameObject, "ShovedOff", OnShovedOff);
        Messenger.RemoveListener(gameObject, "Fail", OnFail);
        Messenger<bool>.RemoveListener(gameObject, "Pause", OnPause);
    }

    bool m_WasOkOnPause = false;
    void OnPause(ref bool Paused) {
        // With collide-failing on, pausing leaves m_OkToFail unchanged.
        if (!m_FailOnCollide) {
            if (Paused) {
                m_WasOkOnPause = m_OkToFail;
                m_OkToFail = false;
            } else {
                m_OkToFail = m_WasOkOnPause;
            }
        }
    }

    void OnFail() {
        m_OkToFail = false;
    }

    void OnSuccess() {
        // Both flags are cleared, so a later unpause cannot turn failing back on after a success.
        m_OkToFail = m_WasOkOnPause = false;
    }

    void OnShovedOff( ref Vector3 Force ) {
        m_OkToFail = m_WasOkOnPause = true;
    }
}
