/*
 * Fetches portal pages over HTTP and checks titles, headings and the menu. Each test uses its own
 * client address, so an authorization recorded for one test's address does not change what another
 * test sees. A new PortalClient also starts without cookies. MenuItem reads the CSS class of a
 * menu entry, which shows whether the entry is rendered and, when classes are compared, which
 * entry is marked as current.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The portal's shell through HTTP: home, menu, error, login info, agent, log off, language.
    /// </summary>
    public class ShellPageTests
    {
        private static string MenuItem(string body, string text)
        {
            // The text goes into the pattern unescaped and must match the link text exactly; null
            // means the entry is not rendered.
            Match m = Regex.Match(body, "<a id=\"ctl00_tvMM_[0-9_]+txt\" class=\"([^\"]*)\"[^>]*>" + text + "</a>");
            return m.Success ? m.Groups[1].Value : null;
        }

        [Fact]
        public void HomePageShowsServerNameTimeAndRootText()
        {
            string body = new PortalClient("127.0.0.20").Get("default.aspx");
            Assert.Contains("gateway - Home", body);
            Assert.Contains("<h2>Welcome to the gateway portal</h2>", body);
            Assert.Contains(">gateway</span>", body);
            Assert.Contains("Server time: ", body);
            Assert.Contains("© Gateway portal", body);
        }

        [Fact]
        public void AnonymousMenuHasNoExitAndUnexpandedSections()
        {
            // Without an authorization the top sections show, but child entries such as My content
            // rating are not rendered and Exit is absent.
            string body = new PortalClient("127.0.0.21").Get("default.aspx");
            Assert.NotNull(MenuItem(body, "My statistics"));
            Assert.NotNull(MenuItem(body, "Administration"));
            Assert.NotNull(MenuItem(body, "Download agent"));
            Assert.NotNull(MenuItem(body, "Login information"));
            Assert.Null(MenuItem(body, "My content rating"));
            Assert.Null(MenuItem(body, "Content rating"));
            Assert.Null(MenuItem(body, "Exit"));
        }

        [Fact]
        public void NinjaUserMenuDropsAdministration()
        {
            // At level 0 for the known user, Administration disappears while the personal section
            // expands and Exit appears.
            string body = Gateway.Authorize("127.0.0.22", Gateway.UserGuid, 0).Get("default.aspx");
            Assert.Null(MenuItem(body, "Administration"));
            Assert.NotNull(MenuItem(body, "My content rating"));
            Assert.NotNull(MenuItem(body, "Exit"));
        }

        [Fact]
        public void AdminMenuExpandsBothSections()
        {
            // Level 1 with an empty user id still expands both the personal and the administrative
            // content rating entries.
            string body = Gateway.Authorize("127.0.0.23", "", 1).Get("default.aspx");
            Assert.NotNull(MenuItem(body, "My content rating"));
            Assert.NotNull(MenuItem(body, "Content rating"));
        }

        [Fact]
        public void CurrentPageIsSelectedInTheMenu()
        {
            string body = new PortalClient("127.0.0.24").Get("getAgent.aspx");
            // The current page's entry has a class that differs from Home's, while entries for
            // other pages share Home's class.
            Assert.NotEqual(MenuItem(body, "Home"), MenuItem(body, "Download agent"));
            Assert.Equal(MenuItem(body, "Home"), MenuItem(body, "Login information"));
            // A leading slash requests the page from the site root rather than under the portal
            // path, and the menu must still mark the agent page.
            body = new PortalClient("127.0.0.24").Get("/getAgent.aspx");
            Assert.NotEqual(MenuItem(body, "Home"), MenuItem(body, "Download agent"));
        }

        [Fact]
        public void ErrorPageAndMissingPageRedirect()
        {
            PortalClient client = new PortalClient("127.0.0.25");
            // An unknown page answers with a 302 to the error page rather than an error status.
            client.Get("no-such-page.aspx");
            Assert.Equal(302, client.Status);
            Assert.Contains("/portal/err.aspx", client.Location);
            string body = client.Get("err.aspx");
            Assert.Contains("gateway - Error", body);
            Assert.Contains("<h2>An error has occurred</h2>", body);
        }

        [Fact]
        public void LoginInfoAndAgentPagesRenderResourceMarkup()
        {
            PortalClient client = new PortalClient("127.0.0.26");
            string body = client.Get("auinfo.aspx");
            Assert.Contains("gateway - User login", body);
            Assert.Contains("<h2>Login information</h2>", body);
            body = client.Get("getAgent.aspx");
            Assert.Contains("gateway - Download agent", body);
            Assert.Contains("<h2>Download agent</h2>", body);
        }

        [Fact]
        public void WebAgentOpensPopupOrSameWindow()
        {
            PortalClient client = new PortalClient("127.0.0.27");
            string body = client.Get("WebAg.aspx");
            // By default the agent opens in a new window and the page goes back to default.aspx;
            // with Targ=1 it opens in the same window only.
            Assert.Contains("'/user/tiagent.xml?Request=0&RespAll=1&RespHint=1', '_blank'", body);
            Assert.Contains("+ 'default.aspx'", body);
            body = client.Get("WebAg.aspx?Targ=1");
            Assert.Contains("'/user/tiagent.xml?Request=0&RespAll=1&RespHint=1', '_self'", body);
            Assert.DoesNotContain("'_blank'", body);
        }

        [Theory]
        [InlineData("?Redirect=~/auinfo.aspx", "/portal/auinfo.aspx")]
        [InlineData("?Redirect=//example.com/x", "/portal/Default.aspx")]
        [InlineData("", "/portal/Default.aspx")]
        public void LogoffDropsAuthorizationAndRedirects(string query, string target)
        {
            // A redirect inside the application is followed, while a protocol-relative one leading
            // off the site, or none at all, ends at the default page; every case authorizes the
            // same address again first.
            PortalClient client = Gateway.Authorize("127.0.0.28", Gateway.UserGuid, 0);
            Assert.NotNull(MenuItem(client.Get("default.aspx"), "Exit"));
            client.Get("Logoff.aspx" + query);
            Assert.Equal(302, client.Status);
            Assert.EndsWith(target, client.Location);
            // After log off, the same client no longer gets the Exit entry.
            Assert.Null(MenuItem(client.Get("Default.aspx"), "Exit"));
        }

        [Fact]
        public void CultureIsKeptInTheSessionByBothMasterPages()
        {
            // One client keeps its session cookie, so the culture chosen with CultureId persists
            // to later requests that omit it; default.aspx and auinfo.aspx are checked in both
            // directions.
            PortalClient client = new PortalClient("127.0.0.29");
            client.Get("default.aspx?CultureId=ru");
            Assert.Contains("gateway - Главная", client.Get("default.aspx"));
            client.Get("auinfo.aspx?CultureId=en");
            Assert.Contains("<h2>Login information</h2>", client.Get("auinfo.aspx"));
            client.Get("auinfo.aspx?CultureId=ru");
            Assert.Contains("<h2>Информация о входе</h2>", client.Get("auinfo.aspx"));
        }
    }
}
