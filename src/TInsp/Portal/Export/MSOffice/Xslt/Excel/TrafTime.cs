/*
 * Emits the SpreadsheetML styles and XSLT templates that turn traffic-by-time XML into an Excel
 * worksheet, as two BaseRules overrides. GetStyles returns fixed style definitions, and
 * GetTemplates uses the style IDs they define. GetTemplates builds the worksheet skeleton, a
 * template per Record that writes a name row and a header row, and a template per Data that writes
 * one row of values. The five flags in _fields switch the optional columns on or off, and the same
 * flag drives a column's header cell and its value cell.
 */
using System;

using TInsp.Portal.Common.Traffic;

namespace TInsp.Portal.Export.MSOffice.Xslt.Excel
{
    public class TrafTime : BaseRules
    {
        /// <summary>
        /// Read at indexes 0 through 4 with no length check, so it needs at least five entries. In
        /// order they stand for the Rx, Tx, Cache, Mail and Accured columns and match
        /// TrafTimeCommon.ColumnLabels.
        /// </summary>
        private bool[] _fields;
        /// <summary>
        /// Only hourly grouping changes the output: it swaps the first header from the date title
        /// to the time title.
        /// </summary>
        private GroupingType _groupingType;

        public TrafTime(bool[] fields, GroupingType groupingType)
        {
            _fields = fields;
            _groupingType = groupingType;
        }

        protected override string GetStyles()
        {
            // These IDs are the ones GetTemplates uses. s21 is the bold record-name row, s22 the
            // default column style, s23 the closing row's top border, s32 the value cells and s38
            // the bold bordered header cells.
            return @"
        <Style ss:ID=""s21"">
          <Alignment ss:Horizontal=""Left"" ss:Vertical=""Bottom""/>
          <Borders>
            <Border ss:Position=""Top"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
            <Border ss:Position=""Left"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
            <Border ss:Position=""Right"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
          </Borders>
          <Font ss:Bold=""1""/>
        </Style>
        <Style ss:ID=""s22"">
          <Alignment ss:Horizontal=""Right"" ss:Vertical=""Bottom""/>
        </Style>
        <Style ss:ID=""s23"">
          <Borders>
            <Border ss:Position=""Top"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
          </Borders>
        </Style>
        <Style ss:ID=""s32"">
          <Alignment ss:Horizontal=""Right"" ss:Vertical=""Bottom""/>
          <Borders>
            <Border ss:Position=""Left"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
            <Border ss:Position=""Right"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
          </Borders>
          <NumberFormat/>
        </Style>
        <Style ss:ID=""s38"">
          <Alignment ss:Horizontal=""Right"" ss:Vertical=""Bottom""/>
          <Borders>
            <Border ss:Position=""Bottom"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
            <Border ss:Position=""Left"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
            <Border ss:Position=""Right"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
            <Border ss:Position=""Top"" ss:LineStyle=""Continuous"" ss:Weight=""1""/>
          </Borders>
          <Font x:CharSet=""204"" x:Family=""Swiss"" ss:Bold=""1""/> <!--ss:Italic=""1""-->
        </Style>";
        }


