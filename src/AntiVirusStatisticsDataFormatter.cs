/*
 * Rewrites display values inside an XML result and returns the changed document as text. For each
 * direct child named "Row" under a top-level node, its attributes are converted in place. Time is
 * moved to local time and shortened. The numeric Engine, Service, VirType, VirSubType and Action
 * codes are cast to AVUtil enums and turned into text by AVUtil. VirName and Src are cut to 40
 * characters. Deeper elements and other attributes pass through unchanged.
 */
using System;
using System.IO;
using System.Web.UI.WebControls;
using System.Xml;
using TIPortal;

/// <summary> 
/// AntiVirusStatisticsDataFormatter 
/// </summary> 
public class AntiVirusStatisticsDataFormatter
{
    public AntiVirusStatisticsDataFormatter() { }

    //only values which we need to format(change) must have not empty string
    public static string GetFormattedData(string xml)
    {
        TextReader reader = new StringReader(xml);

        XmlDocument doc = new XmlDocument();
        // With no resolver, DTDs or entities that point outside the string are not fetched while
        // loading.
        doc.XmlResolver = null;
        // Malformed XML throws XmlException here, and a null xml already throws in StringReader;
        // neither is caught in this method.
        doc.Load(reader);

        // Only two levels are walked: the top-level nodes (root element, declaration, comments)
        // and their direct children, so Row elements nested deeper are left as they are.
        foreach (XmlNode node in doc.ChildNodes)
        {
            foreach (XmlNode child in node)
            {
                if (child.Name == "Row")
                {
                    foreach (XmlAttribute attr in child.Attributes)
                    {
                        // Every rule below needs a non-empty value, so an empty attribute keeps
                        // its text.
                        if (attr.Name == "Time" && !string.IsNullOrEmpty(attr.Value))
                        {
                            DateTime dt = DateTime.Parse(attr.Value);
                            // If Parse found no zone in the text, ToLocalTime treats the value as
                            // UTC and shifts it; text with an offset is already local after Parse
                            // and stays as it is.
                            dt = dt.ToLocalTime();
                            // Seconds are dropped, and both parts follow the current culture.
                            attr.Value = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                        }
                        if (attr.Name == "Engine" && !string.IsNullOrEmpty(attr.Value))
                        {
                            // int.Parse throws FormatException on non-numeric text; a number with
                            // no named enum member still casts, and its text is then up to AVUtil.
                            attr.Value = AVUtil.AVEngineTypeAsString((AVUtil.TAVEngineType)int.Parse(attr.Value));
                        }
                        if (attr.Name == "Service" && !string.IsNullOrEmpty(attr.Value))
                        {
                            attr.Value = AVUtil.AVServiceTypeAsString((TrafInsp.TAVServiceType)int.Parse(attr.Value));
                        }
                        if (attr.Name == "VirType" && !string.IsNullOrEmpty(attr.Value))
                        {
                            attr.Value = AVUtil.VirTypeAsString((AVUtil.TAVVirType)int.Parse(attr.Value));
                        }
                        if (attr.Name == "VirSubType" && !string.IsNullOrEmpty(attr.Value))
                        {
                            attr.Value = AVUtil.VirSubTypeAsString((AVUtil.TAVVirSubType)int.Parse(attr.Value));
                        }
                        if (attr.Name == "VirName" && !string.IsNullOrEmpty(attr.Value))
                        {
                            string virname = attr.Value;
                            // A 45-character name becomes its first 38 characters plus "..", 40 in
                            // all; a name of exactly 40 characters stays whole.
                            if (virname.Length > 40)
                            {
                                virname = virname.Substring(0, 38) + "..";
                            }
                            else if (virname.Length == 0)
                            {
                                virname = "-";
                            }
                            attr.Value = virname;
                        }
                        if (attr.Name == "Action" && !string.IsNullOrEmpty(attr.Value))
                        {
                            attr.Value = AVUtil.VirPerformActionAsString((AVUtil.TAVPerformAction)int.Parse(attr.Value));
                        }
                        if (attr.Name == "Src" && !string.IsNullOrEmpty(attr.Value))
                        {
                            string sourceName = attr.Value;
                            if (sourceName.Length > 40)
                            {
                                sourceName = sourceName.Substring(0, 38) + "..";
                            }
                            else if (sourceName.Length == 0)
                            {
                                sourceName = "-";
                            }
                            attr.Value = sourceName;
                        }
                    }
                }
            }
        }
        return doc.InnerXml;
    }
}
