// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: Application and level loading.
namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11, NaCl = 12, LinuxPlayer = 13 }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
	}

	public static class Application
	{
		internal static int s_LoadedLevel = -1;
		internal static string s_LoadedLevelName = "";
		/// A setting of the host; Android by default.
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		/// <summary>
		/// Always false in this stub, unlike Unity, where it is true when running in the Editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int loadedLevel { get { return s_LoadedLevel; } }
		public static string loadedLevelName { get { return s_LoadedLevelName; } }
		public static int levelCount { get { return Engine.SceneCount; } }
		public static bool isLoadingLevel { get { return Engine.IsLoading; } }
		internal static void Reset() { s_LoadedLevel = -1; s_LoadedLevelName = ""; }

		public static void LoadLevel(string name) { Engine.RequestLoad(name, false, false); }
		public static void LoadLevel(int index) { Engine.RequestLoad(Engine.SceneName(index), false, false); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true, false); }
		public static void LoadLevelAdditive(int index) { Engine.RequestLoad(Engine.SceneName(index), true, false); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoad(name, false, true); }
		public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestLoad(Engine.SceneName(index), false, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.RequestLoad(name, true, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Engine.RequestLoad(Engine.SceneName(index), true, true); }
		/// <summary>
		/// Only logs and records the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); Engine.OpenedURLs.Add(url); }
		/// <summary>
		/// Only sets a flag; Unity's Quit closes the player.
		/// </summary>
		public static void Quit() { Engine.QuitRequested = true; }
	}
}
