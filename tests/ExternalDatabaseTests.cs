/*
 * Runs the content-rating page and the SMTP trace provider against an external MariaDB or
 * PostgreSQL database beside the local one, and compares the SQL fragments of the three dialect
 * converters. The theory writes the external-database settings through Gateway.Execute, seeds both
 * databases and checks which one each DBMode reads. It deletes those settings again in a finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TInsp.Portal.Common.Parameters;
using TInsp.Portal.DAL.Converters;
using TInsp.Portal.DAL.DataProviders;
using TrafInsp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Reports on the gateway's external database (MariaDB, PostgreSQL), and the SQL dialects.
    /// </summary>
    public class ExternalDatabaseTests
    {
        private static void External(string sql, params string[] values)
        {
            bool cancelled, timedout;
            int rows;
            new TrafInspAdmin().DBQuery2(APIDBType.tiExternal, string.Format(sql, values), 0, 0, 0, out cancelled, out timedout, out rows);
        }

        private static Dictionary<string, string> Build(int day, string type)
        {
            return new Dictionary<string, string> {
                { "ctl00$MainContent$tbDateStart", string.Format("2025-07-{0:00}", day) },
                { "ctl00$MainContent$tbDateEnd", string.Format("2025-07-{0:00}", day + 1) },
                { "ctl00$MainContent$ddlTypeRep", type }, { "ctl00$MainContent$btBuildReport", "Build" } };
        }

        [Theory]
        [InlineData("MySQL", "MARIADB_CONNECTION", "127.0.0.50", 1)]
        [InlineData("PostgreSQL", "POSTGRESQL_CONNECTION", "127.0.0.51", 11)]
        public void ReportsReadThisServersExternalRowsOutsideTheLocalRange(string type, string connection, string address, int day)
        {
            // Day 1 gives "{00000000-0000-0000-0000-000000005101}" and day 11 gives "...5111"; the
            // doubled braces are literal.
            string user = string.Format("{{00000000-0000-0000-0000-0000000051{0:00}}}", day);
            string time = string.Format("2025-07-{0:00} 10:00:00", day);
            // A local range of 2026 to 2100 leaves July 2025 outside it. The connection string
            // comes from the environment variable named in the test data.
            Gateway.Execute("insert or replace into Settings (Name, Value) values ('ExtDBType', @p0), ('ExtDBConnection', @p1), " +
                "('LocalDBStart', '2026-01-01 00:00:00'), ('LocalDBEnd', '2100-01-01 00:00:00')", type, Environment.GetEnvironmentVariable(connection));
            try
            {
                External("insert into UsersAndGroups (GUID, ServerID, DisplayName) values ('{0}', 1, 'External user')", user);
                External("insert into ContentCategory (ContentCategoryId, ServerID, DisplayName) values (1, 1, 'News')");
                foreach (string[] row in new[] { new[] { "1", "ext1.example", "A" }, new[] { "2", "ext2.example", "B" } })
                {
                    // Replace hits only the first "0000-0000-00", so row A on day 1 gets
                    // "{00000000-0000-AA00-0000-000000005101}".
                    string guid = user.Replace("0000-0000-00", "0000-0000-" + row[2] + row[2]);
                    // Row 1 belongs to server 1 and row 2 to server 2. The SMTP trace below must
                    // return only server 1's row.
                    External("insert into RatingLog (GUID, ServerID, Engine, Time, UserGUID, Host, ContentName, IsBlocked, FilterName, Size, RequestCount) " +
                        "values ('{0}', {1}, 6, '{2}', '{3}', '{4}', 'News', 0, 'Office', 10, 5)", guid, row[0], time, user, row[1]);
                    External("insert into RatingItem (LogRef, ServerID, ContentId) values ('{0}', {1}, 1)", guid, row[0]);
                    External("insert into SMTPTraceLog (ServerID, Time, ClientIP, MessId) values ({0}, '{1}', '{2}', '<ext@x>')", row[0], time, row[1]);
                }
                // Twenty bulk rows at 09:10 to 09:29 take GUIDs from the same Replace with 10 to
                // 29. They are older than the 10:00 rows, so ext1.example leads and the table
                // needs a second page.
                for (int i = 10; i < 30; i++)
                    External("insert into RatingLog (GUID, ServerID, Engine, Time, UserGUID, Host, IsBlocked, RequestCount) " +
                        "values ('{0}', 1, 6, '{1}', '{2}', 'bulk.example', 0, 1)", user.Replace("0000-0000-00", "0000-0000-" + i), time.Replace("10:00", "09:" + i), user);
                // The local database gets the same user with one Games row at the same time and
                // its own SMTP row, so each report shows which database it read.
                Gateway.Execute("insert into UsersAndGroups (GUID, DisplayName) values (@p0, 'Local user')", user);
                Gateway.Execute("insert into RatingLog values (@p0 || 'L', 0, 6, @p1, @p0, 'local.example', 'Games', 0, 'Office', 10, 2)", user, time);
                Gateway.Execute("insert into RatingItem values (@p0 || 'L', 3)", user);
                Gateway.Execute("insert into SMTPTraceLog (Time, ClientIP, MessId) values (@p0, 'local.example', '<ext@x>')", time);

                PortalClient client = Gateway.Authorize(address, user, 0);
                client.Get("Content-Rating.aspx?DBMode=ext");
                string body = client.Post("Content-Rating.aspx?DBMode=ext", Build(day, "svTable"));
                Assert.Equal("ext1.example", ContentRatingPageTests.Hosts(body)[0]);
                Assert.Equal(20, ContentRatingPageTests.Hosts(body).Count);
                Assert.Contains("Page$2", body);
                byte[] external = ContentRatingPageTests.Chart(client.Post("Content-Rating.aspx?DBMode=ext", Build(day, "svCircle")));
                // Without DBMode the page still reads the external rows, since the period lies
                // outside the local range. With DBMode=loc only local.example comes back, and the
                // pie chart differs.
                client.Get("Content-Rating.aspx");
                Assert.Equal("ext1.example", ContentRatingPageTests.Hosts(client.Post("Content-Rating.aspx", Build(day, "svTable")))[0]);
                client.Get("Content-Rating.aspx?DBMode=loc");
                Assert.Equal(new List<string> { "local.example" }, ContentRatingPageTests.Hosts(client.Post("Content-Rating.aspx?DBMode=loc", Build(day, "svTable"))));
                Assert.NotEqual(external, ContentRatingPageTests.Chart(client.Post("Content-Rating.aspx?DBMode=loc", Build(day, "svCircle"))));

                foreach (string mode in new[] { "ext", "loc" })
                {
                    // The SMTP trace provider is called directly with the mode in the request, and
                    // each database must yield exactly one row.
                    Gateway.Request("DBMode=" + mode);
                    DateTime start = new DateTime(2025, 7, day, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
                    DataTable trace = new SMTPTrace(start, start.AddDays(1)).GetData(new SMTPTraceFilterParams {
                        StartDate = start, EndDate = start.AddDays(1), MessID = "<ext@x>", SortParams = new SortParams() }).Dataset.Tables[0];
                    Assert.Equal(1, trace.Rows.Count);
                    Assert.Equal(mode == "ext" ? "ext1.example" : "local.example", trace.Rows[0]["ClientIP"]);
                }
            }
            finally
            {
                Gateway.Execute("delete from Settings where Name in ('ExtDBType', 'ExtDBConnection', 'LocalDBStart', 'LocalDBEnd')");
            }
        }

        [Fact]
        public void MSSQLFragmentsMatchTheMySQLAndPostgreSQLOnes()
        {
            Gateway.Request("");
            SqlSyntaxConverter mssql = new MSSQLSyntaxConverter(), mysql = new MySqlSyntaxConverter(), postgre = new PostgreSyntaxConverter();
            foreach (SqlSyntaxConverter converter in new[] { mssql, mysql, postgre })
                Assert.True(converter.IsExternalDB);
            Assert.Equal("([ServerID]=1)", mssql.WhereServerID());
            Assert.Equal("(`ServerID`=1)", mysql.WhereServerID());
            Assert.Equal("(ServerID = 1)", postgre.WhereServerID());
            Assert.Equal("(RatingLog.[ServerID]=1)", mssql.WhereServerID("RatingLog"));
            Assert.Equal("(RatingLog.`ServerID`=1)", mysql.WhereServerID("RatingLog"));
            Assert.Equal("(RatingLog.ServerID = 1)", postgre.WhereServerID("RatingLog"));
            DateTime time = new DateTime(2025, 7, 1, 10, 30, 0, DateTimeKind.Utc).ToLocalTime();
            // The value is 10:30 UTC given in local time, yet the expected string shows 10:30, the
            // UTC clock time.
            Assert.Equal("2025-07-01 10:30:00", mssql.DateTimeToSqlString(time));
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // fi-FI uses a dot as its time separator, so this checks that the string does not
            // follow the thread culture. The finally restores the culture for later code on this
            // thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
            try
            {
                Assert.Equal("2025-07-01 10:30:00", mssql.DateTimeToSqlString(time));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(mssql.DateTimeToSqlString(time), mysql.DateTimeToSqlString(time));
            Assert.Equal(mssql.DateTimeToSqlString(time), postgre.DateTimeToSqlString(time));
            // The SQL Server form calls a dbo.Max function, while MySQL and PostgreSQL use their
            // built-in greatest.
            Assert.Equal("dbo.Max(a, b)", mssql.GetMaxFunc("a", "b"));
            Assert.Equal("greatest(a, b)", mysql.GetMaxFunc("a", "b"));
            Assert.Equal(mysql.GetMaxFunc("a", "b"), postgre.GetMaxFunc("a", "b"));
        }
    }
}
