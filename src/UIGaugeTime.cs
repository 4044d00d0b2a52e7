/*
 * Shows a Timer's remaining time as a gauge. RefreshValueFromTimer, called from outside, copies
 * the remaining time and length straight into the value fields, bypassing Set. It then plays tick,
 * callout and elapse effects, and redraws both an optional circular cutoff material and the text.
 */
using System;
using UnityEngine;

public class UIGaugeTime : UIGaugeNumber {
	
	[System.Serializable]
	public class TimerCallout {
		public float			m_Time;
		public BasicEffect		m_CalloutEffect;
	};
		
	public bool				m_CooldownMode		= true;
	public bool				m_ShowText			= true;
	
	public bool				m_CircularGraphicalTimer = false;
	public float			m_MinimumTimerToDisplay	= 1.0f;
	
	public float			m_CountdownStartsAt	= 5;
	public BasicEffect		m_CountdownEffect;
	public BasicEffect		m_ElapseEffect;
	
	public TimerCallout[]	m_TimerCallouts;
		
	protected Timer			m_Timer;
	private UIButton		m_UIButton;
	
	public override void Awake() {
		m_UIButton 			= GetComponent<UIButton>();
		// The time parts are whole numbers, so D2 pads them to two digits.
		m_FormatString		= "D2";
		base.Awake();
	}
	
	public override void Start() {
		base.Start();
	}
	
	public virtual void SetTimer(Timer ValueTimer) {
		if (m_Timer != ValueTimer) {
			m_Timer			= ValueTimer;
		} 
	}
	
	public virtual void RefreshValueFromTimer() {
		if (m_Timer != null && m_Timer.GetIsRunning()) {
			float OldValue 		= m_Value;
			m_Value				= m_Timer.GetRemaining();
			m_MaxValue			= m_Timer.GetLength();
			if (null != m_UIButton) { 
				m_UIButton.Hide(false); 
			}
			
			// Play a ticking sound if the timer is counting down.
			if (m_Value <= m_CountdownStartsAt) {
				// Did a second elapse (or was a reset).
				if (OldValue < m_Value || m_Value < Mathf.Floor(OldValue)) {
					BasicEffect.PlayEffect(gameObject, m_CountdownEffect);
				}
			}
			
			if (m_TimerCallouts != null) {
				foreach (TimerCallout c in m_TimerCallouts) {
					// Each callout fires once as the value drops through its time: for a time of
					// 10, going from 10.02 to 9.98 plays it.
					if (m_Value < OldValue && m_Value < c.m_Time && OldValue >= c.m_Time) {
						BasicEffect.PlayEffect(gameObject, c.m_CalloutEffect);
					}
				}
			}
		} else {
			m_Value				= 0.0f;
			m_MaxValue			= 0.0f;
			if (null != m_UIButton) { 
				m_UIButton.Hide(true); 
			}
			
			// Play a sound when the timer goes from active to inactive.
			BasicEffect.PlayEffect(gameObject, m_ElapseEffect);
		}
		
		UpdateDisplay();
	}
	
	protected override void UpdateDisplay() {
		UpdateDisplayGraphics();
		UpdateDisplayText();
	}
	
	protected virtual void UpdateDisplayGraphics() {
		if (m_CircularGraphicalTimer) {
			// The cutoff runs from 0 at a full timer to 1 at zero; with a length of 10 and 2.5
			// left it is 0.75.
			renderer.material.SetFloat("_Cutoff", Mathf.InverseLerp(m_MaxValue, 0.0f, m_Value));
			
			UIButton b		= GetComponent<UIButton>();
			if (null != b) {
				if (m_Value < 0.1f || m_MaxValue < m_MinimumTimerToDisplay) {
					b.Hide(true);
				} else {
					b.Hide(false);
				}
			}
		}
	}
	
	protected override void UpdateDisplayText() {
		if (m_ShowText && null != m_SpriteText) {
			// Rounding up keeps 0.2 s showing as one second; only a value of zero or less hides
			// the text.
			int nSeconds			= Mathf.CeilToInt(m_Value);
			System.TimeSpan timeLeft		= new System.TimeSpan(0, 0, nSeconds);
			
			if (nSeconds > 0) {
				m_SpriteText.Hide(false);
				
				// Cooldown mode shows only the largest unit: 45 s gives ':45' and 125 s gives
				// '02m'. Otherwise minutes and seconds are shown, and TimeSpan.Minutes drops whole
				// hours, so 3725 s gives '02:05'.
				if (m_CooldownMode) {
					if (1 > timeLeft.TotalMinutes) {
						m_SpriteText.Text = string.Format(":{0:" + m_FormatString + "}", timeLeft.Seconds);
					} else if (1 > timeLeft.TotalHours) {
						m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}m", timeLeft.Minutes);
					} else if (0 >= timeLeft.Days) {
						m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}h", timeLeft.Hours);
					} else {
						m_SpriteText.Text = string.Format("{0}d", timeLeft.Days);
					}
				} else {
					m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}:{1:" + m_FormatString + "}", timeLeft.Minutes, timeLeft.Seconds);
				}
			} else {
				m_SpriteText.Hide(true);
			}
		}
	}
}
