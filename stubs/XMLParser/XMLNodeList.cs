// Stand-in for the XMLParser plugin, written from the game's calls: XMLNodeList.
using System.Collections;

// The elements of one name under a node, in document order.
public class XMLNodeList : ArrayList
{
}
