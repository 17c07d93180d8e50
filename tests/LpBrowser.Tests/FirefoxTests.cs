using Gecko;
using LpBrowser.FireFox;
using Xunit;

namespace LpBrowser.Tests
{
    public class FirefoxTests
    {
        [Fact]
        public void FirefoxDocumentWritesAndReadsAnInputValue()
        {
            var browser = new GeckoWebBrowser();
            browser.Navigate(Pages.Path("page.html"));
            var document = new FirefoxDocument { ObjBrowser = browser };

            document.SetElementValue("//input[@name='q']", "value", "apples", 1);

            Assert.Equal(new[] { "first", "apples" }, document.GetElementsValue("//input[@name='q']", "value"));
        }
    }
}
