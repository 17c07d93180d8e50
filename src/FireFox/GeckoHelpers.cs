using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Gecko;
using Gecko.Cache;
using Gecko.DOM;
using LpSdk.Enum;
using LpSdk.Struct;

namespace LpBrowser.FireFox
{
    /// <summary>
    /// 火狐内核浏览器辅助方法
    /// </summary>
    public static class GeckoHelpers
    {
        /// <summary>
        /// 清除缓存
        /// </summary>
        public static void ClearCache(GeckoWebBrowser webBrowser)
        {
            CacheService.Clear(CacheStoragePolicy.Anywhere);
        }

        /// <summary>
        /// 清除cookie
        /// </summary>
        public static void ClearCookie(GeckoWebBrowser webBrowser)
        {
            CookieManager.RemoveAll();
        }

        /// <summary>
        /// Returns the markup of the current document, from its root element, or "" when no page
        /// is loaded.
        /// </summary>
        public static string GetSource(this GeckoWebBrowser webBrowser)
        {
            var root = webBrowser.Document == null ? null : webBrowser.Document.DocumentElement as GeckoHtmlElement;
            return root == null ? "" : root.OuterHtml;
        }

        /// <summary>
        /// Returns the HTML elements that the XPath selects from node, in document order.
        /// </summary>
        public static IEnumerable<GeckoHtmlElement> GetElements(this GeckoNode node, string xpath)
        {
            return node.EvaluateXPath(xpath).GetNodes().OfType<GeckoHtmlElement>();
        }

        /// <summary>
        /// Returns the elements that the XPath selects in the browser's document.
        /// </summary>
        public static List<GeckoHtmlElement> GetElementList(GeckoWebBrowser webBrowser, string xpath)
        {
            return webBrowser.Document.GetElements(xpath).ToList();
        }

        /// <summary>
        /// Reads a value as IeHelper.GetValueByAttributeName does: an empty name gives "", style
        /// is read from the attribute, a wrapper property whose name matches without regard to
        /// case wins, and anything else is the attribute ("" when it is absent).
        /// </summary>
        public static string GetValueByAttributeName(GeckoHtmlElement element, string attributeName)
        {
            if (string.IsNullOrEmpty(attributeName))
            {
                return "";
            }
            var property = attributeName.ToLower() == "style" ? null : GetProperty(element, attributeName);
            if (property != null)
            {
                var value = property.GetValue(element, null);
                return value == null ? "" : value.ToString();
            }
            return element.GetAttribute(attributeName) ?? "";
        }

        /// <summary>
        /// Writes a value as IeHelper.SetValueByAttributeName does: to a writable wrapper property
        /// whose name matches without regard to case, otherwise to the attribute.
        /// </summary>
        public static void SetValueByAttributeName(GeckoHtmlElement element, string attributeName, string value)
        {
            var property = GetProperty(element, attributeName);
            if (property != null && property.CanWrite && property.PropertyType == typeof(string))
            {
                property.SetValue(element, value, null);
                return;
            }
            element.SetAttribute(attributeName, value);
        }

        private static PropertyInfo GetProperty(GeckoHtmlElement element, string name)
        {
            return element.GetType().GetProperties().FirstOrDefault(p =>
                p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the documents of the document's own iframe and frame elements, in document
        /// order.
        /// </summary>
        public static List<GeckoDocument> GetGeckoDocumentList(GeckoDocument geckoDocument)
        {
            var documents = new List<GeckoDocument>();
            foreach (var frame in geckoDocument.GetElements("//iframe|//frame"))
            {
                var iframe = frame as GeckoIFrameElement;
                var window = iframe != null ? iframe.ContentWindow : ((GeckoFrameElement)frame).ContentWindow;
                if (window != null && window.Document is GeckoDocument)
                {
                    documents.Add((GeckoDocument)window.Document);
                }
            }
            return documents;
        }

        /// <summary>
        /// Follows a comma-ended frame index list, as GeckoFxHelper.GetIframeIndex returns it, from
        /// the given document: "2," is its third frame document. Null or "" gives the document
        /// itself; an index with no such frame gives null.
        /// </summary>
        public static GeckoDocument GetIhtmlDocument2(GeckoDocument geckoDocument, string iframeIndex)
        {
            if (string.IsNullOrEmpty(iframeIndex))
            {
                return geckoDocument;
            }
            foreach (var index in iframeIndex.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var documents = GetGeckoDocumentList(geckoDocument);
                int i;
                if (!int.TryParse(index, out i) || i < 0 || i >= documents.Count)
                {
                    return null;
                }
                geckoDocument = documents[i];
            }
            return geckoDocument;
        }

        /// <summary>
        /// Returns the elements with tagName that meet every rule in sclist, with the rules of
        /// IeHelper.GetElementList: when none does and a class rule stands beside other rules, the
        /// search runs once more without the class rule.
        /// </summary>
        public static List<GeckoHtmlElement> GetElementList(GeckoDocument geckoDocument, List<SearchElement> sclist, string tagName)
        {
            var rules = sclist ?? new List<SearchElement>();
            var elements = geckoDocument.GetElementsByTagName(tagName).OfType<GeckoHtmlElement>().ToList();
            var found = elements.Where(e => rules.All(r => IsMatch(e, r))).ToList();
            if (found.Count == 0 && rules.Count > 1 && rules.Any(r => r.Attribute.ToLower() == "class"))
            {
                found = elements.Where(e => rules.All(r => r.Attribute.ToLower() == "class" || IsMatch(e, r))).ToList();
            }
            return found;
        }

        /// <summary>
        /// Equal and Like match a missing attribute only with an empty value; Like keeps an
        /// attribute that contains the value; RegEx needs more than Match hits, and an invalid
        /// pattern or a missing attribute does not match.
        /// </summary>
        private static bool IsMatch(GeckoHtmlElement element, SearchElement searchElement)
        {
            var value = element.GetAttribute(searchElement.Attribute);
            switch (searchElement.SeachType)
            {
                case SeachType.Equal:
                    return value == null ? string.IsNullOrEmpty(searchElement.Value) : value == searchElement.Value;
                case SeachType.Like:
                    return value == null ? string.IsNullOrEmpty(searchElement.Value) : value.Contains(searchElement.Value ?? "");
                case SeachType.RegEx:
                    try
                    {
                        var regex = new Regex(searchElement.Value,
                            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                        return regex.Matches(value).Count > searchElement.Match;
                    }
                    catch (ArgumentException)
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }
    }
}
