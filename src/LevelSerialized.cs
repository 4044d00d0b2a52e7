/*
 * Saves and restores one object's position, rotation and uniform scale under a string key chosen
 * by the sender. On enable it listens on its own GameObject and broadcasts itself as
 * "RegisterSerialized" so a level serializer can track it. On disable it broadcasts
 * "UnRegisterSerialized" before dropping its listeners. The prefab it was spawned from is stored
 * through "NotifyOfCreationPrefab" and handed back through "GetCreationPrefab", so a saver can map
 * the instance to a prefab. SavedData is the ISerializable payload passed to Utilities.Save and
 * Utilities.Load.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

public class LevelSerialized : MonoBehaviour {

    /// <summary>
    /// This component must be attached to "Prefabs that generate" saved data
    /// </summary>

    private GameObject m_SourcePrefab;

    private void OnEnable() {
        Messenger<string, int>.AddListener(gameObject, "SaveToString", OnSaveToString);
        Messenger<string, int>.AddListener(gameObject, "LoadFromString", OnLoadFromString);
        Messenger.AddListener(gameObject, "SerializableChanged", OnSerializableChanged);
        Messenger<GameObject>.AddListener(gameObject, "NotifyOfCreationPrefab", OnNotifyOfCreationPrefab);
        Messenger<GameObject>.AddListener(gameObject, "GetCreationPrefab", OnGetCreationPrefab);

        // `this` cannot be passed by ref, so it is copied into a local first.
        var Self = this;
        Messenger<LevelSerialized>.BroadcastToAllListeners("RegisterSerialized", ref Self);
    }

    private void OnDisable() {
        var Self = this;
        Messenger<LevelSerialized>.BroadcastToAllListeners("UnRegisterSerialized", ref Self);

        Messenger<string, int>.RemoveListener(gameObject, "SaveToString", OnSaveToString);
        Messenger<string, int>.RemoveListener(gameObject, "LoadFromString", OnLoadFromString);
        Messenger.RemoveListener(gameObject, "SerializableChanged", OnSerializableChanged);
        Messenger<GameObject>.RemoveListener(gameObject, "NotifyOfCreationPrefab", OnNotifyOfCreationPrefab);
        Messenger<GameObject>.RemoveListener(gameObject, "GetCreationPrefab", OnGetCreationPrefab);
    }

    /// <summary>
    /// SavedData
    /// basic data to emulate a transform
    /// </summary>
    [Serializable]
    private class SavedData : ISerializable {
        /// <summary>
        /// Written under the key "version". The reading constructor treats a missing key as version
        /// 0.
        /// </summary>
        private const Int32 Version = 1;
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
        public float Scale = 1;

        /// <summary>
        /// Only localScale.x is kept, so a scale of (2,3,4) is saved as 2 and restored as (2,2,2).
        /// </summary>
        public SavedData(Transform InputTransform) {
            Position = InputTransform.position;
            Rotation = InputTransform.rotation;
            Scale = InputTransform.localScale.x;
        }

        /// <summary>
        /// Reading "version" is wrapped in try, so data without that key still loads. Every other
        /// key is read without a fallback, so a missing one throws.
        /// </summary>
        public SavedData(SerializationInfo info, StreamingContext ctxt) {
            int CurrentVersion = 0;
            try {
                CurrentVersion = (int)info.GetValue("version", typeof(Int32));
            } catch (Exception) {
            }

            Position.x = info.GetSingle("PositionX");
            Position.y = info.GetSingle("PositionY");
            Position.z = info.GetSingle("PositionZ");

            Rotation.x = info.GetSingle("RotationX");
            Rotation.y = info.GetSingle("RotationY");
            Rotation.z = info.GetSingle("RotationZ");
            Rotation.w = info.GetSingle("RotationW");

            Scale = info.GetSingle("Scale");

            if (CurrentVersion < 0) {
                Debug.Log("Read error");
            }
        }

        /// <summary>
        /// These key names must stay identical to those read in the deserializing constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
            info.AddValue("version", LevelSerialized.SavedData.Version);

            info.AddValue("PositionX", Position.x);
            info.AddValue("PositionY", Position.y);
            info.AddValue("PositionZ", Position.z);

            info.AddValue("RotationX", Rotation.x);
            info.AddValue("RotationY", Rotation.y);
            info.AddValue("RotationZ", Rotation.z);
            info.AddValue("RotationW", Rotation.w);

            info.AddValue("Scale", Scale);
        }
    }

    private void OnNotifyOfCreationPrefab(ref GameObject Prefab) {
        m_SourcePrefab = Prefab;
    }

    private void OnGetCreationPrefab(ref GameObject Prefab) {
        Prefab = m_SourcePrefab;
    }

    private void OnSerializableChanged() {
        return;
    }

    /// <summary>
    /// The Version argument is not consulted here. The stored scale is applied to all three axes.
    /// </summary>
    void OnLoadFromString(ref string KeyString, ref int Version) {
        LevelSerialized.SavedData NewData = Utilities.Load<LevelSerialized.SavedData>(KeyString);
        transform.position = NewData.Position;
        transform.rotation = NewData.Rotation;
        transform.localScale = new Vector3(NewData.Scale, NewData.Scale, NewData.Scale);
    }

    /// <summary>
    /// KeyString comes from the sender; LevelSerializer passes its level prefix, a comma and the
    /// object's index.
    /// </summary>
    void OnSaveToString(ref string KeyString, ref int Version) {
        LevelSerialized.SavedData NewData = new LevelSerialized.SavedData(transform);
        Utilities.Save<LevelSerialized.SavedData>(KeyString, NewData);
    }
}
