// Stand-in for the UnifyCommunity XMLParser (a small XML-to-Hashtable parser for Unity), built over System.Xml.
// An XMLNode maps each child element name to an XMLNodeList of XMLNodes, "@attr" to attribute values
// and "_text" to the element's own text.
using System.Collections;
using System.Xml;

public class XMLNode : Hashtable
{
    // The child elements named name.
    public XMLNodeList GetNodeList(string name) => this[name] as XMLNodeList;
}

public class XMLNodeList : ArrayList
{
}

public class XMLParser
{
    // Returns a root node whose children are the document element.
    public XMLNode Parse(string content)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(content);
        XMLNode root = new XMLNode();
        Add(root, doc.DocumentElement);
        return root;
    }

    static void Add(XMLNode parent, XmlElement e)
    {
        XMLNode node = new XMLNode();
        string text = "";
        foreach (XmlAttribute a in e.Attributes) node["@" + a.Name] = a.Value;
        foreach (XmlNode c in e.ChildNodes)
        {
            if (c is XmlElement ce) Add(node, ce);
            else if (c is XmlText || c is XmlCDataSection || c is XmlSignificantWhitespace) text += c.Value;
        }
        node["_text"] = text;
        if (!(parent[e.Name] is XMLNodeList list)) parent[e.Name] = list = new XMLNodeList();
        list.Add(node);
    }
}
