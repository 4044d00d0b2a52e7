/*
 * Shows a float on a SpriteText using m_FormatString. Set compares new and old values to play a
 * throttled increase or decrease effect and to redraw. With m_HideWhenStatic the text starts
 * hidden, shows at full alpha on each change or mouse hover, and fades out once nothing has
 * changed for m_StaticTimeThreshold seconds. Update drives the hover check and the timers each
 * frame.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class UIGaugeNumber : MonoBehaviour {
	
	public string	m_FormatString		= "F1";
	public float	m_Value;
	public float	m_MaxValue;
	
	public bool		m_HideWhenStatic	= false;
	public float	m_StaticTimeThreshold	= 1.0f;
	public float	m_StaticFadeTime	= 1.0f;
	
	public float	m_EffectSpazTime	= 0.1f;
	
	public BasicEffect	m_IncreaseEffect;
	public BasicEffect	m_DecreaseEffect;
	
	protected SpriteText	m_SpriteText;
	float					m_SpriteTextNativeAlpha;
	Timer					m_StaticTimer;
	Timer					m_StaticFadeTimer;
	Timer					m_EffectSpazTimer;
	
	public virtual void Awake() {
		m_SpriteText			= gameObject.GetComponent<SpriteText>();
				
		// Get the sprite text's original alpha.
		m_SpriteTextNativeAlpha = m_SpriteText.color.a;
		
		// The floor keeps the timers from having zero length, so the fade ratio never divides by
		// zero.
		m_StaticTimeThreshold	= Mathf.Max(m_StaticTimeThreshold, 0.0001f);
		m_StaticFadeTime		= Mathf.Max(m_StaticFadeTime, 0.0001f);
		
		if (m_HideWhenStatic) {
			m_StaticTimer		= new Timer(m_StaticTimeThreshold, true);
			m_StaticFadeTimer	= new Timer(m_StaticFadeTime, true);
			
			Hide(true);
			SetSpriteTextAlphaScalar(0.0f);
		}
		
		m_EffectSpazTime		= Mathf.Max(m_EffectSpazTime, 0.0001f);
		m_EffectSpazTimer		= new Timer(m_EffectSpazTime, true);
	}
	
	public virtual void Start() {
		UpdateDisplay();
	}
	
	public virtual void Update() {
		CheckForMouseOver();
		UpdateHideWhenStatic();
		UpdateEffectSpazTimer();
	}
	
	public virtual void SetValue(float Value, float Total) {
		Set(Value, Total);
	}
	
	/// <summary>
	/// Keeps the current maximum.
	/// </summary>
	public virtual void SetValue(int Value) {
		Set(Value, m_MaxValue);
	}
	
	public virtual void Hide(bool Hide) {
		m_SpriteText.Hide(Hide);
	}
	
	protected virtual void UpdateDisplay() {
		UpdateDisplayText();
	}
	
	protected virtual void UpdateDisplayText() {
		m_SpriteText.Text = m_Value.ToString(m_FormatString);
	}
	
	void SetSpriteTextAlphaScalar(float AlphaScalar) {
		Color New					= m_SpriteText.color;
		New.a						= m_SpriteTextNativeAlpha * AlphaScalar;
		m_SpriteText.SetColor(New);
	}
	
	void UpdateHideWhenStatic() {
		if (m_HideWhenStatic) {
			if (!m_StaticTimer.GetIsElapsed()) {
				m_StaticTimer.Update(Time.deltaTime);
				if (m_StaticTimer.GetIsElapsed()) {
					m_StaticFadeTimer.Reset();
				}
			}
			
			if (!m_StaticFadeTimer.GetIsElapsed()) {
				m_StaticFadeTimer.Update(Time.deltaTime);
				// Alpha falls linearly from the native value to zero; with a 1 s fade, 0.25 s in
				// gives 0.75 of the native alpha.
				SetSpriteTextAlphaScalar(m_StaticFadeTimer.GetRemaining() / m_StaticFadeTimer.GetLength());
				
				if (m_StaticFadeTimer.GetIsElapsed()) {
					Hide(true);
				}
			}
		}
	}
	
	void UpdateEffectSpazTimer() {
		if (m_EffectSpazTimer != null) {
			m_EffectSpazTimer.Update(Time.deltaTime);
		}
	}
	
	void ShowIfHideWhenStatic() {
		if (m_HideWhenStatic) {
			m_StaticTimer.Reset();
			// Elapsing the fade timer stops the fade step in UpdateHideWhenStatic until the static
			// timer runs out again.
			m_StaticFadeTimer.Elapse();
			
			Hide(false);
			SetSpriteTextAlphaScalar(1.0f);
		}
	}
	
	void OnChanged() {
		ShowIfHideWhenStatic();
		UpdateDisplay();
	}
	
	protected void OnValueIncreased() {
		// Swirl off when value changed.
		if (m_EffectSpazTimer.GetIsElapsed()) {
			BasicEffect.PlayEffect(gameObject, m_IncreaseEffect);
			m_EffectSpazTimer.Reset();
		}
	}
	
	protected void OnValueDecreased() {
		// Swirl off when value changed.
		if (m_EffectSpazTimer.GetIsElapsed()) {
			BasicEffect.PlayEffect(gameObject, m_DecreaseEffect);
			m_EffectSpazTimer.Reset();
		}
	}
	
	protected void Set(float NewValue, float NewMaxValue) {
		float OldValue		= m_Value;
		
		// Direction effects need a different value, while a redraw also follows a change in the
		// maximum alone: from 3 of 10, Set(5,10) plays the increase effect and redraws, while
		// Set(3,12) only redraws.
		bool ValueIsDifferent = !Utilities.AreFloatsEqual(NewValue, m_Value);
		bool AnySignificantChange = ValueIsDifferent || !Utilities.AreFloatsEqual(NewMaxValue, m_MaxValue);
		
		m_Value				= NewValue;
		m_MaxValue			= NewMaxValue;
		
		if (ValueIsDifferent) {
			if (m_Value > OldValue) {
				OnValueIncreased();
			} else {
				OnValueDecreased();
			}
		}
		
		if (AnySignificantChange) {
			OnChanged();
		}
	}
	
	void CheckForMouseOver() {
		if (m_HideWhenStatic && null != collider && null != m_SpriteText.RenderCamera) {
			Ray r	= m_SpriteText.RenderCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit Hit;
				
			// While the pointer stays over the collider, the static timer restarts every frame,
			// keeping the gauge visible.
			if (collider.Raycast(r, out Hit, Mathf.Infinity)) {
				ShowIfHideWhenStatic();
			}
		}
	}
}
