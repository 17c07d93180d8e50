// A stand-in for GeckoFx's XPCOM interop types, not GeckoFx: the DOM interfaces are implemented by
// the stand-in's own wrappers (see Nodes.cs), and there is no XPCOM behind them.
using System;

namespace Gecko
{
    public interface nsIDOMElement
    {
    }

    public interface nsIDOMHTMLElement : nsIDOMElement
    {
        void Focus();

        void Click();

        nsIDOMClientRectList GetClientRects();

        int GetOffsetLeftAttribute();

        int GetOffsetTopAttribute();

        int GetOffsetWidthAttribute();

        int GetOffsetHeightAttribute();

        nsIDOMElement GetOffsetParentAttribute();

        void ScrollIntoView(bool top, int argc);

        int GetTabIndexAttribute();

        void SetTabIndexAttribute(int aTabIndex);

        void InsertAdjacentHTML(nsAStringBase where, nsAStringBase html);

        nsIDOMDocument GetOwnerDocumentAttribute();
    }

    public interface nsIDOMClientRectList
    {
        uint GetLengthAttribute();

        nsIDOMClientRect Item(uint index);
    }

    public interface nsIDOMClientRect
    {
        float GetLeftAttribute();

        float GetTopAttribute();

        float GetWidthAttribute();

        float GetHeightAttribute();
    }

    public interface nsIDOMDocument
    {
        nsIDOMEvent CreateEvent(nsAStringBase eventType);
    }

    public interface nsIDOMEvent
    {
        void InitEvent(nsAStringBase type, bool canBubble, bool cancelable);
    }

    public interface nsIDOMEventTarget
    {
        /// <summary>
        /// False when a handler prevented the default.
        /// </summary>
        bool DispatchEvent(nsIDOMEvent evt);
    }

    public class nsAStringBase : IDisposable
    {
        internal string Value;

        public override string ToString()
        {
            return Value;
        }

        public void Dispose()
        {
        }
    }

    public sealed class nsAString : nsAStringBase
    {
        public nsAString(string value)
        {
            Value = value;
        }
    }

    public static class Xpcom
    {
        /// <summary>
        /// The object as T, or null when it lacks T.
        /// </summary>
        public static T QueryInterface<T>(object obj) where T : class
        {
            // A plain C# cast in this stub, where GeckoFx asks the XPCOM object for the interface.
            return obj as T;
        }
    }

    internal sealed class DomEvent : nsIDOMEvent
    {
        internal string Type;

        public void InitEvent(nsAStringBase type, bool canBubble, bool cancelable)
        {
            // The canBubble and cancelable flags are dropped in this stub; in Gecko, initEvent
            // sets the event's bubbles and cancelable state.
            Type = type.ToString();
        }
    }

    internal sealed class ClientRect : nsIDOMClientRect
    {
        readonly System.Drawing.RectangleF box;

        internal ClientRect(System.Drawing.RectangleF box)
        {
            this.box = box;
        }

        public float GetLeftAttribute() { return box.Left; }

        public float GetTopAttribute() { return box.Top; }

        public float GetWidthAttribute() { return box.Width; }

        public float GetHeightAttribute() { return box.Height; }
    }

    internal sealed class ClientRectList : nsIDOMClientRectList
    {
        readonly ClientRect[] rects;

        internal ClientRectList(ClientRect[] rects)
        {
            this.rects = rects;
        }

        public uint GetLengthAttribute() { return (uint)rects.Length; }

        /// <summary>
        /// An index past the end throws in this stub, while the DOM's item gives null.
        /// </summary>
        public nsIDOMClientRect Item(uint index) { return rects[index]; }
    }
}
