// Stand-in for the EZ GUI library, written from the game's calls: the controls, their input and the list interfaces.
using System;
using System.Reflection;
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, TAP }
	public enum POINTER_TYPE { MOUSE, TOUCHPAD }

	public INPUT_EVENT evt;
	public POINTER_TYPE type;
}

public interface IUIObject
{
	bool controlIsEnabled { get; set; }
}

public interface IUIListObject : IUIObject
{
	UIScrollList GetScrollList();
}

// Base of the controls: enabled state, hiding, the method a tap invokes, and a screen rectangle for pointer hits.
public class UIControl : MonoBehaviour, IUIObject
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public bool persistent;
	// Size in screen pixels of the rectangle centred on the transform's x, y (read as screen pixels).
	public float width;
	public float height;

	bool m_Enabled = true;
	bool m_Hidden;

	public virtual bool controlIsEnabled
	{
		get { return m_Enabled; }
		set { m_Enabled = value; }
	}

	public virtual void Hide(bool hide)
	{
		m_Hidden = hide;
		if (renderer != null)
			renderer.enabled = !hide;
	}

	public bool IsHidden()
	{
		return m_Hidden;
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
		if (controlIsEnabled && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
			OnTap();
	}

	// Presses the control as a touch tap would (used by the host).
	public void Tap()
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		ptr.type = POINTER_INFO.POINTER_TYPE.TOUCHPAD;
		OnInput(ptr);
	}

	protected virtual void OnTap()
	{
		InvokeMethod();
	}

	// Calls methodToInvoke (any access level, no parameters) on scriptWithMethodToInvoke at once.
	protected void InvokeMethod()
	{
		if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke))
			return;
		for (Type t = scriptWithMethodToInvoke.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(methodToInvoke, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m != null)
			{
				m.Invoke(scriptWithMethodToInvoke, null);
				return;
			}
		}
		Debug.LogError("Trying to invoke method: " + scriptWithMethodToInvoke.GetType().Name + "." + methodToInvoke + " couldn't be called.");
	}

	public bool HitTest(Vector2 screenPoint)
	{
		if (!gameObject.active || !enabled || !controlIsEnabled || m_Hidden || width <= 0f || height <= 0f || !UIPanelBase.OnScreen(transform))
			return false;
		Vector3 p = transform.position;
		return Mathf.Abs(screenPoint.x - p.x) <= width / 2f && Mathf.Abs(screenPoint.y - p.y) <= height / 2f;
	}
}

public class UIButton : UIControl
{
	public string text = "";
	public Color color = Color.white;

	// The button's label; also written to a SpriteText on the button or its children.
	public string Text
	{
		get { return text; }
		set
		{
			text = value;
			SpriteText label = GetComponentInChildren<SpriteText>();
			if (label != null)
				label.Text = value;
		}
	}

	public void SetColor(Color c)
	{
		color = c;
	}
}

public class UIBtnLoadScene : UIButton
{
	public string scene = "";
	public int sceneIndex;

	// Loads the scene by name, or by index when no name is set.
	public void DoExternalLoad()
	{
		if (!string.IsNullOrEmpty(scene))
			Application.LoadLevel(scene);
		else
			Application.LoadLevel(sceneIndex);
	}
}

public class UIBtnChangePanel : UIButton
{
	public UIPanelManager panelManager;
	public string panel = "";

	// A tap brings in the named panel on the manager (or moves back when none is named), then invokes the method.
	protected override void OnTap()
	{
		if (panelManager != null)
		{
			if (!string.IsNullOrEmpty(panel))
				panelManager.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);
			else
				panelManager.MoveBack();
		}
		InvokeMethod();
	}
}

public class UIStateToggleBtn : UIControl
{
	public int stateCount = 2;

	int m_State;

	public int StateNum
	{
		get { return m_State; }
	}

	public void SetToggleState(int s)
	{
		m_State = s;
	}

	// A tap moves to the next state, then invokes the method.
	protected override void OnTap()
	{
		m_State = stateCount > 0 ? (m_State + 1) % stateCount : 0;
		InvokeMethod();
	}
}

public class UIProgressBar : UIControl
{
	public float value;

	public float Value
	{
		get { return value; }
		set { this.value = value; }
	}
}

public class UIPanelTab : UIControl
{
	public bool value;
	public UIPanelManager panelManager;
	public UIPanelBase panel;

	// Turning the tab on brings its panel in on its panel manager.
	public bool Value
	{
		get { return value; }
		set
		{
			this.value = value;
			if (value && panelManager != null)
				panelManager.BringIn(panel);
		}
	}

	protected override void OnTap()
	{
		Value = true;
		InvokeMethod();
	}
}

// An item belongs to the first UIScrollList among its parents.
public class UIListItem : UIButton, IUIListObject
{
	public UIScrollList GetScrollList()
	{
		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			UIScrollList list = t.GetComponent<UIScrollList>();
			if (list != null)
				return list;
		}
		return null;
	}
}

public class UIScrollList : UIControl
{
	public float scrollPosition;

	public void ScrollListTo(float pos)
	{
		scrollPosition = pos;
	}

	// Takes the item out of the list (unparents it) and destroys its object when asked.
	public void RemoveItem(IUIListObject item, bool destroy)
	{
		Component c = item as Component;
		if (c == null)
			return;
		c.transform.parent = null;
		if (destroy)
			Destroy(c.gameObject);
	}
}
