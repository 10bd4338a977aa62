/*
 * Pulls attribute values from the first XML node of a given name, either one attribute or several,
 * from a string or a StringReader. The input is read forward with XmlTextReader and the read stops
 * at the first matching node; a missing node or attribute gives null.
 */
using System.Xml;
using System.IO;

namespace TIPortal
{
    public class XmlUtil
    {
        public static string[] GetAttrValue(string strXmlData, string strNodeName, string[] strAttrArr)
        {
            // A null or empty document gives an array of nulls with one slot for each requested
            // attribute; a null strAttrArr throws on .Length.
            if (string.IsNullOrEmpty(strXmlData))
            {
                return new string[strAttrArr.Length];
            }
            return GetAttrValue(new StringReader(strXmlData), strNodeName, strAttrArr);
        }

        public static string[] GetAttrValue(StringReader srd, string strNodeName, string[] strAttrArr)
        {
            // Slots start as null and are returned that way when no node has the name.
            string[] buf = new string[strAttrArr.Length];
            if (srd != null)
            {
                XmlTextReader Reader = new XmlTextReader(srd);
                // With no resolver, external DTDs and entities are not fetched.
                Reader.XmlResolver = null;
                while (Reader.Read())
                {
                    // Reader.Name is the qualified name with any prefix, compared
                    // case-sensitively, and the first node with that name wins.
                    if (Reader.Name == strNodeName)
                    {
                        for (int i = 0; i < buf.Length; i++)
                        {
                            buf[i] = Reader.GetAttribute(strAttrArr[i]);
                        }
                        return buf;
                    }
                }
            }
            return buf;
        }


        public static string GetAttrValue(string strXmlData, string strNodeName, string strAttrName)
        {
            // Unlike the array overload, only null is short-circuited here; an empty string goes
            // on to the reader.
            if (strXmlData != null)
            {
                return GetAttrValue(new StringReader(strXmlData), strNodeName, strAttrName);
            }
            return null;
        }

        public static string GetAttrValue(StringReader srd, string strNodeName, string strAttrName)
        {
            if (srd != null)
            {
                XmlTextReader Reader = new XmlTextReader(srd);
                Reader.XmlResolver = null;
                while (Reader.Read())
                {
                    if (Reader.Name == strNodeName)
                    {
                        // GetAttribute returns null when the matched node has no attribute of that
                        // name.
                        return Reader.GetAttribute(strAttrName);
                    }
                }
            }
            return null;
        }
    }
}
