// A stand-in for GeckoFx's browser control, not GeckoFx: it loads local files or markup into a
// parsed DOM, keeps a history, raises DocumentCompleted, and raises its DOM mouse events when the
// page dispatches them. There is no network, no script engine and no rendering.
using System;
using System.Collections.Generic;
using System.IO;
using Gecko.DOM;
using Gecko.Events;
using StandIn;

namespace Gecko
{
    public class GeckoWebBrowser : System.Windows.Forms.Control
    {
        readonly History history;
        GeckoWindow window;

        public GeckoWebBrowser()
        {
            history = new History(Load);
        }

        public event EventHandler<DomMouseEventArgs> DomMouseMove;

        public event EventHandler<DomMouseEventArgs> DomMouseUp;

        public event EventHandler<DomMouseEventArgs> DomClick;

        public event EventHandler<GeckoDocumentCompletedEventArgs> DocumentCompleted;

#pragma warning disable 67 // no status text is shown
        public event EventHandler StatusTextChanged;
#pragma warning restore 67

        public GeckoDocument Document
        {
            get { return window == null ? null : (GeckoDocument)window.Document; }
        }

        /// <summary>
        /// Loads a local file, given as a path or a file:// URL.
        /// </summary>
        public void Navigate(string url)
        {
            history.Open(Dom.ToUrl(Dom.ToPath(url)), null);
        }

        public void LoadHtml(string html)
        {
            history.Open("about:blank", html);
        }

        /// <summary>
        /// Loads the previous page of the history; false when there is none.
        /// </summary>
        public bool GoBack()
        {
            return history.Back();
        }

        void Load(string url, string html)
        {
            window = new GeckoWindow(this, null, html ?? Cache.CacheService.Read(url), url);
            if (DocumentCompleted != null) DocumentCompleted(this, new GeckoDocumentCompletedEventArgs(new Uri(url), window));
        }

        internal bool Dispatch(string type, GeckoHtmlElement target)
        {
            var handler = type == "mousemove" ? DomMouseMove : type == "mouseup" ? DomMouseUp : type == "click" ? DomClick : null;
            var e = new DomMouseEventArgs(new DomEventTarget(target));
            if (handler != null) handler(this, e);
            return !e.DefaultPrevented;
        }
    }

    public class DomEventArgs : EventArgs
    {
        readonly DomEventTarget target;

        internal DomEventArgs(DomEventTarget target)
        {
            this.target = target;
        }

        internal bool DefaultPrevented { get; private set; }

        public DomEventTarget Target
        {
            get { return target; }
        }

        public void PreventDefault()
        {
            DefaultPrevented = true;
        }

        /// <summary>
        /// Events reach only the browser's handlers here, so there is nothing further to stop.
        /// </summary>
        public void StopPropagation()
        {
        }
    }

    public class DomMouseEventArgs : DomEventArgs
    {
        internal DomMouseEventArgs(DomEventTarget target) : base(target)
        {
        }

        /// <summary>
        /// Dispatched events carry no button.
        /// </summary>
        public GeckoMouseButton Button
        {
            get { return GeckoMouseButton.None; }
        }
    }

    public enum GeckoMouseButton
    {
        None = 0,
        Left = 0,
        Middle = 1,
        Right = 2
    }

    /// <summary>
    /// Preferences kept in memory for the process.
    /// </summary>
    public class GeckoPreferences
    {
        static readonly GeckoPreferences user = new GeckoPreferences();

        readonly Dictionary<string, object> values = new Dictionary<string, object>
        {
            { "intl.accept_languages", "en-US, en" },
            { "network.http.accept-encoding", "gzip, deflate" }
        };

        public static GeckoPreferences User
        {
            get { return user; }
        }

        /// <summary>
        /// Null for a preference never set.
        /// </summary>
        public object this[string prefName]
        {
            get
            {
                object value;
                return values.TryGetValue(prefName, out value) ? value : null;
            }
            set { values[prefName] = value; }
        }
    }

    /// <summary>
    /// The cookie jar that GeckoDocument.Cookie writes to.
    /// </summary>
    public static class CookieManager
    {
        internal static readonly Dictionary<string, string> Jar = new Dictionary<string, string>();

        public static void RemoveAll()
        {
            Jar.Clear();
        }
    }
}

namespace Gecko.Events
{
    public class GeckoDocumentCompletedEventArgs : EventArgs
    {
        internal GeckoDocumentCompletedEventArgs(Uri uri, GeckoWindow window)
        {
            Uri = uri;
            Window = window;
        }

        public Uri Uri { get; private set; }

        public GeckoWindow Window { get; private set; }
    }
}

namespace Gecko.Cache
{
    public enum CacheStoragePolicy
    {
        Anywhere = 0,
        InMemory = 1,
        OnDisk = 2,
        Offline = 4
    }

    /// <summary>
    /// Keeps the text read for each URL; a later load of that URL is served from here until Clear.
    /// </summary>
    public static class CacheService
    {
        static readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        internal static string Read(string url)
        {
            string text;
            if (!entries.TryGetValue(url, out text))
            {
                text = File.ReadAllText(Dom.ToPath(url));
                entries[url] = text;
            }
            return text;
        }

        public static void Clear(CacheStoragePolicy policy)
        {
            entries.Clear();
        }
    }
}
