using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace TInsp.Portal.Export.MSOffice.Xslt
{
    /// <summary>
    /// Turns a report's XML into an Excel 2003 XML spreadsheet through XSLT. A rule adds its
    /// styles and its templates; GetTemplates continues the root template, which holds the
    /// Workbook, and closes both.
    /// </summary>
    public abstract class BaseRules
    {
        protected abstract string GetStyles();

        protected abstract string GetTemplates();

        /// <summary>
        /// A first row with the report's Caption attribute, when it has one.
        /// </summary>
        protected virtual string AddCaption()
        {
            return @"
              <xsl:if test=""*/@Caption"">
                <Row>
                  <Cell><Data ss:Type=""String""><xsl:value-of select=""*/@Caption"" /></Data></Cell>
                </Row>
              </xsl:if>";
        }

        /// <summary>
        /// The stylesheet: the Workbook with its styles, then the rule's templates.
        /// </summary>
        protected string GetXslt()
        {
            return @"<?xml version=""1.0"" encoding=""utf-8""?>
    <xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
      xmlns=""urn:schemas-microsoft-com:office:spreadsheet""
      xmlns:o=""urn:schemas-microsoft-com:office:office""
      xmlns:x=""urn:schemas-microsoft-com:office:excel""
      xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet""
      xmlns:html=""http://www.w3.org/TR/REC-html40"">
      <xsl:output method=""xml"" encoding=""utf-8"" indent=""yes"" />
      <xsl:strip-space elements=""*"" />
      <xsl:template match=""/"">
        <xsl:processing-instruction name=""mso-application"">progid=""Excel.Sheet""</xsl:processing-instruction>
        <Workbook>
          <Styles>
            <Style ss:ID=""Default"" ss:Name=""Normal"">
              <Alignment ss:Vertical=""Bottom"" />
            </Style>" + GetStyles() + @"
          </Styles>" + GetTemplates() + @"
    </xsl:stylesheet>";
        }

        /// <summary>
        /// The spreadsheet of the report's XML.
        /// </summary>
        public string Transform(string reportXml)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            using (XmlReader xslt = XmlReader.Create(new StringReader(GetXslt())))
            {
                transform.Load(xslt);
            }
            StringWriter result = new StringWriter();
            using (XmlReader report = XmlReader.Create(new StringReader(reportXml)))
            using (XmlWriter writer = XmlWriter.Create(result, transform.OutputSettings))
            {
                transform.Transform(report, writer);
            }
            return result.ToString();
        }
    }
}
