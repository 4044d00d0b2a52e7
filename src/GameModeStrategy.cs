/*
 * Runs the strategy game mode. It owns the fuel tank and the run's stats in one TrackedStats
 * object and answers fuel, stats and score messages. Maximum fuel is m_StartingFuel raised by
 * m_PercentBonusFuel. That percentage grows as fuel extras unlock: passive ones at Start when
 * CanPlayerUse reports an option or later via AddOption, and the non-passive one via
 * ActivateExtra. Fuel set or used through messages is clamped to zero and the maximum, then
 * rebroadcast as CurrentFuel. Stars, bounces, bonuses and restarts recompute Score and broadcast
 * CurrentScore.
 */
using UnityEngine;

public class GameModeStrategy : GameMode
{
    public float m_PercentBonusFuel;
    public int m_StarScoreMultiplier = 100;
    public int m_BounceMultiplier;
    public int m_BrickMultiplier;
    public float m_StartingFuel = 1000.0f;
    /// <summary>
    /// -1 means no SetFuelUsed value has arrived; otherwise Start rebuilds fuel left from it once
    /// bonuses are known.
    /// </summary>
    float m_SerializedFuel = -1;

    /// <summary>
    /// The single live stats object, handed out by reference through GetStats.
    /// </summary>
    TrackedStats m_Stats = new TrackedStats();

    /// <summary>
    /// One fuel extra: its ID, the fraction of m_StartingFuel it adds, and whether owning an option
    /// (passive) or activating an extra in play unlocks it. The active flag keeps each extra from
    /// applying twice.
    /// </summary>
    [System.Serializable]
    public class ExtraFuel
    {
        public ExtraFuel(int option, float percent, bool passive) {
            m_OptionID = option; m_Percent = percent; m_Passive = passive;
        }
        public int m_OptionID;
        public float m_Percent;
        public bool m_Passive;
        bool m_Active;
        public void SetActive(){ m_Active = true; }
        public bool GetActive(){ return m_Active; }
    }
    
    /// <summary>
    /// With all four active, the bonus is 0.33 × 3 + 0.5 = 1.49, so 1000 base fuel gives a maximum
    /// of 2490.
    /// </summary>
    ExtraFuel[] m_FuelExtras = new[] {
        new ExtraFuel(28,0.33f,true),
        new ExtraFuel(29,0.33f,true),
        new ExtraFuel(30,0.33f,true),
        new ExtraFuel(31,0.50f,false)};

    void Awake() {
        Achievements.EnableAchievements(true);
        // This is the maximum before any passive bonus; Start tops it up once bonuses are known.
        m_Stats.m_FuelLeft = GetStartingFuel();
        m_GameModeTypeIndex = GameModeEnum.Strategy;
        m_Stats.m_TotalStars = GameObject.FindGameObjectsWithTag("Star").Length;
        m_Stats.m_TotalBricks = GameObject.FindGameObjectsWithTag("Brick").Length;
    }

    public override void Start() {
        base.Start();
        // Maximum before passive bonuses; the difference after the loop is added so the tank
        // starts full.
        float fuelB4 = GetStartingFuel();
        foreach (ExtraFuel extraFuel in m_FuelExtras) {
            if(extraFuel.m_Passive) {
                int option = -1;
                // option stays -1 unless a listener reports the option as usable.
                Messenger<int,int>.BroadcastToAllListeners("CanPlayerUse",
                                                         ref extraFuel.m_OptionID, ref option);
                if (option != -1) {
                    m_PercentBonusFuel += extraFuel.m_Percent;
                    extraFuel.SetActive();
                }
            }
        }
        if( m_SerializedFuel == -1 ) {
            // For example, a base of 1000 and one passive extra raise the maximum to 1330, and 330
            // is added to the 1000 already in the tank.
            m_Stats.m_FuelLeft += GetStartingFuel() - fuelB4;
        } else {
            // For example, a maximum of 1330 with 400 used leaves 930.
            m_Stats.m_FuelLeft = Mathf.Clamp( GetStartingFuel() - m_SerializedFuel, 0, GetStartingFuel());
        }
    }

