// Stand-in for the Windows Runtime's Windows.Data.Xml.Dom, handing the work on to System.Xml.
// Elements are instances of XmlElement; text, comment and attribute nodes are not.
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// The Windows Runtime interface also has NodeName, NodeType, ParentNode, AppendChild and more;
    /// this stub offers only these four members.
    /// </summary>
    public interface IXmlNode
    {
        XmlNamedNodeMap Attributes { get; }
        string InnerText { get; }
        XmlNodeList ChildNodes { get; }
        IXmlNode SelectSingleNode(string xpath);
    }

    public sealed class XmlDocument
    {
        private readonly System.Xml.XmlDocument document = new System.Xml.XmlDocument();

        /// <summary>Completes asynchronously, as the Windows Runtime does; XML that is not well-formed throws.</summary>
        public static async Task<XmlDocument> LoadFromFileAsync(StorageFile file)
        {
            await Task.Yield();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.document.Load(file.Path);
            return xmlDoc;
        }

        public XmlNodeList SelectNodes(string xpath)
        {
            return new XmlNodeList(document.SelectNodes(xpath));
        }

        public IXmlNode SelectSingleNode(string xpath)
        {
            return XmlNode.Wrap(document.SelectSingleNode(xpath));
        }
    }

    /// <summary>
    /// Unlike the Windows Runtime XmlNodeList, which is a read-only vector with Length and Size,
    /// this one only enumerates and offers Item.
    /// </summary>
    public sealed class XmlNodeList : IEnumerable<IXmlNode>
    {
        private readonly System.Xml.XmlNodeList nodes;

        internal XmlNodeList(System.Xml.XmlNodeList nodes)
        {
            this.nodes = nodes;
        }

        public IXmlNode Item(uint index)
        {
            return XmlNode.Wrap(nodes.Item((int)index));
        }

        public IEnumerator<IXmlNode> GetEnumerator()
        {
            foreach (System.Xml.XmlNode node in nodes) yield return XmlNode.Wrap(node);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class XmlNamedNodeMap
    {
        private readonly System.Xml.XmlAttributeCollection attributes;

        internal XmlNamedNodeMap(System.Xml.XmlAttributeCollection attributes)
        {
            this.attributes = attributes;
        }

        public IXmlNode GetNamedItem(string name)
        {
            return XmlNode.Wrap(attributes.GetNamedItem(name));
        }
    }

    internal class XmlNode : IXmlNode
    {
        private readonly System.Xml.XmlNode node;

        protected XmlNode(System.Xml.XmlNode node)
        {
            this.node = node;
        }

        internal static IXmlNode Wrap(System.Xml.XmlNode node)
        {
            if (node == null) return null;
            return node is System.Xml.XmlElement ? new XmlElement(node) : new XmlNode(node);
        }

        public XmlNamedNodeMap Attributes
        {
            get { return node.Attributes == null ? null : new XmlNamedNodeMap(node.Attributes); }
        }

        public string InnerText
        {
            get { return node.InnerText; }
        }

        public XmlNodeList ChildNodes
        {
            get { return new XmlNodeList(node.ChildNodes); }
        }

        public IXmlNode SelectSingleNode(string xpath)
        {
            return Wrap(node.SelectSingleNode(xpath));
        }
    }

    internal sealed class XmlElement : XmlNode
    {
        internal XmlElement(System.Xml.XmlNode node) : base(node)
        {
        }
    }
}
