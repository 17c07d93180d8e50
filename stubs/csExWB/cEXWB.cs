// A stand-in for csExWB's browser control, not csExWB: it loads local files or markup into the
// stand-in's DOM (see Mshtml.cs), keeps a history and raises DocumentComplete. There is no network,
// no script engine and no rendering; SimulateMouseMove and SimulateLButtonUp play the user's mouse.
using System;
using System.Drawing;
using IfacesEnumsStructsClasses;
using StandIn;

namespace csExWB
{
    public class cEXWB : System.Windows.Forms.Control
    {
        readonly History history;
        HTMLDocument document;

        public cEXWB()
        {
            history = new History(Load);
        }

        public event HTMLMouseEventHandler WBMouseMove;

        public event HTMLMouseEventHandler WBLButtonUp;

        public event DocumentCompleteEventHandler DocumentComplete;

#pragma warning disable 67 // no status text is shown
        public event StatusTextChangeEventHandler StatusTextChange;
#pragma warning restore 67

        public IHTMLDocument3 GetActiveDocument3()
        {
            return document;
        }

        /// <summary>
        /// The element's left and top.
        /// </summary>
        public Point ElementToPoint(IHTMLElement element)
        {
            return Dom.Bounds(((HTMLElement)element).Node).Location;
        }

        /// <summary>
        /// Loads a local file, given as a path or a file:// URL.
        /// </summary>
        public void Navigate(string url)
        {
            history.Open(Dom.ToUrl(Dom.ToPath(url)), null);
        }

        public bool LoadHtmlIntoBrowser(string html)
        {
            history.Open("about:blank", html);
            return true;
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
            document = new HTMLDocument(Dom.Parse(html ?? System.IO.File.ReadAllText(Dom.ToPath(url))));
            if (DocumentComplete != null) DocumentComplete(this, new DocumentCompleteEventArgs { url = url });
        }

        /// <summary>
        /// The stand-in's own: raises WBMouseMove as if the mouse moved over element.
        /// </summary>
        public void SimulateMouseMove(IHTMLElement element)
        {
            if (WBMouseMove != null) WBMouseMove(this, new HTMLMouseEventArgs { SrcElement = element });
        }

        /// <summary>
        /// The stand-in's own: raises WBLButtonUp as if the left button was released over element.
        /// </summary>
        public void SimulateLButtonUp(IHTMLElement element)
        {
            if (WBLButtonUp != null) WBLButtonUp(this, new HTMLMouseEventArgs { SrcElement = element });
        }
    }

    public delegate void HTMLMouseEventHandler(object sender, HTMLMouseEventArgs e);

    public class HTMLMouseEventArgs
    {
        public IHTMLElement SrcElement;
    }

    public delegate void DocumentCompleteEventHandler(object sender, DocumentCompleteEventArgs e);

    public class DocumentCompleteEventArgs : EventArgs
    {
        public string url;
    }

    public delegate void StatusTextChangeEventHandler(object sender, StatusTextChangeEventArgs e);

    public class StatusTextChangeEventArgs : EventArgs
    {
        public string text;
    }
}
