/*
 * Countdown that Update lowers by a caller-supplied delta until it reaches zero, where it stays
 * until Reset refills it from the length.
 */
using UnityEngine;

public class Timer
{
	private float m_Length;

	private float m_Remaining;

	public Timer(float Length, bool BeginElapsed)
	{
		// A negative length becomes 0, so such a timer starts elapsed either way.
		m_Length = Mathf.Max(Length, 0f);
		if (BeginElapsed)
		{
			Elapse();
		}
		else
		{
			Reset();
		}
	}

	public float GetLength()
	{
		return m_Length;
	}

	public void SetLength(float Length)
	{
		// Neither clamps the value nor changes the remaining time; call Reset to apply the new
		// length.
		m_Length = Length;
	}

	public float GetRemaining()
	{
		return m_Remaining;
	}

	public float GetElapsed()
	{
		// With a length of 5 and 2 remaining, this returns 3.
		return m_Length - m_Remaining;
	}

	public void SetRemaining(float Remaining)
	{
		m_Remaining = Mathf.Max(Remaining, 0f);
	}

	public bool GetIsElapsed()
	{
		return m_Remaining <= 0f;
	}

	public bool GetIsRunning()
	{
		return !GetIsElapsed();
	}

	public void Reset()
	{
		m_Remaining = m_Length;
	}

	public void Elapse()
	{
		m_Remaining = 0f;
	}

	public void Update(float Delta)
	{
		if (!GetIsElapsed())
		{
			// Clamped at zero, so with 0.3 remaining an Update of 0.5 leaves 0 rather than -0.2.
			m_Remaining = Mathf.Max(m_Remaining - Delta, 0f);
		}
	}
}
