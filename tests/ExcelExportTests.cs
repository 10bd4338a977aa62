/*
 * Checks the Excel XML spreadsheet that TrafTime makes from a two-user traffic report. Rows runs
 * the transform, checks the worksheet name and one style, and returns the table rows; Cells
 * flattens a row's values into text for comparison.
 */
using System.Xml;
using TInsp.Portal.Common.Traffic;
using TInsp.Portal.Export.MSOffice.Xslt.Excel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Excel export rule for traffic over time.
    /// </summary>
    public class ExcelExportTests
    {
        private const string Report = "<Report Caption='Traffic of May'>" +
            "<Record Name='Ivan'><Data Period='01.05' Rx='10' Tx='20' Cache='30' Mail='40' Accured='50' />" +
            "<Data Period='02.05' Rx='11' Tx='21' Cache='31' Mail='41' Accured='51' /></Record>" +
            "<Record Name='Olga'><Data Period='01.05' Rx='12' Tx='22' Cache='32' Mail='42' Accured='52' /></Record></Report>";

        private static XmlNodeList Rows(bool[] fields, GroupingType grouping, out XmlNamespaceManager ns)
        {
            XmlDocument sheet = new XmlDocument();
            sheet.LoadXml(new TrafTime(fields, grouping).Transform(Report));
            ns = new XmlNamespaceManager(sheet.NameTable);
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            Assert.Equal("Traffic", sheet.SelectSingleNode("/ss:Workbook/ss:Worksheet/@ss:Name", ns).Value);
            Assert.NotNull(sheet.SelectSingleNode("/ss:Workbook/ss:Styles/ss:Style[@ss:ID='s38']", ns));
            return sheet.SelectNodes("/ss:Workbook/ss:Worksheet/ss:Table/ss:Row", ns);
        }

        private static string Cells(XmlNode row, XmlNamespaceManager ns)
        {
            string text = "";
            // Each value is trimmed and followed by "|", so a row with cells 01.05 and 10 gives
            // "01.05|10|".
            foreach (XmlNode data in row.SelectNodes("ss:Cell/ss:Data", ns))
                text += data.InnerText.Trim() + "|";
            return text;
        }

        [Fact]
        public void RecordsBecomeCaptionHeaderAndDataRowsOfTheEnabledColumns()
        {
            XmlNamespaceManager ns;
            // The five flags follow the Data attributes Rx, Tx, Cache, Mail and Accured. Flags 0,
            // 2 and 4 give the columns Received, Cache and Accrued after the Date column.
            XmlNodeList rows = Rows(new[] { true, false, true, false, true }, GroupingType.Day, out ns);
            Assert.Equal("Traffic of May|", Cells(rows[0], ns));
            Assert.Equal("Ivan|", Cells(rows[1], ns));
            // The name row spans four columns, the Date column and three value columns, so
            // MergeAcross is 3.
            Assert.Equal("3", rows[1].SelectSingleNode("ss:Cell/@ss:MergeAcross", ns).Value);
            Assert.Equal("Date|Received|Cache|Accrued|", Cells(rows[2], ns));
            Assert.Equal("01.05|10|30|50|", Cells(rows[3], ns));
            Assert.Equal("02.05|11|31|51|", Cells(rows[4], ns));
            Assert.Equal("Olga|", Cells(rows[5], ns));
            Assert.Equal("01.05|12|32|52|", Cells(rows[7], ns));
            // There are nine rows in all; Olga's header in row 6 and row 8 are not checked.
            Assert.Equal(9, rows.Count);
        }

        [Fact]
        public void HourlyGroupingTitlesThePeriodColumnTime()
        {
            XmlNamespaceManager ns;
            XmlNodeList rows = Rows(new[] { false, true, false, true, false }, GroupingType.Hour, out ns);
            // Two enabled flags, Tx and Mail, give MergeAcross 2. Hourly grouping only retitles
            // the period column, and the period value stays 01.05.
            Assert.Equal("2", rows[1].SelectSingleNode("ss:Cell/@ss:MergeAcross", ns).Value);
            Assert.Equal("Time|Sent|Mail|", Cells(rows[2], ns));
            Assert.Equal("01.05|20|40|", Cells(rows[3], ns));
        }
    }
}