    public override void OnEnable() {
        Messenger.AddListener(gameObject, "CollectedStar", OnCollectedStar);
        Messenger.AddListener(gameObject, "ClearLevel", OnClearLevel);
        Messenger<float>.AddListener(gameObject, "GetStartingFuel", OnGetStartingFuel);
        Messenger<float>.AddListener(gameObject, "GetFuel", OnGetFuel);
        Messenger<float, float>.AddListener(gameObject, "GetFuelBonus", OnGetFuelBonus);
        Messenger<float>.AddListener(gameObject, "SetFuel", OnSetFuel);
        Messenger<float>.AddListener(gameObject, "GetFuelUsed", OnGetFuelUsed);
        Messenger<float>.AddListener(gameObject, "SetFuelUsed", OnSetFuelUsed);
        Messenger<float>.AddListener(gameObject, "UseFuel", OnUseFuel);
        Messenger<int>.AddListener(gameObject, "Bounced", OnBounced);
        Messenger<string>.AddListener(gameObject, "Popped", OnPopped);
        Messenger.AddListener(gameObject, "Restart", OnRestart);

        Messenger<TrackedStats>.AddListener(gameObject, "GetStats", OnGetStats);
        Messenger.AddListener(gameObject, "Success", OnSuccess);
        Messenger<Vector3>.AddListener(gameObject, "ShovedOff", OnShovedOff);

        Messenger<int,string>.AddListener(gameObject, "AddBonus", OnAddBonus);

        Messenger<int>.AddListener(gameObject, "ActivateExtra", OnActivateExtra);
        Messenger<int>.AddListener(gameObject, "AddOption", OnAddOption);

        base.OnEnable();
    }

    public override void OnDisable() {
        Messenger.RemoveListener(gameObject, "CollectedStar", OnCollectedStar);
        Messenger.RemoveListener(gameObject, "ClearLevel", OnClearLevel);
        Messenger<float>.RemoveListener(gameObject, "GetStartingFuel", OnGetStartingFuel);
        Messenger<float>.RemoveListener(gameObject, "GetFuel", OnGetFuel);
        Messenger<float, float>.RemoveListener(gameObject, "GetFuelBonus", OnGetFuelBonus);
        Messenger<float>.RemoveListener(gameObject, "SetFuel", OnSetFuel);
        Messenger<float>.RemoveListener(gameObject, "GetFuelUsed", OnGetFuelUsed);
        Messenger<float>.RemoveListener(gameObject, "SetFuelUsed", OnSetFuelUsed);
        Messenger<float>.RemoveListener(gameObject, "UseFuel", OnUseFuel);
        Messenger<int>.RemoveListener(gameObject, "Bounced", OnBounced);
        Messenger.RemoveListener(gameObject, "Restart", OnRestart);
        Messenger<string>.RemoveListener(gameObject, "Popped", OnPopped);

        Messenger<TrackedStats>.RemoveListener(gameObject, "GetStats", OnGetStats);
        Messenger.RemoveListener(gameObject, "Success", OnSuccess);
        Messenger<Vector3>.RemoveListener(gameObject, "ShovedOff", OnShovedOff);

        Messenger<int,string>.RemoveListener(gameObject, "AddBonus", OnAddBonus);

        Messenger<int>.RemoveListener(gameObject, "ActivateExtra", OnActivateExtra);
        Messenger<int>.RemoveListener(gameObject, "AddOption", OnAddOption);

        base.OnDisable();
    }

