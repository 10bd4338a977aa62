/*
 * Checks the traffic summary report and the shared query base class against rows seeded once into
 * the gateway database. The static constructor adds a group with two users, a user outside any
 * group, one tariff, per-user traffic and an external counter. Each report test builds a TrafData2
 * for one day, registers items by kind with AddItems, may fix row order with AddSelected, and
 * reads the DataSet from GetData keyed by _GUID_GUID. The nested Query runs arbitrary SQL through
 * the base class to check error handling, the count query and the empty-data template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using TIDataObjects;
using TrafInsp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The traffic summary (TrafData2) and its base query object through the gateway stand-in.
    /// </summary>
    public class TrafficTests
    {
        /// <summary>
        /// V4 and V6 identify virtual total rows, and NoGroup keys the row for users outside any
        /// group.
        /// </summary>
        private const string U1 = "{00000000-0000-0000-0000-0000000000D1}", U2 = "{00000000-0000-0000-0000-0000000000D2}",
            U3 = "{00000000-0000-0000-0000-0000000000D3}", G1 = "{00000000-0000-0000-0000-0000000000E1}",
            C1 = "{00000000-0000-0000-0000-0000000000F1}", T1 = "{00000000-0000-0000-0000-0000000000A1}",
            NoGroup = "{00000000-0000-0000-0000-000000000000}", V4 = "{00000000-0000-0000-0000-0000000000B4}",
            V6 = "{00000000-0000-0000-0000-0000000000B6}";
        /// <summary>
        /// Bytes per MB; the seed multiplies its MB column by the same factor.
        /// </summary>
        private const int MB = 1048576;

        static TrafficTests()
        {
            Gateway.Execute("insert into UsersAndGroups (GUID, DisplayName, OwnerGroup, IsGroup) values (@p0, 'Group one', null, 1), " +
                "(@p1, 'User one', @p0, 0), (@p2, 'User two', @p0, 0), (@p3, 'User three', null, 0)", G1, U1, U2, U3);
            Gateway.Execute("insert into TariffDesc (GUID, Price, PriceTime, TimeDaily, ProxyCacheCorr, MailCorr, TxCorr, BillType, TrafExclude) " +
                "values (@p0, 2, 60, 0, 0, 0, 0, 0, 0)", T1);
            // U1 has 3 MB and 3600 seconds of work time, U2 has 1 MB and U3 has 2 MB; U1's 50 MB
            // row lies after the report period and must not be counted.
            string[,] traffic = { { U1, "2025-05-01 10:00:00", "3", "3600" }, { U2, "2025-05-01 11:00:00", "1", "0" },
                { U3, "2025-05-01 12:00:00", "2", "0" }, { U1, "2025-05-03 10:00:00", "50", "0" } };
            for (int i = 0; i < traffic.GetLength(0); i++)
                Gateway.Execute("insert into UserTrafficLog (GUID, Time, Tariff, StartSession, RxBytes, TxBytes, CacheBytes, RxMailBytes, TxMailBytes, DayWork, TimeWork) " +
                    "values (@p0, @p1, @p2, @p1, @p3 * 1048576, 0, 0, 0, 0, 1, @p4)", traffic[i, 0], traffic[i, 1], T1, traffic[i, 2], traffic[i, 3]);
            Gateway.Execute("insert into ExtCounterDesc (GUID, DisplayName) values (@p0, 'Uplink')", C1);
            Gateway.Execute("insert into CounterTrafficLog (GUID, Time, RxBytes, TxBytes) values (@p0, '2025-05-01 10:00:00', 500, 70)", C1);
        }

        /// <summary>
        /// The period is one day from midnight UTC, converted to local time so it covers the same
        /// rows in any zone.
        /// </summary>
        private static TrafData2 Report()
        {
            Gateway.Request("");
            TrafData2 report = new TrafData2();
            report.SetPeriod(new DateTime(2025, 5, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), new DateTime(2025, 5, 2, 0, 0, 0, DateTimeKind.Utc).ToLocalTime());
            return report;
        }

        private static Dictionary<string, DataRow> Rows(DataTable table, List<string> order)
        {
            Dictionary<string, DataRow> rows = new Dictionary<string, DataRow>();
            foreach (DataRow row in table.Rows)
            {
                // The order list records rows as returned, while the dictionary finds them by id.
                rows[(string)row["_GUID_GUID"]] = row;
                order.Add((string)row["_GUID_GUID"]);
            }
            return rows;
        }

        [Fact]
        public void ClientsGroupsAndCountersInTheSelectedOrderOrSorted()
        {
            TrafData2 report = Report();
            report.AddItems("0", new[] { U1, U3 }, null);
            // Kind 1 takes groups; the empty entry adds the out-of-group row keyed by NoGroup.
            report.AddItems("1", new[] { G1, "" }, null);
            report.AddItems("2", new[] { C1 }, null);
            // The selected ids fix the row order, which overrides the sort.
            foreach (string guid in new[] { U3, C1, G1, U1, NoGroup })
                report.AddSelected(guid, guid);
            List<string> order = new List<string>();
            Dictionary<string, DataRow> rows = Rows(report.GetData("").Tables[0], order);
            Assert.Equal(new List<string> { U3, C1, G1, U1, NoGroup }, order);
            Assert.Equal("User one", rows[U1]["DisplayName"]);
            // The expected 6 and 60 match 3 MB at Price 2 and one hour of work at PriceTime 60.
            Assert.Equal((3 * MB).ToString(), rows[U1]["RxBytes"]);
            Assert.Equal(6.0, double.Parse((string)rows[U1]["MoneyTraffic"]));
            Assert.Equal(60.0, double.Parse((string)rows[U1]["MoneyTime"]));
            // The group sums both members, 3 MB from U1 and 1 MB from U2, although U2 itself was
            // never added.
            Assert.Equal((4 * MB).ToString(), rows[G1]["RxBytes"]);
            Assert.Equal("Out of group", rows[NoGroup]["DisplayName"]);
            // U3, in no group, gives the out-of-group row its 2 MB.
            Assert.Equal((2 * MB).ToString(), rows[NoGroup]["RxBytes"]);
            Assert.Equal("500", rows[C1]["RxBytes"]);
            Assert.Equal("70", rows[C1]["TxBytes"]);

            report = Report();
            report.AddItems("0", new[] { U1, U2, U3 }, null);
            report.AddItems("2", new[] { C1 }, null);
            order.Clear();
            // Without AddSelected the sort expression decides the order: 3 MB, 2 MB, 1 MB, then
            // the counter's 500 bytes.
            Rows(report.GetData("RxBytes DESC").Tables[0], order);
            Assert.Equal(new List<string> { U1, U3, U2, C1 }, order);
        }

        [Fact]
        public void VirtualTotalsCarryTheSumsOfTheirMembers()
        {
            TrafData2 report = Report();
            report.AddItems("0", new[] { U1, U3 }, null);
            // Kind 4 adds a virtual total of the listed clients under V4, and kind 6 adds one of
            // the listed groups under V6.
            report.AddItems("4", new[] { U1, U3 }, V4);
            report.AddItems("1", new[] { G1, "" }, null);
            report.AddItems("6", new[] { G1, "" }, V6);
            foreach (string guid in new[] { U1, U3, V4, G1, NoGroup, V6 })
                report.AddSelected(guid, "Total " + guid);
            Dictionary<string, DataRow> rows = Rows(report.GetData("").Tables[0], new List<string>());
            Assert.Equal("Total " + V4, rows[V4]["DisplayName"]);
            // V4 sums U1 and U3: 3 + 2 = 5 MB, with traffic money 6 + 4 and time money 60 + 0.
            Assert.Equal(5.0 * MB, double.Parse(rows[V4]["RxBytes"].ToString()));
            Assert.Equal(10.0 + 60.0, double.Parse(rows[V4]["MoneyTraffic"].ToString()) + double.Parse(rows[V4]["MoneyTime"].ToString()));
            // V6 sums G1's 4 MB and the out-of-group 2 MB.
            Assert.Equal(6.0 * MB, double.Parse(rows[V6]["RxBytes"].ToString()));
        }

        /// <summary>
        /// Runs fixed SQL through the base class; noRaise sets the base class's noRaiseErr.
        /// </summary>
        private class Query : TIBasicDataObject
        {
            private readonly string sql;

            public Query(string sql, bool noRaise)
            {
                this.sql = sql;
                noRaiseErr = noRaise;
            }

            protected override string GetSQL(string sortExpression, int startRowIndex, int maximumRows, TIBasicDataObject sender)
            {
                // Requests made for itself get the SQL as given; for any other sender the SQL is
                // wrapped as a subquery of a select of strSQLCount.
                return sender == this ? sql : "select " + strSQLCount + " from (" + sql + ")";
            }

            protected override APIDBType GetDBType()
            {
                return APIDBType.tiInternal;
            }

            public int Count()
            {
                // Counts through a SecondaryDataObject built on this query.
                return new SecondaryDataObject(this).DoGetCountRecords();
            }

            public string EmptyDataText()
            {
                // SetViewState gives the grid its empty-data template; instantiating and binding
                // that template yields a Label whose text is returned.
                GridView grid = new GridView();
                SetViewState(grid);
                Control container = new Control();
                grid.EmptyDataTemplate.InstantiateIn(container);
                container.DataBind();
                return ((Label)container.Controls[0]).Text;
            }
        }

        [Fact]
        public void QueryErrorsGoToTheHandlerOrAreRethrownOrIgnored()
        {
            Gateway.Request("");
            Query query = new Query("select * from NoSuchTable", false);
            // With no handler attached and noRaiseErr false, the SQLite error is rethrown.
            Assert.Throws<Mono.Data.Sqlite.SqliteException>(() => query.GetData());
            string reported = null;
            // Once a handler is attached it receives the error text, GetData returns an empty
            // table, and the empty-data text shows the error.
            query.OnQueryError += (sender, e) => reported = e.ErrInfo;
            Assert.Equal(0, query.GetData().Tables[0].Rows.Count);
            Assert.Contains("no such table: NoSuchTable", reported);
            Assert.Contains("no such table: NoSuchTable", query.EmptyDataText());
            query = new Query("select * from \"<b>NoSuchTable</b>\"", false);
            query.OnQueryError += (sender, e) => { };
            query.GetData();
            // Markup inside the error text is HTML-encoded in the empty-data text.
            Assert.Contains("no such table: &lt;b&gt;NoSuchTable&lt;/b&gt;", query.EmptyDataText());

            query = new Query("select * from NoSuchTable", true);
            // With noRaiseErr true, DoQuery returns null and records Error in queryResult instead
            // of throwing.
            Assert.Null(query.DoQuery(null, 0, 0));
            Assert.Equal(TIBasicDataObject.QueryResult.Error, query.queryResult);
        }

        [Fact]
        public void CountQueryAndEmptyDataText()
        {
            Gateway.Request("");
            // The test expects four ContentCategory rows in the database.
            Assert.Equal(4, new Query("select * from ContentCategory", false).Count());
            Query empty = new Query("select * from ContentCategory where 0 = 1", false);
            // A query with no rows also gives null from DoQuery; its empty-data text is the
            // resource message in a centered div, and its count is 0.
            Assert.Null(empty.DoQuery(null, 0, 0));
            Assert.Equal("<div align='center'>" + Resources.tiportal.Rep_EmptyData + "</div>", empty.EmptyDataText());
            Assert.Equal(0, empty.Count());
        }
    }
}
