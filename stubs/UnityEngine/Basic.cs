// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: Time, Debug, Screen, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time, s_FixedTime, s_Delta, s_Real, s_FrameDelta;
		internal static int s_Frame;
		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_Delta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get { return s_Frame; } }
		public static float realtimeSinceStartup { get { return s_Real; } }
		internal static void Reset() { s_Time = s_FixedTime = s_Delta = s_Real = 0f; s_Frame = 0; timeScale = 1f; fixedDeltaTime = 0.02f; }
		internal static void BeginFrame(float dt) { s_Frame++; s_Real += dt; s_FrameDelta = dt * timeScale; s_Time += s_FrameDelta; s_Delta = s_FrameDelta; }
		internal static void BeginFixed() { s_FixedTime += fixedDeltaTime; s_Delta = fixedDeltaTime; }
		internal static void EndFixed() { s_Delta = s_FrameDelta; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine("Log: " + message); }
		/// <summary>
		/// The context object is ignored here; Unity uses it to point at the object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		/// <summary>
		/// The draw calls and Break do nothing in this stub; Unity draws lines in the Scene view,
		/// and Break pauses the editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void Break() { }
	}

	public static class Screen
	{
		/// <summary>
		/// The size stays 960 by 640 unless the host sets it; Unity's width and height are
		/// read-only and come from the display.
		/// </summary>
		public static int width { get; set; } = 960;
		public static int height { get; set; } = 640;
		public static float sleepTimeout { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	/// Kept in a file in Engine.DataFolder, written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values = new Dictionary<string, object>();
		static string FilePath { get { return Path.Combine(Engine.DataFolder, "PlayerPrefs.txt"); } }

		public static void Load()
		{
			s_Values.Clear();
			if (!File.Exists(FilePath)) return;
			foreach (string line in File.ReadAllLines(FilePath)) {
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Unescape(parts[1]), v = Unescape(parts[2]);
				if (parts[0] == "i") s_Values[key] = int.Parse(v, CultureInfo.InvariantCulture);
				else if (parts[0] == "f") s_Values[key] = float.Parse(v, CultureInfo.InvariantCulture);
				else s_Values[key] = v;
			}
		}
		public static void Save()
		{
			Directory.CreateDirectory(Engine.DataFolder);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, object> p in s_Values) {
				string kind = p.Value is int ? "i" : (p.Value is float ? "f" : "s");
				lines.Add(kind + "\t" + Escape(p.Key) + "\t" + Escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
			}
			File.WriteAllLines(FilePath, lines);
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}
		/// <summary>
		/// Every set writes the whole file at once; Unity keeps changes in memory until
		/// PlayerPrefs.Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value) { s_Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return s_Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
		public static void DeleteAll() { s_Values.Clear(); Save(); }
	}
}
