/*
 * Checks the SMTP trace provider against six rows seeded once into SMTPTraceLog. The tests cover
 * which rows a message id and a one-day period select, how the sort expression is whitelisted,
 * that quotes in the id are taken literally, and what an empty result returns. Trace sets up a
 * request context and runs the provider for the fixed period with the given id and sort.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TInsp.Portal.Common;
using TInsp.Portal.Common.Parameters;
using TInsp.Portal.DAL.DataProviders;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SMTP trace report data through the gateway stand-in.
    /// </summary>
    public class SMTPTraceTests
    {
        /// <summary>
        /// Midnight UTC in local time, so the period is the same instant on any machine; End is
        /// exactly one day later.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2025, 4, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
        private static readonly DateTime End = Start.AddDays(1);

        static SMTPTraceTests()
        {
            // Three <m1@x> rows fall in the period, with Rx 300, 100 and 200; a fourth <m1@x> row
            // lies on the next day and must be left out.
            string[,] rows =
            {
                { "2025-04-01 08:00:00", "<m1@x>", "10.0.0.2", "300" },
                { "2025-04-01 09:00:00", "<m1@x>", "10.0.0.1", "100" },
                { "2025-04-01 10:00:00", "<m1@x>", "10.0.0.3", "200" },
                { "2025-04-01 09:30:00", "<m2@x>", "10.0.0.9", "900" },
                { "2025-04-02 09:00:00", "<m1@x>", "10.0.0.8", "800" },
                { "2025-04-01 11:00:00", "<o'q@x>", "10.0.0.7", "700" },
            };
            for (int i = 0; i < rows.GetLength(0); i++)
                Gateway.Execute("insert into SMTPTraceLog (Time, MessId, ClientIP, Rx, Rule) values (@p0, @p1, @p2, @p3, 'r')",
                    rows[i, 0], rows[i, 1], rows[i, 2], rows[i, 3]);
        }

        private static OutputParams Trace(string messId, string sort)
        {
            Gateway.Request("");
            return new SMTPTrace(Start, End).GetData(new SMTPTraceFilterParams
            {
                StartDate = Start, EndDate = End, MessID = messId, SortParams = new SortParams { SortExpression = sort }
            });
        }

        /// <summary>
        /// Casts each value to string, so the column must come back as text.
        /// </summary>
        internal static List<string> Column(OutputParams output, string column)
        {
            List<string> values = new List<string>();
            foreach (DataRow row in output.Dataset.Tables[0].Rows)
                values.Add((string)row[column]);
            return values;
        }

        [Fact]
        public void RowsOfTheMessageInThePeriodInTheRequestedOrder()
        {
            OutputParams output = Trace("<m1@x>", "rx desc");
            Assert.True(output.IsDataAvailable);
            Assert.Equal(3, output.ItemsCount);
            // "rx desc" orders the rows by Rx as 300, 200, 100.
            Assert.Equal(new List<string> { "10.0.0.2", "10.0.0.3", "10.0.0.1" }, Column(output, "ClientIP"));
            Assert.Equal(new List<string> { "<m1@x>", "<m1@x>", "<m1@x>" }, Column(output, "MessId"));
        }

        [Theory]
        [InlineData("rx; drop table SMTPTraceLog")]
        [InlineData("foo")]
        [InlineData("rx desc desc")]
        public void SortOutsideTheWhitelistFallsBackToTime(string sort)
        {
            // Each rejected expression falls back to ascending time, 08:00, 09:00, 10:00, which
            // gives this address order.
            OutputParams output = Trace("<m1@x>", sort);
            Assert.Equal(new List<string> { "10.0.0.2", "10.0.0.1", "10.0.0.3" }, Column(output, "ClientIP"));
        }

        [Fact]
        public void MessageIdWithAQuoteIsMatchedLiterally()
        {
            OutputParams output = Trace("<o'q@x>", "Time");
            Assert.Equal(new List<string> { "10.0.0.7" }, Column(output, "ClientIP"));
            // A value built to widen a quoted condition is matched as plain text and finds
            // nothing.
            Assert.False(Trace("<o' or '1'='1@x>", "Time").IsDataAvailable);
        }

        [Fact]
        public void NoRowsGiveTheEmptyDataMessage()
        {
            OutputParams output = Trace("<none@x>", "Time");
            // With no rows the dataset is null and an information message carries the empty-data
            // text.
            Assert.False(output.IsDataAvailable);
            Assert.Null(output.Dataset);
            Assert.Equal(MessageType.Information, output.Messages[0].Type);
            Assert.Equal(Resources.tiportal.Rep_EmptyData, output.Messages[0].Text);
        }
    }
}
