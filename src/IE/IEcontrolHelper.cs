using System.Data;
using IfacesEnumsStructsClasses;

namespace LpBrowser.IE
{
    /// <summary>
    /// 获取HtmlElement内容
    /// </summary>
    /// <param name="dt">HtmlElement属性内容</param>
    /// <param name="htmlElement"></param>
    public delegate void GetIeHtmlElementDelegate(DataTable dt, IHTMLElement htmlElement);

    /// <summary>
    /// 选择的元素
    /// </summary>
    /// <param name="ieHTMLElement"></param>
    public delegate void SelectIeHtmlEmentDelegate(IHTMLElement ieHTMLElement);
}
