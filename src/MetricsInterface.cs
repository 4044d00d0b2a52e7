using UnityEngine;
using System.Collections.Generic;

public class MetricsInterface : MonoBehaviour
{
    static public void logEventWithParameters(string metricEvent, Dictionary<string, string> parameters)
    {
#if (UNITY_IPHONE && !UNITY_EDITOR)
        FlurryBinding.logEvent(metricEvent, parameters);
#elif (UNITY_ANDROID && !UNITY_EDITOR)
        FlurryAndroid.logEvent(metricEvent, parameters);
#endif
    }
    static public void logEvent(string metricEvent)
    {
#if (UNITY_IPHONE && !UNITY_EDITOR)
        FlurryBinding.logEvent(metricEvent);
#elif (UNITY_ANDROID && !UNITY_EDITOR)
        FlurryAndroid.logEvent(metricEvent);
#endif
    }
    static public void init(string key)
    {
#if (UNITY_IPHONE && !UNITY_EDITOR)
        FlurryBinding.startSession(key);
#elif (UNITY_ANDROID && !UNITY_EDITOR)
        FlurryAndroid.onStartSession(key);
#endif
    }
    static public void save()
    {
#if (UNITY_IPHONE && !UNITY_EDITOR)
        FlurryBinding.endSession();
#elif (UNITY_ANDROID && !UNITY_EDITOR)
        FlurryAndroid.onEndSession();
#endif
    }
}
