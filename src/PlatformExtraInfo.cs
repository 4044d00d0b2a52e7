/*
 * Copies the inspector's bundle ID into a static on Awake. Until then, GetBundleID returns an
 * empty string and IsAmazonStore returns false.
 */
using UnityEngine;

public class PlatformExtraInfo : MonoBehaviour
{
	public string m_BundleID = string.Empty;
		
	private static string _sBundleID = string.Empty;
		
	public static bool IsAmazonStore()
	{
		return _sBundleID.EndsWith("am");
	}

	public static string GetBundleID()
	{
		return _sBundleID;
	}
	
	private void Awake()
	{
		_sBundleID = m_BundleID;
	}
}
