using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// 1 Parameter Messenger.
/// </summary>
/// <typeparam name="Type1">
/// The 1st generic type.
/// </typeparam>
public static class Messenger<Type1> {
    /// <summary>
    /// Adds a listener for the specified events, beside any existing listeners.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1>"/>: the listener function.
    /// </param>
    public static void AddListener(GameObject GameObject, string EventName, Callback<Type1> Handler)
    {
        // The key pairs the object with the hash of the name, so one event name on two objects
        // makes two separate entries. A null EventName throws here.
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        // The key does not carry the parameter count, and every Messenger class shares one
        // registry. A name added through one arity and broadcast through another reaches the
        // exception in Broadcast.
        MessengerInternal.OnListenerAdding(s_EventTable_Key, Handler);
    }


    /// <summary>
    /// Removes a listener for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1>"/>: the listener function that should be removed.
    /// </param>
    public static void RemoveListener(GameObject GameObject, string EventName, Callback<Type1> Handler)
    {
        // This must build the key exactly as AddListener does, or the handler is not found.
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        MessengerInternal.OnListenerRemoving(s_EventTable_Key, Handler);
    }

    /// <summary>
    /// Invokes all listeners that have been added for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Argument1">
    /// A <see cref="Type1"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="IgnoreChildren">
    /// A <see cref="System.Boolean"/>: Will not call children if true;
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>: true if the event was valid with the given signature; 
    /// false if the event was not valid with the given signature.
    /// </returns>
    /// <remarks>
    /// If the event was invalid with the given signature, no listeners are invoked.
    /// </remarks>
    public static bool Broadcast(GameObject GameObject, string EventName, ref Type1 Argument1, bool IgnoreChildren = false) {
        // Result reflects only this object's own entry; what the children return is discarded.
        bool Result = false;
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

        Delegate d;
        if (MessengerInternal.s_EventRegistry.TryGetValue(s_EventTable_Key, out d)) {
            // "as" gives null when the stored delegate has a different parameter list. That case
            // throws below instead of being skipped.
            Callback<Type1> callback = d as Callback<Type1>;
            
            if (callback != null) {
                // Invoke
                callback(ref Argument1);
                // This is set only after the callback returns. If a listener throws, the exception
                // propagates and the children are not visited.
                Result = true;
            } else {
                // The message shows the hash, not the event name, because the key keeps only the
                // hash.
                throw new Exception(String.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", s_EventTable_Key.Value));
            }
        }

        // This object's listener runs before any child's, and children are visited depth-first in
        // transform order. IgnoreChildren matters only at the top call, because the recursion
        // passes false.
        if (!IgnoreChildren) {
            foreach (Transform child in GameObject.transform) {
                // Argument1 is passed by ref down the tree, so a change made by one listener is
                // seen by every listener after it and by the caller.
                Broadcast(child.gameObject, EventName, ref Argument1, false);        
            }
        }

        // A child's listeners can run even when this returns false.
        return Result;
    }
    /// <summary>
    /// Invokes every listener returned for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Argument1">
    /// A <see cref="Type1"/>: A paramter that will be passed to all listeners.
    /// </param>
    public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1) {
        bool Result = false;

        ArrayList AllHandlers = null;
        // If AllHandlers comes back null, nothing runs and false is returned.
        MessengerInternal.OnBroadcastToAll(EventName, ref AllHandlers);
        
        if (AllHandlers != null) {
            // foreach casts each entry to Callback<Type1>. An entry of another type throws
            // InvalidCastException after earlier handlers have already run.
            foreach (Callback<Type1> After_Callback in AllHandlers) {
                After_Callback(ref Argument1);
            }
            // This is true whenever a list came back, even an empty one.
            Result = true;
        }

        return Result;
    }
}

/// <summary>
/// 2 Parameter Messenger.
/// </summary>
/// <typeparam name="Type1">
/// The 1nd generic type.
/// </typeparam>
/// <typeparam name="Type2">
/// The 2st generic type.
/// </typeparam>
public static class Messenger<Type1, Type2> {
    /// <summary>
    /// Adds a listener for the specified events, beside any existing listeners.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1, Type2>"/>: the listener function.
    /// </param>
    public static void AddListener(GameObject GameObject, string EventName, Callback<Type1, Type2> Handler) {
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        MessengerInternal.OnListenerAdding(s_EventTable_Key, Handler);
    } 