        protected override string GetTemplates()
        {
            // Counts the enabled optional columns. As MergeAcross this is the number of extra
            // cells merged, so with three flags set the name cell spans 4 cells: Period plus the
            // three enabled columns.
            int columnNumber = 0;
            foreach (bool field in _fields)
                if (field)
                    columnNumber++;

            // The column count and the seven Column definitions are fixed and do not follow
            // _fields.
            string templates = @"
          <Worksheet ss:Name=""" + Resources.tiportal.PageText + @""">
            <Table ss:ExpandedColumnCount=""8""  x:FullColumns=""1"" x:FullRows=""1"">

              <Column ss:StyleID=""s22"" ss:Width=""80""/>
              <Column ss:StyleID=""s22"" ss:AutoFitWidth=""0"" ss:Width=""80""/>
              <Column ss:StyleID=""s22"" ss:AutoFitWidth=""0"" ss:Width=""80""/>
              <Column ss:StyleID=""s22"" ss:AutoFitWidth=""0"" ss:Width=""80""/>
              <Column ss:StyleID=""s22"" ss:AutoFitWidth=""0"" ss:Width=""80""/>
              <Column ss:StyleID=""s22"" ss:AutoFitWidth=""0"" ss:Width=""80""/>
              <Column ss:AutoFitWidth=""0"" ss:Width=""80""/>";

            // After AddCaption's output, this text closes Table, Worksheet, Workbook and the
            // enclosing xsl:template, so the style and opening markup must come before it in the
            // final stylesheet.
            templates +=
              AddCaption() +
              @"
              <xsl:apply-templates/>
              <Row ss:StyleID=""s23"">
              </Row>
            </Table>
          </Worksheet>
        </Workbook>
      </xsl:template>

      <xsl:template match=""Record"">
        <Row ss:AutoFitHeight=""0"" ss:Height=""15.75"">
          <Cell ss:MergeAcross=""" + columnNumber.ToString() + @""" ss:StyleID=""s21"">
              <Data ss:Type=""String"">
                <xsl:value-of select=""@Name"" />
              </Data>
          </Cell>
        </Row>
        <Row ss:Height=""13.5"">
          <Cell ss:StyleID=""s38"">
            <Data ss:Type=""String"">" + ((_groupingType != GroupingType.Hour) ? Resources.tiportal.Rep_DateTitle : Resources.tiportal.Rep_TimeTitle) + @"</Data>
          </Cell>";
            // The header cells are appended in the same order and under the same flags as the
            // value cells in the Data template, which keeps each label above its values.
            if (_fields[0])
                templates += @"
          <Cell ss:StyleID=""s38"">
            <Data ss:Type=""String"">" + TrafTimeCommon.ColumnLabels[0] + "</Data>\r\n          </Cell>";
            if (_fields[1])
                templates += @"
          <Cell ss:StyleID=""s38"">
            <Data ss:Type=""String"">" + TrafTimeCommon.ColumnLabels[1] + "</Data>\r\n          </Cell>";
            if (_fields[2])
                templates += @"
          <Cell ss:StyleID=""s38"">
            <Data ss:Type=""String"">" + TrafTimeCommon.ColumnLabels[2] + "</Data>\r\n          </Cell>";
            if (_fields[3])
                templates += @"
          <Cell ss:StyleID=""s38"">
            <Data ss:Type=""String"">" + TrafTimeCommon.ColumnLabels[3] + "</Data>\r\n          </Cell>";
            if (_fields[4])
                templates += @"
          <Cell ss:StyleID=""s38"">
            <Data ss:Type=""String"">" + TrafTimeCommon.ColumnLabels[4] + "</Data>\r\n          </Cell>";

            // The apply-templates here makes each Record's child Data elements produce their rows
            // directly under that record's header row.
            templates += @"
        </Row>
        <xsl:apply-templates/>
      </xsl:template>
      
      <xsl:template match=""Data"">
      <Row>
        <Cell ss:StyleID=""s32"">
          <Data ss:Type=""String"">
            <xsl:value-of select=""@Period"" />
          </Data>
        </Cell>";
            // Each enabled column copies one attribute of the Data element as a string cell, so
            // the numbers are written as text rather than as Excel numbers.
            if (_fields[0])
                templates += @"
        <Cell ss:StyleID=""s32"">
          <Data ss:Type=""String"">
            <xsl:value-of select=""@Rx"" />
          </Data>
        </Cell>";
            if (_fields[1])
                templates += @"
        <Cell ss:StyleID=""s32"">
          <Data ss:Type=""String"">
            <xsl:value-of select=""@Tx"" />
          </Data>
        </Cell>";
            if (_fields[2])
                templates += @"
        <Cell ss:StyleID=""s32"">
          <Data ss:Type=""String"">
            <xsl:value-of select=""@Cache"" />
          </Data>
        </Cell>";
            if (_fields[3])
                templates += @"
        <Cell ss:StyleID=""s32"">
          <Data ss:Type=""String"">
            <xsl:value-of select=""@Mail"" />
          </Data>
        </Cell>";
            if (_fields[4])
                templates += @"
        <Cell ss:StyleID=""s32"">
          <Data ss:Type=""String"">
            <xsl:value-of select=""@Accured"" />
          </Data>
        </Cell>";

            // Closes the Data template. This text is the tail of the whole template string, so
            // anything added later must go before it.
            templates += @"
      </Row>
      </xsl:template>
      ";

            return templates;
        }
    } 
}
