// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: GUI (immediate-mode buttons, labels, text fields, scroll views).
using System.Collections.Generic;

namespace UnityEngine
{
	// Nothing is drawn. The host clicks a point (GUI coordinates: from the top left, y down) with
	// HostClick, optionally typing text; the click counts for the next frame's OnGUI only.
	public static class GUI
	{
		static bool s_HasClick;
		static Vector2 s_ClickPoint;
		static string s_ClickText;
		static int s_ClickSetAt;
		static int s_ClickFrame = -1;
		static readonly Stack<Vector2> s_Offsets = new Stack<Vector2>();

		static GUI() { Engine.Resetting += () => { s_HasClick = false; s_Offsets.Clear(); }; }

		public static void HostClick(Vector2 point) { HostClick(point, null); }

		// With text, a TextField under the point returns that text.
		public static void HostClick(Vector2 point, string text)
		{
			s_HasClick = true;
			s_ClickPoint = point;
			s_ClickText = text;
			s_ClickSetAt = Time.frameCount;
			s_ClickFrame = -1;
		}

		static bool ClickedIn(Rect position)
		{
			if (!s_HasClick) return false;
			int frame = Time.frameCount;
			if (s_ClickFrame < 0)
			{
				if (frame > s_ClickSetAt + 1) { s_HasClick = false; return false; }
				s_ClickFrame = frame;
			}
			if (frame != s_ClickFrame) { s_HasClick = false; return false; }
			Vector2 offset = s_Offsets.Count > 0 ? s_Offsets.Peek() : Vector2.zero;
			Vector2 p = s_ClickPoint - offset;
			return p.x >= position.x && p.x < position.x + position.width && p.y >= position.y && p.y < position.y + position.height;
		}

		public static bool Button(Rect position, string text) { return ClickedIn(position); }

		public static void Label(Rect position, string text) { }

		public static string TextField(Rect position, string text)
		{
			return null != s_ClickText && ClickedIn(position) ? s_ClickText : text;
		}

		// Controls inside the view are placed relative to the view's corner, moved by the scroll position.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			Vector2 outer = s_Offsets.Count > 0 ? s_Offsets.Peek() : Vector2.zero;
			s_Offsets.Push(outer + new Vector2(position.x, position.y) - scrollPosition);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			if (s_Offsets.Count > 0) s_Offsets.Pop();
		}
	}
}
