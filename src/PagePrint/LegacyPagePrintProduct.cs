/*
 * Holds one page-print product read from XML. Its ID, Name and FileType come from attributes, and
 * its page size comes from the Width and Height child elements of a Page element. LoadFromWebXml
 * and LoadFromXml read the same layout, and SaveToXml writes that layout back, so a saved element
 * loads again into the same values. The properties are read-only, and the fields change only
 * through the load methods.
 */
using System.Xml;
using System.Drawing;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    public class LegacyPagePrintProduct
    {
        #region variables
        SizeF szPage;
        string sName = string.Empty;
        string sProductId = string.Empty;
        string sFileType = string.Empty;
        #endregion

        #region methods
        public LegacyPagePrintProduct()
        {
        }

        /// <summary>
        /// Loads the argument from xml.
        /// </summary>
        /// <param name="xmlThis">The XML this.</param>
        public void LoadFromWebXml(XmlElement xmlThis)
        {
            // GetAttribute returns an empty string for a missing attribute, so absent values load
            // as empty strings rather than null.
            sProductId = xmlThis.GetAttribute("ID");
            sName = xmlThis.GetAttribute("Name");
            sFileType = xmlThis.GetAttribute("FileType");
            XmlElement xmlPage = (XmlElement)xmlThis.SelectSingleNode("Page");
            // Without a Page element, the page size keeps its previous value, which is SizeF.Empty
            // for a new instance.
            if (xmlPage != null)
            {
                // Width or Height text that is missing or cannot be converted becomes 0;
                // XmlSupport logs conversion errors.
                float w = XmlSupport.ReadText(xmlPage, "Width", 0.0f);
                float h = XmlSupport.ReadText(xmlPage, "Height", 0.0f);
                szPage = new SizeF(w, h);
            }
        }

        /// <summary>
        /// Loads the argument from xml.
        /// </summary>
        /// <param name="xmlThis">The XML this.</param>
        public void LoadFromXml(XmlElement xmlThis)
        {
            // Reads exactly the same attributes and Page layout as LoadFromWebXml.
            sProductId = xmlThis.GetAttribute("ID");
            sName = xmlThis.GetAttribute("Name");
            sFileType = xmlThis.GetAttribute("FileType");
            XmlElement xmlPage = (XmlElement)xmlThis.SelectSingleNode("Page");
            if (xmlPage != null)
            {
                float w = XmlSupport.ReadText(xmlPage, "Width", 0.0f);
                float h = XmlSupport.ReadText(xmlPage, "Height", 0.0f);
                szPage = new SizeF(w, h);
            }
        }

        /// <summary>
        /// Saves to an XML element.
        /// </summary>
        /// <param name="xmlThis">The XML this.</param>
        public void SaveToXml(XmlElement xmlThis)
        {
            xmlThis.SetAttribute("ID", sProductId);
            xmlThis.SetAttribute("Name", sName);
            xmlThis.SetAttribute("FileType", sFileType);
            // Every call appends a new Page element, so saving twice into one element leaves two
            // Page children, and the loaders read only the first.
            XmlElement xmlPage = xmlThis.OwnerDocument.CreateElement("Page");
            // The sizes are stored as child element text, the form that the load methods read
            // through XmlSupport.ReadText.
            XmlSupport.WriteText(xmlPage, "Width", PersistentFormat.ToString(szPage.Width));
            XmlSupport.WriteText(xmlPage, "Height", PersistentFormat.ToString(szPage.Height));
            xmlThis.AppendChild(xmlPage);
        }
        #endregion

        #region properties
        public string Name
        {
            get { return sName; }
        }

        public string ProductId
        {
            get { return sProductId; }
        }

        public string FileType
        {
            get { return sFileType; }
        }

        public SizeF PageSize
        {
            get { return szPage; }
        }
        #endregion

    }
}
