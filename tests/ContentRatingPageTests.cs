/*
 * Drives the content-rating report page over HTTP, each test with its own client address and,
 * where it seeds rows, its own user GUID. UserWithRows seeds one March 2025 day through
 * Gateway.Execute, authorizes the address and loads the page. The tests then post forms made by
 * Form or Build and read the answer with Hosts and Chart, which ExternalDatabaseTests reuses.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TInsp.Portal.Common;
using TInsp.Portal.Common.Parameters;
using TInsp.Portal.DAL.DataProviders;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The content-rating report page through HTTP, as a user who posts its form.
    /// </summary>
    public class ContentRatingPageTests
    {
        private const string Page = "Content-Rating.aspx";

        /// <summary>A user of the gateway with request rows on 2025-03-{day}, authorized at address.</summary>
        private static PortalClient UserWithRows(string address, string userGuid, int day, int plainRows)
        {
            Gateway.Execute("insert or replace into UsersAndGroups (GUID, DisplayName, UserName) values (@p0, 'Test user', @p1)", userGuid, address);
            string time = string.Format("2025-03-{0:00} 10:", day);
            // Row A, at 10:00:00 with engine 6 and content News, stores its host in encoded form,
            // and the page must show it as пример.рф; its RatingItem gives it content ID 1.
            Gateway.Execute("insert into RatingLog values (@p0 || 'A', 0, 6, @p1 || '00:00', @p0, 'xn--e1afmkfd.xn--p1ai', 'News', 0, 'Office', 10, 1)", userGuid, time);
            Gateway.Execute("insert into RatingItem values (@p0 || 'A', 1)", userGuid);
            // Row B, at 10:01:00, is the one blocked row, with engine 11 and filter Kids, and the
            // table shows it as DrWeb, Games, Kids, Blocked.
            Gateway.Execute("insert into RatingLog values (@p0 || 'B', 0, 11, @p1 || '01:00', @p0, 'play.games.com', 'Games', 1, 'Kids', 10, 7)", userGuid, time);
            Gateway.Execute("insert into RatingItem values (@p0 || 'B', 3)", userGuid);
            // Row C, at 10:02:00, has no content name and no RatingItem, so only the Unclassified
            // filter keeps it.
            Gateway.Execute("insert into RatingLog values (@p0 || 'C', 0, 3, @p1 || '02:00', @p0, 'unknown.org', null, 0, 'Office', 10, 2)", userGuid, time);
            // Extra rows take their GUID suffix, host and seconds from 10 + i. With 20 of them
            // that gives h10.shop.net to h29.shop.net at 10:03:10 to 10:03:29, all later than rows
            // A to C.
            for (int i = 0; i < plainRows; i++)
                Gateway.Execute("insert into RatingLog values (@p0 || @p2, 0, 6, @p1 || '03:' || @p2, @p0, 'h' || @p2 || '.shop.net', 'Shopping', 0, 'Office', 10, 1)", userGuid, time, (10 + i).ToString());
            PortalClient client = Gateway.Authorize(address, userGuid, 0);
            client.Get(Page);
            return client;
        }

        private static Dictionary<string, string> Form(params string[] pairs)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Names starting with "__" stay bare and the others get the ctl00$MainContent$ prefix,
            // so tbHost becomes ctl00$MainContent$tbHost. A repeated name keeps its last value,
            // and an odd argument count throws on pairs[i + 1].
            for (int i = 0; i < pairs.Length; i += 2)
                form[(pairs[i].StartsWith("__") ? "" : "ctl00$MainContent$") + pairs[i]] = pairs[i + 1];
            return form;
        }

        private static Dictionary<string, string> Build(int day, params string[] pairs)
        {
            // The caller's pairs come after these defaults, so by Form's last-value rule they
            // override them, as Build(3, "tbHost", "xn--p1ai") does for the host.
            List<string> fields = new List<string> { "tbHost", "", "ddlRequestsType", "All", "ddListContType", "All",
                "ddlRequestsSortType", "Descending", "ddlTypeRep", "svTable" };
            fields.AddRange(pairs);
            Dictionary<string, string> form = Form(fields.ToArray());
            // The period runs from day to day + 1, so Build(4) posts 2025-03-04 to 2025-03-05; day
            // must stay below 31.
            form["ctl00$MainContent$tbDateStart"] = string.Format("2025-03-{0:00}", day);
            form["ctl00$MainContent$tbDateEnd"] = string.Format("2025-03-{0:00}", day + 1);
            form["ctl00$MainContent$btBuildReport"] = "Build";
            return form;
        }

        internal static List<string> Hosts(string body)
        {
            List<string> hosts = new List<string>();
            // Captures each host cell as raw HTML, so escaped text stays escaped, as in
            // a&lt;b&gt;.example.
            foreach (Match m in Regex.Matches(body, "</nobr></td><td>([^<]*)</td>"))
                hosts.Add(m.Groups[1].Value);
            return hosts;
        }

        internal static byte[] Chart(string body)
        {
            // Takes the first inline PNG of the answer and checks the first four bytes of its
            // signature.
            Match m = Regex.Match(body, "src=\"data:image/png;base64,([^\"]*)\"");
            Assert.True(m.Success);
            byte[] png = Convert.FromBase64String(m.Groups[1].Value);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
            return png;
        }

        [Fact]
        public void TableListsTheUsersRequestsOfThePeriod()
        {
            PortalClient client = UserWithRows("127.0.0.40", "{00000000-0000-0000-0000-0000000000C1}", 1, 0);
            Gateway.Execute("insert into RatingLog values ('C1D', 0, 6, '2025-03-01 10:04:00', @p0, 'a<b>.example', 'News', 0, 'Office', 10, 1)",
                "{00000000-0000-0000-0000-0000000000C1}");
            string body = client.Post(Page, Build(1));
            Assert.Contains("gateway - My content rating", body);
            // The hosts come in descending time order, 10:04, 10:02, 10:01, then 10:00, whose
            // encoded host the page shows decoded.
            Assert.Equal(new List<string> { "a&lt;b&gt;.example", "unknown.org", "play.games.com", "пример.рф" }, Hosts(body));
            Assert.Contains("<td>Test user</td><td><img src=\"images/blocked.png\" /></td>", body);
            Assert.Contains("<td>play.games.com</td><td>DrWeb</td><td>Games</td><td>Kids</td><td>Blocked</td>", body);
            Assert.Contains("<td>пример.рф</td><td>Kaspersky</td><td>News</td><td>Office</td><td></td>", body);
            // h10.shop.net exists only in another user's day-2 rows, so it must stay out of this
            // table.
            Assert.DoesNotContain("h10.shop.net", body);
        }

        [Fact]
        public void TablePagesByRowsPerPageAndHeaderClicksToggleTheOrder()
        {
            // There are 23 rows: page 1 holds the twenty 10:03 rows and page 2 holds rows C, B and
            // A.
            PortalClient client = UserWithRows("127.0.0.41", "{00000000-0000-0000-0000-0000000000C2}", 2, 20);
            string body = client.Post(Page, Build(2));
            Assert.Equal(20, Hosts(body).Count);
            Assert.Contains("Page$2", body);
            body = client.Post(Page, Form("__EVENTTARGET", "ctl00$MainContent$gridView", "__EVENTARGUMENT", "Page$2"));
            Assert.Equal(new List<string> { "unknown.org", "play.games.com", "пример.рф" }, Hosts(body));
            // The first Sort$Host click sorts hosts ascending, with h10.shop.net first; the second
            // click reverses the order, putting the encoded host before unknown.org.
            body = client.Post(Page, Form("__EVENTTARGET", "ctl00$MainContent$gridView", "__EVENTARGUMENT", "Sort$Host"));
            Assert.Equal("h10.shop.net", Hosts(body)[0]);
            body = client.Post(Page, Form("__EVENTTARGET", "ctl00$MainContent$gridView", "__EVENTARGUMENT", "Sort$Host"));
            Assert.Equal(new List<string> { "пример.рф", "unknown.org" }, Hosts(body).GetRange(0, 2));
        }

        [Fact]
        public void FiltersNarrowTheRowsAndResetRestoresTheDefaults()
        {
            PortalClient client = UserWithRows("127.0.0.42", "{00000000-0000-0000-0000-0000000000C3}", 3, 0);
            // The host filter matches the stored encoded host, not the shown text. Blocked keeps
            // row B, content 1 keeps row A through its RatingItem, Unclassified keeps row C, and
            // Ascending puts 10:00 first.
            Assert.Equal(new List<string> { "пример.рф" }, Hosts(client.Post(Page, Build(3, "tbHost", "xn--p1ai"))));
            Assert.Equal(new List<string> { "play.games.com" }, Hosts(client.Post(Page, Build(3, "ddlRequestsType", "Blocked"))));
            Assert.Equal(new List<string> { "пример.рф" }, Hosts(client.Post(Page, Build(3, "ddListContType", "1"))));
            Assert.Equal(new List<string> { "unknown.org" }, Hosts(client.Post(Page, Build(3, "ddListContType", "Unclassified"))));
            Assert.Equal(new List<string> { "пример.рф", "play.games.com", "unknown.org" },
                Hosts(client.Post(Page, Build(3, "ddlRequestsSortType", "Ascending"))));
            // Reset is posted without Build's fields and must drop the typed host, set the start
            // date back to today and the sort back to Descending, and show no Tabs control.
            string body = client.Post(Page, Form("tbHost", "games", "btnReset", "Reset"));
            Assert.Contains("id=\"ctl00_MainContent_tbHost\"", body);
            Assert.DoesNotContain("value=\"games\"", body);
            Assert.Contains("value=\"" + DateTime.Today.ToString("yyyy-MM-dd") + "\"", body);
            Assert.Contains("<option selected=\"selected\" value=\"Descending\">", body);
            Assert.DoesNotContain("ctl00_MainContent_Tabs", body);
        }

        [Fact]
        public void ChartsDrawTheCategoriesAsPngByListOrTab()
        {
            PortalClient client = UserWithRows("127.0.0.43", "{00000000-0000-0000-0000-0000000000C4}", 4, 0);
            string body = client.Post(Page, Build(4, "ddlTypeRep", "svGisto"));
            byte[] bar = Chart(body);
            Assert.Contains("<span class=\"tabs_active\">Top 10 categories</span>", body);
            // A post of only the host-clear button must redraw the same bar chart byte for byte.
            Assert.Equal(bar, Chart(client.Post(Page, Form("btnHostClear", "x"))));
            // Tab argument 2 switches to the pie chart and selects svCircle. Day 20 has no rows of
            // this user, and its empty pie must differ from the one with data.
            body = client.Post(Page, Form("__EVENTTARGET", "ctl00$MainContent$Tabs", "__EVENTARGUMENT", "2"));
            Assert.Contains("<span class=\"tabs_active\">Pie chart</span>", body);
            Assert.Contains("<option selected=\"selected\" value=\"svCircle\">", body);
            Assert.NotEqual(bar, Chart(body));
            byte[] empty = Chart(client.Post(Page, Build(20, "ddlTypeRep", "svCircle")));
            Assert.NotEqual(Chart(body), empty);
        }

        [Fact]
        public void FailingQueryShowsItsMessageInTheErrorPanel()
        {
            PortalClient client = UserWithRows("127.0.0.44", "{00000000-0000-0000-0000-0000000000C5}", 5, 0);
            // Renaming RatingLog makes the page's query fail. The finally restores the name even
            // if Post throws, so the no-data post below and later tests find the table.
            Gateway.Execute("alter table RatingLog rename to RatingLogMoved");
            string body;
            try
            {
                body = client.Post(Page, Build(5));
            }
            finally
            {
                Gateway.Execute("alter table RatingLogMoved rename to RatingLog");
            }
            Assert.Matches("<span id=\"ctl00_MainContent_lblErrorMessage\" class=\"error\">[^<]*no such table: RatingLog", body);
            Assert.DoesNotContain("ctl00_MainContent_dataPanel", body);
            Assert.Contains("There is no data for this period.", client.Post(Page, Build(25)));
        }

        [Fact]
        public void SortOutsideTheColumnListFallsBackToTime()
        {
            string user = "{00000000-0000-0000-0000-0000000000C6}";
            UserWithRows("127.0.0.47", user, 6, 0);
            Gateway.Request("");
            DateTime start = new DateTime(2025, 3, 6, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
            // Sorting by engine descending would put row B (engine 11) first. The expected order
            // is by time descending, C, B, A, with the host still in its encoded form.
            OutputParams output = new ContentRating(new AdditionalParams(), start, start.AddDays(1)).GetData(new ContentRatingParams {
                FilterParams = new ContentRatingFilterParams { DateStart = start, DateEnd = start.AddDays(1), ReportType = "svTable", UserGUID = user },
                SortParams = new SortParams { SortExpression = "Engine", SortDirection = "Descending" }, AdditionalParams = new AdditionalParams() });
            Assert.Equal(new List<string> { "unknown.org", "play.games.com", "xn--e1afmkfd.xn--p1ai" }, SMTPTraceTests.Column(output, "Host"));
        }

        [Fact]
        public void AnonymousVisitorGetsTheErrorPage()
        {
            PortalClient client = new PortalClient("127.0.0.45");
            client.Get(Page);
            Assert.Equal(302, client.Status);
            Assert.Contains("/portal/err.aspx", client.Location);
        }

        [Fact]
        public void MenuSelectsTheItemThatThePagesListNames()
        {
            string body = Gateway.Authorize("127.0.0.46", Gateway.UserGuid, 0).Get(Page);
            // Both items link to Content-Rating.aspx, yet only "My content rating" has the
            // selected class ctl00_tvMM_1, so the selection does not follow the URL alone.
            Assert.Matches("class=\"ctl00_tvMM_0 ctl00_tvMM_1\" href=\"Content-Rating.aspx\">My content rating<", body);
            Assert.Matches("class=\"ctl00_tvMM_0\" href=\"Content-Rating.aspx\">My statistics<", body);
        }
    }
}
