// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: iPhoneSettings, iPhoneKeyboard, Resources, Network.
namespace UnityEngine
{
	public enum iPhoneNetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaWiFiNetwork = 2 }

	public static class iPhoneSettings
	{
		// A host setting; defaults to this machine's name.
		public static string uniqueIdentifier = System.Environment.MachineName;
		public static iPhoneNetworkReachability internetReachability { get { return (iPhoneNetworkReachability)(int)Application.internetReachability; } }
	}

	public static class iPhoneKeyboard
	{
		public static bool autorotateToPortrait;
		public static bool autorotateToPortraitUpsideDown;
		public static bool autorotateToLandscapeRight;
		public static bool autorotateToLandscapeLeft;
	}

	public static class Resources
	{
		// Nothing to free here: the operation is done at once.
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
	}

	public static class Network
	{
		// A host setting; this game runs as a client.
		public static bool isServer { get; set; }
	}
}
