using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;

/// <summary>
/// Helpers shared by the scripts: saved data, level names, time, spawning.
/// </summary>
public static class Utilities
{
    /// <summary>
    /// Keeps the value in PlayerPrefs as a string under the key: strings as they are, ISerializable
    /// classes as the entries their GetObjectData writes.
    /// </summary>
    public static void Save<T>(string Key, T Value)
    {
        if (Value is string)
        {
            PlayerPrefs.SetString(Key, Value as string);
            return;
        }
        SerializationInfo Info = new SerializationInfo(typeof(T), new FormatterConverter());
        ((ISerializable)Value).GetObjectData(Info, new StreamingContext());
        List<string[]> Entries = new List<string[]>();
        foreach (SerializationEntry Entry in Info)
        {
            Entries.Add(new string[] { Entry.Name, Entry.ObjectType.FullName, Convert.ToString(Entry.Value, CultureInfo.InvariantCulture) });
        }
        PlayerPrefs.SetString(Key, JsonSerializer.Serialize(Entries));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Answers null when nothing is saved under the key.
    /// </summary>
    public static T Load<T>(string Key) where T : class
    {
        if (!PlayerPrefs.HasKey(Key))
        {
            return null;
        }
        string Text = PlayerPrefs.GetString(Key);
        if (typeof(T) == typeof(string))
        {
            return Text as T;
        }
        SerializationInfo Info = new SerializationInfo(typeof(T), new FormatterConverter());
        foreach (string[] Entry in JsonSerializer.Deserialize<List<string[]>>(Text))
        {
            Type EntryType = Type.GetType(Entry[1]);
            Info.AddValue(Entry[0], Convert.ChangeType(Entry[2], EntryType, CultureInfo.InvariantCulture), EntryType);
        }
        return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
            new object[] { Info, new StreamingContext() }, null);
    }

    /// <summary>
    /// "2-5" gives world 2 and level 5; Original is the text as given.
    /// </summary>
    public static bool TryParseWorldLevel(string Text, out int World, out int Level, out string Original)
    {
        World = 0;
        Level = 0;
        Original = Text;
        string[] Parts = (Text ?? string.Empty).Split('-');
        return Parts.Length == 2 && int.TryParse(Parts[0], out World) && int.TryParse(Parts[1], out Level);
    }

    public static bool AreFloatsEqual(float A, float B)
    {
        return Mathf.Abs(A - B) < 0.0001f;
    }

    /// <summary>
    /// Wall clock in whole seconds.
    /// </summary>
    public static int GetSeconds()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static GameObject InstantiatePrefab(GameObject Prefab)
    {
        return InstantiatePrefab(Prefab, Prefab.transform.position, Prefab.transform.rotation);
    }

    /// <summary>
    /// Instantiates the prefab and tells the new object which prefab it came from.
    /// </summary>
    public static GameObject InstantiatePrefab(GameObject Prefab, Vector3 Position, Quaternion Rotation)
    {
        GameObject Created = (GameObject)UnityEngine.Object.Instantiate(Prefab, Position, Rotation);
        Messenger<GameObject>.Broadcast(Created, "NotifyOfCreationPrefab", ref Prefab);
        return Created;
    }

    public static void Log(UnityEngine.Object Context, string Message)
    {
        Debug.Log(Context + ": " + Message, Context);
    }

    /// <summary>
    /// The first T on the object or on one of its parents.
    /// </summary>
    public static T GetComponentInParents<T>(GameObject Object) where T : Component
    {
        for (Transform Current = Object.transform; Current != null; Current = Current.parent)
        {
            T Found = Current.GetComponent<T>();
            if (Found != null)
            {
                return Found;
            }
        }
        return null;
    }
}
