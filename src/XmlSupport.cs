/*
 * Static helpers for reading and writing typed values in XML. The Read and ReadNode methods work
 * on attributes, the ReadText methods work on the text of child elements selected by XPath, and
 * WriteText and WriteNode write the matching layouts. Readers fall back to the caller's default
 * when an element, attribute or text is missing or cannot be converted. The typed ReadText
 * overloads log conversion errors, while Read and ReadNode discard them. Float values pass through
 * PersistentFormat in both directions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using Obvivia.Reseller.SOLVATEC;

namespace Obvivia.Reseller.SOLVATEC
{
    public class XmlSupport
    {
        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False" in any letter case; values such as "1"
        /// or "yes" throw and fall back to nDefault.
        /// </summary>
        public static bool Read(XmlElement xml, string sName, bool nDefault)
        {
            try
            {
                string sValue = xml.GetAttribute(sName);
                // GetAttribute returns "" for a missing attribute, so a missing attribute and an
                // empty one both give the default.
                if (sValue == "")
                    return nDefault;
                return System.Convert.ToBoolean(sValue);
            }
            catch
            {
                return nDefault;
            }
        }

        /// <summary>
        /// No conversion takes place, so only an empty or missing attribute returns sDefault.
        /// </summary>
        public static string Read(XmlElement xml, string sName, string sDefault)
        {
            try
            {
                string sValue = xml.GetAttribute(sName);
                if (sValue == "")
                    return sDefault;
                return sValue;
            }
            catch
            {
                return sDefault;
            }
        }

        public static float Read(XmlElement xml, string sName, float nDefault)
        {
            try
            {
                string sValue = xml.GetAttribute(sName);
                if (sValue == "")
                    return nDefault;
                return PersistentFormat.ConvertToSingle(sValue);
            }
            catch
            {
                return nDefault;
            }
        }

        /// <summary>
        /// Text such as "1.5", or a number outside the Int32 range, throws and returns nDefault.
        /// </summary>
        public static int Read(XmlElement xml, string sName, int nDefault)
        {
            try
            {
                string sValue = xml.GetAttribute(sName);
                if (sValue == "")
                    return nDefault;
                return System.Convert.ToInt32(sValue);
            }
            catch
            {
                return nDefault;
            }
        }

        /// <summary>
        /// Scans only the direct children, in document order, and compares names by their exact
        /// qualified name, prefix included; when nothing matches, the result is an empty array.
        /// </summary>
        public static XmlElement[] FindElements(XmlElement xml, string ElementName)
        {
            List<XmlElement> lstElements = new List<XmlElement>();
            XmlNode xmlNextNode = xml.FirstChild;
            while(xmlNextNode != null)
            {
                if (xmlNextNode is XmlElement)
                {
                    XmlElement xmlNextMe = (XmlElement) xmlNextNode;
                    if (xmlNextMe.Name == ElementName)
                    {
                        lstElements.Add(xmlNextMe);
                    }
                }
                xmlNextNode = xmlNextNode.NextSibling;
            }
            return lstElements.ToArray();
        }

        /// <summary>
        /// Returns the value of the first Text child, passing over nested elements and CDATA
        /// sections. For example, &lt;a&gt;&lt;b/&gt;x&lt;/a&gt; gives "x", and
        /// &lt;a&gt;&lt;![CDATA[x]]&gt;&lt;/a&gt; gives an empty string.
        /// </summary>
        public static string ReadText(XmlElement xml)
        {
            if (xml == null)
                return string.Empty;
            XmlNode xmlNextNode = xml.FirstChild;
            while (xmlNextNode != null)
            {
                if (xmlNextNode.NodeType == XmlNodeType.Text)
                {
                    XmlText xmlText = (XmlText)xmlNextNode;
                    return xmlText.Value;
                }
                xmlNextNode = xmlNextNode.NextSibling;
            }
            return string.Empty;
        }

        public static string ReadText(XmlElement xml, string Name)
        {
            try
            {
                if (xml == null)
                    return string.Empty;
                // Name is an XPath expression; if it selects something other than an element, such
                // as an attribute, the cast throws and the empty string is returned.
                XmlElement xmlChild = (XmlElement)xml.SelectSingleNode(Name);
                if (xmlChild == null)
                    return string.Empty;
                return ReadText(xmlChild);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Missing text returns nDefault without logging, while text that Convert.ToInt32 cannot
        /// convert is logged before nDefault is returned.
        /// </summary>
        public static int ReadText(XmlElement xml, string Name, int nDefault)
        {
            try
            {
                if (xml == null)
                    return nDefault;
                string sValue = ReadText(xml, Name);
                if (sValue == string.Empty)
                    return nDefault;
                return System.Convert.ToInt32(sValue);
            }
            catch(Exception exception)
            {
                ErrorService.Log(exception);
                return nDefault;
            }
        }

        public static bool ReadText(XmlElement xml, string Name, bool bDefault)
        {
            try
            {
                if (xml == null)
                    return bDefault;
                string sValue = ReadText(xml, Name);
                if (sValue == string.Empty)
                    return bDefault;
                return System.Convert.ToBoolean(sValue);
            }
            catch (Exception exception)
            {
                ErrorService.Log(exception);
                return bDefault;
            }
        }

        /// <summary>
        /// Float text is converted by PersistentFormat.ConvertToSingle, the same helper family
        /// whose ToString the writers use.
        /// </summary>
        public static float ReadText(XmlElement xml, string Name, float nDefault)
        {
            try
            {
                if (xml == null)
                    return nDefault;
                string sValue = ReadText(xml, Name);
                if (sValue == string.Empty)
                    return nDefault;
                return PersistentFormat.ConvertToSingle(sValue);
            }
            catch (Exception exception)
            {
                ErrorService.Log(exception);
                return nDefault;
            }
        }

        /// <summary>
        /// Reads the X and Y child elements, each with its own part of ptDefault as the fallback,
        /// so an element with only &lt;X&gt; keeps the default Y.
        /// </summary>
        public static PointF ReadText(XmlElement xml, PointF ptDefault)
        {
            try
            {
                PointF ptResult = new PointF();
                ptResult.X = ReadText(xml, "X", ptDefault.X);
                ptResult.Y = ReadText(xml, "Y", ptDefault.Y);
                return ptResult;
            }
            catch
            {
                return ptDefault;
            }
        }

        public static SizeF ReadText(XmlElement xml, SizeF szDefault)
        {
            try
            {
                SizeF szResult = new SizeF();
                szResult.Width = ReadText(xml, "Width", szDefault.Width);
                szResult.Height = ReadText(xml, "Height", szDefault.Height);
                return szResult;
            }
            catch
            {
                return szDefault;
            }
        }

        /// <summary>
        /// Reads the Left, Top, Width and Height child elements into X, Y, Width and Height, each
        /// falling back to the matching part of rcDefault.
        /// </summary>
        public static RectangleF ReadText(XmlElement xml, RectangleF rcDefault)
        {
            try
            {
                RectangleF rcResult = new RectangleF();
                rcResult.X = ReadText(xml, "Left", rcDefault.X);
                rcResult.Y = ReadText(xml, "Top", rcDefault.Y);
                rcResult.Width = ReadText(xml, "Width", rcDefault.Width);
                rcResult.Height = ReadText(xml, "Height", rcDefault.Height);
                return rcResult;
            }
            catch
            {
                return rcDefault;
            }
        }

        /// <summary>
        /// Appends a text node even when s is empty.
        /// </summary>
        public static void WriteText(XmlElement xml, string s)
        {
            XmlText xmlText = xml.OwnerDocument.CreateTextNode(s);
            xml.AppendChild(xmlText);
        }

        /// <summary>
        /// Null or empty text writes no element at all, so the matching ReadText returns the
        /// caller's default for that name.
        /// </summary>
        public static void WriteText(XmlElement xml, string Name, string Text)
        {
            if (Text == null)
                return;
            if (Text == "")
                return;
            XmlElement xmlChild = xml.OwnerDocument.CreateElement(Name);
            WriteText(xmlChild, Text);
            xml.AppendChild(xmlChild);
        }

        /// <summary>
        /// Reads the X and Y attributes of the first node that NodeName selects; if that node is
        /// missing or is not an element, the defaults come back unchanged.
        /// </summary>
        public static PointF ReadNode(XmlElement xml, string NodeName, PointF ptDefault)
        {
            try
            {
                PointF ptResult = new PointF(ptDefault.X, ptDefault.Y);
                XmlNode xmlNode = xml.SelectSingleNode(NodeName);
                if (xmlNode is XmlElement)
                {
                    XmlElement xmlThis = (XmlElement)xmlNode;
                    ptResult.X = Read(xmlThis, "X", ptResult.X);
                    ptResult.Y = Read(xmlThis, "Y", ptResult.Y);
                }
                return ptResult;
            }
            catch
            {
                return ptDefault;
            }
        }

        /// <summary>
        /// Uses the same attribute names, Left, Top, Width and Height, that WriteNode writes for a
        /// rectangle.
        /// </summary>
        public static RectangleF ReadNode(XmlElement xml, string NodeName, RectangleF rcDefault)
        {
            try
            {
                RectangleF rcResult = new RectangleF(rcDefault.Location, rcDefault.Size);
                XmlNode xmlNode = xml.SelectSingleNode(NodeName);
                if (xmlNode is XmlElement)
                {
                    XmlElement xmlThis = (XmlElement)xmlNode;
                    rcResult.X = Read(xmlThis, "Left", rcResult.Left);
                    rcResult.Y = Read(xmlThis, "Top", rcResult.Top);
                    rcResult.Width = Read(xmlThis, "Width", rcResult.Width);
                    rcResult.Height = Read(xmlThis, "Height", rcResult.Height);
                }
                return rcResult;
            }
            catch
            {
                return rcDefault;
            }
        }

        /// <summary>
        /// Writes X and Y as attributes of a new child element, the layout that ReadNode reads
        /// back.
        /// </summary>
        public static void WriteNode(XmlElement xml, string NodeName, PointF pt)
        {
            XmlElement xmlNode = xml.OwnerDocument.CreateElement(NodeName);
            xmlNode.SetAttribute("X", PersistentFormat.ToString(pt.X));
            xmlNode.SetAttribute("Y", PersistentFormat.ToString(pt.Y));
            xml.AppendChild(xmlNode);
        }

        /// <summary>
        /// Appends a new child on every call, so writing the same NodeName twice leaves two
        /// elements, and ReadNode reads only the first.
        /// </summary>
        public static void WriteNode(XmlElement xml, string NodeName, RectangleF rc)
        {
            XmlElement xmlNode = xml.OwnerDocument.CreateElement(NodeName);
            xmlNode.SetAttribute("Left", PersistentFormat.ToString(rc.Left));
            xmlNode.SetAttribute("Top", PersistentFormat.ToString(rc.Top));
            xmlNode.SetAttribute("Width", PersistentFormat.ToString(rc.Width));
            xmlNode.SetAttribute("Height", PersistentFormat.ToString(rc.Height));
            xml.AppendChild(xmlNode);
        }
    }
}
