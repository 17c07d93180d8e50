/*
 * Wraps an nsIDOMHTMLElement from the Gecko XPCOM layer as an IHtmlElement. Each member forwards
 * straight to the interface on every call, so values such as offsets and client rectangles are
 * read live from the current layout and nothing is cached. Strings sent to the engine are wrapped
 * in nsAString objects that are disposed as soon as the call returns. OffsetParent hands back a
 * fresh wrapper each time, and RiseEvent builds and dispatches a synthetic DOM event on the
 * element.
 */
using LpSdk;
using Gecko;
using System.Windows.Forms;
using System.Drawing;
using System;

namespace LpBrowser.FireFox
{
    /// <summary>
    /// 页面元素包装类
    /// </summary>
    public class FirefoxHtmlElement : IHtmlElement
    {
        private nsIDOMHTMLElement _domHtmlElement;

        public FirefoxHtmlElement(nsIDOMHTMLElement element)
        {
            _domHtmlElement = element;
        }

        public nsIDOMHTMLElement DOMHtmlElement
        {
            get { return _domHtmlElement; }
        }

        /// <summary>
        /// 聚焦指定元素
        /// </summary>
        public void Focus()
        {
            _domHtmlElement.Focus();
        }

        /// <summary>
        /// 点击指定元素
        /// </summary>
        public void Click()
        {
            _domHtmlElement.Click();
        }




        /// <summary>
        /// 返回的相对的left、top、width、height属性值
        /// </summary>       
        public Rectangle[] ClientRects
        {
            get
            {
                // getClientRects returns one box per CSS box in viewport coordinates, so an inline
                // element wrapped over two lines yields two rectangles and an element with
                // display:none yields none.
                nsIDOMClientRectList clientRects = _domHtmlElement.GetClientRects();
                uint size = clientRects.GetLengthAttribute();
                Rectangle[] rects = new Rectangle[size];
                for (uint i = 0; i < size; i++)
                {
                    nsIDOMClientRect clientRect = clientRects.Item(i);
                    // Each float is rounded on its own with Math.Round's default banker's
                    // rounding: a left of 10.5 gives 10 and 11.5 gives 12, so the rounded right
                    // edge can differ by a pixel from Round(left + width).
                    rects[i] = new Rectangle((int)Math.Round(clientRect.GetLeftAttribute()), (int)Math.Round(clientRect.GetTopAttribute()), (int)Math.Round(clientRect.GetWidthAttribute()), (int)Math.Round(clientRect.GetHeightAttribute()));
                }
                return rects;
            }
        }


        /// <summary>
        /// 返回元素的左边距
        /// </summary>
        public int OffsetLeft
        {
            get
            {
                // Offset values are whole pixels relative to the offset parent, not to the page or
                // the viewport.
                return _domHtmlElement.GetOffsetLeftAttribute();
            }
        }

        /// <summary>
        /// 返回元素的上边距
        /// </summary>
        public int OffsetTop
        {
            get
            {
                return _domHtmlElement.GetOffsetTopAttribute();
            }
        }

        /// <summary>
        /// 返回元素的宽度
        /// </summary>
        public int OffsetWidth
        {
            get
            {
                return _domHtmlElement.GetOffsetWidthAttribute();
            }
        }

        /// <summary>
        /// 返回元素的高度
        /// </summary>
        public int OffsetHeight
        {
            get { return _domHtmlElement.GetOffsetHeightAttribute(); }
        }

        /// <summary>
        /// 返回的是最早的一个外部的含有定位属性的元素
        /// </summary>
        IHtmlElement IHtmlElement.OffsetParent
        {
            get
            {
                // The engine returns null for the body and for hidden or fixed elements, and so
                // does this property then.
                var offsetParent = _domHtmlElement.GetOffsetParentAttribute();
                // Each read builds a new wrapper, so two reads never return the same object.
                return offsetParent == null ? null : new FirefoxHtmlElement((nsIDOMHTMLElement)offsetParent);
            }
        }

        /// <summary>
        /// 获取元素在窗口中可见
        /// </summary>
        public void ScrollIntoView()
        {
            this._domHtmlElement.ScrollIntoView(true, 1); // 滚动浏览器窗口的滚动条位置
        }

        public int TabIndex
        {
            get
            {
                return _domHtmlElement.GetTabIndexAttribute();
            }
            set
            {
                _domHtmlElement.SetTabIndexAttribute(value);
            }
        }

        /// <summary>
        /// 插入HTML片段到节点
        /// </summary>
        /// <param name="position">相对指定元素插入的位置</param>
        /// <param name="text">要插入的HTML片段文本</param>
        public void InsertAdjacentHTML(string position, string text)
        {
            // position must be one of beforebegin, afterbegin, beforeend or afterend under the DOM
            // standard; the using block frees both native strings after the call.
            using(nsAString posString = new nsAString(position), textString = new nsAString(text))
            { 
                _domHtmlElement.InsertAdjacentHTML(posString,textString);
            }
        }

        /// <summary>
        /// 触发指定事件
        /// </summary>
        /// <param name="eventName">事件名称</param>
        /// <param name="bubble">是否执行事件冒泡</param>
        public void RiseEvent(string eventName, bool bubble)
        {
            var eventNameSpace = "HTMLEvents";
            // Names are matched case-sensitively, and any name not listed keeps the HTMLEvents
            // default, e.g. "Click" or "input".
            switch(eventName)
            {
                case "click"://硬件输入设备（如鼠标）上的事件。
                case "dblclick":
                case "mousedown":
                case "mouseup":
                case "mousemove":
                case "mouseout":
                case "mouseover":
                case "contextmenu":
                eventNameSpace = "MouseEvents";
                break;
                //超文本标记语言 (HTML) 元素中的事件：document、window 和窗体控件
                case "resize":
                case "scroll":                
                case "load":
                case "unload":
                case "abort":
                case "error":
                case "select":
                case "change":
                case "submit":
                case "reset":
                case "focus":
                case "blur":
                eventNameSpace = "HTMLEvents";
                break;
                case "DOMFocusIn":case "DOMFocusOut":case "DOMActivate":
                eventNameSpace = "UIEvents";
                break;
                case "keypress":case "keydown":case "keyup":
                eventNameSpace = "KeyEvents";
                break;
                //发生变化时触发mutation事件类型
                case "DOMSubtreeModified":
                case "DOMNodeInserted":
                case "DOMNodeRemoved":
                case "DOMNodeRemovedFromDocument":
                case "DOMNodeInsertedIntoDocument":
                case "DOMAttrModified":
                case "DOMCharacterDataModified":
                eventNameSpace = "MutationEvents";
                break;
            }
            // The event is dispatched through the element's nsIDOMEventTarget interface but
            // created on its owner document, since createEvent is a document method.
            nsIDOMEventTarget evtTarget = Xpcom.QueryInterface<nsIDOMEventTarget>(this._domHtmlElement);
            nsIDOMDocument doc = this._domHtmlElement.GetOwnerDocumentAttribute();
            using (nsAString nameSpaceString = new nsAString(eventNameSpace), nameString = new nsAString(eventName))
            {
                nsIDOMEvent evt = doc.CreateEvent(nameSpaceString);
                // InitEvent must run before DispatchEvent; it sets only type, bubbling and
                // cancelable (always true), so mouse and key fields such as coordinates or key
                // codes keep their defaults.
                evt.InitEvent(nameString, bubble, true);
                evtTarget.DispatchEvent(evt);
            }
        }

        
    }
}
