// Stand-in for the EZ GUI library, written from the game's calls: panels, the panel manager and transitions.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EZTransition
{
	public class AnimParams
	{
		public float duration = 0.5f;
	}

	public AnimParams[] animParams = new AnimParams[] { new AnimParams() };
}

public class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	public int index;
	// As the panel's Inspector setting: when false the panel stays active while it is not shown
	// (EZ GUI only moves it off screen), so its scripts keep listening.
	public bool deactivateAllOnDismiss = true;
	// One transition per UIPanelManager.SHOW_MODE.
	public EZTransition[] transitions = new EZTransition[] { new EZTransition(), new EZTransition(), new EZTransition(), new EZTransition() };

	List<TransitionCompleteDelegate> m_TempDelegates = new List<TransitionCompleteDelegate>();
	bool m_OffScreen;

	// False while a panel that stays active is dismissed (off screen): its controls take no pointer hits.
	public bool IsShown
	{
		get { return gameObject.active && !m_OffScreen; }
	}

	// False for an object under a panel that is not shown.
	internal static bool OnScreen(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIPanelBase panel = t.GetComponent<UIPanelBase>();
			if (panel != null && !panel.IsShown)
				return false;
		}
		return true;
	}

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
	{
		return transitions[(int)mode];
	}

	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		m_TempDelegates.Add(del);
	}

	bool m_Leaving;

	// Activates the panel's object tree (a panel that stays active keeps its children as they are;
	// a dismissal still under way is called off), then runs the temporary delegates once.
	public virtual void BringIn()
	{
		m_Leaving = false;
		m_OffScreen = false;
		if (deactivateAllOnDismiss || !gameObject.active)
			gameObject.SetActiveRecursively(true);
		RunTempDelegates(GetTransition(UIPanelManager.SHOW_MODE.BringInForward));
	}

	// Runs the temporary delegates once; the panel leaves at the end of the frame, as its dismiss
	// transition plays out (until then its scripts still hear messages). Leaving deactivates its
	// object tree when set to.
	public virtual void Dismiss()
	{
		m_Leaving = true;
		if (gameObject.active)
			StartCoroutine(Leave(true));
		else
			LeaveNow();
		RunTempDelegates(GetTransition(UIPanelManager.SHOW_MODE.DismissForward));
	}

	// A manager hides its other panels at once when it starts.
	internal void LeaveNow()
	{
		m_Leaving = true;
		Leave(false).MoveNext();
	}

	IEnumerator Leave(bool wait)
	{
		if (wait)
			yield return new WaitForEndOfFrame();
		if (!m_Leaving)
			yield break;
		m_Leaving = false;
		m_OffScreen = true;
		if (deactivateAllOnDismiss)
			gameObject.SetActiveRecursively(false);
	}

	void RunTempDelegates(EZTransition transition)
	{
		TransitionCompleteDelegate[] dels = m_TempDelegates.ToArray();
		m_TempDelegates.Clear();
		foreach (TransitionCompleteDelegate d in dels)
			d(this, transition);
	}
}

public class UIPanel : UIPanelBase
{
}

// Shows one of its panels at a time; its panels are the UIPanelBase components of its child objects.
public class UIPanelManager : MonoBehaviour
{
	public enum SHOW_MODE { BringInForward, BringInBack, DismissForward, DismissBack }
	public enum MENU_DIRECTION { Forwards, Backwards, UNSPECIFIED }

	UIPanelBase m_Current;
	List<UIPanelBase> m_History = new List<UIPanelBase>();

	public UIPanelBase CurrentPanel
	{
		get { return m_Current; }
	}

	// At start the first active child panel becomes the current one and the other child panels that
	// deactivate on dismiss are deactivated.
	void Start()
	{
		foreach (UIPanelBase p in Panels())
		{
			if (m_Current == null && p.gameObject.active)
				m_Current = p;
			else if (p != m_Current && p.gameObject.active)
				p.LeaveNow();
		}
	}

	List<UIPanelBase> Panels()
	{
		List<UIPanelBase> list = new List<UIPanelBase>();
		foreach (Transform t in transform)
		{
			UIPanelBase p = t.GetComponent<UIPanelBase>();
			if (p != null)
				list.Add(p);
		}
		return list;
	}

	public void AddChild(GameObject child)
	{
		if (child.transform.parent != transform)
			child.transform.parent = transform;
	}

	public void BringIn(int panelIndex, MENU_DIRECTION dir = MENU_DIRECTION.UNSPECIFIED)
	{
		BringIn(Panels().Find(p => p.index == panelIndex), "with index " + panelIndex, dir);
	}

	public void BringIn(string panelName, MENU_DIRECTION dir = MENU_DIRECTION.UNSPECIFIED)
	{
		BringIn(Panels().Find(p => p.name == panelName), "named " + panelName, dir);
	}

	void BringIn(UIPanelBase panel, string which, MENU_DIRECTION dir)
	{
		if (panel == null)
			Debug.LogWarning("UIPanelManager " + name + ": no panel " + which);
		BringIn(panel, dir);
	}

	// Dismisses the current panel (remembered for MoveBack) and brings in the given one.
	public void BringIn(UIPanelBase panel, MENU_DIRECTION dir = MENU_DIRECTION.UNSPECIFIED)
	{
		if (panel == null)
			return;
		if (m_Current != null && m_Current != panel)
		{
			m_History.Add(m_Current);
			m_Current.Dismiss();
		}
		m_Current = panel;
		panel.BringIn();
	}

	public void Dismiss(MENU_DIRECTION dir = MENU_DIRECTION.UNSPECIFIED)
	{
		if (m_Current == null)
			return;
		UIPanelBase p = m_Current;
		m_Current = null;
		p.Dismiss();
	}

	// Goes back to the panel shown before the current one; false when there is none.
	public bool MoveBack()
	{
		if (m_History.Count == 0)
			return false;
		UIPanelBase prev = m_History[m_History.Count - 1];
		m_History.RemoveAt(m_History.Count - 1);
		if (m_Current != null)
			m_Current.Dismiss();
		m_Current = prev;
		if (prev != null)
			prev.BringIn();
		return true;
	}
}
