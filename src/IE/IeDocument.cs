/*
 * Adapts a cEXWB browser control to the IDocument interface, so callers can navigate and read or
 * fill page elements located by xpath. The control sits in one field, which can be set through
 * either WebBrowser or ObjBrowser. The element methods pass that control and an xpath to
 * IeHelper.GetElements, then read or write one named attribute on the matches through IeHelper.
 * The handler properties only store delegates for other code to invoke. GoBack uses the control
 * directly, while Html returns an empty string when no control is set.
 */
using csExWB;
using IfacesEnumsStructsClasses;
using System;
using System.Collections.Generic;
using System.Net;
using LpSdk;


namespace LpBrowser.IE

{
    public class IeDocument:IDocument
    {
        #region  私有成员

        /// <summary>
        /// The wrapped control that every navigation and element method works on; it is null until
        /// assigned through WebBrowser or ObjBrowser.
        /// </summary>
        cEXWB webBrowser;

        #endregion

        #region  属性

        /// <summary>
        /// web浏览器
        /// </summary>
        public cEXWB WebBrowser
        {
            get { return webBrowser; }
            set { webBrowser = value; }
        }


        LpSdk.Enum.BrowserType browserType = LpSdk.Enum.BrowserType.Gecko;
        /// <summary>
        /// 浏览器类型
        /// </summary>
        public LpSdk.Enum.BrowserType BrowserType
        {
            get { return LpSdk.Enum.BrowserType.IE; }
            set { browserType = value; }
        }

        /// <summary>
        /// 浏览器后退
        /// </summary>
        public void GoBack()
        {
            // There is no null check here, so calling this before a control is assigned throws a
            // NullReferenceException.
            webBrowser.GoBack();
        }

        /// <summary>
        /// 浏览器User Agent
        /// </summary>
        public string UserAgent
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


        /// <summary>
        /// 浏览器自生成的cookie
        /// </summary>
        public CookieCollection Cookie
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


        /// <summary>
        /// 加载图片标记
        /// </summary>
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
        /// <summary>
        /// 加载脚本标记
        /// </summary>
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


        /// <summary>
        /// 浏览器清除缓存
        /// </summary>
        public void CleanCache()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 浏览器清除cookie
        /// </summary>
        public void CleanCookie()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        ///  语言标记属性
        /// </summary>
        public string AcceptLanguages
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// 编码标记属性
        /// </summary>
        public string AcceptEncoding
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        bool allowPopUp = false;
        /// <summary>
        /// 允许弹窗
        /// </summary>
        public bool AllowPopUp
        {
            set { allowPopUp = value; }
            get { return allowPopUp; }
        }

        /// <summary>
        /// This and the following handler fields are only stored and returned; nothing in this
        /// class invokes them, so any code that raises these events must handle the null default
        /// itself.
        /// </summary>
        Action<IHtmlElement> onGetHtmlElementEvent = null;
        /// <summary>
        /// 查找元素方法属性
        /// </summary>
        public Action<IHtmlElement> OnGetHtmlElementEvent
        {
            set { onGetHtmlElementEvent = value; }
            get { return onGetHtmlElementEvent; }
        }

        Action<IHtmlElement> onSelectHtmlEmentEvent = null;
        /// <summary>
        /// 抓取元素事件属性
        /// </summary>
        public Action<IHtmlElement> OnSelectHtmlEmentEvent
        {
            set { onSelectHtmlEmentEvent = value; }
            get { return onSelectHtmlEmentEvent; }
        }


        Action<IHtmlElement> onWbDomMouseUpEvent = null;
        /// <summary>
        /// 鼠标中键事件处理器
        /// <note>参数是所抓的元素</note>
        /// </summary>
        public Action<IHtmlElement> OnWbDomMouseUpEvent
        {
            get { return onWbDomMouseUpEvent; }
            set { onWbDomMouseUpEvent = value; }
        }


        Action<IHtmlElement> onElementHighlightEvent = null;
        /// <summary>
        /// 元素高亮色块处理
        /// </summary>
        public Action<IHtmlElement> OnElementHighlightEvent
        {
            get
            {
                return onElementHighlightEvent;
            }
            set
            {
                onElementHighlightEvent = value;
            }
        }


        /// <summary>
        /// 浏览器对象引用
        /// </summary>
        public object ObjBrowser
        {
            get
            {
                return webBrowser;
            }
            set
            {
                // A value that is not a cEXWB, null included, is ignored and the current control
                // stays in place, whereas the WebBrowser setter replaces the control with whatever
                // it is given.
                if (value is cEXWB)
                {
                    webBrowser = value as cEXWB;
                }
            }
        }

        /// <summary>
        /// 设置单个元素填充参数
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        public void SetElementValue(string xpath, string attribute, string value)
        {
            // Every element the xpath matches gets the same attribute value. When IeHelper returns
            // null, nothing is written and no error is raised.
            List<IHTMLElement> elements = IeHelper.GetElements(webBrowser, xpath);
            if (elements != null)
            {
                foreach (var item in elements)
                {
                    IeHelper.SetValueByAttributeName(item, attribute, value);
                }
            }
        }
        /// <summary>
        /// 设置单个元素填充参数
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        public void SetElementValue(string xpath, string attribute, string value, int index)
        {
            List<IHTMLElement> elements = IeHelper.GetElements(webBrowser, xpath);
            if (elements != null)
            {
                // The index is zero-based and counts only the elements this xpath matched. For
                // example, index 3 with three matches fails the Count check and the call silently
                // does nothing, as does a null entry at that position.
                if (elements.Count > index && elements[index] != null)
                {
                    IeHelper.SetValueByAttributeName(elements[index], attribute, value);
                }
            }
        }

        /// <summary>
        /// 获取元素匹配的内容集合
        /// </summary>
        /// <param name="xpath"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public List<string> GetElementsValue(string xpath, string attribute)
        {
            // The list is created before the lookup, so callers always get a list back: an empty
            // one when nothing matched or when IeHelper returned null.
            List<string> values = new List<string>();
            List<IHTMLElement> elements = IeHelper.GetElements(webBrowser, xpath);
            if (elements != null)
            {
                foreach (var item in elements)
                {
                    // Null attribute values are skipped instead of being added as empty strings.
                    // The result can therefore be shorter than the number of matched elements. For
                    // example, with three matches where the second lacks the attribute, two
                    // strings come back, and list positions no longer line up with element
                    // positions.
                    object value = IeHelper.GetValueByAttributeName(item, attribute);
                    if (value != null)
                    {
                        values.Add(value.ToString());
                    }
                }
            }
            return values;
        }

        public string Html
        {
            get
            {
                string html = "";
                // Without a control this yields an empty string rather than throwing, so callers
                // cannot tell an empty page from a missing browser.
                if (webBrowser != null)
                {
                    // Takes outerHTML of the document's root element, so the text includes the
                    // html tag itself and reflects the DOM as it currently stands, including any
                    // script changes or values written through SetElementValue.
                    html = webBrowser.GetActiveDocument3().documentElement.outerHTML;
                }
                return html;
            }
        }
 
        #endregion
    }
}
