/*
 * Declares the engine-neutral face of a page: browser settings such as user agent, cookies,
 * languages, encoding, pop-ups and image or script downloads, callbacks that receive an
 * IHtmlElement, and reads and writes of element attributes by XPath. ObjBrowser carries the
 * engine's own control, which the example sets to a GeckoWebBrowser or a cEXWB.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace LpSdk
{
    /// <summary>
    /// A page in an embedded browser, whatever its engine.
    /// </summary>
    public interface IDocument
    {
        Enum.BrowserType BrowserType { get; set; }

        void GoBack();

        string UserAgent { get; set; }

        CookieCollection Cookie { get; set; }

        bool DownLoadImages { get; set; }

        bool DownLoadScripts { get; set; }

        void CleanCache();

        void CleanCookie();

        string AcceptLanguages { get; set; }

        string AcceptEncoding { get; set; }

        bool AllowPopUp { get; set; }

        Action<IHtmlElement> OnGetHtmlElementEvent { get; set; }

        Action<IHtmlElement> OnSelectHtmlEmentEvent { get; set; }

        Action<IHtmlElement> OnWbDomMouseUpEvent { get; set; }

        Action<IHtmlElement> OnElementHighlightEvent { get; set; }

        /// <summary>
        /// The engine's own browser control.
        /// </summary>
        object ObjBrowser { get; set; }

        void SetElementValue(string xpath, string attribute, string value);

        void SetElementValue(string xpath, string attribute, string value, int index);

        /// <summary>
        /// A list, since one XPath can select several elements.
        /// </summary>
        List<string> GetElementsValue(string xpath, string attribute);

        string Html { get; }
    }
}
