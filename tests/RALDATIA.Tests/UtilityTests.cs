/*
 * Tests that Html.GetPages fills the URL template to link pages 5 and 7.
 */
using RALDATIA.User;
using Xunit;

namespace RALDATIA.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void GetPagesLinksTheNeighbouringPages()
        {
            string html = Html.GetPages(10, 5, 5, 2, "list.aspx?page={0}");
            // Matching the closing quote and link text checks the number appears in both URL and
            // label.
            Assert.Contains("list.aspx?page=5\">5<", html);
            Assert.Contains("list.aspx?page=7\">7<", html);
        }
    }
}
