// A stand-in for GeckoFx's documents and windows, not GeckoFx: a window holds one parsed page and
// a child window for each of its iframe and frame elements, loaded from a local file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gecko.DOM;
using HtmlAgilityPack;
using StandIn;

namespace Gecko
{
    public class GeckoDomDocument : GeckoNode, IDisposable
    {
        readonly GeckoWindow window;
        readonly string url;
        GeckoElement activeElement;

        internal GeckoDomDocument(GeckoWindow window, HtmlDocument document, string url) : base(document.DocumentNode)
        {
            this.window = window;
            this.url = url;
            Dom.Wrap<GeckoNode>(document.DocumentNode, () => this);
        }

        public GeckoElement GetElementById(string id)
        {
            return Wrap(Dom.ById(Node, id)) as GeckoElement;
        }

        public GeckoElement DocumentElement
        {
            get { return Wrap(Dom.DocumentElement(Node)) as GeckoElement; }
        }

        /// <summary>
        /// The focused element; the body while none is.
        /// </summary>
        public GeckoElement ActiveElement
        {
            get { return activeElement ?? Wrap(Dom.Body(Node)) as GeckoElement; }
            internal set { activeElement = value; }
        }

        public GeckoWindow DefaultView
        {
            get { return window; }
        }

        public GeckoElementCollection GetElementsByTagName(string tagName)
        {
            return new GeckoElementCollection(Node.Descendants(tagName.ToLowerInvariant()).Select(Wrap).Cast<GeckoElement>().ToList());
        }

        public Location Location
        {
            get { return new Location(url); }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Raises the browser's event for a mousemove, mouseup or click on target; false when a
        /// handler prevented the default. Other events reach no listener.
        /// </summary>
        internal bool Dispatch(string type, GeckoHtmlElement target)
        {
            return window.Browser.Dispatch(type, target);
        }
    }

    public class GeckoDocument : GeckoDomDocument, nsIDOMDocument
    {
        internal GeckoDocument(GeckoWindow window, HtmlDocument document, string url) : base(window, document, url)
        {
        }

        public GeckoHtmlElement Body
        {
            get { return Wrap(Dom.Body(Node)) as GeckoHtmlElement; }
        }

        /// <summary>
        /// document.cookie: setting "name=value" stores that cookie; reading gives every stored
        /// cookie as "name=value; name2=value2".
        /// </summary>
        public string Cookie
        {
            get { return string.Join("; ", CookieManager.Jar.Select(c => c.Key + "=" + c.Value)); }
            set
            {
                var pair = value.Split(';')[0].Split(new[] { '=' }, 2);
                CookieManager.Jar[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : "";
            }
        }

        nsIDOMEvent nsIDOMDocument.CreateEvent(nsAStringBase eventType)
        {
            return new DomEvent();
        }
    }

    public class GeckoWindow : IDisposable, IEquatable<GeckoWindow>
    {
        internal readonly GeckoWebBrowser Browser;
        readonly GeckoWindow parent;
        readonly GeckoDocument document;
        readonly Dictionary<HtmlNode, GeckoWindow> frames = new Dictionary<HtmlNode, GeckoWindow>();

        internal GeckoWindow(GeckoWebBrowser browser, GeckoWindow parent, string html, string url)
        {
            Browser = browser;
            this.parent = parent ?? this;
            document = new GeckoDocument(this, Dom.Parse(html), url);
            foreach (var frame in document.Node.Descendants().Where(n => n.Name == "iframe" || n.Name == "frame"))
            {
                var frameUrl = Resolve(url, frame.GetAttributeValue("src", ""));
                frames[frame] = frameUrl == null
                    ? new GeckoWindow(browser, this, "<html><head></head><body></body></html>", "about:blank")
                    : new GeckoWindow(browser, this, Cache.CacheService.Read(frameUrl), frameUrl);
            }
        }

        /// <summary>
        /// The file URL of a frame's src, relative to the page's folder; null when there is no such file.
        /// </summary>
        static string Resolve(string pageUrl, string src)
        {
            Uri baseUri, uri;
            if (src == "" || !Uri.TryCreate(pageUrl, UriKind.Absolute, out baseUri) || !baseUri.IsFile)
            {
                baseUri = null;
            }
            if (baseUri == null ? !Uri.TryCreate(src, UriKind.Absolute, out uri) : !Uri.TryCreate(baseUri, src, out uri))
            {
                return null;
            }
            return uri.IsFile && File.Exists(uri.LocalPath) ? uri.AbsoluteUri : null;
        }

        internal GeckoWindow Frame(HtmlNode frame)
        {
            GeckoWindow window;
            return frames.TryGetValue(frame, out window) ? window : null;
        }

        /// <summary>
        /// A top window's parent is itself.
        /// </summary>
        public GeckoWindow Parent
        {
            get { return parent; }
        }

        public GeckoDomDocument Document
        {
            get { return document; }
        }

        public bool Equals(GeckoWindow other)
        {
            return ReferenceEquals(this, other);
        }

        public void Dispose()
        {
        }
    }

    public static class GeckoWindowExtension
    {
        public static bool IsTopWindow(this GeckoWindow window)
        {
            return window.Parent.Equals(window);
        }
    }
}
