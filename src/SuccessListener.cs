/*
 * Runs the level-complete sequence. On "Success" it pauses the world and starts a coroutine that
 * tallies the leftover fuel into a bonus and brings in its panel. It then counts the collected
 * stars to pick a star rating and bonus, saves the level and world records, and pays coins for
 * each earned tier whose bonus was not already given. m_SuccessMode blocks a second run until
 * "Restart", and other objects read it through "IsSuccessActive". A click, latched by Update into
 * m_FoundMouseDown, snaps each tally to its end and skips the waits for the coin and bonus
 * animations.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using U = Utilities;

public class SuccessListener : MonoBehaviour
{
	/// <summary>
	/// One rating tier. The star tally reads tiers in array order and awards each one once, when
	/// the collected-star percentage first reaches m_ScorePercentage, so thresholds should rise
	/// along the array.
	/// </summary>
	[Serializable]
	public class SuperStars
	{
		public GameObject m_Star;
		public int m_ScorePercentage;
		public int m_ScoreBonus;
		public int m_CoinAward;
	}

	public SpriteText		m_StarsDisplay;
	public SpriteText		m_BricksDisplay;
	public SpriteText		m_FuelDisplay;
	public SpriteText		m_StarBonus;
	public SpriteText		m_FuelBonus;
	public SpriteText	    m_LevelName;
	public SpriteText	    m_HighScore;

	public SpriteText		m_CoinsDisplay;
	public SpriteText		m_TotalCoins;
	public UIProgressBar	m_FuelGauge;

	/// <summary>
	/// Seconds between the success message and the start of the tally.
	/// </summary>
	public float		    m_SuccessDelay = 1.0f;
	/// <summary>
	/// Seconds a tally takes to run from zero to its full value when no click snaps it.
	/// </summary>
	public float		    m_TallyTime = 1.0f;
	/// <summary>
	/// Bonus points per percent of starting fuel left over. For example, with 200 max fuel and 50
	/// left, that is 25% times 10, so the fuel bonus is 250.
	/// </summary>
	public float		    m_FuelScoring = 10.0f;
	/// <summary>
	/// When true, each tier's star appears as it is reached. Otherwise only the highest earned star
	/// is shown once the tally ends.
	/// </summary>
	public bool				m_ShowAllSuperStars = false;
	public SuperStars[]     m_SuperStars;
	public Animation	    m_AnimatedThingToPlay;

	public BasicEffect		m_StarTallyEffect;
	public BasicEffect      m_CoinTallyEffect;
	public BasicEffect      m_SuccessTallyEffect;
	/// <summary>
	/// The level title on which the rate-this-app popup is requested.
	/// </summary>
	public string			m_LevelToRateOn = "1-15";

	/// <summary>
	/// Filled by the "GetStartingFuel" query in Start. It is the divisor for every fuel percentage
	/// and fuel bonus in the tally.
	/// </summary>
	float					m_MaxFuel;
	bool                    m_CheckMouseDown;
	bool					m_FoundMouseDown;

	bool					m_SuccessMode;

	void Start()
	{
		// The value comes back through the ref argument from whichever listener answers.
		Messenger<float>.BroadcastToAllListeners("GetStartingFuel", ref m_MaxFuel);
	}

	void OnEnable()
	{
		Messenger.AddListener(this.gameObject, "Success", OnSuccess );
		Messenger.AddListener(this.gameObject, "Restart", OnRestart);
		Messenger<bool>.AddListener(this.gameObject, "IsSuccessActive", OnIsSuccessActive);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(this.gameObject, "Success", OnSuccess);
		Messenger.RemoveListener(this.gameObject, "Restart", OnRestart);
		Messenger<bool>.RemoveListener(this.gameObject, "IsSuccessActive", OnIsSuccessActive);
	}

	void OnIsSuccessActive(ref bool Active)
	{
		Active = m_SuccessMode;
	}

	void OnRestart()
	{
		// Clearing this lets the next "Success" run the sequence again.
		m_SuccessMode = false;

		if (null != m_AnimatedThingToPlay)
		{
			// This undoes the renderer enabling done in ShowSuccessPanel, for the root object and
			// its direct children.
			m_AnimatedThingToPlay.renderer.enabled = false;

			foreach (Transform child in m_AnimatedThingToPlay.gameObject.transform)
			{
				Renderer childThingy = child.GetComponent<Renderer>();
				if (null != childThingy)
				{
					childThingy.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// The pause comes before the coroutine so nothing moves while the panel tallies. A Success
	/// heard again before Restart (another collider in the zone) starts no second tally.
	/// </summary>
	void OnSuccess()
	{
		if (m_SuccessMode) return;
		bool Pause = true;
		Messenger<bool>.BroadcastToAllListeners("PauseWorld", ref Pause);

		m_SuccessMode = true;

		StartCoroutine(ShowSuccessPanel());
	}

	// Update is called once per frame
	void Update()
	{
		if (m_CheckMouseDown)
		{
			// ORing latches a single click, so it stays set for the rest of the sequence until
			// ShowSuccessPanel resets it.
			m_FoundMouseDown |= Input.GetMouseButtonDown(0);
		}
	}

	/// <summary>
	/// Clears what a previous run left on the panel. The coin displays, stars and high-score marker
	/// stay hidden until their stage of the sequence turns them on.
	/// </summary>
	void ResetDisplays()
	{
		m_FuelGauge.gameObject.SetActiveRecursively(true);
		m_CoinsDisplay.gameObject.SetActiveRecursively(false);

		m_CoinsDisplay.Text = "0";
		m_FuelDisplay.Text = "0%";
		m_StarsDisplay.Text = String.Empty;
		if (null != m_BricksDisplay)
		{
			m_BricksDisplay.Text = String.Empty;
		}
		m_StarBonus.Text = String.Empty;
		m_FuelBonus.Text = String.Empty;
		m_TotalCoins.gameObject.SetActiveRecursively(false);
		foreach (SuperStars Stars in m_SuperStars)
		{
			if( null != Stars.m_Star )
			{
				Stars.m_Star.SetActiveRecursively(false);
			}
		}

		m_HighScore.gameObject.active = false;
	}

	IEnumerator ShowSuccessPanel()
	{
		yield return new WaitForSeconds(m_SuccessDelay);

		GameModeStrategy.TrackedStats Stats = new GameModeStrategy.TrackedStats();
		// Stats and Title are filled by listeners through the ref arguments. Title is also the key
		// SaveGame uses, since it is copied into m_LevelName.
		Messenger<GameModeStrategy.TrackedStats>.BroadcastToAllListeners("GetStats", ref Stats);

		string Title = String.Empty;
		Messenger<string>.BroadcastToAllListeners("GetLevelPrefix", ref Title);
		m_LevelName.Text = Title;

		ResetDisplays();

		m_CheckMouseDown = true;
		m_FoundMouseDown = false;

		string Empty = String.Empty;
		int TotalBonus = 0;
		float TallyTime = 0.0f;
		float FuelGathered = 0.0f;
		float InitialFuel = Stats.m_FuelLeft;

		// With achievements disabled, InitialFuel becomes 0, so the fuel loop below never runs and
		// no fuel bonus is given.
		if (!Achievements.s_Enabled)
		{
			InitialFuel = 0.0f;
		}

		TallyTime = Time.time;
		TotalBonus = 0;

		while (FuelGathered < InitialFuel)
		{
			if (m_FoundMouseDown)
			{
				TallyTime = 0.0f;	//SNAP!
			}

			// The shown amount grows linearly with time. With m_TallyTime 1 and 50 fuel, 0.5 s in
			// it shows 25. After a snap, elapsed time becomes the time since startup, which the
			// clamp normally caps at the full amount.
			float ShouldDisplay = ((Time.time - TallyTime) / m_TallyTime) * InitialFuel;
			ShouldDisplay = Mathf.Clamp(ShouldDisplay, 0.0f, InitialFuel);
			if (ShouldDisplay != FuelGathered)
			{
				FuelGathered = ShouldDisplay;
				m_FuelDisplay.Text = string.Format("{0:0.}", ((FuelGathered / m_MaxFuel) * 100.0f)) + "%";
				float FuelLeft = InitialFuel - FuelGathered;
				// The remaining fuel is broadcast so other fuel readouts drain in step with the
				// tally.
				Messenger<float>.BroadcastToAllListeners("CurrentFuel", ref FuelLeft);

				float Percentage = FuelLeft / m_MaxFuel;
				// Bonus is the running total for fuel gathered so far, and only its increase
				// (Diff) goes to "AddBonus" so the score is not counted twice. For example, moving
				// from 120 to 250 sends 130.
				int Bonus = Mathf.FloorToInt(((InitialFuel / m_MaxFuel) - Percentage) * 100.0f * m_FuelScoring);
				int Diff = Bonus - TotalBonus;
				TotalBonus = Bonus;

				m_FuelBonus.Text = "+" + TotalBonus;
				Messenger<int, string>.BroadcastToAllListeners("AddBonus", ref Diff, ref Empty);

				if (null != m_SuccessTallyEffect && Diff > 0)
				{
					BasicEffect.PlayEffect(m_FuelDisplay.gameObject, m_SuccessTallyEffect);
				}
			}
			// Advances one tally step per fixed update.
			yield return new WaitForFixedUpdate();
		}

		if (!m_FoundMouseDown)
		{
			// The half-second pause is kept only when the player has not clicked.
			yield return new WaitForSeconds(0.5f);
		}

		//Played Emblem
		if (null != m_AnimatedThingToPlay)
		{
			m_AnimatedThingToPlay.Rewind();
			m_AnimatedThingToPlay.Play();
			m_AnimatedThingToPlay.renderer.enabled = true;

			foreach (Transform child in m_AnimatedThingToPlay.gameObject.transform)
			{
				Renderer childThingy = child.GetComponent<Renderer>();
				if (null != childThingy)
				{
					childThingy.enabled = true;
				}
			}
		}

		//Bring in UI
		UIPanel ParentPanel = GetComponent<UIPanel>();
		// The panel manager on the root brings in this object's panel. The wait below lasts as
		// long as that panel's first transition.
		UIPanelManager Panel = this.transform.root.gameObject.GetComponent<UIPanelManager>();
		Panel.BringIn(ParentPanel.index);

		yield return new WaitForSeconds(ParentPanel.GetTransition(0).animParams[0].duration);

		TallyTime = Time.time;
		TotalBonus = 0;

		// Starting at int.MinValue makes the first pass always differ, so the loop runs at least
		// once and shows "0/N" even when no stars were collected.
		int DisplayedStars = int.MinValue;
		int StarsAwarded = 0;
		m_StarBonus.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		while (DisplayedStars < Stats.m_StarsCollected)
		{
			if (m_FoundMouseDown)
			{
				TallyTime = 0.0f;	//SNAP!
			}

			// With 12 stars collected and a 1 s tally, 0.5 s in this shows floor(6) = 6.
			int ShouldDisplay = Mathf.FloorToInt(((Time.time - TallyTime) / m_TallyTime) * (float)Stats.m_StarsCollected);
			ShouldDisplay = Mathf.Clamp(ShouldDisplay, 0, Stats.m_StarsCollected);
			if( ShouldDisplay != DisplayedStars )
			{
				DisplayedStars = ShouldDisplay;
				m_StarsDisplay.Text = DisplayedStars.ToString() + "/" + Stats.m_TotalStars.ToString();
				if (null != m_SuccessTallyEffect )
				{
					BasicEffect.PlayEffect(m_StarsDisplay.gameObject, m_SuccessTallyEffect);
				}

				// The percentage is truncated, so 7 of 15 stars gives 46.
				int Percentage = (int)(((float)DisplayedStars / (float)Stats.m_TotalStars) * 100.0f);

				// Starting at StarsAwarded skips tiers already paid, so none gives its bonus
				// twice. Tiers still above the percentage have their stars hidden on each step.
				for (int i = StarsAwarded; i < m_SuperStars.Length; ++i)
				{
					if (Percentage >= m_SuperStars[i].m_ScorePercentage)
					{
						if (m_ShowAllSuperStars && null != m_SuperStars[i].m_Star)
						{
							m_SuperStars[i].m_Star.SetActiveRecursively(true);
						}
						if (m_SuperStars[i].m_ScoreBonus > 0)
						{
							TotalBonus += m_SuperStars[i].m_ScoreBonus;
							m_StarBonus.Text = "+" + TotalBonus;
						}
						if( null != m_StarTallyEffect && null != m_SuperStars[i].m_Star)
						{
							BasicEffect.PlayEffect(m_SuperStars[i].m_Star, m_StarTallyEffect);
						}
						StarsAwarded++;
					}
					else
					{
						if( null != m_SuperStars[i].m_Star )
						{
							m_SuperStars[i].m_Star.SetActiveRecursively(false);
						}
					}
				}
			}

			yield return new WaitForFixedUpdate();
		}

		// Without show-all, only the highest earned tier's star is shown, at index StarsAwarded -
		// 1.
		if (!m_ShowAllSuperStars && StarsAwarded > 0)
		{
			if( null != m_SuperStars[StarsAwarded - 1].m_Star )
			{
				m_SuperStars[StarsAwarded - 1].m_Star.SetActiveRecursively(true);
			}
		}
		// The number of tiers earned becomes the star rating that is saved and logged.
		Stats.SuperStars = StarsAwarded;

		// The star bonus is sent once as a total, unlike the fuel bonus, which was sent step by
		// step.
		if (TotalBonus > 0)
		{
			Messenger<int, string>.BroadcastToAllListeners("AddBonus", ref TotalBonus, ref Empty);
		}

		if (null != m_BricksDisplay)
		{
			m_BricksDisplay.Text = Stats.m_BrokenBricks.ToString() + "/" + Stats.m_TotalBricks.ToString();
		}

		if (Stats.Score < 0)
		{
			int AchievementID = (int)Achievements.eID.NO_BLOCKS;
			float Progress = 100.0f;

			Messenger<int, float>.BroadcastToAllListeners("Achievement", ref AchievementID, ref Progress);
		}
		
		// SaveGame returns the record saved before this run, or null. The run is therefore a high
		// score on first completion or when it beats the old score.
		GameModeStrategy.TrackedStats OldStats = SaveGame(Stats);

		bool HighScore = (null == OldStats) || (Stats.Score > OldStats.Score);

		Messenger.BroadcastToAllListeners("CheckCompletionAchievements");

		int StarCoin = 0;
		// Each earned tier index is checked with "HasBonus" for this level. Only tiers not yet
		// paid show coins and send "AwardBonus" and "AddCoins". A click skips the coin animation
		// but still pays the coins.
		while (StarCoin < StarsAwarded)
		{
			bool HasBonus = false;
			Messenger<string, int, bool>.BroadcastToAllListeners("HasBonus", ref Title, ref StarCoin, ref HasBonus);
			if (!HasBonus)
			{
				if (!m_TotalCoins.gameObject.active)
				{
					m_TotalCoins.gameObject.SetActiveRecursively(true);
				}

				if (!m_FoundMouseDown)
				{
					if (!m_CoinsDisplay.gameObject.active)
					{
						m_CoinsDisplay.gameObject.SetActiveRecursively(true);
					}
					m_CoinsDisplay.Text = m_SuperStars[StarCoin].m_CoinAward.ToString();
					m_CoinsDisplay.animation.Rewind();
					m_CoinsDisplay.animation.Play();
					yield return new WaitForSeconds(m_CoinsDisplay.animation.clip.length);
					if (null != m_CoinTallyEffect)
					{
						BasicEffect.PlayEffect(m_CoinsDisplay.gameObject, m_CoinTallyEffect);
					}
				}

				Messenger<string,int>.BroadcastToAllListeners("AwardBonus", ref Title, ref StarCoin);
				Messenger<int>.BroadcastToAllListeners("AddCoins", ref m_SuperStars[StarCoin].m_CoinAward);
			}
			StarCoin++;
		}

		if (HighScore)
		{
			m_HighScore.gameObject.active = true;
		}

		m_CoinsDisplay.gameObject.SetActiveRecursively(false);
		m_TotalCoins.gameObject.SetActiveRecursively(true);

		// The title must match exactly, for example "1-15".
		if (m_LevelToRateOn == Title)
		{
			Messenger.BroadcastToAllListeners("PopupRateThisApp");
		}

		// The star-bonus animation plays, and is waited for, only when the player has not clicked.
		if (!m_FoundMouseDown)
		{
			if (!m_StarBonus.gameObject.active)
			{
				m_StarBonus.gameObject.SetActiveRecursively(true);
			}
			m_StarBonus.animation.Rewind();
			m_StarBonus.animation.Play();
			yield return new WaitForSeconds(m_StarBonus.animation.clip.length);
		}

		// Logs a "FinishLevel" metrics event with the level, score, rating, fuel left and
		// collected stars.
		Dictionary<string, string> FlurryParams = new Dictionary<string, string>();
		FlurryParams.Add("Level", Title);
		FlurryParams.Add("Score", Stats.Score.ToString());
		FlurryParams.Add("StarRating", Stats.SuperStars.ToString());
		FlurryParams.Add("FuelLeft", Stats.m_FuelLeft.ToString());
		FlurryParams.Add("StarsCollected", Stats.m_StarsCollected.ToString()+"/"+Stats.m_TotalStars.ToString());
		MetricsInterface.logEventWithParameters("FinishLevel", FlurryParams);

	}

	/// <summary>
	/// Writes a new level record under "lvl" plus the title. The record is built by CopyInBestStats
	/// from this run and then from any saved record. It also updates the world record and returns
	/// the record that was loaded before saving.
	/// </summary>
	GameModeStrategy.TrackedStats SaveGame(GameModeStrategy.TrackedStats Stats)
	{
		GameModeStrategy.TrackedStats OldStats = U.Load<GameModeStrategy.TrackedStats>("lvl" + m_LevelName.Text);
		GameModeStrategy.TrackedStats StatsToSave = new GameModeStrategy.TrackedStats();
		StatsToSave.CopyInBestStats(Stats);
		if (null != OldStats)
		{
			StatsToSave.CopyInBestStats(OldStats);
		}
		U.Save<GameModeStrategy.TrackedStats>("lvl" + m_LevelName.Text, StatsToSave);

		// World Score
		if (m_LevelName.Text.Contains("-"))
		{
			// The world key comes from the title's text before the first dash, so "1-15" becomes
			// "world1". WorldPanel reads that same key.
			string[] TitlePieces = m_LevelName.Text.Split(new char[] { '-' });
			string WorldName = "world" + TitlePieces[0];
			GameModeStrategy.TrackedStats WorldStats = U.Load<GameModeStrategy.TrackedStats>(WorldName);
			if (null == WorldStats)
			{
				WorldStats = new GameModeStrategy.TrackedStats();
			}

			// The world record is changed by AddDeltaStats using both the old and new level
			// records. A missing world record starts empty.
			WorldStats.AddDeltaStats(OldStats, StatsToSave);
			SocialAchievementInterface.ReportScore(WorldName, WorldStats.Score);
			U.Save<GameModeStrategy.TrackedStats>(WorldName, WorldStats);
		}

		// Asks listeners to persist game state after both records are written.
		Messenger.BroadcastToAllListeners("SaveGameState");

		return OldStats;
	}
}
