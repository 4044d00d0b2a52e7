/*
 * Turns XML text into option definitions and a player's record. The static ParseOptions builds a
 * fresh map of option definitions keyed by ID, dropping invisible ones unless asked. ParseRecord
 * fills this instance's handle, bang count and a two-level tree of option values, where entries
 * with a positive parent ID are stored in their parent's m_Children. Both walk XMLParser paths of
 * the form name>index>child, and both read flag fields through ConvertToBool.
 * GetChildDictFromParentID returns a parent's child map from a caller-supplied dictionary and
 * creates a placeholder parent when the parent is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerOptionParser
    {
        /// <summary>
        /// Overwritten by ParseRecord whenever the record contains a player detail node.
        /// </summary>
        public int m_CurrentBang;
        /// <summary>
        /// Replaced only when a record carries a non-empty handle; otherwise the previous value
        /// stays.
        /// </summary>
        public string m_Handle= string.Empty;
        /// <summary>
        /// Holds top-level entries only; children are stored in their parent's m_Children, not
        /// here.
        /// </summary>
        public Dictionary<int, OptionValue> m_PlayerOptions = new Dictionary<int, OptionValue>();

        public class OptionValue
        {
            public int OptionID = -1;
            public int ParentOptionID = -1;
            /// <summary>
            /// Stays 0 when the record has no progress text.
            /// </summary>
            public float Progress;

            public OptionValue(int InOptionID)
            {
                OptionID = InOptionID;
            }


            /// <summary>
            /// Negative marker values for Progress, kept apart from ordinary progress amounts.
            /// </summary>
            public static float s_ProgressCompleted = -1f;
            public static float s_ProgressPurchased = -2f;
            public static float s_ProgressScenarioCompleted = -3f;

            /// <summary>
            /// Null until the option gains a child; ParseRecord and GetChildDictFromParentID create
            /// it on demand.
            /// </summary>
            public Dictionary<int, OptionValue> m_Children;

            public override string ToString()
            {
                return "id:" + OptionID + ",pid:" + ParentOptionID + ",p:" + Progress;
            }
        }

        public class Option
        {
            public int OptionID = -1;
            public string Title = string.Empty;
            public string Description = string.Empty;
            public string Type = string.Empty;
            public int Cost = 0;
            public int CostBang = 0;
            public int RewardBang = 0;
            public bool AutoSet = false;
            public int ParentOptionID = -1;
            public bool IsRepeatable = false;
            public int WallPostID = -1;
            public bool Available = false;
            public Dictionary<int, Option> m_Children;

            public Option()
            {
            }

            public override string ToString()
            {
                string Result = "Option:" + Title + ",d:" + Description + ",c:" + Cost + ",a:" + AutoSet + ",r:" + IsRepeatable + ",g:" + "";

                // Children are printed through their own ToString, so nested children are included
                // too.
                if (m_Children != null)
                {
                    Result += ",Children:";
                    foreach (KeyValuePair<int, Option> OptionPair in m_Children)
                    {
                        Result += "Key:" + OptionPair.Key + "," + OptionPair.Value.ToString();
                    }
                }

                return Result;
            }
        }

        public PlayerOptionParser()
        {
        }

        /// <summary>
        /// Returns an empty map when the text fails to parse or has no option nodes. Only costBang
        /// and parentOptionID accept empty text; the other integer fields go straight to
        /// Convert.ToInt32, which throws FormatException on empty or non-numeric text and aborts
        /// the whole parse.
        /// </summary>
        public static Dictionary<int, Option> ParseOptions(string XMLText, bool IncludeInvisible)
        {
            Dictionary<int, Option> Result = new Dictionary<int, Option>();

            XMLParser parser = new XMLParser();
            XMLNode rootNode = parser.Parse(XMLText);

            if (rootNode != null)
            {
                // Selects the option children of the first ArrayOfOption element.
                XMLNodeList optionNodeList = rootNode.GetNodeList("ArrayOfOption>0>option");
                if (optionNodeList != null)
                {
                    for (int i=0; i<optionNodeList.Count; ++i)
                    {
                        XMLNode currentOption = (XMLNode)(optionNodeList[i]);
                        Option newOption = new Option();

                        newOption.OptionID =       System.Convert.ToInt32(currentOption.GetValue("optionID>0>_text"));
                        newOption.Title =          currentOption.GetValue("title>0>_text");
                        newOption.Description =    currentOption.GetValue("description>0>_text");
                        newOption.Type =           currentOption.GetValue("type>0>_text");
                        newOption.Cost =           System.Convert.ToInt32(currentOption.GetValue("cost>0>_text"));
                        string buf =               currentOption.GetValue("costBang>0>_text");
                        newOption.CostBang =       (buf.Length>0) ? System.Convert.ToInt32(buf) : 0;
                        newOption.RewardBang =     System.Convert.ToInt32(currentOption.GetValue("rewardBang>0>_text"));
                        newOption.AutoSet =        ConvertToBool(currentOption.GetValue("autoSet>0>_text"));
                        buf =                      (currentOption.GetValue("parentOptionID>0>_text"));
                        // An empty parentOptionID becomes -1, the same value as a top-level
                        // option.
                        newOption.ParentOptionID = (buf.Length>0) ? System.Convert.ToInt32(buf) : -1;
                        newOption.IsRepeatable =   ConvertToBool(currentOption.GetValue("isRepeatable>0>_text"));
                        newOption.WallPostID =     System.Convert.ToInt32(currentOption.GetValue("wallPostID>0>_text"));
                        newOption.Available =      ConvertToBool(currentOption.GetValue("available>0>_text"));
                        bool Visible =             ConvertToBool(currentOption.GetValue("visible>0>_text"));

                        // Invisible options are still parsed in full and only then dropped.
                        if (Visible || IncludeInvisible)
                        {
                            // A repeated optionID makes Dictionary.Add throw ArgumentException, so
                            // one duplicate loses every option.
                            Result.Add(newOption.OptionID, newOption);
                        }
                    }
                }
            }

            return Result;
        }


        /// <summary>
        /// Returns true only when a non-empty handle is read, but the options are parsed either
        /// way. When the XML fails to parse, the handle, the bang count and the options from
        /// earlier calls are all left untouched.
        /// </summary>
        public bool ParseRecord(string text)
        {
            bool ReturnValue = false;

            XMLParser parser = new XMLParser();
            XMLNode rootNode = parser.Parse(text);
            if (rootNode != null)
            {
                XMLNode playerDetailNode = rootNode.GetNode("PlayerDetail>0>player>0");
                if (playerDetailNode != null)
                {
                    string buf = playerDetailNode.GetValue("handle>0>_text");
                    if (buf != null && buf.Length > 0)
                    {
                        m_Handle = buf;
						ReturnValue = true;
                    }
                    // The bang count is read even when the handle is missing.
                    m_CurrentBang = System.Convert.ToInt32(playerDetailNode.GetValue("bang>0>_text"));
                }
                else
                {
                    Debug.Log("Null playerdetail");
                }

                // A record read again replaces the entries of earlier calls.
                m_PlayerOptions.Clear();
                XMLNodeList optionNodeList = rootNode.GetNodeList("PlayerDetail>0>options>0>Opt");
                if (optionNodeList != null)
                {
                    for(int i=0; i<optionNodeList.Count; ++i )
                    {
                        int newOptionID = System.Convert.ToInt32(((XMLNode)(optionNodeList[i])).GetValue("optionID>0>_text"));
                        OptionValue newOption = new OptionValue(newOptionID);
                        string buf = ((XMLNode)(optionNodeList[i])).GetValue("parentOption>0>_text");
                        if (buf != null && buf.Length > 0)
                        {
                            newOption.ParentOptionID = System.Convert.ToInt32(buf);
                        }
                        buf = ((XMLNode)(optionNodeList[i])).GetValue("progress>0>_text");
                        if (buf != null && buf.Length > 0)
                        {
                            // The invariant culture makes "0.5" parse the same on every device,
                            // including locales that use a comma as the decimal separator.
                            newOption.Progress = System.Convert.ToSingle(buf, System.Globalization.CultureInfo.InvariantCulture);
                        }

                        // Only positive parent IDs nest the entry. A parent ID of 0 or the default
                        // -1 makes it top-level.
                        if (newOption.ParentOptionID > 0)
                        {
                            OptionValue parentOption = null;
                            // A child can arrive before its parent. For example, if Opt 12 with
                            // parent 5 comes first, a skeleton entry 5 with progress 0 and
                            // children {12} is created.
                            if (!m_PlayerOptions.TryGetValue(newOption.ParentOptionID, out parentOption))
                            {
                                parentOption = new OptionValue(newOption.ParentOptionID);
                                m_PlayerOptions.Add(newOption.ParentOptionID, parentOption);
                                parentOption.m_Children = new Dictionary<int, OptionValue>();
                            }
                            else
                            {
                                if (parentOption.m_Children == null)
                                {
                                    parentOption.m_Children = new Dictionary<int, OptionValue>();
                                }
                            }

                            // A repeated child ID under the same parent throws ArgumentException.
                            parentOption.m_Children.Add(newOptionID, newOption);
                        }
                        else
                        {
                            // Continuing the example, when Opt 5 arrives it takes over {12} from
                            // the skeleton. A top-level ID that appears twice behaves the same
                            // way: the second entry replaces the first and keeps the first's
                            // children.
                            OptionValue movedChildOption = null;
                            if (m_PlayerOptions.TryGetValue(newOptionID, out movedChildOption))
                            {
                                //We're handling parents after children, and we've found a child that
                                //  triggered the creation of a skeleton parent. We need to move the parent's sub options
                                //  into the actual value
                                newOption.m_Children = movedChildOption.m_Children;
                                // Uses the indexer because the key already exists, and Add would
                                // throw.
                                m_PlayerOptions[newOption.OptionID] = newOption;
                            }
                            else
                            {
                                m_PlayerOptions.Add(newOption.OptionID, newOption);
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log("Failed to load a parsed user record");
            }

            return ReturnValue;
        }

        //Handles the translation of the string "true" into bool format
        public static bool ConvertToBool(string InputString)
        {
            // Lowercasing makes "TRUE", "Yes" and "Y" true. Every other string, including "false",
            // "0" and "", gives false, and null input throws NullReferenceException.
            string buffer = InputString.ToLower();
            if (buffer == "true" || buffer == "t" || buffer == "yes" || buffer == "1" || buffer == "y" )
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Returns the live child map, so anything the caller adds shows up under that parent in
        /// PlayerOptions.
        /// </summary>
        public static Dictionary<int, OptionValue> GetChildDictFromParentID(int ParentOptionID, ref Dictionary<int, OptionValue> PlayerOptions)
        {
            if (PlayerOptions.ContainsKey(ParentOptionID))
            {
                OptionValue Outer = PlayerOptions[ParentOptionID];

                if (Outer.m_Children == null)
                {
                    Outer.m_Children = new Dictionary<int, OptionValue>();
                }

                return Outer.m_Children;
            }
            else
            {
                // The placeholder has parent -1 and progress 0, the same shape as ParseRecord's
                // skeleton parents.
                OptionValue Outer = new OptionValue(ParentOptionID);

                PlayerOptions.Add(ParentOptionID, Outer);
                Outer.m_Children = new Dictionary<int, OptionValue>();

                return Outer.m_Children;
            }
        }
    };
