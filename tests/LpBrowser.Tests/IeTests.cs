using csExWB;
using LpBrowser.IE;
using Xunit;

namespace LpBrowser.Tests
{
    public class IeTests
    {
        [Fact]
        public void IeDocumentReadsTheValuesOfTheListItems()
        {
            var browser = new cEXWB();
            browser.Navigate(Pages.Path("page.html"));
            var document = new IeDocument { ObjBrowser = browser };

            Assert.Equal(new[] { "Apple", "Cherry", "Plum &amp; pear", "Fig" }, document.GetElementsValue("//ul/li", "innerHTML"));
        }
    }
}
