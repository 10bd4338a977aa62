/*
 * Checks the two report formatters by feeding them XML rows and reading back the rewritten
 * attributes. The static constructor puts a tariff with a currency and two users into the gateway
 * database, one user on that tariff and one with none. As a result, the billing formatter can add
 * a currency to the first user's money columns and only a space to the second's. Rows parses each
 * formatter's output, and Local builds the expected time text the same way the billing formatter
 * is expected to build it.
 */
using System;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The billing history and antivirus log formatters.
    /// </summary>
    public class FormatterTests
    {
        /// <summary>
        /// The static constructor puts Payer on the EUR tariff and gives Other a null tariff; each
        /// billing row picks its currency through its _GUID_GUID.
        /// </summary>
        private const string Payer = "{00000000-0000-0000-0000-0000000000A7}", Other = "{00000000-0000-0000-0000-0000000000A8}";

        /// <summary>
        /// Runs once before the first test of the class; the tariff row goes in before the user row
        /// that refers to it.
        /// </summary>
        static FormatterTests()
        {
            Gateway.Execute("insert into TariffDesc (GUID, Currency) values ('{00000000-0000-0000-0000-0000000000AE}', 'EUR')");
            Gateway.Execute("insert into UsersAndGroups (GUID, DisplayName, Tariff) values (@p0, 'Payer', '{00000000-0000-0000-0000-0000000000AE}'), (@p1, 'Other', null)", Payer, Other);
        }

        /// <summary>
        /// The output must be a well-formed document with one root; its child nodes are the
        /// formatted rows, in input order.
        /// </summary>
        private static XmlNodeList Rows(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement.ChildNodes;
        }

        /// <summary>
        /// Expected text for a stored UTC time: for hour 10 it is 10:00 UTC on that day turned into
        /// the machine's local time and printed with the general "G" pattern, so the assertion
        /// holds in any time zone.
        /// </summary>
        private static string Local(int hour)
        {
            return new DateTime(2025, 6, 1, hour, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("G");
        }

        [Fact]
        public void BillingHistoryRowsAreFormatted()
        {
            // Installs a current HttpContext before the formatter runs, as it would have inside a
            // portal request.
            Gateway.Request("");
            // Each row exercises one ChangeFlag case; the third row has no Time attribute and must
            // still format.
            string xml = "<Root>" +
                "<Row _GUID_GUID='" + Payer + "' Time='2025-06-01 10:00:00' ChangeFlag='80' BlockReason='2' Cash='12.5' MoneyTime='0' AdminNote='!late' />" +
                "<Row _GUID_GUID='" + Payer + "' Time='2025-06-01 11:00:00' ChangeFlag='16' Balance='-3' MoneyTime='4.25' AdminNote='ok' />" +
                "<Row _GUID_GUID='" + Payer + "' ChangeFlag='4' BillState='1' />" +
                "<Row _GUID_GUID='" + Other + "' ChangeFlag='576' MoneyTraffic='7' />" +
                "<Row _GUID_GUID='" + Other + "' ChangeFlag='128' Date1='2025-01-02 00:00:00' Date2='1899-12-30 00:00:00' />" +
                "<Row _GUID_GUID='" + Other + "' ChangeFlag='32' AddCash='5' />" +
                "</Root>";
            XmlNodeList rows = Rows(new AdminBillingStatisticsDataFormatter().GetFormattedData(xml));
            Assert.Equal(Local(10), rows[0].Attributes["Time"].Value);
            Assert.Equal(Resources.tiportal.Rep_EventTypeInfo7, rows[0].Attributes["ChangeFlag"].Value);
            Assert.Equal(12.5.ToString("N2") + " EUR", rows[0].Attributes["Cash"].Value);
            // A MoneyTime of zero is blanked instead of printed as an amount, and the leading '!'
            // of AdminNote is dropped.
            Assert.Equal("", rows[0].Attributes["MoneyTime"].Value);
            Assert.Equal("late", rows[0].Attributes["AdminNote"].Value);
            Assert.Equal(Local(11), rows[1].Attributes["Time"].Value);
            Assert.Equal(Resources.tiportal.UserDefault_BlockReasonInfo2, rows[1].Attributes["ChangeFlag"].Value);
            Assert.Equal((-3.0).ToString("N2") + " EUR", rows[1].Attributes["Balance"].Value);
            Assert.Equal(4.25.ToString("N2") + " EUR", rows[1].Attributes["MoneyTime"].Value);
            Assert.Equal("ok", rows[1].Attributes["AdminNote"].Value);
            Assert.Equal(Resources.tiportal.Rep_BillStateInfo1, rows[2].Attributes["ChangeFlag"].Value);
            Assert.Equal(Resources.tiportal.Rep_EventTypeInfo10, rows[3].Attributes["ChangeFlag"].Value);
            // Other has no tariff, so the currency is empty and only the separating space follows
            // the N2 amount.
            Assert.Equal(7.0.ToString("N2") + " ", rows[3].Attributes["MoneyTraffic"].Value);
            // Flag 128 appends Date1 as a local short date after the fixed prefix; Date2 at the
            // OLE Automation zero date adds nothing.
            Assert.Equal(Resources.tiportal.Rep_EventTypeInfo8 + "От - " + new DateTime(2025, 1, 2).ToLocalTime().ToShortDateString(),
                rows[4].Attributes["ChangeFlag"].Value);
            Assert.Equal(Resources.tiportal.Rep_EventTypeInfo6 + ": " + 5.0.ToString("N2") + " ", rows[5].Attributes["ChangeFlag"].Value);
        }

        [Fact]
        public void AntivirusRowsAreLabelledAndLongNamesCut()
        {
            // 41 characters is one over the 40 kept in full: this name is cut to 38 characters
            // plus "..", while the 40-character name on the second row stays whole.
            string longName = new string('v', 41);
            string xml = "<Root>" +
                "<Row Time='2025-06-01 10:00:00' Engine='6' Service='1' VirType='7' VirSubType='3' VirName='" + longName + "' Action='2' Src='http://a.example/x' />" +
                "<Row Engine='2' Service='0' VirType='12' VirSubType='0' VirName='" + new string('w', 40) + "' Action='0' />" +
                "</Root>";
            XmlNodeList rows = Rows(AntiVirusStatisticsDataFormatter.GetFormattedData(xml));
            DateTime local = new DateTime(2025, 6, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime();
            // Antivirus times become the local short date and short time joined by a space, not
            // the "G" pattern used for billing.
            Assert.Equal(local.ToShortDateString() + " " + local.ToShortTimeString(), rows[0].Attributes["Time"].Value);
            Assert.Equal("Kaspersky", rows[0].Attributes["Engine"].Value);
            Assert.Equal("SMTP", rows[0].Attributes["Service"].Value);
            Assert.Equal("SpyWare", rows[0].Attributes["VirType"].Value);
            Assert.Equal("Trojan", rows[0].Attributes["VirSubType"].Value);
            Assert.Equal(new string('v', 38) + "..", rows[0].Attributes["VirName"].Value);
            Assert.Equal("Deleted", rows[0].Attributes["Action"].Value);
            Assert.Equal("http://a.example/x", rows[0].Attributes["Src"].Value);
            // Engine code 2 reads "Unknown", while VirType 12 and Action 0 come out as empty
            // strings; Src on the first row is copied unchanged.
            Assert.Equal("Unknown", rows[1].Attributes["Engine"].Value);
            Assert.Equal("HTTP/FTP Proxy", rows[1].Attributes["Service"].Value);
            Assert.Equal("", rows[1].Attributes["VirType"].Value);
            Assert.Equal(new string('w', 40), rows[1].Attributes["VirName"].Value);
            Assert.Equal("", rows[1].Attributes["Action"].Value);
        }
    }
}
