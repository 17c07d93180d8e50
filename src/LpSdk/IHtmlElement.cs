/*
 * Declares what an engine wrapper offers for an element: focus, click, scrolling, layout boxes and
 * offsets, tab order, inserting markup, and raising a named event with or without bubbling.
 */
using System.Drawing;

namespace LpSdk
{
    /// <summary>
    /// An element of a page, whatever its engine.
    /// </summary>
    public interface IHtmlElement
    {
        void Focus();

        void Click();

        Rectangle[] ClientRects { get; }

        int OffsetLeft { get; }

        int OffsetTop { get; }

        int OffsetWidth { get; }

        int OffsetHeight { get; }

        IHtmlElement OffsetParent { get; }

        void ScrollIntoView();

        int TabIndex { get; set; }

        void InsertAdjacentHTML(string position, string text);

        void RiseEvent(string eventName, bool bubble);
    }
}
