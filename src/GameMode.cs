/*
 * Runs a match clock and answers match queries sent as messages to this object. Start builds the
 * timer from m_MatchTimeLimit, and Update advances it each frame unless paused. Once the timer
 * reports elapsed, or a "RequestEndMatch" message arrives, GameOver sets the flag and broadcasts
 * "MatchOver". Instances that are not the server then also broadcast for endgame data and offline
 * stats. Query handlers answer by writing into their ref parameter rather than returning a value.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class GameMode : MonoBehaviour {

    public enum GameModeEnum { Strategy, Arcade, All };

    /// <summary>
    /// Start always assigns a new Timer here, so a timer created earlier by SetRemainingGameTime is
    /// replaced once Start runs.
    /// </summary>
    public Timer m_MatchTimer;
    /// <summary>
    /// Update feeds the timer Time.deltaTime, so this is in seconds: 600 gives a ten-minute match.
    /// </summary>
    public float m_MatchTimeLimit = 600;
    protected UIGaugeTime m_UIGaugeMatchTime;
    private bool m_GameOver = false;
    private bool m_Paused = false;
    public string m_Title = string.Empty;
    protected GameModeEnum m_GameModeTypeIndex = GameModeEnum.All;

    public virtual void OnEnable() {
        Messenger.AddListener(gameObject, "RequestEndMatch", OnRequestEndMatch);
        Messenger<float>.AddListener(gameObject, "GetGameTimeElapsed", OnGetGameTimeElapsed);
        Messenger<bool>.AddListener(gameObject, "IsGameOver", OnIsGameOver);
        Messenger<string>.AddListener(gameObject, "GetGameTitle", OnGetGameTitle);
    }

    public virtual void OnDisable() {
        Messenger.RemoveListener(gameObject, "RequestEndMatch", OnRequestEndMatch);
        Messenger<float>.RemoveListener(gameObject, "GetGameTimeElapsed", OnGetGameTimeElapsed);
        Messenger<bool>.RemoveListener(gameObject, "IsGameOver", OnIsGameOver);
        Messenger<string>.RemoveListener(gameObject, "GetGameTitle", OnGetGameTitle);
    }

    /// <summary>
    /// Takes the first "W&lt;digits&gt;-L&lt;digits&gt;" found anywhere in the level name, in any
    /// letter case. For example, "W3-L12_Cave" with m_Title "Boss" gives "3-12: Boss", and a name
    /// with no match gives "0-0: Boss".
    /// </summary>
    public void OnGetGameTitle(ref string Title) {
        string Pattern = @"W(\d+)-L(\d+)";
        var MatchInstance = new Regex(Pattern, RegexOptions.IgnoreCase);
        var Matches = MatchInstance.Match(StreamingLevels.loadedLevelName);

        int World = 0;
        int Level = 0;

        if (Matches.Success) {
            World = System.Convert.ToInt32(Matches.Groups[1].Value);
            Level = System.Convert.ToInt32(Matches.Groups[2].Value);
        }

        Title = string.Format("{0}-{1}: {2}", World, Level, m_Title);
    }

    public void OnIsGameOver(ref bool GameOver) {
        GameOver = m_GameOver;
    }

    /// <summary>
    /// With no timer yet, TimePassed keeps whatever value the caller put in.
    /// </summary>
    public void OnGetGameTimeElapsed(ref float TimePassed) {
        if (m_MatchTimer != null) {
            TimePassed = m_MatchTimer.GetElapsed();
        }
    }

    public virtual void Start() {
        m_MatchTimer = new Timer(m_MatchTimeLimit, false);
    }

    /// <summary>
    /// Once m_GameOver is set the whole body is skipped, so the timer triggers GameOver only once.
    /// The elapsed check also runs while paused.
    /// </summary>
    public virtual void Update() {
        if (!m_GameOver) {
            if (!m_Paused) {
                m_MatchTimer.Update(Time.deltaTime);
            }

            if (m_MatchTimer.GetIsElapsed()) {
                GameOver();
            }
        }
    }

    public void OnGetGameModeType(ref GameModeEnum GameModeType) {
        GameModeType = m_GameModeTypeIndex;
    }

    /// <summary>
    /// Returns 0 before any timer exists.
    /// </summary>
    public float GetRemainingGameTime() {
        if (m_MatchTimer != null) {
            return m_MatchTimer.GetRemaining();
        }

        return 0;
    }

    public void SetRemainingGameTime(float TimeLeftInMatch) {
        if (m_MatchTimer != null) {
            m_MatchTimer.SetRemaining(TimeLeftInMatch);
        } else {
            m_MatchTimer = new Timer(TimeLeftInMatch, false);
        }
    }

    protected virtual void GameOver() {
        // The flag is set before broadcasting, so "IsGameOver" queries made by "MatchOver"
        // listeners already see true.
        m_GameOver = true;
        Messenger.BroadcastToAllListeners("MatchOver");

        if (!Network.isServer) {
            string GameString = string.Empty;
            Messenger<string>.BroadcastToAllListeners("GetEndgameData", ref GameString);

            Messenger.BroadcastToAllListeners("StoreOfflineStats");
        }
    }

    protected void OnRequestEndMatch() {
        GameOver();
    }

    /// <summary>
    /// Matching ignores case, and null or unknown strings fall back to All: "ARCADE" gives Arcade,
    /// and "puzzle" gives All.
    /// </summary>
    public static GameModeEnum ConvertToGameType(string InputString) {
        if (InputString == null) { return GameModeEnum.All; }

        InputString = InputString.ToLower();
        switch (InputString) {
            case "strategy":
                return GameModeEnum.Strategy;
            case "arcade":
                return GameModeEnum.Arcade;
            default:
                return GameModeEnum.All;
        }
    }
}
