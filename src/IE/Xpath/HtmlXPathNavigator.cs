/*
 * Adapts an MSHTML document to the System.Xml.XPath API, so XPath queries can run over a live IE
 * DOM. The navigator holds one NodeCursor, starting at a RootCursor. Each Move method asks that
 * cursor for a neighbour and adopts it only when it is non-null; otherwise it reports false and
 * stays put. Clones share the name table but get their own cloned cursor.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using IfacesEnumsStructsClasses;

namespace LpBrowser.IE.Xpath
{
	public class HtmlXPathNavigator : XPathNavigator
	{
		/// <summary>
		/// Shared with clones, so names atomized through LocalName are the same string instances
		/// across every navigator of one query.
		/// </summary>
		private XmlNameTable nameTable_;
		private NodeCursor node_;

		#region XPathNavigator overriden properties

		public override XmlNameTable NameTable
		{
			get
			{
				VerifyValidState("NameTable");
				return this.nameTable_;
			}
		}

		public override XPathNodeType NodeType
		{
			get
			{
				return this.node_.GetNodeType();
			}
		}

		public override string LocalName
		{
			get
			{
				// The XPath engine matches name tests against atomized strings, so the name is
				// added and the table's own instance returned. No prefix is split off, so
				// LocalName equals Name.
				var name = Name;
				nameTable_.Add(name);
				return nameTable_.Get(name);
			}
		}

		public override string Name
		{
			get
			{
				// Lowercased, so a tag name such as "DIV" becomes "div" and XPath steps must be
				// written in lower case.
				return (this.node_.GetName() ?? string.Empty).ToLowerInvariant();
			}
		}

		public override string NamespaceURI
		{
			get
			{
				VerifyValidState("NamespaceURI");
				// Namespaces are not modelled: this, Prefix and BaseURI all return the empty
				// string atomized in the constructor.
				return nameTable_.Get(string.Empty);
			}
		}

		public override string Prefix
		{
			get
			{
				VerifyValidState("Prefix");
				return nameTable_.Get(string.Empty);
			}
		}

		public override string BaseURI
		{
			get
			{
				VerifyValidState("BaseURI");
				return nameTable_.Get(string.Empty);
			}
		}

		public override bool IsEmptyElement
		{
			get
			{
				return node_.IsEmptyElement();
			}
		}

		public override string Value
		{
			get
			{
				VerifyValidState("Value");
				return node_.GetValue();
			}
		}

		public override object UnderlyingObject
		{
			get 
			{
				VerifyValidState("UnderlyingObject");
				return node_.GetUnderlyingObject();
			}
		}

		#endregion

		public HtmlXPathNavigator(IHTMLDocument3 document)
			: base()
		{
			nameTable_ = new NameTable();
			// move empty string to nametable
			nameTable_.Add(string.Empty);
			node_ = new RootCursor(document);
		}

		/// <summary>
		/// Used by Clone. The cursor is cloned, so moving the copy never shifts this navigator.
		/// </summary>
		public HtmlXPathNavigator(HtmlXPathNavigator navigator)
		{
			nameTable_ = navigator.nameTable_;
			node_ = navigator.node_.Clone();
		}

		#region XPathNavigator class overriden methods
		
		#region Clone & Navigate

		public override XPathNavigator Clone()
		{
			VerifyValidState("Clone");
			return new HtmlXPathNavigator(this);
		}
		public override bool MoveToFirstAttribute()
		{
			try
			{
				// A null cursor means no such node. An ArgumentException from the DOM also becomes
				// false, and the position is left unchanged.
				return VerifyAndSetNode(node_.FirstAttribute(), "MoveToFirstAttribute");
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
		public override bool MoveToNextAttribute()
		{
			try
			{
				return VerifyAndSetNode(node_.NextAttribute(), "MoveToNextAttribute");
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
		public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
		{
			VerifyValidState("MoveToFirstNamespace");
			// Namespace nodes are never exposed, so both namespace moves always fail.
			return false;
		}
		public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
		{
			VerifyValidState("MoveToNextNamespace");
			return false;
		}
		public override bool MoveToNext()
		{
			try
			{
				return VerifyAndSetNode(node_.NextSibling(), "MoveToNext");
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
		public override bool MoveToPrevious()
		{
			try
			{
				return VerifyAndSetNode(node_.PreviousSibling(), "MoveToPrevious");
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
		public override bool MoveToFirstChild()
		{
			try
			{
				return VerifyAndSetNode(node_.FirstChild(), "MoveToFirstChild");
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
		public override bool MoveToParent()
		{
			try
			{
				return VerifyAndSetNode(node_.ParentCursor(), "MoveToParent");
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
		public override bool MoveTo(XPathNavigator other)
		{
			bool result;
			// The result depends only on the type of other. On success this navigator takes a
			// clone of the other cursor, so later moves stay independent.
			if (result = (other is HtmlXPathNavigator))
			{
				try
				{
					node_ = ((HtmlXPathNavigator)other).node_.Clone();
				}
				catch (ArgumentException) { }
			}
			return result;
		}
		public override bool MoveToId(string id)
		{
			return false;
		}

		#endregion

		public override bool IsSamePosition(XPathNavigator other)
		{
			bool result;
			try
			{
				// Delegated to the cursors, which compare index and parent chain; a navigator of
				// another type never matches.
				result = (other is HtmlXPathNavigator && node_.IsSamePosition(((HtmlXPathNavigator)other).node_));
			}
			catch (ArgumentException)
			{
				result = false;
			}
			return result;
		}

		public override void SetValue(string value)
		{
			VerifyValidState("SetValue");
			// Writes into the live DOM. Attribute cursors set nodeValue and text cursors set data;
			// root and element cursors ignore the value.
			node_.SetValue(value);
		}

		#endregion

		#region Local methods

		private void VerifyValidState(string method)
		{
		}

		private bool VerifyAndSetNode(NodeCursor node, string method)
		{
			bool result = (node != null);
			if (result)
			{
				node_ = node;
			}
			return result;
		}

		#endregion
	}
}
