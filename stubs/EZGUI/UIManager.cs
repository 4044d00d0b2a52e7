// Stand-in for the EZ GUI library, written from the game's calls: UIManager.
using UnityEngine;

// The scene's UI manager; tells whether the pointer is over a control (see UIControl.HitTest).
public class UIManager : MonoBehaviour
{
	static UIManager s_Instance;

	public static UIManager instance
	{
		get
		{
			if (s_Instance == null)
				s_Instance = FindObjectOfType(typeof(UIManager)) as UIManager;
			return s_Instance;
		}
	}

	public static bool Exists()
	{
		return instance != null;
	}

	void Awake()
	{
		s_Instance = this;
	}

	void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	// The pointer is the first touch when there is one, else the mouse.
	public bool DidPointerHitUI(int pointerId)
	{
		Vector2 p = Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		foreach (Object o in FindObjectsOfType(typeof(UIControl)))
		{
			if (((UIControl)o).HitTest(p))
				return true;
		}
		return false;
	}
}
