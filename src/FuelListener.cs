/*
 * Draws fuel on this object's UIProgressBar from values that other listeners return by ref. A
 * plain bar shows fuel over the bonus maximum. A bonus-only bar shows only the fuel above that
 * maximum, moves up through m_Positions as Gain rises, and rescales after a change of maximum. An
 * overdrive bar stays hidden until an overdrive update arrives, and low fuel plays a warning
 * effect unless a success is active.
 */
using UnityEngine;

public class FuelListener : MonoBehaviour
{
    /// <summary>
    /// One height step for a bonus-only bar: once Gain exceeds Percent, the bar moves up by Y and
    /// its fill starts from AdjustFudge.
    /// </summary>
    [System.Serializable]
    public class BonusPosition
    {
        public float Percent;
        public float Y;
        public float AdjustFudge;
    }

    public float m_WarningLevel = 0.1f;
    public BasicEffect m_EffectMagicLow;
    public float m_FXFailDelay = 1.0f;
    public bool m_BonusDisplayOnly = false;
    public bool m_ClampBonus = false;
    public bool m_IsOverdrive = false;
    public BonusPosition[] m_Positions;

    private float m_MaxFuel = 0.0f;
    private UIProgressBar m_ProgressBar;
    private float m_StartY;
    /// <summary>
    /// Change of maximum from the last overdrive update, negated for a bonus-only bar; it stays 0
    /// until such an update arrives.
    /// </summary>
    private float m_MaxAdjustmentPercent = 0.0f;
    private Renderer[] m_RenderComps = null;
    private float m_LastTimePlayedFail;

    void Awake()
    {
        m_StartY = transform.localPosition.y;
        m_ProgressBar = GetComponent<UIProgressBar>();
        // Registered in Awake and removed in OnDestroy, unlike CurrentFuel, so updates to the
        // maximum still reach a disabled bar.
        Messenger<float, bool>.AddListener(gameObject, "UpdateMaxFuel", OnUpdateMaxFuel);
    }

    void Start()
    {
        if (m_IsOverdrive)
        {
            m_RenderComps = GetComponentsInChildren<Renderer>();    // disable all renderers
            foreach (Renderer comp in m_RenderComps)
            {
                comp.enabled = false;
            }
        }
    }

    void UpdateCurrentFuel()
    {
        Messenger<float>.BroadcastToAllListeners("GetStartingFuel", ref m_MaxFuel);
        float Fuel = 0.0f;
        Messenger<float>.BroadcastToAllListeners("GetFuel", ref Fuel);
        OnCurrentFuel(ref Fuel);
    }

    void OnEnable()
    {
        Messenger<float>.AddListener(gameObject, "CurrentFuel", OnCurrentFuel);
        UpdateCurrentFuel();
    }

    void OnDestroy()
    {
        Messenger<float, bool>.RemoveListener(gameObject, "UpdateMaxFuel", OnUpdateMaxFuel);
    }

    void OnDisable()
    {
        Messenger<float>.RemoveListener(gameObject, "CurrentFuel", OnCurrentFuel);
    }

    void OnUpdateMaxFuel(ref float MaxFuel, ref bool OverDrive)
    {
        if (OverDrive)
        {
            if (m_IsOverdrive)
            {
                if (null != m_RenderComps)
                {
                    foreach (Renderer comp in m_RenderComps)
                    {
                        comp.enabled = true;
                    }
                }
                // m_MaxFuel still holds the old maximum here, so 100 rising to 150 gives +50; the
                // bonus-only branch below stores -50.
                m_MaxAdjustmentPercent = MaxFuel - m_MaxFuel;
            }
            else if (m_BonusDisplayOnly)
            {
                m_MaxAdjustmentPercent = (MaxFuel - m_MaxFuel) * -1.0f;
            }
        }

        m_MaxFuel = MaxFuel;
        float Fuel = 0.0f;
        Messenger<float>.BroadcastToAllListeners("GetFuel", ref Fuel);
        OnCurrentFuel(ref Fuel);
    }

    void OnCurrentFuel(ref float IncFuel)
    {
        float Fuel = IncFuel;
        float Percent = 0.0f;
        float Gain = 0.0f;
        float FuelMax = 0.0f;
        Messenger<float, float>.BroadcastToAllListeners("GetFuelBonus", ref Gain, ref FuelMax);
        if (m_ClampBonus)
        {
            Percent = Fuel / FuelMax ;
        }
        else if (m_BonusDisplayOnly)
        {
            float CalcMax = 0.0f;
            if (m_MaxAdjustmentPercent == 0)
            {
                // No adjustment: Fuel 130, FuelMax 100 and Gain 0.5 give 30 over a range of 50, a
                // ratio of 0.6.
                CalcMax = FuelMax * Gain;
                Fuel -= FuelMax;
            }
            else if (m_MaxAdjustmentPercent > 0)
            {
                // Example: adjustment 50, FuelMax 100, Gain 1.0, m_MaxFuel 150 and Fuel 140 give
                // Gain 0.5 and 40 over 50, a ratio of 0.8.
                Gain -= m_MaxAdjustmentPercent / FuelMax;
                CalcMax = m_MaxAdjustmentPercent;
                Fuel -= m_MaxFuel - CalcMax;
            }
            else
            {
                // Example: adjustment -50, FuelMax 100, Gain 1.0 and Fuel 120 give Gain 0.5, a
                // range of (100 - 50) * 0.5 = 25, and 20 over 25, a ratio of 0.8.
                Gain -= -1.0f * m_MaxAdjustmentPercent / FuelMax;
                CalcMax = (FuelMax + m_MaxAdjustmentPercent) * Gain;
                Fuel -= FuelMax;
            }
            float NewY = m_StartY;
            float AdjustFudge = 0.0f;
            // Y offsets add up over every step that Gain has passed, but only the last passed
            // step's fudge is kept; starting from m_StartY on each call keeps the bar from
            // drifting.
            foreach (BonusPosition bonus in m_Positions)
            {
                if (Gain > bonus.Percent)
                {
                    NewY += bonus.Y;
                    AdjustFudge = bonus.AdjustFudge;
                }
            }
            // Maps the ratio 0..1 onto AdjustFudge..1, so a fudge of 0.2 and a ratio of 0.5 give
            // 0.6.
            Percent = AdjustFudge + (Fuel / CalcMax) * (1.0f - AdjustFudge);
            Vector3 Position = transform.localPosition;
            Position.y = NewY;
            transform.localPosition = Position;
        }
        else
        {
            Percent = Fuel / FuelMax;
        }
        // clamp
        m_ProgressBar.Value = Mathf.Clamp01(Percent);


        // The warning uses the unclamped value and plays at most once per m_FXFailDelay seconds of
        // game time.
        if ((Percent < m_WarningLevel) && (null != m_EffectMagicLow))
        {
            bool Success = false;
            Messenger<bool>.BroadcastToAllListeners("IsSuccessActive", ref Success);
            if (!Success)
            {
                if (Time.time - m_LastTimePlayedFail > m_FXFailDelay)
                {
                    BasicEffect.PlayEffect(gameObject, m_EffectMagicLow);
                    m_LastTimePlayedFail = Time.time;
                }
            }
        }
    }
}
