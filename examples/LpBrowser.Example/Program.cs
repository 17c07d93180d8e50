/*
 * Drives one local page through both engines. The Gecko browser gets a picker handler, an XPath
 * write and read of the search box's value, and a bubbling mousemove on the last li. The IE
 * browser finds li elements by a class rule and reads each one's innerHTML back through an XPath
 * built for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using csExWB;
using Gecko;
using LpBrowser.FireFox;
using LpBrowser.IE;
using LpBrowser.IE.Xpath;
using LpSdk.Enum;
using LpSdk.Struct;

/// <summary>
/// Loads page.html into the GeckoFx and csExWB stand-ins and drives it through LpBrowser.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        var page = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "page.html");

        var gecko = new GeckoWebBrowser();
        var picker = new GeckoFxHelper(gecko);
        picker.InitEvent();
        picker.OnGetHtmlElementEvent += (table, element) =>
        {
            // First throws if the table has no row named Xpath; that row's Value column is what
            // gets printed.
            var xpath = table.Rows.Cast<DataRow>().First(row => (string)row["Name"] == "Xpath");
            Console.WriteLine("Firefox picked <" + element.TagName + ">, Xpath: " + xpath["Value"]);
        };
        gecko.Navigate(page);
        var firefox = new FirefoxDocument { ObjBrowser = gecko };
        firefox.SetElementValue("//input[@name='q']", "value", "fresh fruit");
        Console.WriteLine("Firefox input value: " + string.Join(", ", firefox.GetElementsValue("//input[@name='q']", "value")));
        picker.ElementHighlight(false);
        var plums = GeckoHelpers.GetElementList(gecko, "//li").Last();
        new FirefoxHtmlElement(plums.DOMHtmlElement).RiseEvent("mousemove", true);

        var ie = new cEXWB();
        ie.Navigate(page);
        var find = new FindElement
        {
            FindType = FindType.Options,
            TagName = "li",
            SearchElementList = new List<SearchElement>
            {
                new SearchElement { Attribute = "class", Value = "item", SeachType = SeachType.Equal }
            }
        };
        var explorer = new IeDocument { ObjBrowser = ie };
        foreach (var element in IeHelper.GetElementsByFindElement(ie, find, null))
        {
            // The path is rebuilt from each found element so that IeDocument, which works only
            // from XPath, can read the element again.
            var xpath = HtmlXPathHelper.GetXPathToElement(element);
            Console.WriteLine("IE found " + xpath + ": " + string.Join(", ", explorer.GetElementsValue(xpath, "innerHTML")));
        }
    }
}
