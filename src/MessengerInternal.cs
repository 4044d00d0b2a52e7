using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// The one registry that every Messenger class shares.
/// </summary>
public static class MessengerInternal {
    /// Key: the object and the hash of the event name; value: every listener that object added, in one delegate.
    public static Dictionary<KeyValuePair<GameObject, int>, Delegate> s_EventRegistry = new Dictionary<KeyValuePair<GameObject, int>, Delegate>();

    /// Adds the listener beside those already there; a listener already there is kept once.
    public static void OnListenerAdding(KeyValuePair<GameObject, int> Key, Delegate Handler) {
        Delegate d;
        if (!s_EventRegistry.TryGetValue(Key, out d)) {
            s_EventRegistry[Key] = Handler;
        } else if (Array.IndexOf(d.GetInvocationList(), Handler) < 0) {
            s_EventRegistry[Key] = Delegate.Combine(d, Handler);
        }
    }

    /// Removes just that listener; the key goes once none is left.
    public static void OnListenerRemoving(KeyValuePair<GameObject, int> Key, Delegate Handler) {
        Delegate d;
        if (s_EventRegistry.TryGetValue(Key, out d)) {
            d = Delegate.Remove(d, Handler);
            if (d == null) {
                s_EventRegistry.Remove(Key);
            } else {
                s_EventRegistry[Key] = d;
            }
        }
    }

    /// Every object's listeners registered under the name, copied so that listeners may
    /// add or remove themselves while the broadcast runs.
    public static void OnBroadcastToAll(string EventName, ref ArrayList AllHandlers) {
        int Hash = EventName.GetHashCode();
        AllHandlers = new ArrayList();
        foreach (KeyValuePair<KeyValuePair<GameObject, int>, Delegate> Entry in s_EventRegistry) {
            if (Entry.Key.Value == Hash) {
                AllHandlers.Add(Entry.Value);
            }
        }
    }
}

/// <summary>
/// 0 Parameter Messenger, with the same rules as the generic ones.
/// </summary>
public static class Messenger {
    public static void AddListener(GameObject GameObject, string EventName, Callback Handler) {
        MessengerInternal.OnListenerAdding(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
    }

    public static void RemoveListener(GameObject GameObject, string EventName, Callback Handler) {
        MessengerInternal.OnListenerRemoving(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
    }

    public static bool Broadcast(GameObject GameObject, string EventName, bool IgnoreChildren = false) {
        bool Result = false;
        Delegate d;
        if (MessengerInternal.s_EventRegistry.TryGetValue(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), out d)) {
            Callback callback = d as Callback;
            if (callback == null) {
                throw new Exception(String.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", EventName.GetHashCode()));
            }
            callback();
            Result = true;
        }
        if (!IgnoreChildren) {
            foreach (Transform child in GameObject.transform) {
                Broadcast(child.gameObject, EventName, false);
            }
        }
        return Result;
    }

    public static bool BroadcastToAllListeners(string EventName) {
        ArrayList AllHandlers = null;
        MessengerInternal.OnBroadcastToAll(EventName, ref AllHandlers);
        if (AllHandlers == null) {
            return false;
        }
        foreach (Callback After_Callback in AllHandlers) {
            After_Callback();
        }
        return true;
    }
}
