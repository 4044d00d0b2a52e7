/*
 * Owns the single Box2D world, exposed through the static m_Inst set in Awake, and steps it each
 * FixedUpdate unless paused. Pause requests are counted, so nested PauseWorld true calls need
 * matching false calls. Only a change between paused and running broadcasts Pause and swaps the
 * screen sleep timeout. Restart clears the count without broadcasting.
 */
using UnityEngine;
using Box2DX.Common;
using Box2DX.Collision;
using Box2DX.Dynamics;

public class PhysicsWorld : MonoBehaviour
{
    public static PhysicsWorld m_Inst = null;
    public World m_World;
    public uint m_Step = 0;

    private int m_Paused = 0;

    private float m_DefaultSleep;
    private float m_GameSleep = 120;

    // Use this for initialization
    void Awake()
    {
        m_Inst = this;

        AABB WorldBounds = new AABB();
        WorldBounds.LowerBound.X = -1000.0f; WorldBounds.LowerBound.Y = -1000.0f;
        WorldBounds.UpperBound.X = 1000.0f; WorldBounds.UpperBound.Y = 1000.0f;
        // The world spans -1000 to 1000 on both axes, uses Unity's gravity in x and y, and lets
        // bodies sleep.
        m_World = new World(WorldBounds, new Vec2(Physics.gravity.x,Physics.gravity.y), true);

        m_World.SetContactListener(new ContactListenerBox2D());

        m_DefaultSleep = Screen.sleepTimeout;
        Screen.sleepTimeout = m_GameSleep;
    }

    private void OnEnable()
    {
        Messenger<bool>.AddListener(this.gameObject, "PauseWorld", OnPause);
        Messenger.AddListener(this.gameObject, "Restart", OnRestart);

        Messenger<bool>.AddListener(this.gameObject, "IsPaused", OnIsPaused);
    }

    private void OnDisable()
    {
        Messenger<bool>.RemoveListener(this.gameObject, "PauseWorld", OnPause);
        Messenger.RemoveListener(this.gameObject, "Restart", OnRestart);

        Messenger<bool>.RemoveListener(this.gameObject, "IsPaused", OnIsPaused);
    }

    private void OnPause(ref bool Paused)
    {
        bool OldPaused = m_Paused > 0;

        m_Paused += Paused ? 1 : -1;
        // Stops the counter going below zero when more unpauses arrive than pauses.
        m_Paused = Mathf.Clamp(m_Paused, 0, m_Paused);

        bool CurPaused = m_Paused > 0;

        if (OldPaused != CurPaused)
        {
            // Reverse for restore & vice-versa
            if (CurPaused) Screen.sleepTimeout = m_DefaultSleep;
            else Screen.sleepTimeout = m_GameSleep;

            Messenger<bool>.BroadcastToAllListeners("Pause", ref CurPaused);
        }
    }

    private void OnIsPaused(ref bool Paused)
    {
        Paused = m_Paused > 0;
    }

    private void OnRestart()
    {
        m_Paused = 0;
    }

    void FixedUpdate()
    {
        if (m_Paused < 1)
        {
            // The step runs at 0.8 of scaled time, so fixedDeltaTime 0.02 at timeScale 1 steps
            // 0.016.
            float Mult = Time.timeScale * 0.8f;
            m_World.Step(Time.fixedDeltaTime * Mult, 10, 10);
            ++m_Step;
        }
    }
}