    void OnAddOption( ref int Option ) {
        foreach (ExtraFuel extraFuel in m_FuelExtras) {
            if( Option == extraFuel.m_OptionID && extraFuel.m_Passive && !extraFuel.GetActive() ) {
                m_PercentBonusFuel += extraFuel.m_Percent;
                extraFuel.SetActive();
                // Fuel left rises by the same amount the maximum rises, e.g. 330 for a 0.33 extra
                // at 1000 base fuel.
                m_Stats.m_FuelLeft += m_StartingFuel * extraFuel.m_Percent;
                float NewMax = GetStartingFuel();
                bool Additive = false;
                // NewMax already holds the new maximum here, since the percent was added first.
                Messenger<float,bool>.BroadcastToAllListeners("UpdateMaxFuel", ref NewMax, ref Additive);
                break;
            }
        }
    }

    void OnActivateExtra( ref int Extra ) {
        foreach (ExtraFuel extraFuel in m_FuelExtras) {
            if( Extra == extraFuel.m_OptionID && !extraFuel.m_Passive && !extraFuel.GetActive()) {
                m_PercentBonusFuel += extraFuel.m_Percent;
                extraFuel.SetActive();
                m_Stats.m_FuelLeft += m_StartingFuel * extraFuel.m_Percent;
                float NewMax = GetStartingFuel();
                bool Additive = true;
                Messenger<float,bool>.BroadcastToAllListeners("UpdateMaxFuel", ref NewMax, ref Additive);
                break;
            }
        }
    }

    /// <summary>
    /// Returns the maximum including bonuses, not the base: 1000 + 1000 × 0.33 = 1330.
    /// </summary>
    float GetStartingFuel() {
        return m_StartingFuel + m_StartingFuel * m_PercentBonusFuel;
    }

    void OnClearLevel() {
        // Refills the tank to the current maximum.
        m_Stats.m_FuelLeft = GetStartingFuel();
        UpdateCurrentFuel();
    }

    void OnShovedOff( ref Vector3 Force ) {
        // Holds the launch time until Success turns it into elapsed seconds: a launch at 12.5 and
        // success at 15.0 give 2.5.
        m_Stats.m_AirTime = Time.time;
    }

    void OnSuccess() {
        m_Stats.m_AirTime = Time.time - m_Stats.m_AirTime;
    }

    void OnGetStats( ref TrackedStats Stats ) {
        // The live object is returned, so the caller reads and can change the running stats.
        Stats = m_Stats;
    }

    void OnPopped( ref string Tag ) {
        // Only "Brick" pops count; the achievement fires when the count reaches the total exactly.
        // Score is not recomputed here, so brick points show at the next star, bounce, bonus or
        // restart.
        if (Tag == "Brick") {
            m_Stats.m_BrokenBricks++;
            if (m_Stats.m_BrokenBricks == m_Stats.m_TotalBricks) {
                int achievementID = 10;
                float progress = 100f;
                Messenger<int,float>.BroadcastToAllListeners("Achievement", ref achievementID, ref progress);                
            }
        }
    }

    void OnRestart() {
        Achievements.EnableAchievements(true);
        // Reset keeps fuel left and the star and brick totals.
        m_Stats.Reset();
        BroadcastCurrentScore();
    }

    void OnCollectedStar() {
        m_Stats.m_StarsCollected++;
        BroadcastCurrentScore();
    }

    void OnGetStartingFuel( ref float StartingFuel ) {
        StartingFuel = GetStartingFuel();
    }

    void OnGetFuel( ref float Fuel ) {
        Fuel = m_Stats.m_FuelLeft;
    }

    void OnGetFuelBonus(ref float PercentBonus, ref float OldMax) {
        PercentBonus = m_PercentBonusFuel;
        // OldMax is the base fuel without bonuses.
        OldMax = m_StartingFuel;
    }

    void UpdateCurrentFuel() {
        float tempFuel = m_Stats.m_FuelLeft;
        Messenger<float>.BroadcastToAllListeners("CurrentFuel", ref tempFuel);
    }

    void OnUseFuel( ref float Fuel ) {
        m_Stats.m_FuelLeft -= Fuel;
        // For example, 100 left minus 150 used clamps to 0.
        m_Stats.m_FuelLeft = Mathf.Clamp( m_Stats.m_FuelLeft, 0f, GetStartingFuel());
        UpdateCurrentFuel();
    }

