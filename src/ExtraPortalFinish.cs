/*
 * Teleports the player when its extra is activated. An ActivateExtra message carrying m_ExtraID
 * arms it, and the next unpause while armed starts ShowTime. ShowTime drains the fuel, plays the
 * enter effect and waits m_TeleportDelay seconds. It then places the player m_StartLandingDist
 * above this object and plays the leave effect. FixedUpdate lowers the player under hand-applied
 * gravity until it has dropped far enough, then clears m_PlayerStartY, which ends the coroutine.
 * The player reference comes from FollowMe and must arrive before the sequence starts.
 */
using UnityEngine;
using System.Collections;

public class ExtraPortalFinish : MonoBehaviour
{
    public int m_ExtraID;
    public float m_StartLandingDist = 10.0f;
    public float m_TeleportDelay = 1.75f;

    public BasicEffect m_FXPortalEnter;
    public BasicEffect m_FXPortalLeave;

    private GameObject m_Player;

    private bool m_Start;
    /// <summary>
    /// Set while ShowTime runs, so further unpauses cannot start a second copy.
    /// </summary>
    private bool m_Playing;

    private float m_PlayerVelocity;
    /// <summary>
    /// Landing start height; zero means no fall is in progress.
    /// </summary>
    private float m_PlayerStartY;
    private float m_PlayerFall;

    public virtual void OnEnable() {
        Messenger<Transform>.AddListener(gameObject, "FollowMe", OnFollowMe);
        Messenger<int>.AddListener(gameObject, "ActivateExtra", OnActivateExtra);
        Messenger<bool>.AddListener(gameObject, "Pause", OnPause);
    }

    public virtual void OnDisable() {
        Messenger<Transform>.RemoveListener(gameObject, "FollowMe", OnFollowMe);
        Messenger<int>.RemoveListener(gameObject, "ActivateExtra", OnActivateExtra);
        Messenger<bool>.RemoveListener(gameObject, "Pause", OnPause);
    }

    void OnFollowMe(ref Transform Player) {
        m_Player = Player.gameObject;
    }

    void OnActivateExtra(ref int Extra) {
        if (Extra == m_ExtraID) {
            m_Start = true;
        }
    }

    void OnPause(ref bool Paused) {
        if (m_Start) {
            if (!Paused && !m_Playing) {
                StartCoroutine(ShowTime());
            }
        }
    }

    void FixedUpdate() {
        if (m_PlayerStartY != 0.0f) {
            if (m_PlayerStartY - m_Player.transform.position.y < m_PlayerFall) {
                Vector3 pos = m_Player.transform.position;
                // Gravity's y is negative, so velocity grows downward: with -9.81 and a 0.02 s
                // step, it is 0.196 after the first step.
                m_PlayerVelocity -= Physics.gravity.y * Time.deltaTime;
                pos.y -= m_PlayerVelocity * Time.deltaTime;
                m_Player.transform.position = pos;
            } else {
                m_PlayerVelocity = 0.0f;
                m_PlayerStartY = 0.0f;
            }
        }
    }

    void ConsumeAllFuel() {
        float fuelLeft = 0.0f;
        // Empties the tank, which also sets the gauge to zero, so the player cannot launch again.
        Messenger<float>.BroadcastToAllListeners("SetFuel", ref fuelLeft);
    }

    IEnumerator ShowTime() {
        m_Playing = true;

        Achievements.EnableAchievements(false);

        ConsumeAllFuel();

        // Play particles
        if( null != m_FXPortalEnter ) {
            BasicEffect.PlayEffect( m_Player, m_FXPortalEnter );
        }

        yield return new WaitForSeconds(m_TeleportDelay);

        Vector3 landingPos = transform.position;
        landingPos.y += m_StartLandingDist;
        m_PlayerStartY = landingPos.y;

        m_Player.transform.position = landingPos;

        // Fall distance leaves the player's center half its collider height above this object:
        // with a distance of 10 and extents.y of 0.5, the player falls 9.5.
        m_PlayerFall = m_StartLandingDist - m_Player.collider.bounds.extents.y;

        if( null != m_FXPortalLeave ) {
            BasicEffect.PlayEffect( m_Player, m_FXPortalLeave );
        }

        while (m_PlayerStartY != 0.0f) {
            yield return null;
        }

        m_Playing = false;
        // Clearing m_Start means the portal needs another matching ActivateExtra before it fires
        // again.
        m_Start = false;
    }
}
