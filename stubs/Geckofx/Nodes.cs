// A stand-in for GeckoFx's DOM wrappers, not GeckoFx: the nodes are HtmlAgilityPack's, one wrapper
// per node. An element's box comes from its inline style (see StandInDom.cs); nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gecko.DOM;
using HtmlAgilityPack;
using StandIn;

namespace Gecko
{
    public class GeckoNode
    {
        internal readonly HtmlNode Node;

        internal GeckoNode(HtmlNode node)
        {
            Node = node;
        }

        internal static GeckoNode Wrap(HtmlNode node)
        {
            return Dom.Wrap(node, () =>
            {
                if (node.NodeType != HtmlNodeType.Element)
                {
                    return new GeckoNode(node);
                }
                switch (node.Name)
                {
                    case "iframe":
                        return new GeckoIFrameElement(node);
                    case "frame":
                        return new GeckoFrameElement(node);
                    case "html":
                        return new GeckoHtmlHtmlElement(node);
                    case "body":
                        return new GeckoBodyElement(node);
                    default:
                        return new GeckoHtmlElement(node);
                }
            });
        }

        public string TextContent
        {
            get { return Dom.Text(Node); }
        }

        public GeckoNodeCollection ChildNodes
        {
            // A new snapshot on each read in this stub; the DOM's childNodes is live and follows
            // later changes.
            get { return new GeckoNodeCollection(Node.ChildNodes.Select(Wrap).ToList()); }
        }

        public GeckoNode Parent
        {
            get { return Wrap(Node.ParentNode); }
        }

        public GeckoNode PreviousSibling
        {
            get { return Wrap(Node.PreviousSibling); }
        }

        public GeckoNode NextSibling
        {
            get { return Wrap(Node.NextSibling); }
        }

        public GeckoDocument OwnerDocument
        {
            get { return this is GeckoDomDocument ? null : Wrap(Node.OwnerDocument.DocumentNode) as GeckoDocument; }
        }

        public virtual string NodeName
        {
            get { return Dom.NodeName(Node); }
        }

        public virtual string NodeValue
        {
            get { return Node.NodeType == HtmlNodeType.Text || Node.NodeType == HtmlNodeType.Comment ? Dom.Text(Node) : null; }
        }

        public XPathResult EvaluateXPath(string xpath)
        {
            return new XPathResult(Dom.Select(Node, xpath).Select(Wrap).ToList());
        }
    }

    /// <summary>
    /// An attribute as a node of GeckoNamedNodeMap.
    /// </summary>
    internal sealed class GeckoAttributeNode : GeckoNode
    {
        readonly HtmlAttribute attribute;

        internal GeckoAttributeNode(HtmlAttribute attribute) : base(null)
        {
            this.attribute = attribute;
        }

        public override string NodeName
        {
            get { return attribute.Name; }
        }

        public override string NodeValue
        {
            get { return attribute.Value; }
        }
    }

    public class GeckoElement : GeckoNode
    {
        internal GeckoElement(HtmlNode node) : base(node)
        {
        }

        public string TagName
        {
            get { return Node.Name.ToUpperInvariant(); }
        }

        public string GetAttribute(string name)
        {
            return Node.GetAttributeValue(name.ToLowerInvariant(), null);
        }

        public void SetAttribute(string name, string value)
        {
            Node.SetAttributeValue(name.ToLowerInvariant(), value);
        }

        public GeckoNamedNodeMap Attributes
        {
            get { return new GeckoNamedNodeMap(Node); }
        }

        /// <summary>
        /// Any value set is kept and nothing moves in this stub; Gecko clamps scrolling to the
        /// scrollable range and scrolls the content.
        /// </summary>
        public int ScrollLeft { get; set; }

        public int ScrollTop { get; set; }

        public int ScrollWidth
        {
            get { return Dom.Bounds(Node).Width; }
        }

        public int ScrollHeight
        {
            get { return Dom.Bounds(Node).Height; }
        }
    }

    public class GeckoHtmlElement : GeckoElement, nsIDOMHTMLElement, nsIDOMEventTarget
    {
        internal GeckoHtmlElement(HtmlNode node) : base(node)
        {
        }

        public string Id
        {
            get { return GetAttribute("id") ?? ""; }
        }

        public string ClassName
        {
            get { return GetAttribute("class") ?? ""; }
        }

        public string InnerHtml
        {
            get { return Dom.InnerHtml(Node); }
            set { Dom.SetInnerHtml(Node, value); }
        }

        public string OuterHtml
        {
            get { return Dom.OuterHtml(Node); }
        }

        public void InsertAdjacentHTML(string where, string html)
        {
            Dom.InsertAdjacentHtml(Node, where, html);
        }

        public GeckoStyle Style
        {
            get { return new GeckoStyle(Node); }
        }

        /// <summary>
        /// The element's box, or none while its inline style says display:none.
        /// </summary>
        public Rectangle[] ClientRects
        {
            get { return Dom.Hidden(Node) ? new Rectangle[0] : new[] { Dom.Bounds(Node) }; }
        }

        public int OffsetLeft
        {
            get { return Dom.Bounds(Node).Left; }
        }

        public int OffsetTop
        {
            get { return Dom.Bounds(Node).Top; }
        }

        public int OffsetWidth
        {
            get { return Dom.Bounds(Node).Width; }
        }

