/*
 * Lets a user pick an element in a GeckoFx browser and also find and outline elements on request.
 * DOM mouse moves outline the element under the pointer with four thin absolutely positioned divs
 * (top, bottom, right, left) and publish its attributes as a two-column DataTable through events.
 * A mouse-up cancels the click that follows, fixes the outline and stops tracking. The divs carry
 * ids built from a per-instance prefix; they are inserted at the end of the body when a document
 * completes or on demand, and hidden before each redraw. The _isNavigating flag gates all mouse
 * handling: it starts true, the public ElementHighlight(false) opens it, and a pick closes it
 * again. InitEvent must run before any mouse event reaches this class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Gecko;
using Gecko.DOM;
using Gecko.Events;
using LpSdk.Enum;
using LpSdk.Struct;

namespace LpBrowser.FireFox
{
    /// <summary>
    /// 获取HtmlElement内容
    /// </summary>
    /// <param name="dt">HtmlElement属性内容</param>
    /// <param name="htmlElement"></param>
    public delegate void GetHtmlElementDelegate(DataTable dt, GeckoHtmlElement htmlElement);

    /// <summary>
    /// Raised with the element under the pointer each time its attributes are gathered, before the
    /// attribute table is built.
    /// </summary>
    public delegate void SelectHtmlEmentDelegate(GeckoHtmlElement geckoHtmlElement);

    /// <summary>
    /// Raised after every DOM mouse-up, even when the mouse handling itself returned early.
    /// </summary>
    public delegate void WbDomMouseUpDelegate();

    /// <summary>
    /// 元素高亮清除后的回调
    /// </summary>
    public delegate void ElementHighlightDelegate();

    /// <summary>
    /// 元素选择（FireFox）
    /// </summary>
    public class GeckoFxHelper
    {
        #region 元素选择（FireFox）

        /// <summary>
        /// Browser whose DOM events drive selection; replacing it through the property does not
        /// move subscriptions made by InitEvent.
        /// </summary>
        private GeckoWebBrowser _mWebBrowser;

        /// <summary>
        /// Element from the last DOM mouse event's target; null when the target is not an HTML
        /// element or after the public ElementHighlight clears it.
        /// </summary>
        private GeckoHtmlElement _geckoHtmlElement;

        /// <summary>
        /// Cached top overlay div of the document last highlighted; it is looked up again on
        /// DocumentCompleted and on every highlight, because each new document holds its own divs.
        /// </summary>
        private GeckoHtmlElement _geckoHtmlElementTop;

        private GeckoHtmlElement _geckoHtmlElementBottom;

        private GeckoHtmlElement _geckoHtmlElementRight;

        private GeckoHtmlElement _geckoHtmlElementLeft;

        /// <summary>
        /// Horizontal scroll offset, the larger of the body's and the document element's, added to
        /// viewport-relative client rects so the absolutely positioned divs land in document
        /// coordinates.
        /// </summary>
        private int _mScrollLeft;

        /// <summary>
        /// Vertical counterpart of _mScrollLeft, taken the same way.
        /// </summary>
        private int _mScrollTop;

        public GeckoWebBrowser WebBrowser
        {
            get { return _mWebBrowser; }
            set { _mWebBrowser = value; }
        }

        /// <summary>
        /// 获取HtmlElement内容
        /// </summary>
        public event GetHtmlElementDelegate OnGetHtmlElementEvent;

        /// <summary>
        /// Fires with the raw element before OnGetHtmlElementEvent; both are raised from
        /// GetHtmlElement.
        /// </summary>
        public event SelectHtmlEmentDelegate OnSelectHtmlEmentEvent;

        /// <summary>
        /// Fires after each mouse-up has been passed to the element handling.
        /// </summary>
        public event WbDomMouseUpDelegate OnWbDomMouseUpEvent;

        /// <summary>
        /// Fires only when the public ElementHighlight is called with false, that is when selection
        /// is switched on.
        /// </summary>
        public event ElementHighlightDelegate OnElementHighlightEvent;


        /// <summary>
        /// A fresh Guid in the prefix keeps the overlay ids from clashing with page ids and with
        /// other helper instances on the same page. Each div starts hidden, sits at z-index 100000
        /// and has a border on one side only, so a div with a 0.5px height or width draws as a
        /// single line.
        /// </summary>
        public GeckoFxHelper(GeckoWebBrowser webBrowser)
        {
            _mWebBrowser = webBrowser;
            Guid guid = Guid.NewGuid();
            _lvbot = "lvbot" + guid.ToString();
            _mDivTopString = "<div id=\"" + _lvbot + "Top\" style=\"display:none;position:absolute;border-bottom: 1px solid #0000FF;z-index:100000;\"></div>";
            _mDivBottomString = "<div id=\"" + _lvbot + "Bottom\" style=\"display:none;position:absolute;border-top: 1px solid #0000FF;z-index:100000;\"></div>";
            _mDivRightString = "<div id=\"" + _lvbot + "Right\" style=\"display:none;position:absolute;border-left: 1px solid #0000FF;z-index:100000;\"></div>";
            _mDivLeftString = "<div id=\"" + _lvbot + "Left\" style=\"display:none;position:absolute;border-right: 1px solid #0000FF;z-index:100000;\"></div>";
        }

        /// <summary>
        /// Call once after construction; each further call adds another subscription, and every
        /// event would then be handled that many times.
        /// </summary>
        public void InitEvent()
        {
            _mWebBrowser.DomMouseMove += webBrowser_DomMouseMove;
            _mWebBrowser.DomMouseUp += webBrowser_DomMouseUp;
            _mWebBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
            _mWebBrowser.StatusTextChanged += webBrowser_StatusTextChanged;
        }

        /// <summary>
        /// Id prefix of the four overlay divs; also used to recognise them under the pointer and to
        /// cut them out of the HTML strings that are published.
        /// </summary>
        private readonly string _lvbot = String.Empty;

        private string _mDivTopString = String.Empty;

        private string _mDivBottomString = String.Empty;

        private string _mDivRightString = String.Empty;

        private string _mDivLeftString = String.Empty;

        /// <summary>
        /// Starts true, so no mouse move or click is processed until ElementHighlight(false) is
        /// called; a completed pick sets it back to true.
        /// </summary>
        private bool _isNavigating = true;


        /// <summary>
        /// Reads no target from the WinForms event; it reruns Move handling for the element last
        /// stored from a DOM event.
        /// </summary>
        private void _mWebBrowser_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            HtmlElementEvent(HtmlElementEventEnum.Move, e.Button == System.Windows.Forms.MouseButtons.None);
        }

        private void webBrowser_StatusTextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 加载默认元素高亮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webBrowser_DocumentCompleted(object sender, EventArgs e)
        {
            // Looks up the overlay divs in the newly loaded document and appends any missing one
            // at the end of the body. Freshly inserted divs are not stored in the cached fields
            // here; the highlight path queries them again before use.
            GeckoDocument document = _mWebBrowser.Document;
            if (document == null) return;
            _geckoHtmlElementTop = ((GeckoDomDocument)document).GetElementById(_lvbot + "Top") as GeckoHtmlElement;
            _geckoHtmlElementBottom = ((GeckoDomDocument)document).GetElementById(_lvbot + "Bottom") as GeckoHtmlElement;
            _geckoHtmlElementRight = ((GeckoDomDocument)document).GetElementById(_lvbot + "Right") as GeckoHtmlElement;
            _geckoHtmlElementLeft = ((GeckoDomDocument)document).GetElementById(_lvbot + "Left") as GeckoHtmlElement;

            // With no body yet nothing is inserted here, and the divs are added later by
            // ElementHighlight when an element is first outlined.
            if (_mWebBrowser.Document.Body != null)
            {
                if (_geckoHtmlElementTop == null)
                {
                    _mWebBrowser.Document.Body.InsertAdjacentHTML("beforeEnd", _mDivTopString);
                }
                if (_geckoHtmlElementBottom == null)
                {
                    _mWebBrowser.Document.Body.InsertAdjacentHTML("beforeEnd", _mDivBottomString);
                }
                if (_geckoHtmlElementRight == null)
                {
                    _mWebBrowser.Document.Body.InsertAdjacentHTML("beforeEnd", _mDivRightString);
                }
                if (_geckoHtmlElementLeft == null)
                {
                    _mWebBrowser.Document.Body.InsertAdjacentHTML("beforeEnd", _mDivLeftString);
                }
            }
        }



        /// <summary>
        /// Click handling runs first so the one-shot DomClick canceller is attached before the
        /// browser raises the click for this release.
        /// </summary>
        private void webBrowser_DomMouseUp(object sender, DomMouseEventArgs e)
        {
            HtmlElementEvent(HtmlElementEventEnum.Click, e);
            if (OnWbDomMouseUpEvent != null) OnWbDomMouseUpEvent();
        }

        private void webBrowser_DomMouseMove(object sender, DomMouseEventArgs e)
        {
            HtmlElementEvent(HtmlElementEventEnum.Move, e);
        }

        /// <summary>
        /// A target that is not a GeckoHtmlElement casts to null, and the bool overload then
        /// returns without doing anything.
        /// </summary>
        private void HtmlElementEvent(HtmlElementEventEnum elementEventEnum, DomMouseEventArgs domMouseEventArgs)
        {
            _geckoHtmlElement = domMouseEventArgs.Target.CastToGeckoElement() as GeckoHtmlElement;
            // isButtonNone is true when the event reports GeckoMouseButton.None; for Click it
            // decides whether the pick is fixed.
            HtmlElementEvent(elementEventEnum, domMouseEventArgs.Button == GeckoMouseButton.None);
        }
        /// <summary>
        /// 获得点击元素
        /// </summary>
        private void HtmlElementEvent(HtmlElementEventEnum elementEventEnum, bool isButtonNone)
        {
            // Nothing happens while the gate is closed, which covers the time before selection is
            // switched on and after a pick.
            if (_isNavigating) return;
            if (_geckoHtmlElement == null)
            {
                return;
            }

            // A prefix match on the id; for example an element with id equal to the prefix
            // followed by "Right" is one of the overlay lines and is ignored, so the outline never
            // selects itself.
            if (_geckoHtmlElement.Id.IndexOf(_lvbot + "Top") == 0 ||
                _geckoHtmlElement.Id.IndexOf(_lvbot + "Bottom") == 0 ||
                _geckoHtmlElement.Id.IndexOf(_lvbot + "Right") == 0 ||
                _geckoHtmlElement.Id.IndexOf(_lvbot + "Left") == 0)
            {
                return; //鼠标悬浮在高亮Div上 不做任何点击处理
            }
            if (elementEventEnum == HtmlElementEventEnum.Move)
            {
                // Attributes are published here, and ElementHighlight gets isElement true so it
                // does not publish them a second time; isFound false gives the thin blue outline.
                GetHtmlElement(_geckoHtmlElement);
                ElementHighlight(_geckoHtmlElement.OwnerDocument, _geckoHtmlElement, false, true);
            }
            else if (elementEventEnum == HtmlElementEventEnum.Click)
            {
                // A one-shot DomClick handler is attached so the click that follows this mouse-up
                // is cancelled and the page does not act on the pick. It detaches itself after
                // firing once, and one left from a mouse-up with no click is replaced, not added to.
                _mWebBrowser.DomClick -= _mWebBrowser_DomClick;
                _mWebBrowser.DomClick += _mWebBrowser_DomClick;
                // Only when the event reports no button is the element outlined (isElement
                // defaults to false, so its attributes are published again) and the gate closed;
                // the outline then stays until the next clear.
                if (isButtonNone)
                {
                    ElementHighlight(_geckoHtmlElement.OwnerDocument, _geckoHtmlElement);
                    _isNavigating = true;
                }
            }
        }

        /// <summary>
        /// Cancels the page's default action and stops the click from propagating, then removes
        /// itself so later clicks reach the page as usual.
        /// </summary>
        private void _mWebBrowser_DomClick(object sender, DomMouseEventArgs e)
        {
            e.PreventDefault();
            e.StopPropagation();
            _mWebBrowser.DomClick -= _mWebBrowser_DomClick;
        }

        /// <summary>
        /// 元素属性获取
        /// </summary>
        /// <param name="geckoHtmlElement"></param>
        private void GetHtmlElement(GeckoHtmlElement geckoHtmlElement)
        {
            // The selection event is raised even when nobody listens for the table.
            if (geckoHtmlElement == null) return;
            if (OnSelectHtmlEmentEvent != null) OnSelectHtmlEmentEvent(geckoHtmlElement);
            // The table is built only when a listener exists; its rows, in order, are id, name,
            // TagName, ClassName, Type, innerHtml, OuterHtml, TextContent, Xpath and IframeIndex,
            // each with a Name and a Value column.
            if (OnGetHtmlElementEvent != null)
            {
                //创建表格传输数据
                DataTable elementTable = new DataTable();
                elementTable.Columns.Add("Name");
                elementTable.Columns.Add("Value");
                DataRowCollection dataRowCollection = elementTable.Rows;
                dataRowCollection.Add("id", geckoHtmlElement.Id);

                string name = string.Empty;
                // Any exception while reading the name attribute goes to debug output and the name
                // row is then written as an empty string.
                try
                {
                    if (geckoHtmlElement.GetAttribute("name") != null) name = geckoHtmlElement.GetAttribute("name").ToString(); //元素Name属性
                }
                catch (Exception e)
                {
                    Debug.Write(e.Message);
                }
                dataRowCollection.Add("name", name);

                string tagName = geckoHtmlElement.TagName;
                dataRowCollection.Add("TagName", tagName); //元素标签
                dataRowCollection.Add("ClassName", geckoHtmlElement.ClassName);

                // For INPUT the type attribute is used, or "" when absent; for any other tag the
                // lowercased tag name is used, so an input with type "text" gives "text" and a DIV
                // gives "div".
                var type = geckoHtmlElement.GetAttribute("type") ?? "";

                if (tagName != "INPUT")
                {
                    type = geckoHtmlElement.TagName.ToLower();
                }
                dataRowCollection.Add("Type", type); //元素类型

                // The overlay divs sit at the end of the body, so the inner HTML of the body or an
                // ancestor would include them; they are cut out before publishing.
                var innerHtml = geckoHtmlElement.InnerHtml; //元素值

                if (innerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"") != -1)
                {
                    // The removed span ends after "</div>", hence the 6 added to the length; for
                    // example an opening tag at 100 and "</div>" at 180 give Substring(100, 86).
                    var index = innerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"");
                    var endIndex = innerHtml.IndexOf("</div>", index);
                    var s = innerHtml.Substring(index, endIndex - index + 6);
                    // Replace drops every occurrence of that exact text, not only the first.
                    innerHtml = innerHtml.Replace(s, "");
                    // The other three divs are cut the same way, each from its own opening tag,
                    // because their sizes and positions differ from the Top div's.
                    foreach (var side in new[] { "Bottom", "Right", "Left" })
                    {
                        index = innerHtml.IndexOf("<div id=\"" + _lvbot + side + "\"");
                        if (index != -1) innerHtml = innerHtml.Remove(index, innerHtml.IndexOf("</div>", index) - index + 6);
                    }
                }

                dataRowCollection.Add("innerHtml", innerHtml);

                var outerHtml = geckoHtmlElement.OuterHtml;
                // Same removal for the outer HTML, so an element that contains the overlays
                // publishes markup free of them.
                if (outerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"", StringComparison.Ordinal) != -1)
                {
                    var index = outerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"");
                    var endIndex = outerHtml.IndexOf("</div>", index);
                    var s = outerHtml.Substring(index, endIndex - index + 6);
                    outerHtml = outerHtml.Replace(s, "");
                    foreach (var side in new[] { "Bottom", "Right", "Left" })
                    {
                        index = outerHtml.IndexOf("<div id=\"" + _lvbot + side + "\"");
                        if (index != -1) outerHtml = outerHtml.Remove(index, outerHtml.IndexOf("</div>", index) - index + 6);
                    }
                }
                dataRowCollection.Add("OuterHtml", outerHtml);
                dataRowCollection.Add("TextContent", geckoHtmlElement.TextContent); //元素文本内容
                dataRowCollection.Add("Xpath", geckoHtmlElement.CalculateXpathOfElement(null));
                // Empty for an element in the top window; otherwise the frame index path built by
                // GetIframeIndex.
                dataRowCollection.Add("IframeIndex", GetIframeIndex(geckoHtmlElement));

                //数据传到事件外部（主界面）
                OnGetHtmlElementEvent(elementTable, geckoHtmlElement);
            }
        }

        /// <summary>
        /// 元素高亮
        /// </summary>
        /// <param name="geckoDocument"></param>
        /// <param name="geckoHtmlElement"></param>
        /// <param name="isFound">移除元素时 方向切换 颜色变化false:蓝/ true:绿</param>
        /// <param name="isElement">isElement:是不是选中的选中的元素 不是可以获取元素属性</param>
        private void ElementHighlight(GeckoDocument geckoDocument, GeckoHtmlElement geckoHtmlElement, bool isFound = false, bool isElement = false)
        {
            // Hides every overlay div in the browser's main document and the documents listed
            // under it first, so each call leaves at most this one element outlined.
            ElementHighlight(_mWebBrowser.Document);
            if (geckoHtmlElement != null)
            {
                // isElement false means the attributes have not been published yet, so they are
                // gathered here.
                if (!isElement)
                {
                    GetHtmlElement(geckoHtmlElement);
                }

                // The divs are looked up in the element's own document, which may differ from the
                // main one, and inserted there and queried again when missing.
                _geckoHtmlElementTop = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Top") as GeckoHtmlElement;
                _geckoHtmlElementBottom = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Bottom") as GeckoHtmlElement;
                _geckoHtmlElementRight = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Right") as GeckoHtmlElement;
                _geckoHtmlElementLeft = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Left") as GeckoHtmlElement;

                if (_geckoHtmlElementTop == null)
                {
                    geckoDocument.Body.InsertAdjacentHTML("beforeEnd", _mDivTopString);
                    _geckoHtmlElementTop = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Top") as GeckoHtmlElement;
                }
                if (_geckoHtmlElementBottom == null)
                {
                    geckoDocument.Body.InsertAdjacentHTML("beforeEnd", _mDivBottomString);
                    _geckoHtmlElementBottom = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Bottom") as GeckoHtmlElement;
                }
                if (_geckoHtmlElementRight == null)
                {
                    geckoDocument.Body.InsertAdjacentHTML("beforeEnd", _mDivRightString);
                    _geckoHtmlElementRight = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Right") as GeckoHtmlElement;
                }
                if (_geckoHtmlElementLeft == null)
                {
                    geckoDocument.Body.InsertAdjacentHTML("beforeEnd", _mDivLeftString);
                    _geckoHtmlElementLeft = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Left") as GeckoHtmlElement;
                }

                // Either the body or the document element may carry the scroll position, so the
                // larger of the two is kept; body 0 and document element 250 give 250.
                _mScrollLeft = geckoDocument.Body.ScrollLeft;
                _mScrollTop = geckoDocument.Body.ScrollTop;
                var documentElement = ((GeckoDomDocument)geckoDocument).DocumentElement as GeckoHtmlElement;
                _mScrollLeft = documentElement.ScrollLeft > _mScrollLeft ? documentElement.ScrollLeft : _mScrollLeft;
                _mScrollTop = documentElement.ScrollTop > _mScrollTop ? documentElement.ScrollTop : _mScrollTop;
                // An element with no client rects has no box to outline, so the divs stay hidden
                // from the clear above.
                if (geckoHtmlElement.ClientRects.Length == 0)
                {
                    return;
                }
                // The first client rect is relative to the viewport; adding the scroll offsets
                // turns it into page coordinates for the absolutely positioned divs.
                var rectangle = geckoHtmlElement.ClientRects[0];
                var width = geckoHtmlElement.OffsetWidth;
                var height = geckoHtmlElement.OffsetHeight;
                // A zero offset height falls back to the scroll height so the outline still has a
                // vertical extent.
                if (height == 0)
                {
                    height = geckoHtmlElement.ScrollHeight;
                }
                // The root html element and the body are matched by runtime type name, and their
                // scroll size is used so the outline spans the whole content rather than the
                // visible part.
                Type type = geckoHtmlElement.GetType();
                if (type.Name == "GeckoHtmlHtmlElement")
                {//全文选择
                    width = geckoHtmlElement.ScrollWidth;
                    height = geckoHtmlElement.ScrollHeight;
                }
                else if (type.Name == "GeckoBodyElement")
                {
                    width = geckoHtmlElement.ScrollWidth;
                    height = geckoHtmlElement.ScrollHeight;
                }
                // The top line sits 1px above the element with width minus one, for example rect
                // top 100, left 20, width 200 and no scroll give left 20px, top 99px and width
                // 199px.
                if (_geckoHtmlElementTop != null)
                {
                    _geckoHtmlElementTop.Style.SetPropertyValue("left", (rectangle.Left + _mScrollLeft) + "px");
                    _geckoHtmlElementTop.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop - 1) + "px");
                    _geckoHtmlElementTop.Style.SetPropertyValue("width", (width - 1) + "px");
                    _geckoHtmlElementTop.Style.SetPropertyValue("height", "0.5px");
                    _geckoHtmlElementTop.Style.SetPropertyValue("display", "block");
                    // After the div is shown its real viewport position is measured; if it differs
                    // from the intended rect.Top - 1, the style top is moved back by the
                    // difference, for example measured 107 against intended 99 gives a shift of 8
                    // and a top of 91px.
                    var measuredTop = _geckoHtmlElementTop.ClientRects[0].Top;
                    if (measuredTop != rectangle.Top - 1)
                    {
                        var topShift = measuredTop - (rectangle.Top - 1);
                        _geckoHtmlElementTop.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop - 1 - topShift) + "px");
                    }


                    // The bottom line sits at rect.Top + height - 1 with full width, for example
                    // top 100 and height 50 give 149px, and it is corrected the same way as the
                    // top line.
                    _geckoHtmlElementBottom.Style.SetPropertyValue("left", (rectangle.Left + _mScrollLeft) + "px");
                    _geckoHtmlElementBottom.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop + height - 1) + "px");
                    _geckoHtmlElementBottom.Style.SetPropertyValue("width", width + "px");
                    _geckoHtmlElementBottom.Style.SetPropertyValue("height", "0.5px");
                    _geckoHtmlElementBottom.Style.SetPropertyValue("display", "block");
                    var measuredBottom = _geckoHtmlElementBottom.ClientRects[0].Top;
                    if (measuredBottom != rectangle.Top + height - 1)
                    {
                        var bottomShift = measuredBottom - (rectangle.Top + height - 1);
                        _geckoHtmlElementBottom.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop + height - 1 - bottomShift) + "px");
                    }

                    // The right line starts at rect.Left + width - 1 and spans the height; its
                    // correction compares the measured top with rect.Top.
                    _geckoHtmlElementRight.Style.SetPropertyValue("left", (rectangle.Left + _mScrollLeft + width - 1) + "px");
                    _geckoHtmlElementRight.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop) + "px");
                    _geckoHtmlElementRight.Style.SetPropertyValue("width", "0.5px");
                    _geckoHtmlElementRight.Style.SetPropertyValue("height", height + "px");
                    _geckoHtmlElementRight.Style.SetPropertyValue("display", "block");
                    var measuredRight = _geckoHtmlElementRight.ClientRects[0].Top;
                    if (measuredRight != rectangle.Top)
                    {
                        var rightShift = measuredRight - rectangle.Top;
                        _geckoHtmlElementRight.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop - rightShift) + "px");
                    }

                    // The left line sits 1px left of the element; the border colours are set only
                    // inside this block.
                    if (_geckoHtmlElementLeft != null)
                    {
                        _geckoHtmlElementLeft.Style.SetPropertyValue("left", (rectangle.Left + _mScrollLeft - 1) + "px");
                        _geckoHtmlElementLeft.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop) + "px");
                        _geckoHtmlElementLeft.Style.SetPropertyValue("width", "0.5px");
                        _geckoHtmlElementLeft.Style.SetPropertyValue("height", "" + height + "px");
                        _geckoHtmlElementLeft.Style.SetPropertyValue("display", "block");
                        var measuredLeft = _geckoHtmlElementLeft.ClientRects[0].Top;
                        if (measuredLeft != rectangle.Top)
                        {
                            var leftShift = measuredLeft - rectangle.Top;
                            _geckoHtmlElementLeft.Style.SetPropertyValue("top", (rectangle.Top + _mScrollTop - leftShift) + "px");

                        }

                        // Mouse tracking passes isFound false and gets 1px blue lines; the
                        // ElementExists methods pass true and get 2px green lines.
                        if (!isFound)
                        {
                            _geckoHtmlElementTop.Style.SetPropertyValue("border-bottom", " 1px solid #0000FF");
                            _geckoHtmlElementBottom.Style.SetPropertyValue("border-top", " 1px solid #0000FF");
                            _geckoHtmlElementRight.Style.SetPropertyValue("border-left", " 1px solid #0000FF");
                            _geckoHtmlElementLeft.Style.SetPropertyValue("border-right", " 1px solid #0000FF");
                        }
                        else
                        {//设置蓝绿切换
                            _geckoHtmlElementTop.Style.SetPropertyValue("border-bottom", " 2px solid #10a007");
                            _geckoHtmlElementBottom.Style.SetPropertyValue("border-top", " 2px solid #10a007");
                            _geckoHtmlElementRight.Style.SetPropertyValue("border-left", " 2px solid #10a007");
                            _geckoHtmlElementLeft.Style.SetPropertyValue("border-right", " 2px solid #10a007");
                        }
                    }

                }
            }
        }


        /// <summary>
        /// iframe 递归清除所有的高亮元素
        /// </summary>
        /// <param name="geckoDocument"></param>
        private void ElementHighlight(GeckoDocument geckoDocument)
        {
            // Hides the four divs of this document and resets their position and size to zero; any
            // div that is absent is skipped.
            if (geckoDocument == null) return;
            var geckoHtmlElementTop = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Top") as GeckoHtmlElement;
            if (geckoHtmlElementTop != null)
            {
                geckoHtmlElementTop.Style.SetPropertyValue("display", "none");
                geckoHtmlElementTop.Style.SetPropertyValue("left", "0px");
                geckoHtmlElementTop.Style.SetPropertyValue("top", "0px");
                geckoHtmlElementTop.Style.SetPropertyValue("width", "0px");
                geckoHtmlElementTop.Style.SetPropertyValue("height", "0px");
            }
            var geckoHtmlElementBottom = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Bottom") as GeckoHtmlElement;
            if (geckoHtmlElementBottom != null)
            {
                geckoHtmlElementBottom.Style.SetPropertyValue("display", "none");
                geckoHtmlElementBottom.Style.SetPropertyValue("left", "0px");
                geckoHtmlElementBottom.Style.SetPropertyValue("top", "0px");
                geckoHtmlElementBottom.Style.SetPropertyValue("width", "0px");
                geckoHtmlElementBottom.Style.SetPropertyValue("height", "0px");
            }
            var geckoHtmlElementRight = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Right") as GeckoHtmlElement;
            if (geckoHtmlElementRight != null)
            {
                geckoHtmlElementRight.Style.SetPropertyValue("display", "none");
                geckoHtmlElementRight.Style.SetPropertyValue("left", "0px");
                geckoHtmlElementRight.Style.SetPropertyValue("top", "0px");
                geckoHtmlElementRight.Style.SetPropertyValue("width", "0px");
                geckoHtmlElementRight.Style.SetPropertyValue("height", "0px");
            }
            var geckoHtmlElementLeft = ((GeckoDomDocument)geckoDocument).GetElementById(_lvbot + "Left") as GeckoHtmlElement;
            if (geckoHtmlElementLeft != null)
            {
                geckoHtmlElementLeft.Style.SetPropertyValue("display", "none");
                geckoHtmlElementLeft.Style.SetPropertyValue("left", "0px");
                geckoHtmlElementLeft.Style.SetPropertyValue("top", "0px");
                geckoHtmlElementLeft.Style.SetPropertyValue("width", "0px");
                geckoHtmlElementLeft.Style.SetPropertyValue("height", "0px");
            }

            // Repeats the clear for each document GeckoHelpers.GetGeckoDocumentList returns for
            // this one, so nested documents are handled too.
            var geckoDocumentList = GeckoHelpers.GetGeckoDocumentList(geckoDocument);
            for (var i = 0; i < geckoDocumentList.Count; i++)
            {
                ElementHighlight(geckoDocumentList[i]);
            }

        }

        /// <summary>
        /// 清除所有的高亮元素
        /// </summary>
        public void ElementHighlight(bool isNavigating = true)
        {
            // Forgets the current element, hides the cached divs, then clears the whole document
            // tree.
            _geckoHtmlElement = null;
            try
            {
                // If any cached div is still null, the exception is swallowed and the rest of the
                // block, including the recursive clear, is skipped.
                _geckoHtmlElementTop.Style.SetPropertyValue("display", "none");
                _geckoHtmlElementBottom.Style.SetPropertyValue("display", "none");
                _geckoHtmlElementRight.Style.SetPropertyValue("display", "none");
                _geckoHtmlElementLeft.Style.SetPropertyValue("display", "none");
                ElementHighlight(_mWebBrowser.Document);
            }
            catch (Exception)
            {
            }

            // The argument becomes the new gate: false switches tracking on and raises
            // OnElementHighlightEvent, while the default true stops tracking.
            _isNavigating = isNavigating;

            if (!_isNavigating)
            {
                if (OnElementHighlightEvent != null) OnElementHighlightEvent();
            }
        }

        /// <summary>
        /// 获取IframeIndex
        /// </summary>
        /// <param name="selectedElement"></param>
        /// <returns></returns>
        public String GetIframeIndex(GeckoHtmlElement selectedElement)
        {
            // Returns "" for a null element or one whose document belongs to the top window.
            var iframeIndex = "";
            if (selectedElement == null || selectedElement.OwnerDocument.DefaultView.IsTopWindow())
            {
                return "";
            }
            var host = selectedElement.OwnerDocument;
            using (host)
            {
                using (var view = host.DefaultView)
                {
                    GeckoWindow ifHost = null;
                    try
                    {
                        // When reading the parent window throws, the element's own window is used
                        // in its place.
                        ifHost = view.Parent;
                    }
                    catch (Exception)
                    {
                        ifHost = view;
                    }
                    if (ifHost != null)
                    {
                        using (var htmlDocument = ifHost.Document)
                        {

                            foreach (GeckoIFrameElement current in htmlDocument.GetElementsByTagName("iframe"))
                            {
                                if (current.ContentWindow.Document.Equals(host))
                                {
                                    break;
                                }
                            }

                            if (String.IsNullOrEmpty(iframeIndex))
                            {
                                foreach (GeckoFrameElement current in htmlDocument.GetElementsByTagName("frame"))
                                {
                                    if (current.ContentWindow.Document.Equals(host))
                                    {
                                        iframeIndex = current.GetUniqueXpath();
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            //得到当前iframe在父文档中的下标路径
            var indexPath = "";

            // Any exception in this block is swallowed and whatever path was built before it is
            // returned.
            try
            {
                var mWindow = selectedElement.OwnerDocument.DefaultView;
                GeckoWindow ifWindow = null;
                try
                {
                    ifWindow = mWindow.Parent;
                }
                catch (Exception)
                {
                    ifWindow = mWindow;
                }

                if (ifWindow != null)
                {
                    // The selected element's document is compared with each document listed under
                    // the parent window by size, outer HTML and address.
                    var mainHtmlElement = mWindow.Document.DocumentElement as GeckoHtmlElement;
                    var ifHtmlElement = ifWindow.Document.DocumentElement as GeckoHtmlElement;
                    var htmlDocument = ifWindow.Document as GeckoDocument;
                    var frameList = GeckoHelpers.GetGeckoDocumentList(htmlDocument);
                    for (int j = 0; j < frameList.Count; j++)
                    {
                        var domDocument = frameList[j];
                        var geckoHtmlElement = domDocument.DocumentElement as GeckoHtmlElement;
                        if (geckoHtmlElement == null)
                        {
                            continue;
                        }
                        if (mainHtmlElement.OffsetHeight == geckoHtmlElement.OffsetHeight &&
                            mainHtmlElement.OffsetWidth == geckoHtmlElement.OffsetWidth &&
                            mainHtmlElement.OuterHtml == geckoHtmlElement.OuterHtml &&
                            mWindow.Document.Location.Href == domDocument.Location.Href)
                        {
                            // Every match is prepended as its index and a comma; a single match at
                            // index 2 gives "2,", and two identical frames at 1 and 3 give "3,1,".
                            indexPath = j + "," + indexPath;
                        }
                    }
                }
            }
            catch
            {
            }
            return indexPath;
        }

        /// <summary>
        /// 查找dom元素是否存在
        /// </summary>
        /// <param name="iframeIndex">iframe下标集合</param>
        /// <param name="sclist">元素查找条件集合</param>
        /// <param name="tagName">元素标签名</param>
        /// <param name="controlIndex">元素下标</param>
        /// <param name="msg">返回消息</param>
        /// <returns>返回dom元素数量 0为无</returns>
        public int ElementExists(string iframeIndex, List<SearchElement> sclist, string tagName, ref int controlIndex, ref string msg)
        {
            // GeckoHelpers.GetIhtmlDocument2 resolves the document named by the frame index path;
            // a null result sets the message and returns 0.
            var geckoDocument = _mWebBrowser.Document;
            geckoDocument = GeckoHelpers.GetIhtmlDocument2(geckoDocument, iframeIndex);
            if (geckoDocument != null)
            {
                var geckoHtmlElementList = GeckoHelpers.GetElementList(geckoDocument, sclist, tagName);
                // The index is adjusted through ref so the caller sees the one used; with 3
                // matches an index of 5 becomes 0, -1 becomes 0, and other negative values pass
                // unchanged.
                if (controlIndex >= geckoHtmlElementList.Count)
                {
                    controlIndex = 0;
                }
                if (controlIndex == -1) controlIndex = 0;
                if (geckoHtmlElementList.Count > 0)
                {
                    var current = geckoHtmlElementList[controlIndex];
                    // Outlined in green with isElement false, so its attributes are published too.
                    ElementHighlight(geckoDocument, current, true);
                }
                // A found document with no matches returns 0 without setting msg; the message is
                // set only when no document is found.
                return geckoHtmlElementList.Count; //元素数量
            }
            msg = "未查找到元素";
            return 0;
        }

        /// <summary>
        /// 查找元素是否存在并根据下标高亮元素
        /// </summary>
        /// <param name="lst"></param>
        /// <param name="controlIndex"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int ElementExists(List<GeckoHtmlElement> lst, ref int controlIndex, ref string msg)
        {
            // A null list or a browser with no document sets the message and returns 0; an empty
            // list returns 0 with msg untouched.
            if (lst != null)
            {
                var geckoDocument = _mWebBrowser.Document;
                if (geckoDocument != null)
                {
                    if (controlIndex >= lst.Count)
                    {
                        controlIndex = 0;
                    }
                    if (controlIndex == -1) controlIndex = 0;
                    if (lst.Count > 0)
                    {
                        var current = lst[controlIndex];
                        try
                        {
                            // A failure while scrolling is ignored and the element is still
                            // outlined.
                            current.ScrollIntoView(true);
                        }
                        catch (Exception)
                        {
                            //忽略
                        }
                        // Green outline with isElement true, so no attributes are published for a
                        // list element.
                        ElementHighlight(current.OwnerDocument, current, true, true);
                    }
                    return lst.Count; //元素数量
                }
            }

            msg = "未查找到元素";
            return 0;
        }
        /// <summary>
        /// 查找元素是否存在并高亮多个元素
        /// </summary>
        /// <param name="lst">ElementS</param>
        /// <param name="msg">ErroMsg</param>
        /// <returns></returns>
        public int ElementExists(List<GeckoHtmlElement> lst, ref string msg)
        {
            // Unlike the overload above, the index is not adjusted and a scrolling exception is
            // not caught.
            if (lst != null)
            {
                var geckoDocument = _mWebBrowser.Document;
                if (geckoDocument != null)
                {
                    // Each ElementHighlight call first hides every overlay, so after the loop the
                    // outline rests on the last element of the list, which is also the one
                    // scrolled into view last.
                    foreach (var geckoHtmlElement in lst)
                    {
                        geckoHtmlElement.ScrollIntoView(true);
                        ElementHighlight(geckoHtmlElement.OwnerDocument, geckoHtmlElement, true, true);
                    }
                    return lst.Count; //元素数量
                }
            }
            msg = "未查找到元素";
            return 0;
        }
        #endregion


    }
}
