// Stands in for the small XMLParser for Unity (XMLParser / XMLNode / XMLNodeList) that the scripts
// use on the NextBus XML feed. The parsing is handed to System.Xml. Conventions as in that parser:
// an XMLNode is a Hashtable holding each child element under its tag name in an XMLNodeList (an
// ArrayList of XMLNode), each attribute under "@name" and the element's text under "_text". The
// node Parse returns holds the document's root element, so "body>0>vehicle" is the list of
// <vehicle> elements of the first <body>. Paths alternate names and list indices; a path that
// runs out (missing name, index out of range) gives null.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

public class XMLParser
{
	public XMLNode Parse(string content)
	{
		XMLNode root = new XMLNode();
		root["_text"] = "";
		if (string.IsNullOrEmpty(content)) return root;
		try
		{
			XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			XmlDocument doc = new XmlDocument { XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(new StringReader(content.TrimStart('\uFEFF')), settings))
				doc.Load(reader);
			if (doc.DocumentElement != null) AddChild(root, doc.DocumentElement);
		}
		catch (XmlException) { } // not XML (an error page): nothing under the root
		return root;
	}

	static void AddChild(XMLNode parent, XmlElement element)
	{
		XMLNode node = new XMLNode();
		foreach (XmlAttribute a in element.Attributes) node["@" + a.Name] = a.Value;
		StringBuilder text = new StringBuilder();
		foreach (XmlNode child in element.ChildNodes)
		{
			if (child is XmlElement) AddChild(node, (XmlElement)child);
			else if (child is XmlText || child is XmlCDataSection || child is XmlSignificantWhitespace) text.Append(child.Value);
		}
		node["_text"] = text.ToString().Trim();
		XMLNodeList list = parent[element.Name] as XMLNodeList;
		if (list == null) parent[element.Name] = list = new XMLNodeList();
		list.Add(node);
	}
}

public class XMLNode : Hashtable
{
	public XMLNodeList GetNodeList(string path) { return GetObject(path) as XMLNodeList; }

	public XMLNode GetNode(string path) { return GetObject(path) as XMLNode; }

	public string GetValue(string path) { return GetObject(path) as string; }

	object GetObject(string path)
	{
		object current = this;
		foreach (string bit in path.Split('>'))
		{
			if (current is XMLNodeList)
			{
				XMLNodeList list = (XMLNodeList)current;
				int index;
				if (!int.TryParse(bit, out index) || index < 0 || index >= list.Count) return null;
				current = list[index];
			}
			else if (current is XMLNode) current = ((XMLNode)current)[bit];
			else return null;
		}
		return current;
	}
}

public class XMLNodeList : ArrayList
{
}
