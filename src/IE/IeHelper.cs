/*
 * Lets a user point at elements in an embedded IE browser control, reports and outlines them, and
 * finds elements again by XPath or by attribute rules. After InitEvent hooks the control's events,
 * mouse moves are ignored while _isNavigating is true. The public ElementHighlight(false) turns
 * tracking on, and a mouse-up on a page element turns it off again. While tracking is on, each
 * hovered element is reported to subscribers as a DataTable of name/value rows and outlined by
 * four absolutely positioned divs whose ids share a per-instance GUID prefix. Those divs are added
 * to the page body when needed, kept in four fields, and hidden again before every new outline.
 * Static members locate elements, read or write attributes through reflection, and capture element
 * images.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using csExWB;
using IfacesEnumsStructsClasses;
using LpBrowser.FireFox;
using LpBrowser.IE.Xpath;
using LpSdk;
using LpSdk.Enum;
using LpSdk.Struct;

namespace LpBrowser.IE
{
    /// <summary>
    /// One instance serves one browser control. Each instance has its own id prefix, so two
    /// instances on the same control draw separate sets of outline divs.
    /// </summary>
    public class IeHelper
    {


        /// <summary>
        /// Id prefix for the outline divs, set once in the constructor to "lvbot" plus a new GUID.
        /// Each side's id is this prefix plus Top, Bottom, Right or Left. The prefix is how mouse
        /// events on the outline itself are told apart from events on page elements.
        /// </summary>
        private readonly string _lvbot = string.Empty;
        /// <summary>
        /// Each raise below first checks for null, so any of these four events may be left without
        /// subscribers.
        /// </summary>
        public event GetIeHtmlElementDelegate OnGetIeHtmlElementEvent;
        public event WbDomMouseUpDelegate OnWbDomMouseUpEvent;
        public event ElementHighlightDelegate OnElementHighlightEvent;
        public event SelectIeHtmlEmentDelegate OnSelectIeHtmlEmentEvent; 
        /// <summary>
        /// Holds the element under the pointer from the last mouse event. It is set even while
        /// tracking is off and cleared by the public ElementHighlight.
        /// </summary>
        private IHTMLElement _ieHTMLElement;
        /// <summary>
        /// The four outline lines. They are looked up again from the target document on every
        /// outline, so they may point into a frame's document rather than the top one.
        /// </summary>
        private IHTMLElement ieHtmlElementTop;
        private IHTMLElement ieHtmlElementBottom;
        private IHTMLElement ieHtmlElementRight;
        private IHTMLElement ieHtmlElementLeft;

        /// <summary>
        /// Markup for each line: hidden, absolutely positioned, stacked high, and drawn only by the
        /// one border that faces the outlined element, so each div acts as a single 1px line.
        /// </summary>
        private string _mDivTopString = string.Empty;
        private string _mDivBottomString = string.Empty;
        private string _mDivRightString = string.Empty;
        private string _mDivLeftString = string.Empty;
        /// <summary>
        /// Page scroll offsets that are added to view coordinates when the lines are placed.
        /// ElementHighlight sets them on each outline.
        /// </summary>
        private int _mScrollLeft;
        private int _mScrollTop;


        /// <summary>
        /// Starts true, so hover tracking stays off until ElementHighlight(false) is called.
        /// </summary>
        private bool _isNavigating = true;

        /// <summary>
        /// Replacing the control after InitEvent leaves the event handlers attached to the old
        /// control, while the other methods use the new one.
        /// </summary>
        public cEXWB IeWebBrowser
        {
            get { return ieWebBrowser; }
            set { ieWebBrowser = value; }
        }
        private cEXWB ieWebBrowser = new cEXWB();

        #region 构造函数

        /// <summary>
        /// Builds the four div strings around a fresh prefix and inserts nothing into any page.
        /// InitEvent must be called afterwards to get hover tracking and the outline setup on each
        /// load.
        /// </summary>
        public IeHelper(cEXWB ieWebBrowser)
        {
            this.ieWebBrowser = ieWebBrowser;
            var gu = Guid.NewGuid();
            _lvbot = "lvbot" + gu;
            _mDivTopString = "<div id=\"" + _lvbot + "Top\" style=\"display:none;position:absolute;border-bottom: 1px solid #0000FF;z-index:100000;\"></div>";
            _mDivBottomString = "<div id=\"" + _lvbot + "Bottom\" style=\"display:none;position:absolute;border-top: 1px solid #0000FF;z-index:100000;\"></div>";
            _mDivRightString = "<div id=\"" + _lvbot + "Right\" style=\"display:none;position:absolute;border-left: 1px solid #0000FF;z-index:100000;\"></div>";
            _mDivLeftString = "<div id=\"" + _lvbot + "Left\" style=\"display:none;position:absolute;border-right: 1px solid #0000FF;z-index:100000;\"></div>";
        }

        #endregion


        /// <summary>
        /// Each call adds the handlers again, so calling it twice makes every event run twice.
        /// </summary>
        public void InitEvent()
        {
            ieWebBrowser.WBMouseMove += ieWebBrowser_WBMouseMove;
            ieWebBrowser.WBLButtonUp += ieWebBrowser_WBLButtonUp;
            ieWebBrowser.DocumentComplete += ieWebBrowser_DocumentComplete;
            ieWebBrowser.StatusTextChange += ieWebBrowser_StatusTextChange;
        }

        private void ieWebBrowser_StatusTextChange(object sender, StatusTextChangeEventArgs e)
        {

        }

        #region 事件

        /// <summary>
        /// On each completed load, looks for the outline divs in the active document and appends
        /// any missing one to the end of the first body element. For divs inserted here the fields
        /// stay null, and ElementHighlight looks them up again before drawing. A document without a
        /// body gets no divs.
        /// </summary>
        private void ieWebBrowser_DocumentComplete(object sender, DocumentCompleteEventArgs e)
        {

            IHTMLDocument3 ieHtmlDocument = ieWebBrowser.GetActiveDocument3();
            if (ieHtmlDocument == null) return;
            ieHtmlElementTop = ieHtmlDocument.getElementById(_lvbot +"Top");
            ieHtmlElementBottom = ieHtmlDocument.getElementById(_lvbot + "Bottom");
            ieHtmlElementRight = ieHtmlDocument.getElementById(_lvbot + "Right");
            ieHtmlElementLeft = ieHtmlDocument.getElementById(_lvbot + "Left");


            IHTMLElementCollection bodies = ieHtmlDocument.getElementsByTagName("body") as IHTMLElementCollection;
            if (bodies != null)
            {
                IHTMLElement body = null;
                // Only the first body element is used; the loop breaks after one item.
                foreach (object o in bodies)
                {
                    body = o as IHTMLElement;
                    break;
                }
                if (body != null)
                {

                    if (ieHtmlElementTop == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivTopString);
                    }
                    
                    if (ieHtmlElementBottom == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivBottomString);
                    }

                    if (ieHtmlElementRight == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivRightString);
                    }

                    if (ieHtmlElementLeft == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivLeftString);
                    }
                }
            }
        }

        /// <summary>
        /// The element event runs before subscribers hear of the click, so tracking has already
        /// stopped by then if the click was on a page element. Subscribers are told of every
        /// mouse-up, whether tracking was on or not.
        /// </summary>
        private void ieWebBrowser_WBLButtonUp(object sender, HTMLMouseEventArgs e)
        {
            HtmlElementEvent(HtmlElementEventEnum.MouseUp, e);
            if(OnWbDomMouseUpEvent!=null)
                OnWbDomMouseUpEvent();
        }

        private void ieWebBrowser_WBMouseMove(object sender, HTMLMouseEventArgs e)
        {
            HtmlElementEvent(HtmlElementEventEnum.MouseMove, e);
        }

        /// <summary>
        /// Shared path for mouse move and mouse up. An id that starts with one of this helper's
        /// side ids (IndexOf returns 0) marks the helper's own line, and such events are ignored.
        /// On a move over a page element, the element is reported and then outlined with isElement
        /// true, so GetHtmlElement does not run a second time.
        /// </summary>
        private void HtmlElementEvent(HtmlElementEventEnum elementEventEnum, HTMLMouseEventArgs domMouseEventArgs)
        {
            // Stored before the tracking check, so the last element under the pointer is kept even
            // while tracking is off.
            _ieHTMLElement = domMouseEventArgs.SrcElement;
            if (_isNavigating)
                return;
            if (_ieHTMLElement != null)
            {
                // A null id counts as empty, so elements without an id always pass the filter.
                var id = _ieHTMLElement.id == null ? "" : _ieHTMLElement.id;
                if (id.IndexOf(_lvbot + "Top") != 0 && id.IndexOf(_lvbot + "Bottom") != 0 &&
                    id.IndexOf(_lvbot + "Right") != 0 && id.IndexOf(_lvbot + "Left") != 0)
                {
                    if (elementEventEnum == HtmlElementEventEnum.MouseMove)
                    {
                        GetHtmlElement(_ieHTMLElement);
                        ElementHighlight(_ieHTMLElement.document as IHTMLDocument3, _ieHTMLElement, false, true);

                    }
                    else if (elementEventEnum == HtmlElementEventEnum.MouseUp)
                    {
                        // Stops hover reporting until ElementHighlight(false) is called again. The
                        // outline drawn by the last move stays on the clicked element.
                        _isNavigating = true;
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// OnSelectIeHtmlEmentEvent receives the bare element first. The table for
        /// OnGetIeHtmlElementEvent is built only when that event has a subscriber.
        /// </summary>
        private void GetHtmlElement(IHTMLElement ieHtmlElement)
        {

            if (ieHtmlElement == null)
                return;
            if (OnSelectIeHtmlEmentEvent != null)
                OnSelectIeHtmlEmentEvent(ieHtmlElement);
            if (OnGetIeHtmlElementEvent != null)
            {
                // Two string columns with one row per property, in this fixed order: id, name,
                // TagName, ClassName, Type, innerHtml, OuterHtml, TextContent, Xpath.
                var dt = new DataTable();
                dt.Columns.Add("Name");
                dt.Columns.Add("Value");
                var rows = dt.Rows;
                rows.Add("id", ieHtmlElement.id);
                string nameStr = string.Empty;
                // Reading the name attribute can throw. The error goes only to the debug output,
                // and name stays empty.
                try
                {
                    if ( ieHtmlElement.getAttribute("name",0) != null)
                        nameStr=( ieHtmlElement.getAttribute("name", 0)).ToString();
                }
                catch (Exception ex)
                {

                    Debug.Write(ex.Message);
                }
                rows.Add("name", nameStr);
                var tagName = ieHtmlElement.tagName;
                rows.Add("TagName", tagName);
                rows.Add("ClassName", ieHtmlElement.className);
                // Only INPUT keeps its type attribute; any other tag reports its lowercased tag
                // name. A SELECT gives "select", an input with type="checkbox" gives "checkbox",
                // and an INPUT without a type attribute gives an empty string.
                var type = ieHtmlElement.getAttribute("type", 0) != null ? (ieHtmlElement.getAttribute("type", 0)).ToString() : "";
                if (tagName != "INPUT")
                {
                    type = ieHtmlElement.tagName.ToLower();
                }
                rows.Add("Type", type );
                var innerHtml = ieHtmlElement.innerHTML == null ? "" : ieHtmlElement.innerHTML;
                // The outline divs are appended to body, so the body's HTML contains them. They
                // are stripped before reporting, each from its own opening tag to its end tag,
                // because their sizes and positions differ.
                if (innerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"") != -1)
                {
                    var topS = innerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"");
                    var topE = innerHtml.IndexOf("</div>", topS);
                    // The +6 is the length of "</div>", so the cut runs through the end tag. If
                    // the Top tag starts at 120 and its "</div>" at 180, the cut takes 66
                    // characters.
                    var topAll = innerHtml.Substring(topS, topE - topS + 6);
                    // Replace drops every copy of that exact Top markup, and the other sides are
                    // then cut once each by position. The other sides are looked for only when the
                    // Top tag was present.
                    innerHtml = innerHtml.Replace(topAll, "");

                    foreach (var side in new[] { "Bottom", "Right", "Left" })
                    {
                        var sideS = innerHtml.IndexOf("<div id=\"" + _lvbot + side + "\"");
                        if (sideS != -1) innerHtml = innerHtml.Remove(sideS, innerHtml.IndexOf("</div>", sideS) - sideS + 6);
                    }
                }
                rows.Add("innerHtml", innerHtml);
                // The outer markup gets the same stripping as innerHtml.
                var outerHtml = ieHtmlElement.outerHTML == null ? "" : ieHtmlElement.outerHTML;
                if (outerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"", StringComparison.Ordinal) != -1)
                {
                    var topS = outerHtml.IndexOf("<div id=\"" + _lvbot + "Top\"");
                    var topE = outerHtml.IndexOf("</div>", topS);
                    var topAll = outerHtml.Substring(topS, topE - topS + 6);
                    outerHtml = outerHtml.Replace(topAll, "");

                    foreach (var side in new[] { "Bottom", "Right", "Left" })
                    {
                        var sideS = outerHtml.IndexOf("<div id=\"" + _lvbot + side + "\"");
                        if (sideS != -1) outerHtml = outerHtml.Remove(sideS, outerHtml.IndexOf("</div>", sideS) - sideS + 6);
                    }
                }
                rows.Add("OuterHtml", outerHtml);
                // The TextContent row is filled from outerText.
                rows.Add("TextContent", ieHtmlElement.outerText);
                rows.Add("Xpath", HtmlXPathHelper.GetXPathToElement(ieHtmlElement));
                OnGetIeHtmlElementEvent(dt,ieHtmlElement);
            }
        }

        /// <summary>
        /// Outlines lightElement inside ieHtmlDocument, which should be the document that owns it,
        /// so an element in a frame is outlined within its own frame. isFound picks the green
        /// style, and isElement true skips reporting through GetHtmlElement. A null lightElement
        /// only hides the outline.
        /// </summary>
        private void ElementHighlight(IHTMLDocument3 ieHtmlDocument, IHTMLElement lightElement,bool isFound=false,bool isElement=false)
        {
            // All four lines are hidden and reset first, in the active document and in the
            // document last outlined, which may be a frame's, so a failure later on never leaves
            // a stale outline in place.
            ElementHighlight(ieWebBrowser.GetActiveDocument3());
            if (ieHtmlElementTop != null)
                ElementHighlight(ieHtmlElementTop.document as IHTMLDocument3);
            if (lightElement != null)
            {
                if (!isElement)
                {
                    GetHtmlElement(lightElement);
                }
                // The lines are fetched from the target document each time, because the fields may
                // still point into the document outlined before.
                ieHtmlElementTop = ieHtmlDocument.getElementById(_lvbot + "Top");
                ieHtmlElementBottom = ieHtmlDocument.getElementById(_lvbot + "Bottom");
                ieHtmlElementRight = ieHtmlDocument.getElementById(_lvbot + "Right");
                ieHtmlElementLeft = ieHtmlDocument.getElementById(_lvbot + "Left");

                IHTMLElement body = null;
                IHTMLElementCollection bodies = ieHtmlDocument.getElementsByTagName("body") as IHTMLElementCollection;
                if (bodies != null)
                    foreach (object o in bodies)
                    {
                        body = o as IHTMLElement;
                        break;
                    }
                if (body != null)
                {
                    if (ieHtmlElementTop == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivTopString);
                        ieHtmlElementTop =ieHtmlDocument.getElementById(_lvbot + "Top"); 
                    }
                    if (ieHtmlElementBottom == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivBottomString);
                        ieHtmlElementBottom = ieHtmlDocument.getElementById(_lvbot + "Bottom"); 
                    }
                    if (ieHtmlElementRight == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivRightString);
                        ieHtmlElementRight = ieHtmlDocument.getElementById(_lvbot + "Right"); 
                    }
                    if (ieHtmlElementLeft == null)
                    {
                        body.insertAdjacentHTML("beforeEnd", _mDivLeftString);
                        ieHtmlElementLeft = ieHtmlDocument.getElementById(_lvbot + "Left"); 
                    }

                    // Scroll offsets are read from the body first, and the larger of these and the
                    // document element's values is kept, since documents differ in which of the
                    // two carries the page scroll. With body scrollTop 0 and documentElement
                    // scrollTop 300, _mScrollTop becomes 300. With no body, the previous values
                    // can only grow here.
                    var body2 = body as IHTMLElement2;
                    _mScrollLeft = body2.scrollLeft;
                    _mScrollTop = body2.scrollTop;
                }
                var htmlElement = ieHtmlDocument.documentElement as IHTMLElement2;

                _mScrollLeft = htmlElement.scrollLeft > _mScrollLeft ? htmlElement.scrollLeft : _mScrollLeft;
                _mScrollTop = htmlElement.scrollTop > _mScrollTop ? htmlElement.scrollTop : _mScrollTop;

                
                // The point serves as a view position: the scroll offsets are added to it to place
                // the lines on the page.
                Point point = ieWebBrowser.ElementToPoint(lightElement);

                var htmlElement2 = lightElement as IHTMLElement2;
                int width = lightElement.offsetWidth;
                var height = lightElement.offsetHeight;
                // A zero offset height falls back to scrollHeight.
                if (height == 0)
                {
                    height = htmlElement2.scrollHeight;
                }
                // For body and div, chosen by the runtime COM class name, the scroll size replaces
                // the offset size, so the outline covers content that overflows them.
                var type = lightElement.GetType();
                if (type.Name== "HTMLBodyClass")
                {
                    width = htmlElement2.scrollWidth;
                    height = htmlElement2.scrollHeight;
                }
                else if(type.Name== "HTMLDivClass")
                {
                    width = htmlElement2.scrollWidth;
                    height = htmlElement2.scrollHeight;
                }
                // Example: point (40, 100), no scroll, width 200, height 50. Top goes at top 99,
                // left 40, width 199, and Bottom at top 149, width 200. Right sits at left 239 and
                // Left at left 39, both from top 100 with height 50. Bottom and Right are written
                // whenever Top exists.
                if (ieHtmlElementTop != null)
                {
                    ieHtmlElementTop.style.setAttribute("left", point.X + _mScrollLeft + "px", 0);
                    ieHtmlElementTop.style.setAttribute("top", point.Y + _mScrollTop  - 1 + "px", 0);
                    ieHtmlElementTop.style.setAttribute("width", width - 1 + "px", 0);
                    ieHtmlElementTop.style.setAttribute("height", "0.5px", 0);
                    ieHtmlElementTop.style.setAttribute("display", "block", 0);

                    var topPoint = ieWebBrowser.ElementToPoint(ieHtmlElementTop);

                    // ElementToPoint on the line just placed is compared with where it should be.
                    // Any difference, for example from an offset parent, is subtracted from the
                    // top value. If topPoint.Y is 105 and the target is 99, shift is 6, so top moves
                    // up by 6.
                    if (topPoint.Y != point.Y - 1)
                    {
                        var shift = topPoint.Y - (point.Y - 1);
                        ieHtmlElementTop.style.setAttribute("top", point.Y + _mScrollTop - 1 - shift + "px", 0);
                    }
                    ieHtmlElementBottom.style.setAttribute("left", point.X + _mScrollLeft + "px", 0);
                    ieHtmlElementBottom.style.setAttribute("top", point.Y + _mScrollTop + height - 1 + "px", 0);
                    ieHtmlElementBottom.style.setAttribute("width", width + "px", 0);
                    ieHtmlElementBottom.style.setAttribute("height", "0.5px", 0);
                    ieHtmlElementBottom.style.setAttribute("display", "block", 0);

                    // Bottom, Right and Left each get the same measure-and-shift step against
                    // their own target Y. Only Y is corrected, never X.
                    var bottomPoint = ieWebBrowser.ElementToPoint(ieHtmlElementBottom);

                    if (bottomPoint.Y != point.Y + height - 1)
                    {
                        var shift = bottomPoint.Y - (point.Y + height - 1);
                        ieHtmlElementBottom.style.setAttribute("top", point.Y + _mScrollTop + height - 1 - shift + "px", 0);

                    }
                    ieHtmlElementRight.style.setAttribute("left", point.X + _mScrollLeft + width - 1 + "px", 0);
                    ieHtmlElementRight.style.setAttribute("top", point.Y + _mScrollTop + "px", 0);
                    ieHtmlElementRight.style.setAttribute("width", "0.5px", 0);
                    ieHtmlElementRight.style.setAttribute("height", height + "px", 0);
                    ieHtmlElementRight.style.setAttribute("display", "block", 0);
                    var rightPoint = ieWebBrowser.ElementToPoint(ieHtmlElementRight);

                    if (rightPoint.Y != point.Y)
                    {
                        var shift = rightPoint.Y - point.Y;
                        ieHtmlElementRight.style.setAttribute("top", point.Y + _mScrollTop  - shift + "px", 0);
                    }
                    // Left is the only line checked for null here, and the border style for all
                    // four lines is set only inside this block.
                    if (ieHtmlElementLeft != null)
                    {
                        ieHtmlElementLeft.style.setAttribute("left", point.X + _mScrollLeft - 1 + "px", 0);
                        ieHtmlElementLeft.style.setAttribute("top", point.Y + _mScrollTop + "px", 0);
                        ieHtmlElementLeft.style.setAttribute("width", "0.5px", 0);
                        ieHtmlElementLeft.style.setAttribute("height", height + "px", 0);
                        ieHtmlElementLeft.style.setAttribute("display", "block", 0);

                        var leftPoint = ieWebBrowser.ElementToPoint(ieHtmlElementLeft);

                        if (leftPoint.Y != point.Y)
                        {
                            var shift = leftPoint.Y - point.Y;
                            ieHtmlElementLeft.style.setAttribute("top", point.Y + _mScrollTop  - shift + "px", 0);
                        }
                        // isFound picks the style: a thin blue line for hover, or a thicker green
                        // line when the element is shown as a search result.
                        if(!isFound)
                        {
                            ieHtmlElementTop.style.setAttribute("border-bottom", " 1px solid #0000FF", 0);
                            ieHtmlElementBottom.style.setAttribute("border-top", " 1px solid #0000FF", 0);
                            ieHtmlElementRight.style.setAttribute("border-left", " 1px solid #0000FF", 0);
                            ieHtmlElementLeft.style.setAttribute("border-right", " 1px solid #0000FF", 0);
                        }
                        else
                        {
                            ieHtmlElementTop.style.setAttribute("border-bottom", " 2px solid #10a007", 0);
                            ieHtmlElementBottom.style.setAttribute("border-top", " 2px solid #10a007", 0);
                            ieHtmlElementRight.style.setAttribute("border-left", " 2px solid #10a007", 0);
                            ieHtmlElementLeft.style.setAttribute("border-right", " 2px solid #10a007", 0);
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Hides and collapses any of this helper's four lines found in the given document. The
        /// lines are looked up by id rather than taken from the fields, so this works on any
        /// document, frame or top. A null document does nothing.
        /// </summary>
        private void ElementHighlight(IHTMLDocument3 ieHtmlDocument)
        {
            if (ieHtmlDocument == null)
                return;
            var top = ieHtmlDocument.getElementById(_lvbot + "Top");
            if (top != null)
            {
                top.style.setAttribute("display", "none", 0);
                top.style.setAttribute("left", "0px", 0);
                top.style.setAttribute("top", "0px", 0);
                top.style.setAttribute("width", "0px", 0);
                top.style.setAttribute("height", "0px", 0);
            }
            var bottom = ieHtmlDocument.getElementById(_lvbot + "Bottom");
            if (bottom != null)
            {
                bottom.style.setAttribute("display", "none", 0);
                bottom.style.setAttribute("left", "0px", 0);
                bottom.style.setAttribute("top", "0px", 0);
                bottom.style.setAttribute("width", "0px", 0);
                bottom.style.setAttribute("height", "0px", 0);
            }
            var right = ieHtmlDocument.getElementById(_lvbot + "Right");
            if (right != null)
            {
                right.style.setAttribute("display", "none", 0);
                right.style.setAttribute("left", "0px", 0);
                right.style.setAttribute("top", "0px", 0);
                right.style.setAttribute("width", "0px", 0);
                right.style.setAttribute("height", "0px", 0);
            }

            var left = ieHtmlDocument.getElementById(_lvbot + "Left");
            if (left != null)
            {
                left.style.setAttribute("display", "none", 0);
                left.style.setAttribute("left", "0px", 0);
                left.style.setAttribute("top", "0px", 0);
                left.style.setAttribute("width", "0px", 0);
                left.style.setAttribute("height", "0px", 0);
            }
        }
        /// <summary>
        /// Public reset: hides the outline and sets the tracking state. Passing false turns hover
        /// tracking on and raises OnElementHighlightEvent; the default true turns it off. If any
        /// field is still null, the exception is ignored and the document reset inside the try is
        /// skipped too.
        /// </summary>
        public void ElementHighlight(bool isNavigating = true)
        {
            _ieHTMLElement = null;
            try
            {
                ieHtmlElementTop.style.setAttribute("display", "none", 0);
                ieHtmlElementBottom.style.setAttribute("display", "none", 0);
                ieHtmlElementRight.style.setAttribute("display", "none", 0);
                ieHtmlElementLeft.style.setAttribute("display", "none", 0);
                ElementHighlight(ieWebBrowser.GetActiveDocument3());
            }
            catch (Exception)
            {

            }
            // Set after the try, so the tracking state changes even when hiding failed.
            _isNavigating = isNavigating;
            if (!_isNavigating)
            {
                if(OnElementHighlightEvent!=null)
                    OnElementHighlightEvent();
            }
        }

        /// <summary>
        /// The instance forms run the static searches against this helper's control.
        /// </summary>
        public IHTMLElement GetElementByFindElement(FindElement find, List<VariableInfo> varInfo)
        {
            return GetElementByFindElement(ieWebBrowser, find, varInfo);
        }
        public List<IHTMLElement> GetElementsByFindElement(FindElement find, List<VariableInfo> varInfo)
        {
            return GetElementsByFindElement(ieWebBrowser, find, varInfo);
        }
        public static IHTMLElement GetElementByFindElement(cEXWB cEXWB, FindElement find, List<VariableInfo> varInfo)
        {
            List<IHTMLElement> els = GetElementsByFindElement(cEXWB, find, varInfo);
            if (els != null && els.Count > 0)
            {
                // With RandomIndex, one match is picked at random. Otherwise ControlIndex is used
                // as it is, -1 picks the first match, and an index past the end gives null.
                if (find.RandomIndex)
                {
                    if (els.Count > 0)
                    {
                        // Seeded from a new GUID's hash on each call. Next(0, Count) gives an
                        // index from 0 to Count - 1.
                        return els[new Random(Guid.NewGuid().GetHashCode()).Next(0, els.Count)];
                    }
                }
                else
                {
                    if (els.Count > 0 && find.ControlIndex < els.Count)
                    {
                        // With 3 matches, ControlIndex 2 gives the third and -1 gives the first.
                        return els[find.ControlIndex == -1 ? 0 : find.ControlIndex];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// In XPath mode, "{-var." placeholders are first replaced through varInfo and the active
        /// document is then queried; an empty XPath gives an empty list. Options mode matches
        /// attribute rules on elements of one tag. Any other FindType gives an empty list.
        /// </summary>
        public static List<IHTMLElement> GetElementsByFindElement(cEXWB cEXWB, FindElement find, List<VariableInfo> varInfo)
        {
            List<IHTMLElement> returnEls = new List<IHTMLElement>();
            if (find.FindType == FindType.Xpath)
            {
                var xpath = find.Xpath;
                if (!string.IsNullOrEmpty(xpath))
                {
                    if (xpath.Contains("{-var."))
                    {
                        xpath = varInfo.ReplaceVar(xpath);
                    }
                    returnEls = GetElements(cEXWB, xpath);
                }
            }
            else if (find.FindType == FindType.Options)
            {
                // Options mode always searches the active top-level document.
                returnEls = GetElementList(cEXWB.GetActiveDocument3(), find.SearchElementList, find.TagName);
            }
            return returnEls;
        }

        /// <summary>
        /// Returns one element of the active document by XPath. The instance form below uses this
        /// helper's control.
        /// </summary>
        public static IHTMLElement GetElement(cEXWB cEXWB, string xpath)
        {
            return HtmlXPathHelper.GetHtmlElementByXpath(cEXWB.GetActiveDocument3(), xpath);
        }
        public IHTMLElement GetElement(string xpath)
        {
            return HtmlXPathHelper.GetHtmlElementByXpath(ieWebBrowser.GetActiveDocument3(), xpath);
        }

        public static List<IHTMLElement> GetElements(cEXWB cEXWB, string xpath)
        {
            return HtmlXPathHelper.GetHtmlElementListByXpath(cEXWB.GetActiveDocument3(), xpath);
        }
        public List<IHTMLElement> GetElements(string xpath)
        {
            return HtmlXPathHelper.GetHtmlElementListByXpath(ieWebBrowser.GetActiveDocument3(), xpath);
        }
        /// <summary>
        /// The spare XPath is tried only when the first one gives null or no elements, and its
        /// result is returned as it is.
        /// </summary>
        public List<IHTMLElement> GetElements(string xpath,string spareXpath)
        {
            List<IHTMLElement> elements = this.GetElements(xpath);
            if (elements == null || elements.Count == 0)
            {
                elements = this.GetElements(spareXpath);
            }
            return elements;
        }

        public static Bitmap GetElementImage(cEXWB cEXWB,IHTMLElement ele)
        {
            // The bitmap has the element's offset size and is cut from the browser's image at the
            // element's view position, so only the part currently in view is captured. An element
            // with no width or height, such as a hidden one, has no image and gives null.
            if (ele.offsetWidth <= 0 || ele.offsetHeight <= 0)
                return null;
            Bitmap bmp = new Bitmap(ele.offsetWidth, ele.offsetHeight);
            Point point = cEXWB.ElementToPoint(ele);
            // The full browser image is disposed after the copy. The returned bitmap belongs to
            // the caller.
            using (Bitmap browserImage = GetBrowserImage(cEXWB))
            using (Graphics graphics = Graphics.FromImage(bmp))
            {
                graphics.DrawImage(browserImage, new Rectangle(0, 0, bmp.Width, bmp.Height), new Rectangle(point.X, point.Y, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
            }
            return bmp;
        }
        /// <summary>
        /// Renders the whole control at its current size into a new bitmap that the caller must
        /// dispose.
        /// </summary>
        public static Bitmap GetBrowserImage(cEXWB cEXWB)
        {
            Bitmap bmp = new Bitmap(cEXWB.Width, cEXWB.Height);
            cEXWB.DrawToBitmap(bmp, new Rectangle(0, 0, cEXWB.Width, cEXWB.Height));
            return bmp;
        }


        /// <summary>
        /// Outlines one element of an already found list in green and returns the list's size.
        /// controlIndex is normalised through ref: an index at or past the end, or -1, becomes 0,
        /// so with 3 elements and index 5 the caller gets back 0 and the first element is shown.
        /// msg is set only when the list is null or there is no active document. An empty list
        /// returns 0 and leaves msg unchanged.
        /// </summary>
        public int ElementExists(List<IHTMLElement> lst, ref int controlIndex, ref string msg)
        {
            
            if (lst != null)
            {
                IHTMLDocument3 ieHtmlDocument = ieWebBrowser.GetActiveDocument3();
                if (ieHtmlDocument != null)
                {
                    if (controlIndex >= lst.Count)
                    {
                        controlIndex = 0;
                    }
                    if (controlIndex == -1)
                        controlIndex = 0;
                    if (lst.Count > 0)
                    {
                        var ieHtmlElement = lst[controlIndex];
                        try
                        {
                            // Scrolls the element to the top of the view before outlining, so its
                            // view position is current. A failed scroll is ignored, and the
                            // outline is still drawn.
                            ieHtmlElement.scrollIntoView(true);
                        }
                        catch (Exception ex)
                        {
                            
                        }
                        // Drawn in the element's own document so frames work. isElement true means
                        // the element is not reported again.
                        ElementHighlight(ieHtmlElement.document as IHTMLDocument3, ieHtmlElement,true,true);
                    }
                    return lst.Count;
                }
            }
            msg = "未查找到元素";
            return 0;
        }
        /// <summary>
        /// Scrolls to and outlines each element in turn. Each outline hides the previous one first,
        /// so only the last element stays outlined. A scroll error here reaches the caller.
        /// </summary>
        public int ElementExists(List<IHTMLElement> lst,  ref string msg)
        {
            if (lst != null)
            {
                IHTMLDocument3 ieHtmlDocument = ieWebBrowser.GetActiveDocument3();
                if (ieHtmlDocument != null)
                {
                    foreach(var ele in lst)
                    {
                        ele.scrollIntoView(true);
                        ElementHighlight(ele.document as IHTMLDocument3, ele, true,true);
                    }
                   
                    return lst.Count;
                }
            }
            msg = "未查找到元素";
            return 0;
        }
        /// <summary>
        /// Runs the attribute search on the active top-level document and outlines the chosen match
        /// in green. isElement stays false, so the element is also reported through GetHtmlElement.
        /// Index handling, return value and msg follow the list form.
        /// </summary>
        public int ElementExists(string iframeIndex, List<SearchElement> sclist, string tagName,ref int controlIndex, ref string msg)
        {
            IHTMLDocument3 ieHtmlDocument = ieWebBrowser.GetActiveDocument3();
            if (ieHtmlDocument != null)
            {
                // Searched afresh on each call. GetElementList always returns a list, so lst is
                // not null here.
                var lst = GetElementList(ieHtmlDocument, sclist, tagName);
                if (controlIndex >= lst.Count)
                {
                    controlIndex = 0;
                }
                if (controlIndex == -1)
                    controlIndex = 0;
                if (lst.Count > 0)
                {
                    var ieHtmlElement = lst[controlIndex];

                    ElementHighlight(ieHtmlDocument, ieHtmlElement, true);
                }
                return lst.Count;
            }
            else
            {
                msg = "未查找到元素";
                return 0;
            }
        }
        /// <summary>
        /// Collects the elements of the given tag for which every rule in sclist matches; a null or
        /// empty rule list matches every element of that tag. If nothing matches and a class rule
        /// is among two or more rules, the search runs once more with class rules ignored. Any
        /// exception ends the search and returns what was collected so far.
        /// </summary>
        public static List<IHTMLElement> GetElementList(IHTMLDocument3 ieHtmlDocument, List<SearchElement> sclist,
            string tagName)
        {
            List<IHTMLElement> retEles = new List<IHTMLElement>();
            try
            {
                var checkClass = true;
                if (sclist == null)
                {
                    sclist = new List<SearchElement>();
                }
                var retry = true;
                while (retry)
                {
                    retry = false;
                    // The loop runs at most twice. The second pass starts only when the first
                    // found nothing and a class rule was ignored, and checkClass is false by then, so retry
                    // cannot be set again.
                    var orderResult =
                    ieHtmlDocument.getElementsByTagName(tagName) != null
                    ? ieHtmlDocument.getElementsByTagName(tagName) as IHTMLElementCollection
                    : null;
                    foreach (IHTMLElement element in orderResult)
                    {
                        int i = 0;
                        // Example: with rules id Equal "save" and class Like "btn", an element
                        // with id "save" and class "btn primary" scores 2 of 2 and is kept. With
                        // class "link" it scores 1 and is dropped. If no element scores 2, the
                        // second pass keeps those with id "save".
                        for (int j = 0; j < sclist.Count; j++)
                        {
                            SearchElement searchElement = sclist[j];
                            var at = searchElement.Attribute;
                            var stopMatch = false;
                            // When checkClass is false, a class rule counts as matched without being
                            // checked, so the second pass matches on the other rules alone.
                            if (at.ToLower() == "class" && !checkClass)
                            {
                                i++;
                            }
                            else
                            {
                                var va = searchElement.Value;
                                // The attribute value is an object and may be null. Each mode
                                // below decides how a null counts.
                                var attributeValue = element.getAttribute(at, 0);
                                switch (searchElement.SeachType)
                                {
                                    case SeachType.Equal:
                                        if (attributeValue == null)
                                        {
                                            if (string.IsNullOrEmpty(va))
                                            {
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            // Equal compares the attribute's string form with va
                                            // exactly, including case.
                                            if (attributeValue.ToString() == va)
                                            {
                                                i++;
                                            }
                                        }
                                        break;
                                    // In Like mode the counter goes up when the attribute
                                    // contains va. As in Equal mode, a null attribute counts only
                                    // when va is empty or null.
                                    case SeachType.Like:
                                        if (attributeValue == null)
                                        {
                                            if (string.IsNullOrEmpty(va))
                                            {
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            if (attributeValue.ToString().Contains(va))
                                            {
                                                i++;
                                            }
                                        }
                                        break;
                                    // RegEx needs more than Match matches in the attribute text:
                                    // with Match 0 one match is enough, and with Match 1 at least
                                    // two are needed. A null attribute or an invalid pattern
                                    // throws inside the try, and the rule then does not count.
                                    case SeachType.RegEx:
                                        try
                                        {
                                            Regex r = new Regex(va,
                                                RegexOptions.IgnoreCase | RegexOptions.Multiline |
                                                RegexOptions.Singleline | RegexOptions.CultureInvariant);
                                            var ma = r.Matches(attributeValue.ToString());
                                            if (ma.Count > searchElement.Match)
                                            {
                                                i++;
                                            }
                                        }
                                        catch
                                        {

                                        }
                                        break;
                                    // An unknown search type stops checking the remaining rules.
                                    // Since i is then below the rule count, the element is not
                                    // kept.
                                    default:
                                        stopMatch = true;
                                        break;
                                }
                            }
                            if (stopMatch)
                                break;
                        }

                        // i counts matched rules only, so a single unmatched rule keeps the
                        // element out.
                        if (i == sclist.Count)
                        {
                             retEles.Add(element);
                        }
                    }
                    // A class rule alone never triggers the second pass, because sclist.Count > 1
                    // is required.
                    if (retEles.Count == 0 && checkClass)
                    {
                        for (int j = 0; j < sclist.Count; j++)
                        {
                            SearchElement searchElement = sclist[j];
                            var at = searchElement.Attribute;
                            if (at.ToLower() == "class" && sclist.Count > 1)
                            {
                                checkClass = false;
                                retry = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return retEles;
        }

        /// <summary>
        /// Returns "" for an empty name, and "style" is read straight from getAttribute. Any other
        /// name is first matched, ignoring case, against the public properties of the element's
        /// runtime type. getAttribute is used only when no property matches or every read failed. A
        /// null value gives "".
        /// </summary>
        public static string GetValueByAttributeName(IHTMLElement element, string attributeName)
        {
            var value = "";
            if (string.IsNullOrEmpty(attributeName))
            {
                value = "";
            }
            else
            {
                if (attributeName.ToLower() == "style")
                {
                    var attributeValue = element.getAttribute(attributeName, 0);
                    if (attributeValue != null)
                        value = attributeValue.ToString();
                }
                else
                {
                    Type type = element.GetType();
                    PropertyInfo[] properties = type.GetProperties();
                    if (properties != null)
                        foreach (PropertyInfo pro in properties)
                        {

                            try
                            {
                                // Each property is read before its name is compared, so a property
                                // whose getter throws is skipped silently, even when it is not the
                                // one asked for.
                                var proValue = pro.GetValue(element, null) == null
                                    ? ""
                                    : pro.GetValue(element, null).ToString();
                                if (pro.Name.ToLower() == attributeName.ToLower())
                                {
                                    value = proValue;
                                    return value;
                                }

                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    // The fallback for names that match no readable property.
                    var attributeValue = element.getAttribute(attributeName, 0);
                    if (attributeValue != null)
                        value = attributeValue.ToString();
                }
            }
            return value;
        }
        /// <summary>
        /// Uses the same name matching as GetValueByAttributeName, but writes the string through
        /// the property's setter. If no name matches, or the matching property fails to read or set
        /// (for example when it is not a string property), the loop moves on and the value is
        /// written with setAttribute at the end.
        /// </summary>
        public static void SetValueByAttributeName(IHTMLElement element, string attributeName, string value)
        {
            Type type = element.GetType();
            PropertyInfo[] properties = type.GetProperties();
            if (properties != null)
                foreach (PropertyInfo pro in properties)
                {
                    try
                    {
                        var proValue = pro.GetValue(element, null) == null
                              ? ""
                              : pro.GetValue(element, null).ToString();
                        if (pro.Name.ToLower() == attributeName.ToLower())
                        {
                            type.GetProperty(pro.Name).SetValue(element, value, null);
                            return;
                        }

                    }
                    catch
                    {

                    }
                }
            // Reached only when no property took the value.
            element.setAttribute(attributeName, value, 0);
         
        }
    }
}
