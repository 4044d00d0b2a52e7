/*
 * Wraps native rating functions as static methods. Each one forwards its arguments only when
 * running as the iOS player and does nothing on other platforms or in the editor, so callers need
 * no platform checks.
 */
using UnityEngine;
using System.Runtime.InteropServices;


public class RateThisAppBinding
{
    /// <summary>
    /// The "__Internal" library name binds these externs to code linked into the iOS app itself, so
    /// they resolve only in that build.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_SetRatePreferences")]
    private static extern void _SetRatePreferences(string AppID, string Device, float TimeBeforeRating);

    [DllImport("__Internal", EntryPoint = "_SetRateUrl")]
    private static extern void _SetRateUrl(string RateUrl);

    [DllImport("__Internal", EntryPoint = "_SetRateMessage")]
    private static extern void _SetRateMessage(string Title, string Message);

    [DllImport("__Internal", EntryPoint = "_CheckAndPopupRating")]
    private static extern void _CheckAndPopupRating();

    [DllImport("__Internal", EntryPoint = "_ForcePopupRating")]
    private static extern void _ForcePopupRating();

    /// <summary>
    /// The arguments are passed through as they are, with no check of their values on this side.
    /// </summary>
    public static void SetRatePreferences(string AppID, string Device, float TimeBeforeRating)
    {
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
        	_SetRatePreferences(AppID, Device, TimeBeforeRating);
		}
    }

    public static void SetRateUrl(string RateUrl)
    {
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
        	_SetRateUrl(RateUrl);
		}
    }

    public static void SetRateMessage(string Title, string Message)
    {
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
        	_SetRateMessage(Title, Message);
		}
    }

    public static void CheckAndPopupRating()
    {
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
        	_CheckAndPopupRating();
		}
    }

    public static void ForcePopupRating()
    {
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
        	_ForcePopupRating();
		}
    }
}
