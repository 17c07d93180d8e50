/*
 * Adapts a GeckoWebBrowser to the IDocument interface. The browser comes in through
 * GeckoWebBrowser or ObjBrowser and must be set before GoBack, CleanCache or CleanCookie, which
 * use it directly. The element methods pass it to GeckoHelpers, which finds elements by XPath and
 * reads or writes a named attribute. UserAgent, AcceptLanguages and AcceptEncoding read and write
 * GeckoPreferences.User, the engine's static preference store, so they act on every browser in the
 * process rather than on this one.
 */
using LpSdk.Enum;
using System;
using System.Collections.Generic;
using System.Net;
using LpSdk;
using Gecko;
using LpSdk.Utility;


namespace LpBrowser.FireFox
{
    /// <summary>
    /// HTML 文档
    /// </summary>
    public class FirefoxDocument : IDocument
    {
        private Gecko.GeckoWebBrowser geckoWebBrowser;

        /// <summary>
        /// 火狐 内核浏览器
        /// </summary>
        public Gecko.GeckoWebBrowser GeckoWebBrowser
        {
            get { return geckoWebBrowser; }
            set { geckoWebBrowser = value; }
        }

        /// <summary>
        /// 浏览器类型
        /// </summary>
        LpSdk.Enum.BrowserType browserType = LpSdk.Enum.BrowserType.IE;
        /// <summary>
        /// 浏览器类型
        /// </summary>
        public LpSdk.Enum.BrowserType BrowserType
        {
            get
            {
                // Here BrowserType names the enum type, not this property, so the getter returns
                // the Firefox constant without recursing and regardless of what the setter stored.
                return BrowserType.Firefox;
            }
            set
            {
                browserType = value;
            }
        }

        /// <summary>
        /// 后退
        /// </summary>
        public void GoBack()
        {
            GeckoWebBrowser.GoBack();
        }

        public string UserAgent
        {
            // Reads the override preference, which is "" until it is set through this property.
            get { return (GeckoPreferences.User["general.useragent.override"] ?? "").ToString(); }
            set
            {
                string userAgent = value;
                // When IsNullOrEmpty holds, a fixed Firefox desktop string is stored instead, so
                // this setter never leaves the override empty.
                if (userAgent.IsNullOrEmpty())
                    userAgent = "Mozilla/5.0 (Windows NT 6.1; rv:29.0) Gecko/20100101 Firefox/29.0";

                GeckoPreferences.User["general.useragent.override"] = userAgent;
            }

        }

        public System.Net.CookieCollection Cookie
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public bool DownLoadImages
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        public bool DownLoadScripts
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void CleanCache()
        {
            GeckoHelpers.ClearCache(GeckoWebBrowser);
        }

        public void CleanCookie()
        {
            GeckoHelpers.ClearCookie(GeckoWebBrowser);
        }


        /// <summary>
        /// These map to the Gecko preferences behind the Accept-Language and Accept-Encoding
        /// request headers and, like UserAgent, are set process-wide.
        /// </summary>
        public string AcceptLanguages
        {
            get { return GeckoPreferences.User["intl.accept_languages"].ToString(); }
            set { GeckoPreferences.User["intl.accept_languages"] = value; }
        }

        public string AcceptEncoding
        {
            get { return GeckoPreferences.User["network.http.accept-encoding"].ToString(); }
            set { GeckoPreferences.User["network.http.accept-encoding"] = value; }
        }

        /// <summary>
        /// 允许弹窗
        /// </summary>
        bool allowPopUp = false;

        /// <summary>
        ///允许弹窗
        /// </summary>
        public bool AllowPopUp
        {
            get { return allowPopUp; }
            set
            {
                allowPopUp = value;
            }
        }

        public Action<IHtmlElement> OnGetHtmlElementEvent { get; set; }
        public Action<IHtmlElement> OnSelectHtmlEmentEvent { get; set; }
        public Action<IHtmlElement> OnWbDomMouseUpEvent { get; set; }
        public Action<IHtmlElement> OnElementHighlightEvent { get; set; }

        public object ObjBrowser
        {
            get
            {
                return GeckoWebBrowser;
            }
            set
            {
                // Any value that is not a GeckoWebBrowser, null included, is ignored and the
                // current browser is kept.
                if (value is GeckoWebBrowser)
                {
                    GeckoWebBrowser = value as GeckoWebBrowser;
                }
            }
        }

        /// <summary>
        /// 页面set值
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        public void SetElementValue(string xpath, string attribute, string value)
        {
            // The match list is fetched again on each call, so it reflects the page as it stands
            // at that moment.
            var htmlElements = GeckoHelpers.GetElementList(geckoWebBrowser, xpath);

            if (htmlElements != null)
            {
                // Every element the XPath matches gets the value; no match, or a null list,
                // changes nothing.
                foreach (var element in htmlElements)
                {
                    GeckoHelpers.SetValueByAttributeName(element, attribute, value);
                }
            }
        }

        public void SetElementValue(string xpath, string attribute, string value, int index)
        {
            var htmlElements = GeckoHelpers.GetElementList(geckoWebBrowser, xpath);

            if (htmlElements != null)
            {
                // index is zero-based into the match list; an index at or past the end is ignored
                // without error.
                if (htmlElements.Count > index && htmlElements[index] != null)
                {
                    GeckoHelpers.SetValueByAttributeName(htmlElements[index], attribute, value);
                }
            }
        }

        /// <summary>
        /// 页面get值
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public List<string> GetElementsValue(string xpath, string attribute)
        {
            List<string> dataList = new List<string>();

            var htmlElements = GeckoHelpers.GetElementList(geckoWebBrowser, xpath);

            if (htmlElements != null)
            {
                foreach (var element in htmlElements)
                {
                    // A null attribute value is stored as "", so the result holds one entry per
                    // matched element, in match order.
                    string value = GeckoHelpers.GetValueByAttributeName(element, attribute) ?? "";
                    if (value != null)
                    {
                        dataList.Add(value);
                    }
                }
            }

            // Returns an empty list, never null, when nothing matches.
            return dataList;
        }

        /// <summary>
        /// 源文档
        /// </summary>
        public string Html
        {
            get
            {
                string htmlSrc = "";
                if (geckoWebBrowser != null)
                {
                    // With no browser attached this returns an empty string instead of throwing.
                    htmlSrc = geckoWebBrowser.GetSource();
                }
                return htmlSrc;
            }
        }
    }
}
