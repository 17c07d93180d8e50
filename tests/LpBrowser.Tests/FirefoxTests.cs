/*
 * Tests the Gecko-based browser wrappers against fixture pages. Covered are FirefoxDocument value
 * access by XPath, its preference settings, cookie and cache cleaning and back navigation, plus
 * FirefoxHtmlElement events and geometry. Also covered are the XPath-building extension methods
 * and GeckoFxHelper hover picking, outline highlighting, match counting and frame indexes. Each
 * test makes its own browser with Open, which navigates to a file under the output's pages folder.
 * Find fetches exactly one element by XPath. Many expected values come straight from the fixture
 * layout, notably the main div's inline style and the four list items.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Gecko;
using LpBrowser.FireFox;
using LpSdk;
using LpSdk.Enum;
using LpSdk.Struct;
using Xunit;

namespace LpBrowser.Tests
{
    public class FirefoxTests
    {
        /// <summary>
        /// Inline style of the fixture's main div: left 10, top 20, width 400 and height 300
        /// reappear as the rectangle and offset checks below, and the whole string reappears inside
        /// the generated style locator.
        /// </summary>
        const string MainStyle = "position:relative;left:10px;top:20px;width:400px;height:300px";

        static GeckoWebBrowser Open(string page)
        {
            var browser = new GeckoWebBrowser();
            browser.Navigate(Pages.Path(page));
            return browser;
        }

        static GeckoHtmlElement Find(GeckoWebBrowser browser, string xpath)
        {
            // Single throws on zero or several matches, so every Find also asserts that the XPath
            // is unique.
            return browser.Document.GetElements(xpath).Single();
        }

        [Fact]
        public void FirefoxDocumentWritesAndReadsValuesByXpath()
        {
            var document = new FirefoxDocument { ObjBrowser = Open("page.html") };
            const string inputs = "//input[@name='q']";

            // The page has two inputs named q: the first starts as "first", the second is empty.
            Assert.Equal(new[] { "first", "" }, document.GetElementsValue(inputs, "value"));
            // The trailing index is 0-based over the matches: 1 writes the second input, and 2 is
            // past the two matches, so "pears" lands nowhere, as the next assert shows.
            document.SetElementValue(inputs, "value", "apples", 1);
            document.SetElementValue(inputs, "value", "pears", 2);
            Assert.Equal(new[] { "first", "apples" }, document.GetElementsValue(inputs, "value"));
            // Without an index every match receives the value.
            document.SetElementValue(inputs, "value", "figs");
            Assert.Equal(new[] { "figs", "figs" }, document.GetElementsValue(inputs, "value"));

            // innerHtml writes markup and reads it back unescaped; style reads the inline style
            // text exactly as written in the page.
            document.SetElementValue("//li[3]", "innerHtml", "<b>Plum</b>");
            Assert.Equal(new[] { "<b>Plum</b>" }, document.GetElementsValue("//li[3]", "innerHtml"));
            Assert.Equal(new[] { MainStyle }, document.GetElementsValue("//div[@id='main']", "style"));
        }

        [Fact]
        public void FirefoxDocumentHtmlIsThePageMarkup()
        {
            // A document with no browser attached reports empty markup instead of throwing.
            Assert.Equal("", new FirefoxDocument().Html);

            var html = new FirefoxDocument { ObjBrowser = Open("page.html") }.Html;

            Assert.StartsWith("<html>\n<head><title>test page</title></head>", html);
            Assert.EndsWith("</body>\n</html>", html);
        }

        [Fact]
        public void FirefoxDocumentSettingsGoToThePreferences()
        {
            var document = new FirefoxDocument();

            // A fresh document reads an empty user agent, yet assigning empty stores a fixed
            // default string in the process-wide override preference.
            Assert.Equal("", document.UserAgent);
            document.UserAgent = "";
            document.AcceptLanguages = "zh-CN, zh";
            document.AcceptEncoding = "gzip";

            Assert.Equal("Mozilla/5.0 (Windows NT 6.1; rv:29.0) Gecko/20100101 Firefox/29.0", GeckoPreferences.User["general.useragent.override"]);
            Assert.Equal("zh-CN, zh", GeckoPreferences.User["intl.accept_languages"]);
            // Unlike the other two settings, which are checked in GeckoPreferences.User, the
            // encoding is only checked by reading the property back.
            Assert.Equal("gzip", document.AcceptEncoding);
        }

        [Fact]
        public void FirefoxDocumentCleansCookiesAndCache()
        {
            // A random temp file lets the test rewrite the page on disk between loads without
            // touching the fixtures.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".html");
            File.WriteAllText(file, "<html><body>old</body></html>");
            var browser = new GeckoWebBrowser();
            var document = new FirefoxDocument { ObjBrowser = browser };
            browser.Navigate(file);
            browser.Document.Cookie = "a=1";
            browser.Document.Cookie = "b=2; path=/";

            // Cookies are cleared, then the file is rewritten; the next load still shows "old", so
            // it came from cache until CleanCache runs.
            document.CleanCookie();
            File.WriteAllText(file, "<html><body>new</body></html>");
            browser.Navigate(file);
            var cached = browser.Document.Body.TextContent;
            document.CleanCache();
            browser.Navigate(file);

            Assert.Equal("", browser.Document.Cookie);
            Assert.Equal("old", cached);
            Assert.Equal("new", browser.Document.Body.TextContent);
        }

        [Fact]
        public void FirefoxDocumentGoesBackAndKeepsItsBrowser()
        {
            var browser = Open("page.html");
            var document = new FirefoxDocument { ObjBrowser = browser };
            browser.Navigate(Pages.Path("next.html"));

            // GoBack returns to page.html; assigning a non-browser object afterwards is ignored
            // and the original browser stays attached.
            document.GoBack();
            document.ObjBrowser = "not a browser";

            Assert.Same(browser, document.ObjBrowser);
            Assert.Contains("<title>test page</title>", document.Html);
        }

        [Fact]
        public void FirefoxHtmlElementActsOnItsElement()
        {
            var browser = Open("page.html");
            var main = Find(browser, "//div[@id='main']");
            var element = new FirefoxHtmlElement(main.DOMHtmlElement);
            var events = new List<string>();
            // Both handlers log the event type with the target's id, so the expected list proves
            // each event hit the main div.
            browser.DomClick += (s, e) => events.Add("click " + e.Target.CastToGeckoElement().GetAttribute("id"));
            browser.DomMouseMove += (s, e) => events.Add("mousemove " + e.Target.CastToGeckoElement().GetAttribute("id"));

            element.Click();
            element.RiseEvent("mousemove", true);
            element.Focus();
            // afterBegin puts the markup at the start of the element's content, which is why
            // InnerHtml now starts with it.
            element.InsertAdjacentHTML("afterBegin", "<b>new</b>");
            element.TabIndex = 3;
            // The ul's offset parent is the relatively positioned main div, returned as a new
            // FirefoxHtmlElement wrapping the same DOM node; the body has none and gives null.
            var parent = (FirefoxHtmlElement)((IHtmlElement)new FirefoxHtmlElement(Find(browser, "//ul").DOMHtmlElement)).OffsetParent;

            Assert.Equal(new[] { "click main", "mousemove main" }, events);
            Assert.Same(main, browser.Document.ActiveElement);
            Assert.StartsWith("<b>new</b>", main.InnerHtml);
            Assert.Equal(3, element.TabIndex);
            // The single client rect and the four offsets equal the inline style values 10, 20,
            // 400, 300.
            Assert.Equal(new[] { new Rectangle(10, 20, 400, 300) }, element.ClientRects);
            Assert.Equal(new[] { 10, 20, 400, 300 }, new[] { element.OffsetLeft, element.OffsetTop, element.OffsetWidth, element.OffsetHeight });
            Assert.Same(main, parent.DOMHtmlElement);
            Assert.Null(((IHtmlElement)new FirefoxHtmlElement(browser.Document.Body.DOMHtmlElement)).OffsetParent);
        }

        [Fact]
        public void CalculateXpathOfElementStepsUpToAUniqueLocator()
        {
            var browser = Open("page.html");
            var item = Find(browser, "//ul/li[1]");
            var last = Find(browser, "//li[@title='last']");
            // The main div's locators joined by the $^& separator: the id form, the same with
            // spaced equals, then the full style form.
            const string main = "//div[@id='main']$^&//div[@id = 'main']$^&//div[@style = '" + MainStyle + "']";

            var xpath = item.CalculateXpathOfElement();

            // The first list item has no unique attribute, so the result is the main div's
            // locators followed by relative steps /ul/li[1].
            Assert.Equal(main + "/ul/li[1]", xpath);
            // Taking the last alternative after the separator still resolves to the same element;
            // the 0 is StringSplitOptions.None.
            Assert.Same(item, browser.Document.GetElements(xpath.Split(new[] { "$^&" }, 0).Last()).Single());
            // An item with a unique title gets a short attribute locator; passing its parent gives
            // a path built from the main div down to li[4] instead.
            Assert.Equal("//li[@title = 'last']", last.CalculateXpathOfElement());
            Assert.Equal(main + "/ul/li[4]", last.CalculateXpathOfElement((GeckoHtmlElement)last.Parent));
            // Thirteen descendants under the ul in this fixture, counted by the extension method.
            Assert.Equal(13, Find(browser, "//ul").GetDescendants().Count());
            // A value containing an apostrophe is quoted with double quotes so the XPath stays
            // valid.
            Assert.Equal("//p[@title = \"Bob's page\"]", Find(Open("next.html"), "//p").CalculateXpathOfElement());
        }

        [Fact]
        public void NextPageLinksGetATextLocator()
        {
            var browser = Open("next.html");

            // A link gets its href locator plus, after the separator, a text() alternative
            // matching its link text.
            Assert.Equal("//a[@href = '/p2']$^&//a[text()='下一页']", Find(browser, "//a").GetUniqueXpath());
            Assert.Equal("Page 2", Find(browser, "//p").GetFormatedTextContent());
        }

        [Fact]
        public void GeckoFxHelperPicksTheHoveredElement()
        {
            var browser = new GeckoWebBrowser();
            var helper = new GeckoFxHelper(browser);
            // InitEvent runs before navigation; the helper then puts four divs with lvbot ids into
            // the body as the highlight outline.
            helper.InitEvent();
            browser.Navigate(Pages.Path("page.html"));
            var outline = browser.Document.GetElements("//body/div[starts-with(@id, 'lvbot')]").ToList();
            var main = Find(browser, "//div[@id='main']");
            var picked = new List<string>();
            Dictionary<string, string> rows = null;
            helper.OnSelectHtmlEmentEvent += e => picked.Add(e.TagName);
            helper.OnGetHtmlElementEvent += (table, e) => rows = Pages.Rows(table);
            helper.OnWbDomMouseUpEvent += () => picked.Add("up");
            helper.OnElementHighlightEvent += () => picked.Add("highlight");

            Assert.Equal(4, outline.Count);
            // Before ElementHighlight(false) a mousemove raises no pick, so picking only starts
            // once that call is made.
            new FirefoxHtmlElement(browser.Document.Body.DOMHtmlElement).RiseEvent("mousemove", true);
            Assert.Empty(picked);
            helper.ElementHighlight(false);
            new FirefoxHtmlElement(browser.Document.Body.DOMHtmlElement).RiseEvent("mousemove", true);
            // The reported innerHtml is the body's markup cut off before the first outline div, so
            // the helper's own divs are left out of it and out of OuterHtml.
            Assert.Equal(browser.Document.Body.InnerHtml.Substring(0, browser.Document.Body.InnerHtml.IndexOf("<div id=\"lvbot")), rows["innerHtml"]);
            Assert.DoesNotContain("lvbot", rows["OuterHtml"]);
            Assert.Equal("/html/body", rows["Xpath"]);

            var element = new FirefoxHtmlElement(main.DOMHtmlElement);
            element.RiseEvent("mousemove", true);
            // Rows for a top-level element: empty name, class and IframeIndex, and the Xpath row
            // equals what CalculateXpathOfElement gives.
            Assert.Equal(new[] { "main", "", "DIV", "", "div", main.TextContent, main.CalculateXpathOfElement(), "" },
                new[] { "id", "name", "TagName", "ClassName", "Type", "TextContent", "Xpath", "IframeIndex" }.Select(n => rows[n]));
            // The outline frames main one pixel outside: top at y 20-1=19, bottom at 20+300-1=319,
            // right at x 10+400-1=409, left at x 9, each zero-sized across.
            Assert.Equal(new[] { new Rectangle(10, 19, 399, 0), new Rectangle(10, 319, 400, 0), new Rectangle(409, 20, 0, 300), new Rectangle(9, 20, 0, 300) },
                outline.Select(d => d.ClientRects.Single()));

            element.RiseEvent("mouseup", true);
            new FirefoxHtmlElement(browser.Document.Body.DOMHtmlElement).RiseEvent("mousemove", true);
            helper.ElementHighlight();
            // ElementHighlight() hides the outline, leaving every div with no client rects.
            Assert.All(outline, d => Assert.Empty(d.ClientRects));
            // The expected sequence holds one BODY pick, two DIV entries, then up, and nothing for
            // the body move after mouseup, so picking stops on mouseup.
            Assert.Equal(new[] { "highlight", "BODY", "DIV", "DIV", "up" }, picked);
            helper.ElementHighlight(false);
            Assert.Equal("highlight", picked.Last());
        }

        [Fact]
        public void GeckoFxHelperElementExistsCountsTheMatches()
        {
            var browser = Open("page.html");
            var helper = new GeckoFxHelper(browser);
            var items = browser.Document.GetElements("//li").ToList();
            var index = 9;
            var msg = "";

            // Two items have class exactly fruit; the index passed in as 9 comes back 0, and the
            // first outline div now carries the highlight color.
            Assert.Equal(2, helper.ElementExists("", Pages.Rules("class", SeachType.Equal, "fruit"), "li", ref index, ref msg));
            Assert.Equal(0, index);
            Assert.Contains("#10a007", browser.Document.GetElements("//div[starts-with(@id, 'lvbot')]").First().GetAttribute("style"));
            // Both list overloads count all four items and leave msg empty.
            Assert.Equal(4, helper.ElementExists(items, ref index, ref msg));
            Assert.Equal(4, helper.ElementExists(items, ref msg));
            Assert.Equal("", msg);
            // A frame index "5," that the page does not have gives 0 and sets msg to the not-found
            // text.
            Assert.Equal(0, helper.ElementExists("5,", Pages.Rules("class", SeachType.Equal, "fruit"), "li", ref index, ref msg));
            Assert.Equal("未查找到元素", msg);
        }

        [Fact]
        public void ElementRulesMatchLikeRegExAndRetryWithoutClass()
        {
            var helper = new GeckoFxHelper(Open("page.html"));
            var index = 0;
            var msg = "";
            var classAndTitle = Pages.Rules("class", SeachType.Equal, "nope");
            classAndTitle.AddRange(Pages.Rules("title", SeachType.Equal, "last"));

            // Like matches a substring, so one class containing red matches.
            Assert.Equal(1, helper.ElementExists("", Pages.Rules("class", SeachType.Like, "red"), "li", ref index, ref msg));
            Assert.Equal(1, helper.ElementExists("", Pages.Rules("class", SeachType.RegEx, "R", 1), "li", ref index, ref msg));
            // The class rule finds nothing, so the search is retried without it and the title rule
            // finds the one item.
            Assert.Equal(1, helper.ElementExists("", classAndTitle, "li", ref index, ref msg));
            // With the class rule as the only rule, a failed match stays 0 instead of falling back
            // to every li.
            Assert.Equal(0, helper.ElementExists("", Pages.Rules("class", SeachType.Equal, "nope"), "li", ref index, ref msg));
        }

        [Fact]
        public void GeckoFxHelperGivesTheFrameIndexOfAnElement()
        {
            var browser = Open("frames.html");
            var helper = new GeckoFxHelper(browser);
            // Entry 1 of the document list is the frame's document holding the single link.
            var link = GeckoHelpers.GetGeckoDocumentList(browser.Document)[1].GetElements("//a").Single();
            var index = 0;
            var msg = "";

            // An element of the top document has an empty frame index; one inside the first frame
            // gets "1,".
            Assert.Equal("", helper.GetIframeIndex(browser.Document.Body));
            Assert.Equal("1,", helper.GetIframeIndex(link));
            Assert.Same(link.OwnerDocument, GeckoHelpers.GetIhtmlDocument2(browser.Document, "1,"));
            Assert.Equal(1, helper.ElementExists("1,", Pages.Rules("href", SeachType.Equal, "/p2"), "a", ref index, ref msg));
            Assert.Equal(1, helper.ElementExists(new List<GeckoHtmlElement> { link }, ref index, ref msg));
            // Counting inside the frame draws the outline in the frame's document and adds none to
            // the top document.
            Assert.Equal(4, link.OwnerDocument.GetElements("//body/div[starts-with(@id, 'lvbot')]").Count());
            Assert.Empty(browser.Document.GetElements("//body/div[starts-with(@id, 'lvbot')]"));
        }
    }
}