    /// <summary>
    /// Removes a listener for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1, Type2>"/>: the listener function that should be removed.
    /// </param>
    public static void RemoveListener(GameObject GameObject, string EventName, Callback<Type1, Type2> Handler)
    {
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        MessengerInternal.OnListenerRemoving(s_EventTable_Key, Handler);
    }

    /// <summary>
    /// Invokes all listeners that have been added for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Argument1">
    /// A <see cref="Type1"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="Argument2">
    /// A <see cref="Type2"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="IgnoreChildren">
    /// A <see cref="System.Boolean"/>: Will not call children if true;
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>: true if the event was valid with the given signature; 
    /// false if the event was not valid with the given signature.
    /// </returns>
    /// <remarks>
    /// If the event was invalid with the given signature, no listeners are invoked.
    /// </remarks>
    public static bool Broadcast(GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, bool IgnoreChildren = false) {
        bool Result = false;
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

        Delegate d;
        if (MessengerInternal.s_EventRegistry.TryGetValue(s_EventTable_Key, out d)) {
            // A handler stored under this name by a messenger of another arity fails this cast and
            // throws below.
            Callback<Type1, Type2> callback = d as Callback<Type1, Type2>;
            
            if (callback != null) {
				// Invoke
                callback(ref Argument1, ref Argument2);
                Result = true;
            } else {
				// This reports the hash, not the name.
				throw new Exception(String.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", s_EventTable_Key.Value));
            }
        }

        // The own listener runs first, then children depth-first. Both ref arguments carry
        // listener changes on to later listeners and the caller.
        if (!IgnoreChildren) {
            foreach (Transform child in GameObject.transform) {
                Broadcast(child.gameObject, EventName, ref Argument1, ref Argument2, false);
            }
        }

        // This is false for this object alone; children may still have been called.
        return Result;
    }

    public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2) {
        bool Result = false;

        ArrayList AllHandlers = null;
        MessengerInternal.OnBroadcastToAll(EventName, ref AllHandlers);
        
        if (AllHandlers != null) {
            // Entries not of type Callback<Type1, Type2> throw InvalidCastException mid-loop.
            foreach (Callback<Type1, Type2> After_Callback in AllHandlers) {
                After_Callback(ref Argument1, ref Argument2);
            }
            // This is true even for an empty list.
            Result = true;
        }

        return Result;
    }
}

/// <summary>
/// 3 Parameter Messenger.
/// </summary>
/// <typeparam name="Type1">
/// The 1rd generic type.
/// </typeparam>
/// <typeparam name="Type2">
/// The 2nd generic type.
/// </typeparam>
/// <typeparam name="Type3">
/// The 3st generic type.
/// </typeparam>
public static class Messenger<Type1, Type2, Type3> {
    /// <summary>
    /// Adds a listener for the specified events, beside any existing listeners.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1, Type2, Type3>"/>: the listener function.
    /// </param>
    public static void AddListener(GameObject GameObject, string EventName, Callback<Type1, Type2, Type3> Handler) {
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        MessengerInternal.OnListenerAdding(s_EventTable_Key, Handler);
    }

    /// <summary>
    /// Removes a listener for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1, Type2, Type3>"/>: the listener function that should be removed.
    /// </param>
    public static void RemoveListener(GameObject GameObject, string EventName, Callback<Type1, Type2, Type3> Handler) {
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        MessengerInternal.OnListenerRemoving(s_EventTable_Key, Handler);
    }

