/*
 * Keeps the player's coins, owned options with their last-use times, medals per level, and the
 * chosen character, skin and bubble skin. It answers Messenger requests whose handlers return
 * results through ref parameters. Start records the inspector character as the default, then loads
 * coins, options and medals from the "PlayerData" save via SavedData, and the selections from
 * PlayerPrefs. Every handler that changes state calls SaveOptions, which rewrites both stores.
 * SavedData flattens the dictionaries into numbered entries and reads older save layouts by their
 * version.
 */
using UnityEngine;
using System ;
using System.Runtime.Serialization;
using System.Collections.Generic;

#pragma warning disable 0168
#pragma warning disable 0219

public class PlayerGoodies : MonoBehaviour 
{
    /// <summary>
    /// GetObjectData always writes the version 2 layout, while the reading constructor also accepts
    /// version 0 (no options or medals) and version 1 (options but no medals).
    /// </summary>
    [Serializable]
    public class SavedData : ISerializable
    {
        private const int Version = 2;
        public int m_Coins;
        public Dictionary<int, CurrentOption> m_Options;
        public Dictionary<string, HashSet<int>> m_MedalsAwarded;
        
        /// <summary>
        /// The dictionaries are stored by reference, so a snapshot built by SaveOptions shares them
        /// with the live component.
        /// </summary>
        public SavedData(int Coins, Dictionary<int, CurrentOption> Options, Dictionary<string, HashSet<int>> Bonuses)
        {
            m_Coins = Coins;
            m_Options = Options;
            m_MedalsAwarded = Bonuses;
        }

        public SavedData(SerializationInfo info, StreamingContext ctxt)
        {
            // This stays 0 when the "version" entry is absent, because GetValue throws for a
            // missing name and the catch swallows it.
            int Ver = 0;
            try
            {
                Ver = (int)info.GetValue("version", typeof(int));
            }
            catch (Exception e)
            {
                //old save files don't have a version
            }
            m_Coins = info.GetInt32("Coins");
            // For version 0 data, m_Options and m_MedalsAwarded stay null; LoadOptions replaces
            // them with empty dictionaries.
            if (Ver > 0)
            {
                int Count = info.GetInt32("OptionCount");
                m_Options = new Dictionary<int, CurrentOption>();
                for (int i = 0; i < Count; ++i)
                {
                    // Option i is stored as "Dic{i}" for its key and "DicV{i}" for its last-use
                    // time; for example, the third option reads "Dic2" and "DicV2".
                    int key = info.GetInt32("Dic" + i);
                    int Value = info.GetInt32("DicV" + i);
                    m_Options.Add(key, new CurrentOption(Value));
                }
            }
            if (Ver > 1)
            {
                int Count = info.GetInt32("BonusCount");
                m_MedalsAwarded = new Dictionary<string, HashSet<int>>();
                for (int i=0;i<Count; ++i)
                {
                    string level = info.GetString("BDic"+i);
                    int c = info.GetInt32("BDicC" + i);
                    for (int j=0;j<c; ++j)
                    {
                        // Medal j of level i is named "BDicV(i)j". The parentheses keep level 1
                        // medal 12 and level 11 medal 2 from both becoming "BDicV112".
                        int value = info.GetInt32("BDicV(" + i +")"+ j);
                        // A level saved with a count of zero gets no entry, because its set is
                        // only created inside this loop.
                        if (!m_MedalsAwarded.ContainsKey(level))
                        {
                            m_MedalsAwarded.Add(level, new HashSet<int>());
                        }
                        m_MedalsAwarded[level].Add(value);
                    }
                }
            }
            // A save from another device keeps its medals, but its options and coins are
            // discarded.
            string device = info.GetString("Device");
            if (device != iPhoneSettings.uniqueIdentifier)
            {
                m_Options = new Dictionary<int, CurrentOption>();
                m_Coins = 0;
                Debug.LogWarning("Detected different device save");
            }
        }