        public int OffsetHeight
        {
            get { return Dom.Bounds(Node).Height; }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Gecko, which scrolls the element into view.
        /// </summary>
        public void ScrollIntoView(bool top)
        {
        }

        public nsIDOMHTMLElement DOMHtmlElement
        {
            get { return this; }
        }

        void nsIDOMHTMLElement.Focus()
        {
            // Only records the element as the active one in this stub; Gecko also moves keyboard
            // focus and fires focus and blur events.
            OwnerDocument.ActiveElement = this;
        }

        void nsIDOMHTMLElement.Click()
        {
            // Only raises the browser's DomClick handlers in this stub; Gecko's click() also runs
            // the element's activation behaviour, such as following a link or toggling a checkbox.
            OwnerDocument.Dispatch("click", this);
        }

        nsIDOMClientRectList nsIDOMHTMLElement.GetClientRects()
        {
            return new ClientRectList(Dom.Hidden(Node) ? new ClientRect[0] : new[] { new ClientRect(Dom.Box(Node)) });
        }

        int nsIDOMHTMLElement.GetOffsetLeftAttribute()
        {
            return OffsetLeft;
        }

        int nsIDOMHTMLElement.GetOffsetTopAttribute()
        {
            return OffsetTop;
        }

        int nsIDOMHTMLElement.GetOffsetWidthAttribute()
        {
            return OffsetWidth;
        }

        int nsIDOMHTMLElement.GetOffsetHeightAttribute()
        {
            return OffsetHeight;
        }

        nsIDOMElement nsIDOMHTMLElement.GetOffsetParentAttribute()
        {
            return Wrap(Dom.OffsetParent(Node)) as GeckoHtmlElement;
        }

        /// <summary>
        /// Also empty here; Gecko scrolls the element into view.
        /// </summary>
        void nsIDOMHTMLElement.ScrollIntoView(bool top, int argc)
        {
        }

        int nsIDOMHTMLElement.GetTabIndexAttribute()
        {
            int tabIndex;
            // An element without a numeric tabindex gives -1 in this stub for every tag, while in
            // Gecko focusable elements such as input or a default to 0.
            return int.TryParse(GetAttribute("tabindex"), out tabIndex) ? tabIndex : -1;
        }

        void nsIDOMHTMLElement.SetTabIndexAttribute(int aTabIndex)
        {
            SetAttribute("tabindex", aTabIndex.ToString());
        }

        void nsIDOMHTMLElement.InsertAdjacentHTML(nsAStringBase where, nsAStringBase html)
        {
            InsertAdjacentHTML(where.ToString(), html.ToString());
        }

        nsIDOMDocument nsIDOMHTMLElement.GetOwnerDocumentAttribute()
        {
            return OwnerDocument;
        }

        bool nsIDOMEventTarget.DispatchEvent(nsIDOMEvent evt)
        {
            // In this stub the event goes only to the browser's handler for its type, not through
            // the DOM tree to listeners as in Gecko, and only events made by the document's
            // CreateEvent are accepted.
            return OwnerDocument.Dispatch(((DomEvent)evt).Type, this);
        }
    }

    public class GeckoStyle
    {
        readonly HtmlNode node;

        internal GeckoStyle(HtmlNode node)
        {
            this.node = node;
        }

        public void SetPropertyValue(string name, string value)
        {
            Dom.SetStyle(node, name, value);
        }
    }

    public class GeckoNodeCollection : IEnumerable<GeckoNode>
    {
        readonly List<GeckoNode> nodes;

        internal GeckoNodeCollection(List<GeckoNode> nodes)
        {
            this.nodes = nodes;
        }

        public int Length
        {
            get { return nodes.Count; }
        }

        public IEnumerator<GeckoNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GeckoElementCollection : IEnumerable<GeckoElement>
    {
        readonly List<GeckoElement> elements;

        internal GeckoElementCollection(List<GeckoElement> elements)
        {
            this.elements = elements;
        }

        public IEnumerator<GeckoElement> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace Gecko.DOM
{
    public class GeckoIFrameElement : GeckoHtmlElement
    {
        internal GeckoIFrameElement(HtmlNode node) : base(node)
        {
        }

        public GeckoWindow ContentWindow
        {
            get { return OwnerDocument.DefaultView.Frame(Node); }
        }
    }

    public class GeckoFrameElement : GeckoHtmlElement
    {
        internal GeckoFrameElement(HtmlNode node) : base(node)
        {
        }

        public GeckoWindow ContentWindow
        {
            get { return OwnerDocument.DefaultView.Frame(Node); }
        }
    }

    public class GeckoHtmlHtmlElement : GeckoHtmlElement
    {
        internal GeckoHtmlHtmlElement(HtmlNode node) : base(node)
        {
        }
    }

    public class GeckoBodyElement : GeckoHtmlElement
    {
        internal GeckoBodyElement(HtmlNode node) : base(node)
        {
        }
    }

    public class XPathResult
    {
        readonly List<GeckoNode> nodes;

        internal XPathResult(List<GeckoNode> nodes)
        {
            this.nodes = nodes;
        }

        public IEnumerable<GeckoNode> GetNodes()
        {
            return nodes;
        }
    }

    public class GeckoNamedNodeMap : IEnumerable<GeckoNode>
    {
        readonly HtmlNode node;

        internal GeckoNamedNodeMap(HtmlNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// The attribute of that name, or null when the element has none.
        /// </summary>
        public GeckoNode this[string name]
        {
            get { return Wrap(node.Attributes[name.ToLowerInvariant()]); }
        }

        static GeckoNode Wrap(HtmlAttribute attribute)
        {
            return Dom.Wrap<GeckoNode>(attribute, () => new GeckoAttributeNode(attribute));
        }

        public IEnumerator<GeckoNode> GetEnumerator()
        {
            return node.Attributes.Select(Wrap).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class DomEventTarget
    {
        readonly GeckoElement element;

        internal DomEventTarget(GeckoElement element)
        {
            this.element = element;
        }

        public GeckoElement CastToGeckoElement()
        {
            return element;
        }
    }

    public class Location
    {
        internal Location(string href)
        {
            Href = href;
        }

        public string Href { get; private set; }
    }
}