    /// <summary>
    /// Invokes all listeners that have been added for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Argument1">
    /// A <see cref="Type1"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="Argument2">
    /// A <see cref="Type2"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="Argument3">
    /// A <see cref="Type3"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>: true if the event was valid with the given signature; 
    /// false if the event was not valid with the given signature.
    /// </returns>
    /// <remarks>
    /// If the event was invalid with the given signature, no listeners are invoked.
    /// </remarks>
    public static bool Broadcast(GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3) {
        // As in the other arities, Result covers only this object.
        bool Result = false;
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

        Delegate d;
        if (MessengerInternal.s_EventRegistry.TryGetValue(s_EventTable_Key, out d)) {
            Callback<Type1, Type2, Type3> callback = d as Callback<Type1, Type2, Type3>;

            if (callback != null) {
				// Invoke
                callback(ref Argument1, ref Argument2, ref Argument3);
				
				// If the callback throws, this stays unset and no child is visited.
				Result = true;
            } else {
				throw new Exception(String.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", s_EventTable_Key.Value));
            }            
        }

        // This version has no IgnoreChildren switch, so the whole subtree under GameObject is
        // always visited.
        foreach (Transform child in GameObject.transform) {     
            Broadcast(child.gameObject, EventName, ref Argument1, ref Argument2, ref Argument3);
        }

        return Result;
    }


    public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3) {
        bool Result = false;

        ArrayList AllHandlers = null;
        MessengerInternal.OnBroadcastToAll(EventName, ref AllHandlers);
        
        if (AllHandlers != null) {
            // The same cast rule applies as in the other arities: a mismatched entry throws once
            // it is reached.
            foreach (Callback<Type1, Type2, Type3> After_Callback in AllHandlers) {
                After_Callback(ref Argument1, ref Argument2, ref Argument3);
            }
            Result = true;
        }

        return Result;
    }
}

/// <summary>
/// 4 Parameter Messenger.
/// </summary>
/// <typeparam name="Type1">
/// The 1rd generic type.
/// </typeparam>
/// <typeparam name="Type2">
/// The 2nd generic type.
/// </typeparam>
/// <typeparam name="Type3">
/// The 3rd generic type.
/// </typeparam><typeparam name="Type4">
/// The 4st generic type.
/// </typeparam>
public static class Messenger<Type1, Type2, Type3, Type4> {
    /// <summary>
    /// Adds a listener for the specified events, beside any existing listeners.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1, Type2, Type3, Type4>"/>: the listener function.
    /// </param>
    public static void AddListener(GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4> Handler) {
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        MessengerInternal.OnListenerAdding(s_EventTable_Key, Handler);
    }

    /// <summary>
    /// Removes a listener for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Handler">
    /// A <see cref="Callback<Type1, Type2, Type3, Type4>"/>: the listener function that should be removed.
    /// </param>
    public static void RemoveListener(GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4> Handler) {
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());
        MessengerInternal.OnListenerRemoving(s_EventTable_Key, Handler);
    }

    /// <summary>
    /// Invokes all listeners that have been added for the specified event.
    /// </summary>
    /// <param name="EventName">
    /// A <see cref="System.String"/>: The name of the event.
    /// </param>
    /// <param name="Argument1">
    /// A <see cref="Type1"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="Argument2">
    /// A <see cref="Type2"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="Argument3">
    /// A <see cref="Type3"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <param name="Argument4">
    /// A <see cref="Type4"/>: A paramter that will be passed to all listeners.
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>: true if the event was valid with the given signature; 
    /// false if the event was not valid with the given signature.
    /// </returns>
    /// <remarks>
    /// If the event was invalid with the given signature, no listeners are invoked.
    /// </remarks>
    public static bool Broadcast(GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4) {
        bool Result = false;
        KeyValuePair<GameObject, int> s_EventTable_Key = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

        Delegate d;
        if (MessengerInternal.s_EventRegistry.TryGetValue(s_EventTable_Key, out d)) {
            // A stored delegate of another arity makes this null, and the call throws.
            Callback<Type1, Type2, Type3, Type4> callback = d as Callback<Type1, Type2, Type3, Type4>;

            if (callback != null) {
				// Invoke
                callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4);
				
				Result = true;
            } else {
				throw new Exception(String.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", s_EventTable_Key.Value));
            }
        }

        // The whole subtree is always visited; there is no IgnoreChildren switch at this arity.
        foreach (Transform child in GameObject.transform) {     
            Broadcast(child.gameObject, EventName, ref Argument1, ref Argument2, ref Argument3, ref Argument4);
        }

        // Children's results are not included.
        return Result;
    }

    public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4) {
        bool Result = false;

        ArrayList AllHandlers = null;
        MessengerInternal.OnBroadcastToAll(EventName, ref AllHandlers);
        
        if (AllHandlers != null) {
            // Mismatched entries throw InvalidCastException partway through.
            foreach (Callback<Type1, Type2, Type3, Type4> After_Callback in AllHandlers) {
                After_Callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4);
            }
            Result = true;
        }

        return Result;
    }
}
