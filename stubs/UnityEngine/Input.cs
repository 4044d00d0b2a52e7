// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: Input, fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static bool[] s_Buttons = new bool[3], s_LastButtons = new bool[3];
		static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_LastKeys = new HashSet<KeyCode>();
		static Touch[] s_Touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		/// <summary>
		/// Setting this to false changes nothing in this stub: touches and touchCount still report
		/// every touch passed to SetTouches. Unity reports at most one touch when it is false.
		/// </summary>
		public static bool multiTouchEnabled { get; set; } = true;
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static bool GetMouseButton(int button) { return s_Buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return s_Buttons[button] && !s_LastButtons[button]; }
		public static bool GetMouseButtonUp(int button) { return !s_Buttons[button] && s_LastButtons[button]; }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key) && !s_LastKeys.Contains(key); }
		// No host feeds an axis, so every axis (the scroll wheel) stays at rest.
		public static float GetAxis(string axisName) { return 0f; }

		// ---- host side ----
		public static void SetMouseButton(int button, bool down) { s_Buttons[button] = down; }
		public static void SetKey(KeyCode key, bool down) { if (down) s_Keys.Add(key); else s_Keys.Remove(key); }
		// As Unity does on touch screens, the first touch also drives mouse button 0 and the mouse position.
		public static void SetTouches(params Touch[] touches)
		{
			s_Touches = touches;
			s_Buttons[0] = touches.Length > 0 && touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled;
			if (touches.Length > 0) mousePosition = new Vector3(touches[0].position.x, touches[0].position.y, 0f);
		}
		internal static void EndFrame()
		{
			s_LastButtons = (bool[])s_Buttons.Clone();
			s_LastKeys = new HashSet<KeyCode>(s_Keys);
		}
		internal static void Reset()
		{
			s_Buttons = new bool[3]; s_LastButtons = new bool[3]; s_Keys.Clear(); s_LastKeys.Clear();
			s_Touches = new Touch[0]; mousePosition = Vector3.zero; multiTouchEnabled = true;
		}
	}
}
