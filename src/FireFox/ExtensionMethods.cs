/*
 * Builds XPath strings that locate a Gecko element, plus small DOM helpers.
 * CalculateXpathOfElement walks from the element up through its parents and asks GetUniqueXpath at
 * each level for attribute- or text-based selectors that match exactly one element in the
 * document. The first level that yields one ends the walk, and each level below it adds a
 * positional step from GetRelativeXpath. Positions come from SiblingsWithSameTagName, which starts
 * at FirstSibling and walks forward. No state is kept; each call queries the live document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gecko;

namespace LpBrowser.FireFox
{
    [Obfuscation(Exclude = true)]
    public static class ExtensionMethods
    {
        [Obfuscation(Exclude = true)]
        public static string CalculateXpathOfElement(this GeckoHtmlElement el, GeckoHtmlElement relativeTo = null)
        {
            if (el == null)
            {
                return null;
            }
            var path = new System.Text.StringBuilder();
            var curEl = el;
            // With no relativeTo, unique selectors are tried from el itself; otherwise only from
            // relativeTo and its ancestors, so steps below relativeTo stay positional, and if
            // relativeTo is never met the whole path is positional.
            var found = relativeTo == null;
            while (curEl != null)
            {
                if (!found && relativeTo.Equals(curEl))
                {
                    found = true;
                }
                if (found)
                {
                    var xpath = GetUniqueXpath(curEl);
                    if (xpath != null && xpath != "")
                    {
                        // The candidate string, which may join several selectors with "$^&", goes
                        // in front of the positional steps collected so far, and the walk stops.
                        path.Insert(0, xpath);
                        break;
                    }
                }
                path.Insert(0, GetRelativeXpath(curEl));
                // The walk ends when the parent is not a GeckoHtmlElement, as above <html>,
                // leaving an absolute path such as "/html/body/div[2]/a".
                curEl = curEl.Parent as GeckoHtmlElement;
            }
            return path.ToString();
        }

        [Obfuscation(Exclude = true)]
        public static GeckoElement FirstSibling(this GeckoElement el)
        {
            if (el == null)
            {
                return null;
            }
            // Starts at el and keeps the last element met while walking back, so text and comment
            // nodes are skipped and el itself is returned when nothing precedes it.
            GeckoElement first = el;
            GeckoNode sib = el;
            while (sib != null)
            {
                var sibEl = sib as GeckoElement;
                if (sibEl != null)
                {
                    first = sibEl;
                }
                sib = sib.PreviousSibling;
            }
            return first;
        }

        [Obfuscation(Exclude = true)]
        public static IEnumerable<GeckoNode> GetDescendants(this GeckoNode node)
        {
            //获取该节点的后代节点
            IEnumerable<GeckoNode> ret = null;

            if (node == null)
            {
                return null;
            }

            try
            {
                // descendant::node() yields text and comment nodes as well as elements, in
                // document order.
                ret = node.EvaluateXPath("./descendant::node()").GetNodes();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw new Exception("GedDescendants COM exception");
            }

            return ret;
        }

        /// <summary>
        /// Character 160 is the no-break space (&amp;nbsp;); turning it into a normal space lets
        /// Trim remove it at the ends.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public static string GetFormatedTextContent(this GeckoNode node)
        {
            //替换不识别的符号
            var str = node.TextContent.Replace(Char.ConvertFromUtf32(160), " ").Trim();

            return str;
        }

        [Obfuscation(Exclude = true)]
        public static string GetRelativeXpath(this GeckoHtmlElement el)
        {
            string xpath = "/" + el.TagName.ToLower();
            if (xpath == "/body" || xpath == "/html")
            {
                return xpath;
            }
            List<GeckoElement> siblings = el.SiblingsWithSameTagName();
            // A tag with no same-named sibling stays unindexed; otherwise the 1-based index counts
            // same-tag siblings up to el, e.g. the second of three <td> cells gives "/td[2]".
            if (siblings.Count <= 1)
            {
                return xpath;
            }
            int pos = 1;
            foreach (GeckoElement cur in siblings)
            {
                if (!cur.Equals(el))
                {
                    pos++;
                    continue;
                }
                break;
            }
            return xpath + "[" + pos + "]";
        }

        /// <summary>
        /// Collects XPath candidates that select el alone from its id, class, other attributes and
        /// next-page text, joined by "$^&amp;"; returns "" when none apply, which makes the caller
        /// keep walking up.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public static string GetUniqueXpath(this GeckoHtmlElement el)
        {
            string xpath = null;
            List<string> xpaths = new List<string>();

            if (el == null)
            {
                return "";
            }
            // An element without attributes gets no candidate at all, not even from the next-page
            // text check below.
            if (el.Attributes.Count() == 0)
            {
                return "";
            }
            if (!string.IsNullOrWhiteSpace(el.Id))
            {
                var elementById = el.OwnerDocument.GetElementById(el.Id);
                // GetElementById returns the first element holding that id, so with duplicated ids
                // only the first holder gets an id candidate.
                if (el.Equals(elementById))
                {
                    if (string.IsNullOrEmpty(el.TagName))
                    {
                        xpath = string.Format("//*[@id={0}]", XpathLiteral(el.Id));
                    }
                    else
                    {
                        xpath = string.Format("//{0}[@id={1}]", el.TagName.ToLower(), XpathLiteral(el.Id));
                    }

                    if (!string.IsNullOrEmpty(xpath))
                    {
                        xpaths.Add(xpath);
                    }
                }
            }
            if (el.Attributes["class"] != null)
            {
                // The whole class attribute is compared as one string, so class="a b" does not
                // match an element whose class is "b a" or "a".
                xpath = string.Format("//{0}[@class = {1}]", el.TagName.ToLower(), XpathLiteral(el.Attributes["class"].NodeValue));
                // A class candidate is kept only when it selects this one element.
                if (el.OwnerDocument.GetElements(xpath).Count() != 1)
                {
                    xpath = "";
                }
                if (!string.IsNullOrEmpty(xpath))
                {
                    xpaths.Add(xpath);
                }
            }
            foreach (var attribute in el.Attributes)
            {
                // By operator precedence this skips an empty href and any attribute whose value is
                // exactly "/".
                if (attribute.NodeName == "href" && attribute.NodeValue == "" || attribute.NodeValue == "/")
                { continue; }
                // This loop revisits class and id: the class selector comes out identical to the
                // one above and Distinct drops it, while the id selector differs in spacing, so
                // both stay.
                xpath = string.Format("//{0}[@{1} = {2}]", el.TagName.ToLower(), attribute.NodeName, XpathLiteral(attribute.NodeValue));
                if (el.OwnerDocument.GetElements(xpath).Count() != 1)
                {
                    continue;
                }
                xpaths.Add(xpath);
            }
            // Text is matched only for an element whose only child node is its text, and whose
            // whole text is one of the next-page keywords.
            if ((el.ChildNodes != null && el.ChildNodes.Length == 1 && el.ChildNodes.First().NodeName == "#text") && el.TextContent != null && CustomizedDic.NextPageDic.Contains(el.TextContent))
            {
                xpath = string.Format("//{0}[text()='{1}']", el.TagName.ToLower(), el.TextContent);
                if (el.OwnerDocument.GetElements(xpath).Count() != 1)
                {
                    xpath = "";
                }
                if (!string.IsNullOrEmpty(xpath))
                {
                    xpaths.Add(xpath);
                }
            }

            // Example: candidates "//a[@id='x']" and "//a[@id = 'x']" give "//a[@id='x']$^&//a[@id
            // = 'x']"; with no candidates string.Join returns "".
            return string.Join("$^&", xpaths.Distinct().ToArray());
        }

        /// <summary>
        /// Quotes value as an XPath string literal: in apostrophes, in quotation marks when it
        /// holds an apostrophe, or joined by concat() when it holds both.
        /// </summary>
        private static string XpathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            // Example: a'b"c becomes concat('a', "'", 'b"c'), each apostrophe turned into its own
            // double-quoted piece.
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        [Obfuscation(Exclude = true)]
        public static List<GeckoElement> SiblingsWithSameTagName(this GeckoElement el)
        {
            if (el != null)
            {
                var elements = new List<GeckoElement>();
                // Starting at the first sibling and moving forward keeps the list in document
                // order, which GetRelativeXpath relies on for its index; el itself is always
                // included.
                GeckoNode sib = el.FirstSibling();
                while (sib != null)
                {
                    var sibEl = sib as GeckoElement;
                    if (sibEl != null)
                    {
                        if (sibEl.TagName == el.TagName)
                        {
                            elements.Add(sibEl);
                        }
                    }
                    sib = sib.NextSibling;
                }
                return elements;
            }
            return null;
        }
    }
}
