/*
 * Tests the IE wrappers on a cEXWB control using the same fixture pages as the Gecko tests.
 * Covered are IeDocument value access, markup and back navigation, and the HtmlXPathHelper engine
 * selecting IE DOM elements and building XPaths back to them. Also covered is IeHelper:
 * FindElement lookup with variable substitution and index choice, rule matching, property-first
 * value reads and writes, hover picking with outline divs, match counting and image capture. Texts
 * reduces results to outerText so assertions compare visible text.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using csExWB;
using IfacesEnumsStructsClasses;
using LpBrowser.IE;
using LpBrowser.IE.Xpath;
using LpSdk.Enum;
using LpSdk.Struct;
using Xunit;

namespace LpBrowser.Tests
{
    public class IeTests
    {
        static cEXWB Open(string page)
        {
            var browser = new cEXWB();
            browser.Navigate(Pages.Path(page));
            return browser;
        }

        static List<string> Texts(IEnumerable<IHTMLElement> elements)
        {
            // Null elements map to null rather than throwing, so results containing non-element
            // nodes stay comparable.
            return elements.Select(e => e == null ? null : e.outerText).ToList();
        }

        [Fact]
        public void IeDocumentWritesAndReadsValuesByXpath()
        {
            var browser = Open("page.html");
            var document = new IeDocument { ObjBrowser = browser };
            const string inputs = "//input[@name='q']";

            Assert.Equal(new[] { "first", "" }, document.GetElementsValue(inputs, "value"));
            // Same 0-based index rule as the Gecko document: 1 writes the second input and 2
            // writes nothing.
            document.SetElementValue(inputs, "value", "apples", 1);
            document.SetElementValue(inputs, "value", "pears", 2);
            Assert.Equal(new[] { "first", "apples" }, document.GetElementsValue(inputs, "value"));
            document.SetElementValue(inputs, "value", "figs");
            Assert.Equal(new[] { "figs", "figs" }, document.GetElementsValue(inputs, "value"));
            // innerHTML keeps the ampersand escaped, while outerText in later tests shows the
            // plain character.
            Assert.Equal(new[] { "Apple", "Cherry", "Plum &amp; pear", "Fig" }, document.GetElementsValue("//ul/li", "innerHTML"));
        }

        [Fact]
        public void IeDocumentShowsThePageGoesBackAndKeepsItsBrowser()
        {
            var browser = Open("page.html");
            var document = new IeDocument { ObjBrowser = browser };
            browser.Navigate(Pages.Path("next.html"));
            // Html follows the control's current page, not the page open when the document was
            // attached.
            Assert.Contains("<title>next page</title>", document.Html);

            document.GoBack();
            document.ObjBrowser = "not a browser";

            Assert.Same(browser, document.ObjBrowser);
            // Html is the documentElement outerHTML of the active document, so it starts at the
            // html tag.
            Assert.Equal(browser.GetActiveDocument3().documentElement.outerHTML, document.Html);
            Assert.StartsWith("<html>\n<head><title>test page</title></head>", document.Html);
        }

        [Fact]
        public void XpathSelectsElementsOfTheIeDom()
        {
            var document = Open("page.html").GetActiveDocument3();

            Assert.Equal(new[] { "Apple", "Cherry", "Plum & pear", "Fig" }, Texts(HtmlXPathHelper.GetHtmlElementListByXpath(document, "/html/body/div/ul/li")));
            Assert.Equal(new[] { "Cherry" }, Texts(HtmlXPathHelper.GetHtmlElementListByXpath(document, "//ul/li[2]")));
            Assert.Equal(new[] { "Apple", "Fig" }, Texts(HtmlXPathHelper.GetHtmlElementListByXpath(document, "//li[@class='fruit']")));
            // @*[last()] takes each li's last attribute and .. returns to its owner; the third
            // item has no attributes, so only three remain.
            Assert.Equal(new[] { "Apple", "Cherry", "Fig" }, Texts(HtmlXPathHelper.GetHtmlElementListByXpath(document, "//li/@*[last()]/..")));
            // For a union the single-element call returns the form rather than the ul.
            Assert.Equal("FORM", HtmlXPathHelper.GetHtmlElementByXpath(document, "//form | //li/..").tagName);
            Assert.Equal("Plum & pear", HtmlXPathHelper.GetHtmlElementByXpath(document, "//li[text()='Plum & pear']").outerText);
            // A text node is not an element, so the list holds one null entry.
            Assert.Equal(new string[] { null }, Texts(HtmlXPathHelper.GetHtmlElementListByXpath(document, "//li[4]/text()")));
            // A missing position gives null, and a malformed XPath gives an empty list instead of
            // an exception.
            Assert.Null(HtmlXPathHelper.GetHtmlElementByXpath(document, "//li[5]"));
            Assert.Empty(HtmlXPathHelper.GetHtmlElementListByXpath(document, "//li["));
        }

        [Fact]
        public void XpathToAnElementLeadsBackToIt()
        {
            var document = Open("page.html").GetActiveDocument3();
            var item = HtmlXPathHelper.GetHtmlElementByXpath(document, "//li[3]");

            var xpath = HtmlXPathHelper.GetXPathToElement(item);

            // GetXPathToElement starts at //body and indexes every step, even single children, and
            // the result resolves back to the same item.
            Assert.Equal("//body[1]/div[1]/ul[1]/li[3]", xpath);
            Assert.Same(item, HtmlXPathHelper.GetHtmlElementByXpath(document, xpath));
            // GetXPathToNode starts from /html; GetNodePosition is 1-based, so the second input
            // gives 2.
            Assert.Equal("/html[1]/body[1]/div[1]/ul[1]/li[3]", HtmlXPathHelper.GetXPathToNode((IHTMLDOMNode)item));
            Assert.Equal(2, HtmlXPathHelper.GetNodePosition((IHTMLDOMNode)HtmlXPathHelper.GetHtmlElementByXpath(document, "//input[2]")));
        }

        [Fact]
        public void IeHelperFindsElementsByFindElement()
        {
            var browser = Open("page.html");
            var helper = new IeHelper(browser);
            var vars = new List<VariableInfo> { new VariableInfo { Name = "title", Value = "last" } };
            // {-var.title-} is replaced by the value of the variable named title, giving
            // li[@title='last'].
            var byXpath = new FindElement { FindType = FindType.Xpath, Xpath = "//li[@title='{-var.title-}']" };
            var byRules = new FindElement { FindType = FindType.Options, TagName = "li", SearchElementList = Pages.Rules("class", SeachType.Like, "fruit"), ControlIndex = 1 };

            Assert.Equal(new[] { "Fig" }, Texts(helper.GetElementsByFindElement(byXpath, vars)));
            // The list call returns all three Like matches whatever ControlIndex is.
            Assert.Equal(new[] { "Apple", "Cherry", "Fig" }, Texts(helper.GetElementsByFindElement(byRules, vars)));
            // ControlIndex is 0-based: 1 picks the second match, -1 falls back to the first, and
            // 3, past three matches, gives null.
            Assert.Equal("Cherry", helper.GetElementByFindElement(byRules, vars).outerText);
            byRules.ControlIndex = -1;
            Assert.Equal("Apple", helper.GetElementByFindElement(byRules, vars).outerText);
            byRules.ControlIndex = 3;
            Assert.Null(helper.GetElementByFindElement(byRules, vars));
            byRules.RandomIndex = true;
            // RandomIndex picks one of the matches even though ControlIndex is out of range.
            Assert.Contains(helper.GetElementByFindElement(byRules, vars).outerText, new[] { "Apple", "Cherry", "Fig" });

            Assert.Equal("Cherry", IeHelper.GetElement(browser, "//li[2]").outerText);
            Assert.Equal(new[] { "Fig" }, Texts(IeHelper.GetElements(browser, "//li[@title]")));
            // GetElements tries the first XPath and only uses the second when the first finds
            // nothing.
            Assert.Equal(new[] { "Apple" }, Texts(helper.GetElements("//li[1]", "//li[2]")));
            Assert.Equal(new[] { "Cherry" }, Texts(helper.GetElements("//li[9]", "//li[2]")));
        }

        [Fact]
        public void ElementRulesMatchEqualLikeRegExAndRetryWithoutClass()
        {
            var document = Open("page.html").GetActiveDocument3();
            var classAndTitle = Pages.Rules("class", SeachType.Equal, "nope");
            classAndTitle.AddRange(Pages.Rules("title", SeachType.Equal, "last"));

            Assert.Equal(new[] { "Apple", "Fig" }, Texts(IeHelper.GetElementList(document, Pages.Rules("class", SeachType.Equal, "fruit"), "li")));
            Assert.Equal(new[] { "Cherry" }, Texts(IeHelper.GetElementList(document, Pages.Rules("class", SeachType.Like, "red"), "li")));
            // An empty Like value matches every li, including the one with no title attribute.
            Assert.Equal(4, IeHelper.GetElementList(document, Pages.Rules("title", SeachType.Like, ""), "li").Count);
            Assert.Equal(new[] { "Cherry" }, Texts(IeHelper.GetElementList(document, Pages.Rules("class", SeachType.RegEx, "R", 1), "li")));
            Assert.Equal(new[] { "Fig" }, Texts(IeHelper.GetElementList(document, classAndTitle, "li")));
            Assert.Empty(IeHelper.GetElementList(document, Pages.Rules("class", SeachType.Equal, "nope"), "li"));
        }

        [Fact]
        public void IeHelperValuesPreferPropertiesToAttributes()
        {
            var document = Open("page.html").GetActiveDocument3();
            var main = document.getElementById("main");
            var item = HtmlXPathHelper.GetHtmlElementByXpath(document, "//li[2]");

            // Names are matched regardless of case and routed to properties: classname sets class
            // and innerHtml the content, while title and style become attributes.
            IeHelper.SetValueByAttributeName(item, "classname", "fruit ripe");
            IeHelper.SetValueByAttributeName(item, "innerHtml", "<b>Cherry</b>");
            IeHelper.SetValueByAttributeName(item, "title", "second");
            IeHelper.SetValueByAttributeName(item, "style", "left:1px");

            Assert.Equal("<li class=\"fruit ripe\" title=\"second\" style=\"left:1px\"><b>Cherry</b></li>", item.outerHTML);
            Assert.Equal("main", IeHelper.GetValueByAttributeName(main, "ID"));
            Assert.Equal("position:relative;left:10px;top:20px;width:400px;height:300px", IeHelper.GetValueByAttributeName(main, "style"));
            Assert.Equal("second", IeHelper.GetValueByAttributeName(item, "title"));
            // An attribute the element lacks reads as an empty string, not null.
            Assert.Equal("", IeHelper.GetValueByAttributeName(item, "lang"));
        }

        [Fact]
        public void IeHelperPicksTheHoveredElement()
        {
            var browser = new cEXWB();
            var helper = new IeHelper(browser);
            helper.InitEvent();
            browser.Navigate(Pages.Path("page.html"));
            var document = browser.GetActiveDocument3();
            var outline = HtmlXPathHelper.GetHtmlElementListByXpath(document, "//body/div[starts-with(@id, 'lvbot')]");
            var main = document.getElementById("main");
            var body = HtmlXPathHelper.GetHtmlElementByXpath(document, "/html/body");
            var picked = new List<string>();
            Dictionary<string, string> rows = null;
            helper.OnSelectIeHtmlEmentEvent += e => picked.Add(e.tagName);
            helper.OnGetIeHtmlElementEvent += (table, e) => rows = Pages.Rows(table);
            helper.OnWbDomMouseUpEvent += () => picked.Add("up");
            helper.OnElementHighlightEvent += () => picked.Add("highlight");

            Assert.Equal(4, outline.Count);
            // Before ElementHighlight(false) a simulated move picks nothing.
            browser.SimulateMouseMove(body);
            Assert.Empty(picked);
            helper.ElementHighlight(false);
            browser.SimulateMouseMove(body);
            Assert.Equal(body.innerHTML.Substring(0, body.innerHTML.IndexOf("<div id=\"lvbot")), rows["innerHtml"]);
            Assert.DoesNotContain("lvbot", rows["OuterHtml"]);

            browser.SimulateMouseMove(main);
            // The Xpath row uses the GetXPathToElement form, starting at //body.
            Assert.Equal(new[] { "main", "", "DIV", "", "div", main.outerText, "//body[1]/div[1]" },
                new[] { "id", "name", "TagName", "ClassName", "Type", "TextContent", "Xpath" }.Select(n => rows[n]));
            // Same one-pixel frame as in the Gecko test, read through ElementToPoint and the
            // offset sizes.
            Assert.Equal(new[] { "{X=10,Y=19} 399x0", "{X=10,Y=319} 400x0", "{X=409,Y=20} 0x300", "{X=9,Y=20} 0x300" },
                outline.Select(d => browser.ElementToPoint(d) + " " + d.offsetWidth + "x" + d.offsetHeight));

            browser.SimulateLButtonUp(main);
            browser.SimulateMouseMove(body);
            helper.ElementHighlight();
            // Hiding the outline sets display: none in each div's style.
            Assert.All(outline, d => Assert.Contains("display: none;", (string)d.getAttribute("style", 0)));
            // Unlike the Gecko sequence, only one DIV entry appears before up.
            Assert.Equal(new[] { "highlight", "BODY", "DIV", "up" }, picked);
            helper.ElementHighlight(false);
            Assert.Equal("highlight", picked.Last());
        }

        [Fact]
        public void IeHelperElementExistsCountsTheMatches()
        {
            var browser = Open("page.html");
            var helper = new IeHelper(browser);
            var items = helper.GetElements("//li");
            var index = 9;
            var msg = "";

            // Three items have a class containing fruit; the index comes back 0 and the first
            // outline div gets the highlight color.
            Assert.Equal(3, helper.ElementExists("", Pages.Rules("class", SeachType.Like, "fruit"), "li", ref index, ref msg));
            Assert.Equal(0, index);
            Assert.Contains("#10a007", (string)HtmlXPathHelper.GetHtmlElementByXpath(browser.GetActiveDocument3(), "//div[starts-with(@id, 'lvbot')]").getAttribute("style", 0));
            // An index of -1 is also returned as 0.
            index = -1;
            Assert.Equal(4, helper.ElementExists(items, ref index, ref msg));
            Assert.Equal(0, index);
            Assert.Equal(4, helper.ElementExists(items, ref msg));
            // A null list counts as 0 and sets the not-found message.
            Assert.Equal(0, helper.ElementExists(null, ref msg));
            Assert.Equal("未查找到元素", msg);
        }

        [Fact]
        public void IeHelperDrawsElementAndBrowserImages()
        {
            var browser = Open("page.html");
            // The control is sized 500x400, and the Paint handler fills red exactly over the main
            // div's box.
            browser.Size = new Size(500, 400);
            browser.Paint += (s, e) => e.Graphics.FillRectangle(Brushes.Red, 10, 20, 400, 300);

            // The element image is cropped to main's 400x300 box, so both corner pixels are red;
            // the browser image matches the control size.
            var element = IeHelper.GetElementImage(browser, browser.GetActiveDocument3().getElementById("main"));
            var page = IeHelper.GetBrowserImage(browser);

            Assert.Equal(new Size(400, 300), element.Size);
            Assert.Equal(Color.Red.ToArgb(), element.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), element.GetPixel(399, 299).ToArgb());
            Assert.Equal(new Size(500, 400), page.Size);
        }
    }
}
