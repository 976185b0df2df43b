/*
 * Wraps a status element: the constructor reads the Code and Message child elements once, and the
 * properties return those values. A Code that is missing or not numeric reads as 0, the same value
 * as StatusResponseCodes.Success, and a missing Message reads as an empty string. Errors are
 * logged rather than thrown.
 */
using System;
using System.Xml;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    internal class StatusResponse
    {
        private int iCode;
        private string sMessage;
        public StatusResponse(XmlElement xmlThis)
        {
            LoadFromXml(xmlThis);
        }

        public int Code
        {
            get { return iCode; }
        }

        public string Message
        {
            get { return sMessage; }
        }

        private void LoadFromXml(XmlElement xmlThis)
        {
            try
            {
                // XmlSupport.ReadText logs conversion failures itself and returns the default 0.
                iCode = XmlSupport.ReadText(xmlThis, "Code", 0);
                sMessage = XmlSupport.ReadText(xmlThis, "Message");
            }
            catch (Exception ex)
            {
                ErrorService.Log(ex);
            }
            finally
            {
            }
        }

    }
}
