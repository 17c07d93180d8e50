// Part of the stand-ins for GeckoFx and csExWB (see stubs/Geckofx and stubs/csExWB), not of either
// library: a plain DOM on HtmlAgilityPack that both stand-ins share. It reads local files only (no
// network), runs no script and paints nothing; an element's box is read from its inline style.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using HtmlAgilityPack;

namespace StandIn
{
    internal static class Dom
    {
        static readonly HashSet<string> VoidTags = new HashSet<string>
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };

        static readonly ConditionalWeakTable<object, object> Wrappers = new ConditionalWeakTable<object, object>();

        static Dom()
        {
            // Let form and option hold their children, as a browser's parser does.
            HtmlNode.ElementsFlags.Remove("form");
            HtmlNode.ElementsFlags.Remove("option");
        }

        /// <summary>
        /// One wrapper per DOM node or attribute, so wrappers of the same node are the same object.
        /// </summary>
        public static T Wrap<T>(object node, Func<T> make) where T : class
        {
            return node == null ? null : (T)Wrappers.GetValue(node, key => make());
        }

        public static HtmlDocument Parse(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            return doc;
        }

        /// <summary>
        /// The local path of a path or a file:// URL.
        /// </summary>
        public static string ToPath(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : Path.GetFullPath(url);
        }

        public static string ToUrl(string path)
        {
            return new Uri(Path.GetFullPath(path)).AbsoluteUri;
        }

        public static HtmlNode DocumentElement(HtmlNode document)
        {
            return document.ChildNodes.FirstOrDefault(n => n.NodeType == HtmlNodeType.Element);
        }

        public static HtmlNode Body(HtmlNode document)
        {
            return document.Descendants("body").FirstOrDefault();
        }

        public static HtmlNode ById(HtmlNode document, string id)
        {
            return document.Descendants().FirstOrDefault(n => n.NodeType == HtmlNodeType.Element && n.GetAttributeValue("id", null) == id);
        }

        /// <summary>
        /// The nodes an XPath selects, in document order.
        /// </summary>
        public static IEnumerable<HtmlNode> Select(HtmlNode node, string xpath)
        {
            return node.CreateNavigator().Select(xpath).Cast<HtmlNodeNavigator>().Select(n => n.CurrentNode).ToList();
        }