    void OnSetFuel( ref float Fuel ) {
        m_Stats.m_FuelLeft = Mathf.Clamp( Fuel, 0, GetStartingFuel());
        UpdateCurrentFuel();
    }

    void OnSetFuelUsed( ref float Fuel ) {
        // Kept so Start can redo this calculation after passive bonuses raise the maximum.
        m_SerializedFuel = Fuel;
        float fuelLeft = GetStartingFuel() - Fuel;
        m_Stats.m_FuelLeft = Mathf.Clamp(fuelLeft, 0, GetStartingFuel());
        UpdateCurrentFuel();
    }

    void OnGetFuelUsed( ref float Fuel ) {
        // For example, a maximum of 1330 with 930 left reports 400 used.
        Fuel = GetStartingFuel() - m_Stats.m_FuelLeft;
    }

    void OnBounced( ref int Score ) {
        m_Stats.m_Bounces++;
        m_Stats.m_BounceScore += Score;
        BroadcastCurrentScore();
    }

    void OnAddBonus( ref int Bonus, ref string Name ) {
        m_Stats.TemporaryBonus += Bonus;
        BroadcastCurrentScore();
    }

    void BroadcastCurrentScore() {
        // With 3 stars × 100, 5 bounces × 10, a bounce score of 20, 2 bricks × 50 and no bonus,
        // Score is 470.
        m_Stats.Score = m_Stats.m_StarsCollected * m_StarScoreMultiplier +
                       m_Stats.m_Bounces * m_BounceMultiplier +
                       m_Stats.m_BounceScore +
                       m_Stats.m_BrokenBricks * m_BrickMultiplier +
                       m_Stats.TemporaryBonus;
        Messenger<int>.BroadcastToAllListeners("CurrentScore",ref m_Stats.Score);
    }

    [System.Serializable]
    public class TrackedStats : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Written on save. Reading uses it to decide which later fields are present: over 0 adds
        /// m_AirTime, over 1 adds SuperStars.
        /// </summary>
        const int Version = 4;

        public TrackedStats() { }

        public TrackedStats( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt ) {
            // Data without a version entry reads as 0, so m_AirTime and SuperStars keep their
            // defaults.
            int Ver = 0;
            try
            {
               Ver = (int)info.GetValue("version", typeof(int));
            }
            catch( System.Exception )
            {}
            m_StarsCollected = info.GetInt32("m_StarsCollected");
            m_Bounces = info.GetInt32("m_Bounces");
            m_BounceScore = info.GetInt32("m_BounceScore");
            m_BrokenBricks = info.GetInt32("m_BrokenBricks");
            m_TotalStars = info.GetInt32("m_TotalStars");
            m_TotalBricks = info.GetInt32("m_TotalBricks");
            Score = info.GetInt32("Score");

            if( Ver > 0 )
            {
                m_AirTime = info.GetSingle( "m_AirTime" );
            }
            if( Ver > 1 )
            {
                SuperStars = info.GetInt32( "SuperStars" );
            }
        }

        public void Reset() {
            m_StarsCollected = 0;
            m_Bounces = 0;
            m_BrokenBricks = 0;
            m_BounceScore = 0;
            m_AirTime = 0;
            Score = 0;
            SuperStars = 0;
            TemporaryBonus = 0;
        }

