/*
 * Persists a level's spawned objects and selected global float values in PlayerPrefs, under keys
 * built from a level prefix. LevelSerialized objects register themselves through messages. Save
 * writes the object count and each object's prefab index, then asks each object to write its own
 * data under prefix + "," + index. Load runs from Start after the prefix query: it instantiates
 * each listed prefab and sends "LoadFromString" with the same key. Global values travel through
 * "Get"/"Set" + name messages, with NaN meaning "no value". Save runs on "SaveGameState" and, when
 * auto-save is on, on disable.
 */
using System;
using System.Collections;
using UnityEngine;

public class LevelSerializer : MonoBehaviour {
    // LevelSerializer saves off the game state for the level

    private string m_LevelPrefix = string.Empty;
    /// <summary>
    /// This key carries no level prefix, so one version value is shared by every level.
    /// </summary>
    private const string m_VersionKey = "LvlSrlVer";
    private const string m_NumObjectsKey = "NumObjs";
    /// <summary>
    /// Keys concatenate prefix, this tag and the index: prefix "L1" and object 3 give "L1pf3",
    /// while that object's own data uses "L1,3".
    /// </summary>
    private const string m_PrefabIndexKey = "pf";

    // The list of prefabs that can be saved off by this serializer
    public GameObject[] m_PrefabList;
    /// <summary>
    /// Each name N is stored as a float under prefix + "," + N. It is read through a "GetN"
    /// broadcast on save and restored through "SetN" on load.
    /// </summary>
    public string[] m_GlobalMessageFields;

    private int m_Version = 1;
    public bool m_DoAutoSave = true;

    // The object will save if implementing "SaveToString" and register 
    // using RegisterSerialized
    private ArrayList m_RegisteredObjects = new ArrayList();

    private void Start() {
        // The prefix starts empty, so if no listener fills it, keys from different levels share
        // the same names.
        Messenger<string>.BroadcastToAllListeners("GetLevelPrefix", ref m_LevelPrefix);
        if (m_LevelPrefix.Length <= 0) {
            Debug.Log("Unset Level Prefix, collision may occur");
        }

        Load();
    }

    private void OnEnable() {
        Messenger.AddListener(gameObject, "SaveGameState", Save);
        Messenger<LevelSerialized>.AddListener(gameObject, "RegisterSerialized", OnRegisterSerialized);
        Messenger<LevelSerialized>.AddListener(gameObject, "UnRegisterSerialized", OnUnRegisterSerialized);
    }

    private void OnDisable() {
        Messenger.RemoveListener(gameObject, "SaveGameState", Save);
        Messenger<LevelSerialized>.RemoveListener(gameObject, "RegisterSerialized", OnRegisterSerialized);
        Messenger<LevelSerialized>.RemoveListener(gameObject, "UnRegisterSerialized", OnUnRegisterSerialized);

        // Writes whatever is registered at the moment this component is disabled.
        if (m_DoAutoSave) {
            Save();
        }
    }

    void Load() {
        int Version = PlayerPrefs.GetInt(m_VersionKey, 1);
        int NumObjects = PlayerPrefs.GetInt(m_LevelPrefix + m_NumObjectsKey, 0);

        for (int i = 0; i < NumObjects; i++) {
            // A missing entry (-1) or an index past the current prefab list is skipped, so no
            // object is created for that slot.
            int PrefabIndex = PlayerPrefs.GetInt(m_LevelPrefix + m_PrefabIndexKey + i, -1);
            if (PrefabIndex < 0 || PrefabIndex >= m_PrefabList.Length) {
                continue;
            }

            string KeyIndex = m_LevelPrefix + "," + i;
            // If the prefab carries LevelSerialized, the new instance registers itself on enable
            // and is therefore included in the next Save.
            GameObject CreatedObject = Utilities.InstantiatePrefab(m_PrefabList[PrefabIndex]);
            Messenger<string, int>.Broadcast(CreatedObject, "LoadFromString", ref KeyIndex, ref Version, false);
        }

        foreach (string Message in m_GlobalMessageFields) {
            // NaN as the default marks an absent key, so listeners only receive values that were
            // actually saved.
            float Value = PlayerPrefs.GetFloat(m_LevelPrefix + "," + Message, float.NaN);
            if (!float.IsNaN(Value)) {
                Messenger<float>.BroadcastToAllListeners("Set" + Message, ref Value);
            }
        }
    }

    int GetPrefabIndexFromObject(GameObject SearchObject) {
        // Starting from the object itself means that, if no handler answers, the instance is
        // compared against the prefabs and normally yields -1.
        GameObject CreationPrefab = SearchObject;
        Messenger<GameObject>.Broadcast(SearchObject, "GetCreationPrefab", ref CreationPrefab, false);

        for (int i = 0; i < m_PrefabList.Length; i++) {
            if (m_PrefabList[i] == CreationPrefab) {
                return i;
            }
        }

        Utilities.Log(CreationPrefab, "GetPrefabIndexFromObject couldn't find object in LevelSerializer, please inspect it");
        return -1;
    }

    void Save() {
        PlayerPrefs.SetInt(m_VersionKey, m_Version);
        // Save out the number of objects
        int NumberOfObjects = m_RegisteredObjects.Count;
        PlayerPrefs.SetInt(m_LevelPrefix + m_NumObjectsKey, NumberOfObjects);

        // Objects whose prefab index is -1 are still counted and still save their data, but Load
        // skips them.
        for (int i = 0; i < NumberOfObjects; i++) {
            GameObject ObjectToSerialize = m_RegisteredObjects[i] as GameObject;
            int PrefabIndex = GetPrefabIndexFromObject(ObjectToSerialize);
            PlayerPrefs.SetInt(m_LevelPrefix + m_PrefabIndexKey + i, PrefabIndex);

            string KeyIndex = m_LevelPrefix + "," + i;
            Messenger<string, int>.Broadcast(ObjectToSerialize, "SaveToString", ref KeyIndex, ref m_Version, false);
        }

        foreach (string Message in m_GlobalMessageFields) {
            // If no listener writes a value, it stays NaN and any previously stored value is left
            // unchanged.
            float Value = float.NaN;
            Messenger<float>.BroadcastToAllListeners("Get" + Message, ref Value);
            if (!float.IsNaN(Value)) {
                PlayerPrefs.SetFloat(m_LevelPrefix + "," + Message, Value);
            }
        }
    }

    private void OnRegisterSerialized(ref LevelSerialized RegisteredObject) {
        // Registering the same object twice adds it twice. ArrayList.Remove drops only the first
        // occurrence.
        m_RegisteredObjects.Add(RegisteredObject.gameObject);
    }

    private void OnUnRegisterSerialized(ref LevelSerialized RegisteredObject) {
        m_RegisteredObjects.Remove(RegisteredObject.gameObject);
    }

}
