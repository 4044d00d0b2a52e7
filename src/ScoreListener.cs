/*
 * Keeps the score text current and shows bonus and achievement messages one at a time on their own
 * panels. Added bonuses and achievements go into separate queues. Each panel stays up for the
 * length of its bring-in transition, is then dismissed, and the next queued entry follows after a
 * short delay. Score and Restart listeners stay registered for the object's lifetime, while bonus
 * and achievement listeners exist only while enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ScoreListener : MonoBehaviour {
    public string m_Preface = "Score: ";
	
    /// <summary>
    /// Not serialized, so it must be assigned from code; when it is null no effect plays.
    /// </summary>
    [NonSerialized]
    public BasicEffect m_Effect;

    public UIPanel m_BonusPanel;
    SpriteText m_BonusText;
    SpriteText m_ScoreText;

    /// <summary>
    /// Duration of the first animation in the bonus panel's bring-in transition, used as how long
    /// each bonus stays up.
    /// </summary>
    float m_TransitionDelay;

    private struct SBonusDisplay
    {
        public SBonusDisplay(int Score, String Name)
        {
            score = Score;
            name  = Name;
        }

        public int    score;
        public String name;
    }
    private List< SBonusDisplay > m_Bonuses = new List<SBonusDisplay>();
    /// <summary>
    /// True from bring-in until GoAway, which keeps later bonuses queued.
    /// </summary>
    bool             m_ShowingBonus;

    // Achievement things
    //
    public UIPanel m_AchievementPanel;
    SpriteText m_AchievementText;
    float m_AchievementTransitionDelay;

    private List< SBonusDisplay > m_Achievements = new List<SBonusDisplay>();
    bool             m_ShowingAchievement;

    void Awake()
    {
        m_ScoreText = GetComponent<SpriteText>();
        if(null != m_BonusPanel)
        {
	        m_BonusText = m_BonusPanel.gameObject.GetComponentInChildren<SpriteText>();
	        m_TransitionDelay = m_BonusPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[0].duration;		
		}
        if(null != m_AchievementPanel)
        {
	        m_AchievementText = m_AchievementPanel.gameObject.GetComponentInChildren<SpriteText>();
	        m_AchievementTransitionDelay = m_AchievementPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[0].duration;		
		}
        // Added in Awake and removed in OnDestroy, so score updates and restarts still arrive
        // while the component is disabled.
        Messenger<int>.AddListener( gameObject, "CurrentScore", OnScore );
        Messenger    .AddListener( gameObject, "Restart",       OnRestart );
    }

    void OnEnable()
    {
        Messenger<int,string>.AddListener( gameObject, "AddBonus",         OnAddBonus );
		Messenger<string>.AddListener( gameObject, "ShowAchievement", OnAddAchievement );
    }
    void OnDisable()
    {
        Messenger<int,string>.RemoveListener( gameObject, "AddBonus",         OnAddBonus );
		Messenger<string>.RemoveListener( gameObject, "ShowAchievement", OnAddAchievement );
    }

    void OnDestroy()
    { 
        Messenger<int>.RemoveListener( gameObject, "CurrentScore", OnScore );
        Messenger    .RemoveListener( gameObject, "Restart",       OnRestart );
    }

    void OnRestart()
    {
		// Drops pending bonuses only; a bonus already showing still goes away on its timer, and
		// queued achievements are kept.
		m_Bonuses.Clear();
    }

    void OnScore( ref int Score )
    {
        // A score of 1200 with the default preface gives Score: 1200.
        m_ScoreText.Text = m_Preface + Score;
        if(null != m_Effect)
        {
            BasicEffect.PlayEffect(gameObject, m_Effect);
        }
    }

    void ShowNextBonus()
    {
        if( false == m_ShowingBonus && 
            m_Bonuses.Count > 0 )
        {
            m_ShowingBonus = true;
            if(null != m_BonusPanel)
            {
                SBonusDisplay BonusTxt = m_Bonuses[0];
                // A bonus named Combo worth 50 shows Combo! +50.
                m_BonusText.Text = BonusTxt.name + "! +" + BonusTxt.score;
                m_BonusPanel.BringIn();
                Invoke("GoAway", m_TransitionDelay);
                // Removed from the queue only after being shown, so the queue head is always the
                // next bonus to display.
                m_Bonuses.RemoveAt(0);
            }
        }
    }
    void ShowNextAchievement()
    {
        if( false == m_ShowingAchievement && 
            m_Achievements.Count > 0 )
        {
            m_ShowingAchievement = true;
            if(null != m_AchievementPanel)
            {
                SBonusDisplay BonusTxt = m_Achievements[0];
				
                // Achievements show only their name, and their score field is 0.
                m_AchievementText.Text = BonusTxt.name;
                m_AchievementPanel.BringIn();
                Invoke("GoAwayAchievement", m_AchievementTransitionDelay);
                m_Achievements.RemoveAt(0);
            }
        }
    }

    void OnAddBonus(ref int Score, ref String Name)
    {
        // Empty names are ignored and never queued.
        if( Name.Length > 0 )
        {
            m_Bonuses.Add(new SBonusDisplay(Score,Name));
            ShowNextBonus();
        }
    }
    void OnAddAchievement(ref String Name)
    {
        if( Name.Length > 0 )
        {
            m_Achievements.Add(new SBonusDisplay(0,Name));
            ShowNextAchievement();
        }
    }

    void GoAway()
    {
        m_BonusPanel.Dismiss();
        m_ShowingBonus = false;
        // The next entry appears after 0.01 seconds, not at once.
        Invoke("ShowNextBonus", 0.01f);
    }
    void GoAwayAchievement()
    {
        m_AchievementPanel.Dismiss();
        m_ShowingAchievement = false;
        Invoke("ShowNextAchievement", 0.01f);
    }
}