        public void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt ) {
            // m_FuelLeft and TemporaryBonus are not written, so they start at their defaults after
            // loading.
            info.AddValue( "version", Version );
            info.AddValue("m_StarsCollected", m_StarsCollected );
            info.AddValue("m_Bounces", m_Bounces );
            info.AddValue("m_BounceScore", m_BounceScore );
            info.AddValue("m_BrokenBricks", m_BrokenBricks );
            info.AddValue("m_TotalStars", m_TotalStars );
            info.AddValue("m_TotalBricks", m_TotalBricks );
            info.AddValue("Score", Score);            
            info.AddValue("SuperStars", SuperStars);                        
            info.AddValue("m_AirTime", m_AirTime );
        }

        public float m_FuelLeft;
        public int m_StarsCollected;
        public int m_Bounces;
        public int m_BounceScore;
        public int m_BrokenBricks;
        public float m_AirTime;
        public int m_TotalStars;
        public int m_TotalBricks;
        public int Score;
        public int SuperStars;

        public int TemporaryBonus;

        public int GetPercentageSuperStars() {
            // A truncated percentage of all stars collected: 2 of 3 gives 66.
            return (int)(((float)m_StarsCollected / (float)m_TotalStars) * 100.0f);
        }

        /// <summary>
        /// Keeps the higher value of each score field but always takes the totals from OtherStats;
        /// fuel and the temporary bonus are untouched.
        /// </summary>
        public void CopyInBestStats(TrackedStats OtherStats) {
            m_StarsCollected = Mathf.Max(m_StarsCollected, OtherStats.m_StarsCollected);
            m_TotalStars = OtherStats.m_TotalStars;
            m_TotalBricks = OtherStats.m_TotalBricks;
            m_Bounces = Mathf.Max(m_Bounces, OtherStats.m_Bounces);
            m_BrokenBricks = Mathf.Max(m_BrokenBricks, OtherStats.m_BrokenBricks);
            m_BounceScore = Mathf.Max(m_BounceScore, OtherStats.m_BounceScore);
            m_AirTime = Mathf.Max(m_AirTime, OtherStats.m_AirTime);
            Score = Mathf.Max(Score, OtherStats.Score);
            SuperStars = Mathf.Max(SuperStars, OtherStats.SuperStars);
        }

        // This function calculates the delta between the last play through and this one and adds the new difference
        public void AddDeltaStats(TrackedStats OldStats, TrackedStats NewStats) {

            // Null new stats change nothing, and null old stats count as all zeros. Only increases
            // add: old 3 stars and new 5 add 2, while new 2 adds nothing.
            if (NewStats == null) { return; }
            if (OldStats == null) { OldStats = new TrackedStats(); }
            
            if (NewStats.m_StarsCollected - OldStats.m_StarsCollected > 0) { m_StarsCollected += NewStats.m_StarsCollected - OldStats.m_StarsCollected; }
            if (NewStats.m_TotalStars - OldStats.m_TotalStars > 0) { m_TotalStars += NewStats.m_TotalStars - OldStats.m_TotalStars; }
            if (NewStats.m_TotalBricks - OldStats.m_TotalBricks > 0) { m_TotalBricks += NewStats.m_TotalBricks - OldStats.m_TotalBricks; }
            if (NewStats.m_Bounces - OldStats.m_Bounces > 0) { m_Bounces += NewStats.m_Bounces - OldStats.m_Bounces; }
            if (NewStats.m_BrokenBricks - OldStats.m_BrokenBricks > 0) { m_BrokenBricks += NewStats.m_BrokenBricks - OldStats.m_BrokenBricks; }
            if (NewStats.m_BounceScore - OldStats.m_BounceScore > 0) { m_BounceScore += NewStats.m_BounceScore - OldStats.m_BounceScore; }
            if (NewStats.m_AirTime - OldStats.m_AirTime > 0) { m_AirTime += NewStats.m_AirTime - OldStats.m_AirTime; }
            if (NewStats.Score - OldStats.Score > 0) { Score += NewStats.Score - OldStats.Score; }
            if (NewStats.SuperStars - OldStats.SuperStars > 0) { SuperStars += NewStats.SuperStars - OldStats.SuperStars; }
        }

        public override string ToString() {
            // Fields print in the order stars, bounces, bricks, bounce score, air time, score and
            // super stars.
            return string.Format("[TrackedStats] {0} {1} {2} {3} {4} {5} {6}",m_StarsCollected,m_Bounces,m_BrokenBricks,m_BounceScore,m_AirTime,Score,SuperStars);
        }
    }
}
