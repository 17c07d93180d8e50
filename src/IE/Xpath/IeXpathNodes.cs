/*
 * Cursors that walk the MSHTML DOM for HtmlXPathNavigator, plus helpers that turn elements into
 * XPath strings and XPath strings back into elements. A RootCursor wraps the document and yields
 * an ElementCursor for documentElement. Element cursors read childNodes and yield element or text
 * cursors that remember that collection and their index in it; sibling moves work by changing that
 * index. Attribute cursors walk an element's attributes through an enumerator. Each cursor keeps
 * its parent, which ParentCursor returns and IsSamePosition follows up to the root.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using IfacesEnumsStructsClasses;

namespace LpBrowser.IE.Xpath
{
	#region Base node class

	/// <summary>
	/// Cursor over the MSHTML DOM that backs HtmlXPathNavigator. Element and attribute cursors
	/// return a new cursor from a sibling or attribute move, because other cursors hold them as
	/// their parent or clone them; a text cursor may move in place and return itself, so a caller
	/// that needs its old position must Clone first.
	/// </summary>
	internal abstract class NodeCursor
	{
		/// <summary>
		/// Set only by the constructors. It is null for the root and for a text cursor built from a
		/// bare node, which then have no parent to move to.
		/// </summary>
		private NodeCursor parent_;

		#region Constructors

		protected NodeCursor()
		{
			SetParent(null);
		}

		protected NodeCursor(NodeCursor parent)
		{
			SetParent(parent);
		}

		#endregion

		#region Abstract methods

		public abstract XPathNodeType GetNodeType();

		public abstract object GetUnderlyingObject();

		public abstract NodeCursor Clone();

		public abstract bool IsSamePosition(NodeCursor other);

		#endregion

		#region Parent

		public NodeCursor GetParent()
		{
			return this.parent_;
		}

		private void SetParent(NodeCursor parent)
		{
			this.parent_ = parent;
		}

		/// <summary>
		/// Returns the stored parent object itself, not a copy.
		/// </summary>
		public NodeCursor ParentCursor()
		{
			return GetParent();
		}

		#endregion

		#region Virtual methods

		public virtual string GetName()
		{
			return string.Empty;
		}

		public virtual bool IsEmptyElement()
		{
			return false;
		}

		public virtual NodeCursor FirstAttribute()
		{
			return null;
		}

		public virtual NodeCursor NextAttribute()
		{
			return null;
		}

		public virtual NodeCursor NextSibling()
		{
			return null;
		}

		public virtual NodeCursor PreviousSibling()
		{
			return null;
		}

		public virtual NodeCursor FirstChild()
		{
			return null;
		}

		public virtual string GetValue()
		{
			// Root and element cursors keep this null value.
			return null;
		}

		public virtual void SetValue(string value)
		{
		}

		#endregion
	}

	#endregion

	#region Element class

	internal sealed class ElementCursor : NodeCursor
	{
		private IHTMLElement value_;
		/// <summary>
		/// Collection the element sits in, shared with its siblings. It is null for the document
		/// element, which therefore has no siblings.
		/// </summary>
		private IHTMLDOMChildrenCollection parentNodes_;
		private int index_;

		#region Constructors

		public ElementCursor(NodeCursor parent, IHTMLElement element, IHTMLDOMChildrenCollection parentNodes, int index)
			: base(parent)
		{
			this.SetElement(element);
			this.SetChildren(parentNodes);
			this.SetPosition(index);
		}

		/// <summary>
		/// Copies element, collection and index; the parent cursor is shared, not cloned.
		/// </summary>
		public ElementCursor(ElementCursor node)
			: base(node.GetParent())
		{
			this.SetElement(node.GetElement());
			this.SetChildren(node.GetChildren());
			this.SetPosition(node.GetPosition());
		}

		#endregion

		#region Accessors

		protected IHTMLElement GetElement()
		{
			return this.value_;
		}

		protected void SetElement(IHTMLElement element)
		{
			this.value_ = element;
		}

		protected IHTMLDOMChildrenCollection GetChildren()
		{
			return this.parentNodes_;
		}

		protected void SetChildren(IHTMLDOMChildrenCollection parentNodes)
		{
			this.parentNodes_ = parentNodes;
		}

		protected int GetPosition()
		{
			return this.index_;
		}

		protected void SetPosition(int index)
		{
			this.index_ = index;
		}

		#endregion

		#region Overriden methods

		public override object GetUnderlyingObject()
		{
			return this.GetElement();
		}

		public override NodeCursor Clone()
		{
			return new ElementCursor(this);
		}

		#region Getters

		public override string GetName()
		{
			return this.GetElement() == null
				? string.Empty
				: this.GetElement().tagName;
		}

		public override XPathNodeType GetNodeType()
		{
			return XPathNodeType.Element;
		}

		#endregion

		#region Testers

		/// <summary>
		/// True only when the element has no child nodes at all, text nodes included.
		/// </summary>
		public override bool IsEmptyElement()
		{
			var node = (IHTMLDOMNode)this.GetElement();
			return ((IHTMLDOMChildrenCollection)node.childNodes).length == 0;
		}

		#endregion

		#region Attributes

		public override NodeCursor FirstAttribute()
		{
			var node = (IHTMLDOMNode)this.GetElement();
			// A null collection or one with no attributes gives null, so MoveToFirstAttribute
			// fails without moving.
			var attributes = (IHTMLAttributeCollection)node.attributes;
			if (attributes != null)
			{
				var enumerator = attributes.GetEnumerator();
				if (enumerator.MoveNext())
				{
					// The enumerator has already advanced to the first attribute; the new cursor
					// reads its Current.
					return new AttributeCursor(this, enumerator);
				}
			}
			return null;
		}

		#endregion

		// XML methods

		#region Navigators

		public override NodeCursor NextSibling()
		{
			// A copy at the next index reads the item, so this cursor, which child cursors hold as
			// their parent, stays where it is.
			if (GetChildren() != null && GetPosition() < GetChildren().length - 1)
			{
				var next = new ElementCursor(this);
				next.SetPosition(this.GetPosition() + 1);
				// With 3 children at index 1, the copy reads item 2. At index 2 the guard fails,
				// since 2 is not below 3 - 1.
				return next.GetXhtmlNode();
			}
			return null;
		}

		public override NodeCursor PreviousSibling()
		{
			// Index 0 has no previous sibling, and neither does a cursor with a null collection.
			if (GetChildren() != null && GetPosition() != 0)
			{
				var previous = new ElementCursor(this);
				previous.SetPosition(this.GetPosition() - 1);
				return previous.GetXhtmlNode();
			}
			return null;
		}

		public override NodeCursor FirstChild()
		{
			if (GetElement() == null)
			{
				return null;
			}
			// Only item 0 is read here; later children are reached through NextSibling on the same
			// collection.
			var children = (IHTMLDOMChildrenCollection)((IHTMLDOMNode)this.GetElement()).childNodes;
			if (children.length > 0)
			{
				object node = children.item(0);
				if (node is IHTMLElement)
				{
					return new ElementCursor(this, (IHTMLElement)node, children, 0);
				}

				// Any child that is not an IHTMLElement is cast as a text node.
				var text = (IHTMLDOMTextNode)node;
				return new TextCursor(this, text, children, 0);
			}
			return null;
		}

		#endregion

		// NodeCursor methods

		public override bool IsSamePosition(NodeCursor other)
		{
			// Elements match by index and by the position of their parents; the element objects
			// themselves are not compared.
			return (other is ElementCursor && this.GetPosition() == ((ElementCursor)other).GetPosition() &&
				GetParent().IsSamePosition(other.GetParent()));
		}

		/// <summary>
		/// Reads the item at the current index. An element is stored on this cursor, which is
		/// returned; anything else yields a new TextCursor with the same parent, collection and
		/// index. An out-of-range index or an ArgumentException gives null.
		/// </summary>
		private NodeCursor GetXhtmlNode()
		{
			if (GetPosition() < 0 || GetPosition() >= GetChildren().length)
			{
				return null;
			}

			try
			{
				object node = GetChildren().item(GetPosition());
				if (node is IHTMLElement)
				{
					this.SetElement((IHTMLElement)node);
					return this;
				}
				else
				{
					var text = (IHTMLDOMTextNode)node;
					return new TextCursor(GetParent(), text, GetChildren(), GetPosition());
				}
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		#endregion
	}

	#endregion

	#region Root node class

	internal sealed class RootCursor : NodeCursor
	{
		private IHTMLDocument3 document_;

		#region Constructors

		public RootCursor(IHTMLDocument3 document)
		{
			this.SetDocument(document);
		}

		public RootCursor(RootCursor node)
		{
			this.SetDocument(node.GetDocument());
		}

		#endregion

		#region Accessors

		protected IHTMLDocument3 GetDocument()
		{
			return this.document_;
		}

		protected void SetDocument(IHTMLDocument3 document)
		{
			this.document_ = document;
		}

		#endregion

		#region Overriden methods

		public override object GetUnderlyingObject()
		{
			return this.GetDocument();
		}

		public override NodeCursor Clone()
		{
			return new RootCursor(this);
		}

		public override XPathNodeType GetNodeType()
		{
			return XPathNodeType.Root;
		}

		#region Navigators

		public override NodeCursor FirstChild()
		{
			// The null collection and index 0 give the document element no siblings, so the tree
			// has one top element.
			return new ElementCursor(this, GetDocument().documentElement, null, 0);
		}

		#endregion

		public override bool IsSamePosition(NodeCursor other)
		{
			// Two roots over the same document object match. The parent-chain comparisons of the
			// other cursors end here.
			return (other is RootCursor && GetDocument() == ((RootCursor)other).GetDocument());
		}

		#endregion
	}

	#endregion

	#region Attribute node class

	/// <summary>
	/// Attribute node driven by a live enumerator; NextAttribute returns a new cursor on the next
	/// attribute and leaves this one where it is.
	/// </summary>
	internal sealed class AttributeCursor : NodeCursor
	{
		/// <summary>
		/// Positioned on the current attribute; name and value are read from its Current.
		/// </summary>
		private System.Collections.IEnumerator attributeIter_;

		public AttributeCursor(NodeCursor parent, System.Collections.IEnumerator attributeIter)
			: base(parent)
		{
			this.SetEnumerator(attributeIter);
		}

		/// <summary>
		/// Takes an enumerator of its own over the parent's attributes, moved to the same attribute,
		/// so a clone and its source move apart.
		/// </summary>
		public AttributeCursor(AttributeCursor node)
			: base(node.GetParent())
		{
			// The parent is the element cursor that created the first attribute, so its underlying
			// object is the element.
			var attributes = (IHTMLAttributeCollection)((IHTMLDOMNode)node.GetParent().GetUnderlyingObject()).attributes;
			var enumerator = attributes.GetEnumerator();
			// Advances until Current is the same object as the source's attribute. If it is never
			// found, the enumerator ends after its last item.
			while (enumerator.MoveNext() && enumerator.Current != node.GetEnumerator().Current)
			{
			}
			this.SetEnumerator(enumerator);
		}

		#region Accessors

		protected System.Collections.IEnumerator GetEnumerator()
		{
			return this.attributeIter_;
		}

		protected void SetEnumerator(System.Collections.IEnumerator attributeIter)
		{
			this.attributeIter_ = attributeIter;
		}

		/// <summary>
		/// Reading Current before the first MoveNext or after the last can throw
		/// InvalidOperationException. That case is reported as no attribute, so GetName and
		/// GetValue return empty strings.
		/// </summary>
		protected IHTMLDOMAttribute GetCurrentAttribute()
		{
			try
			{
				return this.GetEnumerator().Current as IHTMLDOMAttribute;
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		#endregion

		#region Overriden methods

		public override object GetUnderlyingObject()
		{
			return this.GetCurrentAttribute();
		}

		public override NodeCursor Clone()
		{
			return new AttributeCursor(this);
		}

		public override XPathNodeType GetNodeType()
		{
			return XPathNodeType.Attribute;
		}

		public override string GetName()
		{
			return this.GetCurrentAttribute() == null
				? string.Empty
				: this.GetCurrentAttribute().nodeName;
		}

		public override string GetValue()
		{
			return this.GetCurrentAttribute() == null
				? string.Empty
				: (string)this.GetCurrentAttribute().nodeValue;
		}

		public override NodeCursor NextAttribute()
		{
			// Cloning first keeps this cursor on its attribute. The clone advances once and is
			// returned only if another attribute exists.
			var next = new AttributeCursor(this);
			return (next.GetEnumerator().MoveNext()
				? next
				: null);
		}

		public override bool IsSamePosition(NodeCursor other)
		{
			// Attributes match when both enumerators point at the same attribute object and their
			// parents are at the same position.
			return (other is AttributeCursor &&
				this.GetEnumerator().Current == ((AttributeCursor)other).GetEnumerator().Current &&
				GetParent().IsSamePosition(other.GetParent()));
		}

		public override void SetValue(string value)
		{
			this.GetCurrentAttribute().nodeValue = value;
		}

		#endregion
	}

	#endregion

	#region Text node class

	internal sealed class TextCursor : NodeCursor
	{
		/// <summary>
		/// Same layout as ElementCursor: the text node, its parent's child collection and its
		/// zero-based index there.
		/// </summary>
		private IHTMLDOMTextNode value_;
		private IHTMLDOMChildrenCollection parentNodes_;
		private int index_;

		#region Constructors

		/// <summary>
		/// No parent and no collection, so this cursor can move neither to a sibling nor to its
		/// parent.
		/// </summary>
		public TextCursor(IHTMLDOMTextNode text)
		{
			this.SetTextNode(text);
			this.SetChildren(null);
			this.SetPosition(0);
		}

		public TextCursor(NodeCursor parent, IHTMLDOMTextNode text, IHTMLDOMChildrenCollection parentNodes, int index)
			: base(parent)
		{
			this.SetTextNode(text);
			this.SetChildren(parentNodes);
			this.SetPosition(index);
		}

		public TextCursor(TextCursor node)
			: base(node.GetParent())
		{
			this.SetTextNode(node.GetTextNode());
			this.SetChildren(node.GetChildren());
			this.SetPosition(node.GetPosition());
		}

		#endregion

		#region Accessors

		protected IHTMLDOMTextNode GetTextNode()
		{
			return this.value_;
		}

		protected void SetTextNode(IHTMLDOMTextNode text)
		{
			this.value_ = text;
		}

		protected IHTMLDOMChildrenCollection GetChildren()
		{
			return this.parentNodes_;
		}

		protected void SetChildren(IHTMLDOMChildrenCollection parentNodes)
		{
			this.parentNodes_ = parentNodes;
		}

		protected int GetPosition()
		{
			return this.index_;
		}

		protected void SetPosition(int index)
		{
			this.index_ = index;
		}

		#endregion

		#region Overriden methods

		public override object GetUnderlyingObject()
		{
			return this.GetTextNode();
		}

		public override NodeCursor Clone()
		{
			return new TextCursor(this);
		}

		public override XPathNodeType GetNodeType()
		{
			return XPathNodeType.Text;
		}

		#region Navigators

		public override NodeCursor NextSibling()
		{
			// Index length - 1 is the last child and has no next sibling.
			if (GetChildren() != null && GetPosition() != (GetChildren().length - 1))
			{
				// Moves this cursor in place. With 4 children at index 1, the index becomes 2 and
				// GetXhtmlNode reads item 2.
				this.SetPosition(this.GetPosition() + 1);
				return GetXhtmlNode();
			}
			return null;
		}

		public override NodeCursor PreviousSibling()
		{
			if (GetChildren() != null && GetPosition() != 0)
			{
				this.SetPosition(this.GetPosition() - 1);
				return GetXhtmlNode();
			}
			return null;
		}

		#endregion

		public override bool IsSamePosition(NodeCursor other)
		{
			// Text cursors match by index and parent position, not by their text.
			return (other is TextCursor && GetPosition() == ((TextCursor)other).GetPosition() &&
				GetParent().IsSamePosition(other.GetParent()));
		}

		#region Getters

		public override string GetValue()
		{
			return this.GetTextNode().data;
		}

		public override void SetValue(string value)
		{
			this.GetTextNode().data = value;
		}

		#endregion

		#endregion

		/// <summary>
		/// An element at the new index yields a new ElementCursor, while this cursor keeps the
		/// moved index. Otherwise this cursor switches to the new text node and returns itself, or
		/// null if that item is null.
		/// </summary>
		private NodeCursor GetXhtmlNode()
		{
			object node = this.GetChildren().item(GetPosition());
			if (node is IHTMLElement)
			{
				IHTMLElement element = (IHTMLElement)node;
				return new ElementCursor(GetParent(), element, GetChildren(), GetPosition());
			}
			else
			{
				this.SetTextNode((IHTMLDOMTextNode)node);
				return (GetTextNode() == null ? null : this);
			}
		}

	}

	#endregion

	#region XPath helper class

	public class HtmlXPathHelper
	{	
		/// <summary>
		/// Recurses through parentElement, and an element without a parent is written as "/". For
		/// example, body under html gives "/" + "/body[1]", that is "//body[1]", and the second div
		/// child of body gives "//body[1]/div[2]". A null element gives "//".
		/// </summary>
		public static string GetXPathToElement(IHTMLElement element)
		{
			if (element == null)
				return "//";
			
			if (element.parentElement == null)
				return "/";
			
			return string.Format("{0}/{1}[{2}]",
				GetXPathToElement(element.parentElement),
				element.tagName.ToLowerInvariant(), 
				GetXIndex(element));
		}

		/// <summary>
		/// Walks parentNode and stops at the document, so html gives "/html[1]" and its body gives
		/// "/html[1]/body[1]". Each node on the path is cast to IHTMLElement for its tag name.
		/// </summary>
		public static string GetXPathToNode(IHTMLDOMNode node)
		{
			if (node.parentNode == null)
				return string.Empty;
			
			if (node.nodeName == "#document")
				return string.Empty;

			return string.Format("{0}/{1}[{2}]", 
				GetXPathToNode(node.parentNode), 
				((IHTMLElement)node).tagName.ToLowerInvariant(), 
				GetNodePosition(node));
		}

		/// <summary>
		/// Counts earlier siblings with the same nodeName, starting from 1. A third li after two li
		/// siblings gets 3, and siblings with other names in between are not counted.
		/// </summary>
		public static int GetNodePosition(IHTMLDOMNode child)
		{
			var count = 1;
			for (IHTMLDOMNode sibling = child.previousSibling; sibling != null; sibling = sibling.previousSibling)
			{
				if (sibling.nodeName == child.nodeName)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// getElementsByTagName returns all descendants with that tag. Only items whose
		/// parentElement is the parent are counted, giving a 1-based index among direct children
		/// with the same tag.
		/// </summary>
		private static int GetXIndex(IHTMLElement element)
		{
			var parent = (IHTMLElement2)element.parentElement;
			var children = (IHTMLElementCollection)parent.getElementsByTagName(element.tagName);
			
			var i = 0;
			var count = 1;
			while (i < children.length)
			{
				var sibling = children.item(i, 0) as IHTMLElement;
				if (sibling == null || sibling.parentElement == parent)
				{
					if (sibling == element)
					{ return count; }

					count += 1;
				}
				i += 1;
			}

			throw new InvalidOperationException("Child HTML element can not be found in its parent's children property.");
		}

		public static System.Collections.Generic.List<IHTMLElement> GetHtmlElementListByXpath(IHTMLDocument3 document,string xpath)
		{
			System.Collections.Generic.List<IHTMLElement> result = new System.Collections.Generic.List<IHTMLElement>();
			// Any exception, such as one from an invalid XPath, is swallowed, and the elements
			// collected so far are returned; the list may be empty.
			try
			{
				System.Xml.XPath.XPathNavigator nav = new HtmlXPathNavigator(document);
				var items = nav.Select(xpath).OfType<HtmlXPathNavigator>();
				foreach(HtmlXPathNavigator node in items)//每个节点
				{
					// A match that is not an element gives null through as, and that null is still
					// added to the list.
					var e = node.UnderlyingObject as IHTMLElement;
					result.Add(e);
				}
			}
			catch
			{
			}
			
			return result;
		}

		public static IHTMLElement GetHtmlElementByXpath(IHTMLDocument3 document, string xpath)
		{
			IHTMLElement result = null;
			// Runs the full selection and keeps its first item, or null when nothing matched.
			System.Collections.Generic.List<IHTMLElement> list = GetHtmlElementListByXpath(document, xpath);
			if (list.Count > 0)
				result = list[0];
			return result;
		}
	}
	#endregion
}
