// Stand-in for the XMLParser plugin, written from the game's calls: XMLParser.
using System.Xml;

// Reads XML text into XMLNodes. The returned root is a node above the document element, so paths start with its name.
public class XMLParser
{
    // Null when the text is empty or not well-formed XML.
    public XMLNode Parse(string content)
    {
        if (string.IsNullOrEmpty(content))
        {
            return null;
        }

        XmlDocument document = new XmlDocument();
        try
        {
            document.LoadXml(content);
        }
        catch (XmlException)
        {
            return null;
        }

        XMLNode root = new XMLNode();
        root.AddChild(document.DocumentElement.Name, ReadElement(document.DocumentElement));
        return root;
    }

    static XMLNode ReadElement(XmlElement element)
    {
        XMLNode node = new XMLNode();
        string text = "";
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child is XmlElement childElement)
            {
                node.AddChild(childElement.Name, ReadElement(childElement));
            }
            else if (child is XmlText || child is XmlCDataSection || child is XmlSignificantWhitespace)
            {
                text += child.Value;
            }
        }
        node["_text"] = text;
        return node;
    }
}