        /// <summary>
        /// The DOM nodeName: the upper-case tag of an element, else "#document", "#text" or "#comment".
        /// </summary>
        public static string NodeName(HtmlNode node)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Element:
                    return node.Name.ToUpperInvariant();
                case HtmlNodeType.Document:
                    return "#document";
                default:
                    return "#" + node.NodeType.ToString().ToLowerInvariant();
            }
        }

        public static string Text(HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                return HtmlEntity.DeEntitize(((HtmlTextNode)node).Text);
            }
            if (node.NodeType == HtmlNodeType.Comment)
            {
                var comment = ((HtmlCommentNode)node).Comment;
                return comment.StartsWith("<!--") ? comment.Substring(4, comment.Length - 7) : comment;
            }
            return string.Concat(node.ChildNodes.Where(n => n.NodeType != HtmlNodeType.Comment).Select(Text));
        }

        public static string OuterHtml(HtmlNode node)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Text:
                    return ((HtmlTextNode)node).Text;
                case HtmlNodeType.Comment:
                    return ((HtmlCommentNode)node).Comment;
                case HtmlNodeType.Element:
                    var html = new StringBuilder("<" + node.Name);
                    foreach (var attribute in node.Attributes)
                    {
                        html.Append(" " + attribute.Name + "=\"" + attribute.Value + "\"");
                    }
                    html.Append(">");
                    if (VoidTags.Contains(node.Name))
                    {
                        return html.ToString();
                    }
                    return html + InnerHtml(node) + "</" + node.Name + ">";
                default:
                    return InnerHtml(node);
            }
        }

        public static string InnerHtml(HtmlNode node)
        {
            return string.Concat(node.ChildNodes.Select(OuterHtml));
        }

        public static void SetInnerHtml(HtmlNode node, string html)
        {
            node.RemoveAllChildren();
            InsertAdjacentHtml(node, "beforeEnd", html);
        }

        /// <summary>
        /// Parses markup and inserts its nodes at beforeBegin, afterBegin, beforeEnd or afterEnd of
        /// node, in any case.
        /// </summary>
        public static void InsertAdjacentHtml(HtmlNode node, string where, string html)
        {
            var fragment = Parse(html).DocumentNode.ChildNodes.Select(n => Import(node.OwnerDocument, n)).ToList();
            switch (where.ToLowerInvariant())
            {
                case "beforebegin":
                    fragment.ForEach(n => node.ParentNode.InsertBefore(n, node));
                    break;
                case "afterbegin":
                    fragment.AsEnumerable().Reverse().ToList().ForEach(n => node.PrependChild(n));
                    break;
                case "beforeend":
                    fragment.ForEach(n => node.AppendChild(n));
                    break;
                case "afterend":
                    fragment.AsEnumerable().Reverse().ToList().ForEach(n => node.ParentNode.InsertAfter(n, node));
                    break;
                default:
                    throw new ArgumentException("Invalid position: " + where);
            }
        }

        static HtmlNode Import(HtmlDocument document, HtmlNode node)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                return document.CreateTextNode(((HtmlTextNode)node).Text);
            }
            if (node.NodeType == HtmlNodeType.Comment)
            {
                return document.CreateComment(((HtmlCommentNode)node).Comment);
            }
            var element = document.CreateElement(node.Name);
            foreach (var attribute in node.Attributes)
            {
                element.SetAttributeValue(attribute.Name, attribute.Value);
            }
            foreach (var child in node.ChildNodes)
            {
                element.AppendChild(Import(document, child));
            }
            return element;
        }

        static List<KeyValuePair<string, string>> Declarations(HtmlNode node)
        {
            return node.GetAttributeValue("style", "").Split(';')
                .Select(d => d.Split(new[] { ':' }, 2))
                .Where(d => d.Length == 2 && d[0].Trim() != "")
                .Select(d => new KeyValuePair<string, string>(d[0].Trim().ToLowerInvariant(), d[1].Trim()))
                .ToList();
        }

        public static string GetStyle(HtmlNode node, string name)
        {
            return Declarations(node).Where(d => d.Key == name.ToLowerInvariant()).Select(d => d.Value).LastOrDefault();
        }

        /// <summary>
        /// Sets one declaration of the inline style attribute, in place when it is already there.
        /// </summary>
        public static void SetStyle(HtmlNode node, string name, string value)
        {
            var declarations = Declarations(node);
            var declaration = new KeyValuePair<string, string>(name.Trim().ToLowerInvariant(), (value ?? "").Trim());
            var index = declarations.FindIndex(d => d.Key == declaration.Key);
            if (index < 0)
            {
                declarations.Add(declaration);
            }
            else
            {
                declarations[index] = declaration;
            }
            node.SetAttributeValue("style", string.Join(" ", declarations.Select(d => d.Key + ": " + d.Value + ";")));
        }

        static float Pixels(HtmlNode node, string name)
        {
            var value = GetStyle(node, name);
            float pixels;
            return value != null && value.EndsWith("px") &&
                   float.TryParse(value.Substring(0, value.Length - 2), NumberStyles.Float, CultureInfo.InvariantCulture, out pixels)
                ? pixels
                : 0;
        }

        /// <summary>
        /// The element's box, taken from its inline left, top, width and height in px.
        /// </summary>
        public static RectangleF Box(HtmlNode node)
        {
            return new RectangleF(Pixels(node, "left"), Pixels(node, "top"), Pixels(node, "width"), Pixels(node, "height"));
        }

        /// <summary>
        /// The element's box in whole pixels.
        /// </summary>
        public static Rectangle Bounds(HtmlNode node)
        {
            return Rectangle.Round(Box(node));
        }

        public static bool Hidden(HtmlNode node)
        {
            return GetStyle(node, "display") == "none";
        }

        /// <summary>
        /// The nearest ancestor whose inline style sets a position, else the body; null for body and
        /// html.
        /// </summary>
        public static HtmlNode OffsetParent(HtmlNode node)
        {
            if (node.Name == "body" || node.Name == "html")
            {
                return null;
            }
            for (var parent = node.ParentNode; parent != null && parent.NodeType == HtmlNodeType.Element; parent = parent.ParentNode)
            {
                if (parent.Name == "body" || GetStyle(parent, "position") != null)
                {
                    return parent;
                }
            }
            return Body(node.OwnerDocument.DocumentNode);
        }
    }

    /// <summary>
    /// The pages a browser has shown: each a URL with null markup (a file to read) or "about:blank"
    /// with its markup.
    /// </summary>
    internal sealed class History
    {
        readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
        readonly Action<string, string> load;

        public History(Action<string, string> load)
        {
            this.load = load;
        }

        public void Open(string url, string html)
        {
            entries.Add(new KeyValuePair<string, string>(url, html));
            load(url, html);
        }

        /// <summary>
        /// Loads the previous entry again; false when there is none.
        /// </summary>
        public bool Back()
        {
            if (entries.Count < 2)
            {
                return false;
            }
            entries.RemoveAt(entries.Count - 1);
            load(entries[entries.Count - 1].Key, entries[entries.Count - 1].Value);
            return true;
        }
    }
}
