// A stand-in for the MSHTML interfaces that csExWB hands out, not MSHTML: the interfaces are
// implemented over HtmlAgilityPack's nodes, one wrapper per node, and an element's box comes from
// its inline style (see StandInDom.cs). The element class exposes its members as public properties.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using StandIn;

namespace IfacesEnumsStructsClasses
{
    /// <summary>
    /// MSHTML-like interfaces and wrappers over HtmlAgilityPack nodes that read and write the
    /// parsed tree directly, with sizes taken from the inline style rather than from a layout.
    /// </summary>
    public interface IHTMLElement
    {
        string id { get; set; }

        string tagName { get; }

        string className { get; set; }

        string innerHTML { get; set; }

        string outerHTML { get; }

        string outerText { get; }

        IHTMLElement parentElement { get; }

        object document { get; }

        IHTMLStyle style { get; }

        int offsetWidth { get; }

        int offsetHeight { get; }

        object getAttribute(string strAttributeName, int lFlags);

        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);

        void scrollIntoView(object varargStart);

        void insertAdjacentHTML(string where, string html);
    }

    public interface IHTMLStyle
    {
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }

    public interface IHTMLElement2
    {
        int scrollLeft { get; set; }

        int scrollTop { get; set; }

        int scrollWidth { get; }

        int scrollHeight { get; }

        IHTMLElementCollection getElementsByTagName(string v);
    }

    public interface IHTMLDocument3
    {
        IHTMLElement getElementById(string v);

        object getElementsByTagName(string v);

        IHTMLElement documentElement { get; }
    }

    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }

        object item(object name, object index);
    }

    public interface IHTMLDOMNode
    {
        IHTMLDOMChildrenCollection childNodes { get; }

        IHTMLAttributeCollection attributes { get; }

        IHTMLDOMNode parentNode { get; }

        IHTMLDOMNode previousSibling { get; }

        string nodeName { get; }
    }

    public interface IHTMLDOMChildrenCollection : IEnumerable
    {
        int length { get; }

        object item(int index);
    }

    public interface IHTMLAttributeCollection : IEnumerable
    {
    }

    public interface IHTMLDOMAttribute
    {
        string nodeName { get; }

        object nodeValue { get; set; }
    }

    public interface IHTMLDOMTextNode
    {
        string data { get; set; }
    }

    /// <summary>
    /// A node of the stand-in's DOM. A comment is an element whose tagName is "!".
    /// </summary>
    internal class HTMLNode : IHTMLDOMNode
    {
        internal readonly HtmlNode Node;

        internal HTMLNode(HtmlNode node)
        {
            Node = node;
        }

        internal static object Wrap(HtmlNode node)
        {
            return Dom.Wrap<object>(node, () =>
                node.NodeType == HtmlNodeType.Text ? new HTMLTextNode(node) : (object)new HTMLElement(node));
        }

        public IHTMLDOMChildrenCollection childNodes
        {
            get { return new HTMLCollection(Node.ChildNodes.Select(Wrap).ToList()); }
        }

        public IHTMLAttributeCollection attributes
        {
            get { return new HTMLAttributeCollection(Node.Attributes.Select(a => Dom.Wrap(a, () => new HTMLDOMAttribute(a)))); }
        }

        public IHTMLDOMNode parentNode
        {
            get { return Node.ParentNode == null ? null : (IHTMLDOMNode)Wrap(Node.ParentNode); }
        }

        public IHTMLDOMNode previousSibling
        {
            get { return Node.PreviousSibling == null ? null : (IHTMLDOMNode)Wrap(Node.PreviousSibling); }
        }

        public string nodeName
        {
            get { return Dom.NodeName(Node); }
        }

        protected static IHTMLElementCollection Elements(IEnumerable<HtmlNode> nodes)
        {
            return new HTMLCollection(nodes.Select(Wrap).ToList());
        }
    }

    internal sealed class HTMLTextNode : HTMLNode, IHTMLDOMTextNode
    {
        internal HTMLTextNode(HtmlNode node) : base(node)
        {
        }

        public string data
        {
            get { return Dom.Text(Node); }
            set { ((HtmlTextNode)Node).Text = value; }
        }
    }

    internal sealed class HTMLElement : HTMLNode, IHTMLElement, IHTMLElement2
    {
        internal HTMLElement(HtmlNode node) : base(node)
        {
        }

        public string id
        {
            get { return Node.GetAttributeValue("id", ""); }
            set { Node.SetAttributeValue("id", value); }
        }

        public string tagName
        {
            get { return Node.NodeType == HtmlNodeType.Comment ? "!" : Node.Name.ToUpperInvariant(); }
        }

        public string className
        {
            get { return Node.GetAttributeValue("class", ""); }
            set { Node.SetAttributeValue("class", value); }
        }

        public string innerHTML
        {
            get { return Dom.InnerHtml(Node); }
            set { Dom.SetInnerHtml(Node, value); }
        }

        public string outerHTML
        {
            get { return Dom.OuterHtml(Node); }
        }

        public string outerText
        {
            get { return Dom.Text(Node); }
        }

        public IHTMLElement parentElement
        {
            get { return Node.ParentNode == null || Node.ParentNode.NodeType != HtmlNodeType.Element ? null : (IHTMLElement)Wrap(Node.ParentNode); }
        }

        public object document
        {
            get { return Wrap(Node.OwnerDocument.DocumentNode); }
        }

        public IHTMLStyle style
        {
            get { return new HTMLStyle(Node); }
        }

        /// <summary>
        /// The width comes from the inline style in px, or 0 when it is absent, whereas MSHTML
        /// measures the laid-out element.
        /// </summary>
        public int offsetWidth
        {
            get { return Dom.Bounds(Node).Width; }
        }

        public int offsetHeight
        {
            get { return Dom.Bounds(Node).Height; }
        }

        /// <summary>
        /// A stored value that scrolls nothing, unlike MSHTML, which scrolls the element's content.
        /// </summary>
        public int scrollLeft { get; set; }

        public int scrollTop { get; set; }

        /// <summary>
        /// This equals offsetWidth here, whereas MSHTML gives the width of the whole content,
        /// overflow included.
        /// </summary>
        public int scrollWidth
        {
            get { return offsetWidth; }
        }

        public int scrollHeight
        {
            get { return offsetHeight; }
        }

        public object getAttribute(string strAttributeName, int lFlags)
        {
            return Node.GetAttributeValue(strAttributeName.ToLowerInvariant(), null);
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
        {
            Node.SetAttributeValue(strAttributeName.ToLowerInvariant(), AttributeValue.ToString());
        }

        /// <summary>
        /// This does nothing in the stub, whereas MSHTML scrolls the page to bring the element into
        /// view.
        /// </summary>
        public void scrollIntoView(object varargStart)
        {
        }

        public void insertAdjacentHTML(string where, string html)
        {
            Dom.InsertAdjacentHtml(Node, where, html);
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            return Elements(Node.Descendants(v.ToLowerInvariant()));
        }
    }

    internal sealed class HTMLDocument : HTMLNode, IHTMLDocument3
    {
        internal HTMLDocument(HtmlDocument document) : base(document.DocumentNode)
        {
            Dom.Wrap<object>(document.DocumentNode, () => this);
        }

        public IHTMLElement getElementById(string v)
        {
            var element = Dom.ById(Node, v);
            return element == null ? null : (IHTMLElement)Wrap(element);
        }

        public object getElementsByTagName(string v)
        {
            return Elements(Node.Descendants(v.ToLowerInvariant()));
        }

        public IHTMLElement documentElement
        {
            get { return (IHTMLElement)Wrap(Dom.DocumentElement(Node)); }
        }
    }

    internal sealed class HTMLStyle : IHTMLStyle
    {
        readonly HtmlNode node;

        internal HTMLStyle(HtmlNode node)
        {
            this.node = node;
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags)
        {
            Dom.SetStyle(node, strAttributeName, AttributeValue.ToString());
        }
    }

    internal sealed class HTMLCollection : IHTMLElementCollection, IHTMLDOMChildrenCollection
    {
        readonly List<object> items;

        internal HTMLCollection(List<object> items)
        {
            this.items = items;
        }

        public int length
        {
            get { return items.Count; }
        }

        /// <summary>
        /// name is the index, as MSHTML takes a number there.
        /// </summary>
        public object item(object name, object index)
        {
            // A string name throws InvalidCastException here and index is ignored, whereas MSHTML
            // also looks items up by id or name.
            return item((int)name);
        }

        public object item(int index)
        {
            return items[index];
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    internal sealed class HTMLAttributeCollection : IHTMLAttributeCollection
    {
        readonly List<HTMLDOMAttribute> attributes;

        internal HTMLAttributeCollection(IEnumerable<HTMLDOMAttribute> attributes)
        {
            this.attributes = attributes.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return attributes.GetEnumerator();
        }
    }

    internal sealed class HTMLDOMAttribute : IHTMLDOMAttribute
    {
        readonly HtmlAttribute attribute;

        internal HTMLDOMAttribute(HtmlAttribute attribute)
        {
            this.attribute = attribute;
        }

        public string nodeName
        {
            get { return attribute.Name; }
        }

        public object nodeValue
        {
            get { return attribute.Value; }
            set { attribute.Value = value.ToString(); }
        }
    }
}