        /// <summary>
        /// Both dictionaries must be non-null. The component's field initializers and the null
        /// coalescing in LoadOptions ensure this for snapshots built by SaveOptions.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("version", Version);
            info.AddValue("Coins", m_Coins);
            info.AddValue("Device", iPhoneSettings.uniqueIdentifier);
            info.AddValue("OptionCount", m_Options.Count);
            int counter = 0;
            foreach(KeyValuePair<int, CurrentOption> ci in m_Options)
            {
                info.AddValue("Dic" + counter, ci.Key);
                // Each CurrentOption is saved as its single int and rebuilt with
                // CurrentOption(int) on load.
                info.AddValue("DicV" + counter, ci.Value.LastTimeUsed);
                ++counter;
            }
            info.AddValue("BonusCount", m_MedalsAwarded.Count);
            counter = 0;
            foreach (KeyValuePair<string, HashSet<int>> pair in m_MedalsAwarded)
            {
                info.AddValue("BDic" + counter, pair.Key);
                info.AddValue("BDicC" + counter, pair.Value.Count);
                int counter2 = 0;
                foreach (int bonus in pair.Value)
                {
                    info.AddValue("BDicV(" + counter + ")" + counter2, bonus);
                    ++counter2;
                }
                ++counter;
            }
        }
    }
    /// <summary>
    /// Never negative after a change, because OnAddCoins clamps the balance at 0.
    /// </summary>
    private int m_Coins = 0;
    /// <summary>
    /// This is a value type, so a copy taken from TryGetValue must be written back into the
    /// dictionary to take effect, as OnUseOption does.
    /// </summary>
    public struct CurrentOption
    {
        /// <summary>
        /// This is 0 for an option that has been added but never used; otherwise it holds
        /// Utilities.GetSeconds() from the last OnUseOption.
        /// </summary>
        public int LastTimeUsed;
        public CurrentOption(int TimeUsed) 
        {
            LastTimeUsed = TimeUsed;
        }
    }
    private Dictionary<int, CurrentOption> m_Options = new Dictionary<int, CurrentOption>();
    private Dictionary<string, HashSet<int>> m_MedalsAwarded = new Dictionary<string, HashSet<int>>();

    public int m_SelectedCharacter = 4;
    /// <summary>
    /// Skin 0 means no skin, and OnGetCharacterPrefab then falls back to m_SelectedCharacter.
    /// </summary>
    public int m_SelectedSkin = 0;
    public int m_BubbleSkin = 0;
    /// <summary>
    /// The only character that can be selected without owning its option.
    /// </summary>
    private int m_DefaultCharacter = 0;

    /// <summary>
    /// Inspector pairing of an option ID with the prefab used when that option is selected.
    /// </summary>
    [Serializable]
    public class BounceSkins
    {
        public int m_OptionID;
        public GameObject m_Prefab;
    }

    public BounceSkins[] m_PlayerSkins;
    public BounceSkins[] m_BubbleSkins;

    void Start()
    {
        // Must run before LoadOptions, which may overwrite m_SelectedCharacter with the saved
        // choice.
        m_DefaultCharacter = m_SelectedCharacter;
        LoadOptions();
    }

    /// <summary>
    /// Lets OnDisable remove only listeners that OnEnable actually added.
    /// </summary>
    bool m_Registered = false;
    void OnEnable()
    {
        // Listeners go live in OnEnable, which Unity calls before Start. Requests arriving in
        // between see the initial field values rather than loaded data.
        Messenger<int, int>.AddListener(gameObject, "CanPlayerUse", OnCanPlayerUse);
        Messenger<int>.AddListener(gameObject, "AddOption", OnAddOption);
        Messenger<int>.AddListener(gameObject, "UseOption", OnUseOption);
        Messenger<int>.AddListener(gameObject, "AddCoins", OnAddCoins);
        Messenger<int>.AddListener(gameObject, "GetCoins", OnGetCoins);
        Messenger<int>.AddListener(gameObject, "GetCharacter", OnGetCharacter);
        Messenger<int>.AddListener(gameObject, "SetCharacter", OnSetCharacter);
        Messenger<int>.AddListener(gameObject, "GetSkin", OnGetSkin);
        Messenger<int>.AddListener(gameObject, "SetSkin", OnSetSkin);
        Messenger<int>.AddListener(gameObject, "GetBubbleSkin", OnGetBubbleSkin);
        Messenger<int>.AddListener(gameObject, "SetBubbleSkin", OnSetBubbleSkin);

        Messenger<string, int>.AddListener(gameObject, "AwardBonus", OnAwardBonus);
        Messenger<string, int, bool>.AddListener(gameObject, "HasBonus", OnHasBonus);
        
        Messenger<GameObject>.AddListener(gameObject, "GetCharacterPrefab", OnGetCharacterPrefab);
        Messenger<GameObject>.AddListener(gameObject, "GetBubblePrefab", OnGetBubblePrefab);
        m_Registered = true;
    }

    void OnDisable()
    {
        if(m_Registered)
        {
            Messenger<int, int>.RemoveListener(gameObject, "CanPlayerUse", OnCanPlayerUse);
            Messenger<int>.RemoveListener(gameObject, "AddOption", OnAddOption);
            Messenger<int>.RemoveListener(gameObject, "UseOption", OnUseOption);
            Messenger<int>.RemoveListener(gameObject, "AddCoins", OnAddCoins);
            Messenger<int>.RemoveListener(gameObject, "GetCoins", OnGetCoins);
            Messenger<int>.RemoveListener(gameObject, "GetCharacter", OnGetCharacter);
            Messenger<int>.RemoveListener(gameObject, "SetCharacter", OnSetCharacter);
            Messenger<int>.RemoveListener(gameObject, "GetSkin", OnGetSkin);
            Messenger<int>.RemoveListener(gameObject, "SetSkin", OnSetSkin);
            Messenger<int>.RemoveListener(gameObject, "GetBubbleSkin", OnGetBubbleSkin);
            Messenger<int>.RemoveListener(gameObject, "SetBubbleSkin", OnSetBubbleSkin);

            Messenger<string, int>.RemoveListener(gameObject, "AwardBonus", OnAwardBonus);
            Messenger<string, int, bool>.RemoveListener(gameObject, "HasBonus", OnHasBonus);

            Messenger<GameObject>.RemoveListener(gameObject, "GetCharacterPrefab", OnGetCharacterPrefab);
            Messenger<GameObject>.RemoveListener(gameObject, "GetBubblePrefab", OnGetBubblePrefab);
        }
    }

    /// <summary>
    /// Saves only when the medal is new for that level, so repeated awards cause no write.
    /// </summary>
    void OnAwardBonus(ref string Level, ref int Bonus)
    {
        if(!m_MedalsAwarded.ContainsKey(Level))
        {
            m_MedalsAwarded.Add(Level, new HashSet<int>());
        }
        if(!m_MedalsAwarded[Level].Contains(Bonus))
        {
            m_MedalsAwarded[Level].Add(Bonus);
            SaveOptions();
        }
    }

    /// <summary>
    /// HasBonus is left untouched when the level has no entry, so in that case the caller's initial
    /// value is the answer.
    /// </summary>
    void OnHasBonus(ref string Level, ref int Bonus, ref bool HasBonus)
    {
        HashSet<int> bonuses = null;
        if((null != m_MedalsAwarded) && (m_MedalsAwarded.TryGetValue(Level, out bonuses)))
        {
            HasBonus = bonuses.Contains(Bonus);
        }
    }

    /// <summary>
    /// A nonzero skin overrides the character. The first entry with a matching m_OptionID wins, and
    /// Prefab keeps the caller's value when nothing matches. For example, skin 0 with character 4
    /// looks up ID 4, while skin 7 looks up ID 7.
    /// </summary>
    void OnGetCharacterPrefab(ref GameObject Prefab)
    {
        int CharacterOption = m_SelectedSkin;
        if (CharacterOption == 0)
            CharacterOption = m_SelectedCharacter;
        foreach(BounceSkins skin in m_PlayerSkins)
        {
            if(skin.m_OptionID == CharacterOption)
            {
                Prefab = skin.m_Prefab;
                break;
            }
        }
    }

    /// <summary>
    /// Same lookup over m_BubbleSkins, but m_BubbleSkin is used as is, including 0, with no
    /// fallback.
    /// </summary>
    void OnGetBubblePrefab(ref GameObject Prefab)
    {
        int BubbleOption = m_BubbleSkin;
        foreach (BounceSkins skin in m_BubbleSkins)
        {
            if (skin.m_OptionID == BubbleOption)
            {
                Prefab = skin.m_Prefab;
                break;
            }
        }
    }

    void OnGetCharacter(ref int Value)
    {
        Value = m_SelectedCharacter;
    }

    void OnSetCharacter(ref int Value)
    {
        m_SelectedCharacter = Value;
        SaveOptions();
    }

    void OnGetSkin(ref int Value)
    {
        Value = m_SelectedSkin;
    }

    void OnGetBubbleSkin(ref int Value)
    {
        Value = m_BubbleSkin;
    }

    void OnSetSkin(ref int Value)
    {
        m_SelectedSkin = Value;
        SaveOptions();
    }

    void OnSetBubbleSkin(ref int Value)
    {
        m_BubbleSkin = Value;
        SaveOptions();
    }

    void OnGetCoins(ref int Coins)
    {
        Coins = m_Coins;
    }

    /// <summary>
    /// Reports -1 for an option the player lacks, 0 for one owned but never used, and otherwise its
    /// last-use time.
    /// </summary>
    void OnCanPlayerUse(ref int Option, ref int LastTimeUsed)
    {
        LastTimeUsed = -1;
        CurrentOption current = new CurrentOption();
        if(m_Options.TryGetValue(Option, out current))
        {
            LastTimeUsed = current.LastTimeUsed;
        }
    }

    void OnAddOption(ref int Option)
    {
        // Dictionary.Add throws if the option is already present, so each option can be added only
        // once.
        m_Options.Add(Option, new CurrentOption());
        SaveOptions();
    }

    /// <summary>
    /// Options the player lacks are ignored. For an owned option, ActivateExtra is broadcast with
    /// its ID before the use time is recorded.
    /// </summary>
    void OnUseOption(ref int Option)
    {
        CurrentOption current = new CurrentOption();
        if(m_Options.TryGetValue(Option, out current))
        {
            Messenger<int>.BroadcastToAllListeners("ActivateExtra", ref Option);
            current.LastTimeUsed = Utilities.GetSeconds();
            // Writes the modified struct copy back; without this the new time would be lost.
            m_Options[Option] = current;
            SaveOptions();
        }
    }

    void OnAddCoins(ref int Coins)
    {
        m_Coins += Coins;
        // For example, 30 coins plus -50 gives -20, which becomes 0; an overspend is floored
        // rather than refused.
        if (m_Coins < 0)
        {
            m_Coins = 0;
        }
        SaveOptions();
    }

    void LoadOptions()
    {
        // A null result (no save) leaves the in-memory values as they are.
        SavedData Loaded = Utilities.Load<SavedData>("PlayerData");
        if (Loaded != null)
        {
            m_Coins = Loaded.m_Coins;
            m_Options = Loaded.m_Options ?? new Dictionary<int, CurrentOption>();
            m_MedalsAwarded = Loaded.m_MedalsAwarded ?? new Dictionary<string, HashSet<int>>();
        }
        // PlayerPrefs.GetInt returns 0 for a missing key, so 0 is treated as "nothing saved" and
        // the inspector values are kept.
        int lastSelectedCharacter = PlayerPrefs.GetInt("SelectedCharacter");
        int lastSelectedSkin = PlayerPrefs.GetInt("SelectedSkin");
        int lastSelectedBubbleSkin = PlayerPrefs.GetInt("BubbleSkin");
        if(lastSelectedCharacter != 0)
        {
            // A saved character is restored only if it is the default or an owned option. For
            // example, with default 4, a saved 4 is accepted even when m_Options has no key 4.
            if ((lastSelectedCharacter == m_DefaultCharacter) || (m_Options.ContainsKey(lastSelectedCharacter)))
            {
                m_SelectedCharacter = lastSelectedCharacter;
            }
        }
        // Skins get no default exception: a saved skin must be an owned option to be restored.
        if((lastSelectedSkin != 0) && (m_Options.ContainsKey(lastSelectedSkin)))
        {
            m_SelectedSkin = lastSelectedSkin;
        }
        if ((lastSelectedBubbleSkin != 0) && (m_Options.ContainsKey(lastSelectedBubbleSkin)))
        {
            m_BubbleSkin = lastSelectedBubbleSkin;
        }
    }

    void SaveOptions()
    {
        // Rebuilds the full snapshot on every change, because the save is written as one object.
        SavedData ToSave = new SavedData(m_Coins, m_Options,m_MedalsAwarded);
        Utilities.Save<SavedData>("PlayerData", ToSave);
        PlayerPrefs.SetInt("SelectedCharacter", m_SelectedCharacter);
        PlayerPrefs.SetInt("SelectedSkin", m_SelectedSkin);
        PlayerPrefs.SetInt("BubbleSkin", m_BubbleSkin);
    }
}
