// Stand-in for the XMLParser plugin, written from the game's calls: XMLNode.
using System;
using System.Collections;

// An element: node["name"] is the XMLNodeList of child elements with that name, node["_text"] the element's text.
// Paths alternate names and list indexes: "ArrayOfOption>0>option", "optionID>0>_text".
public class XMLNode : Hashtable
{
    internal void AddChild(string name, XMLNode child)
    {
        XMLNodeList list = this[name] as XMLNodeList;
        if (list == null)
        {
            list = new XMLNodeList();
            this[name] = list;
        }
        list.Add(child);
    }

    // Null when the path leads nowhere.
    public XMLNode GetNode(string path)
    {
        return Walk(path) as XMLNode;
    }

    public XMLNodeList GetNodeList(string path)
    {
        return Walk(path) as XMLNodeList;
    }

    // An empty string when the path leads nowhere.
    public string GetValue(string path)
    {
        string value = Walk(path) as string;
        return value ?? "";
    }

    public int GetValueAsInt(string path)
    {
        return Convert.ToInt32(GetValue(path));
    }

    object Walk(string path)
    {
        object current = this;
        foreach (string part in path.Split('>'))
        {
            if (current is XMLNode node)
            {
                current = node[part];
            }
            else if (current is XMLNodeList list)
            {
                int index;
                if (!int.TryParse(part, out index) || index < 0 || index >= list.Count)
                {
                    return null;
                }
                current = list[index];
            }
            else
            {
                return null;
            }
        }
        return current;
    }
}
