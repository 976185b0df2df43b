/*
 * Talks to a remote print service through HTTP POST requests with XML replies. ValidateUser sends
 * the credentials to the login endpoint and keeps the returned customer id and upload id.
 * StartUpload validates again, asks the upload endpoint to open an upload, and creates a POST or
 * PUT FileUploader as the reply directs; the per-file transfer calls forward to that uploader.
 * EndUpload closes the upload and builds a view URL. One shared UriBuilder and the ids held in
 * fields carry state between calls, so StartUpload must come before the transfer calls and
 * EndUpload.
 */
using System;
using Obvivia.Reseller.SOLVATEC;
using System.IO;
using System.Xml;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    public class PrintProviderPC : PrintProvider
    {
        /// <summary>
        /// Codes read from the Status/Code element of an upload reply; in this class, only
        /// PCS_SUCCESS is ever compared against, and any other code reaches the caller through the
        /// exception text.
        /// </summary>
        internal const int PCS_SUCCESS = 0;
        internal const int PCS_INVALIDUSER = 1;
        internal const int PCS_INVALIDNUMFILES = 2;
        internal const int PCS_INVALIDUPLOADID = 2;
        internal const int PCS_INVALIDXML = 3;
        internal const int PCS_FILENOTFOUND = 4;
        internal const int PCS_BADFILESIZE = 5;
        internal const int PCS_UKNOWN = 6;

        #region Variables

        /// <summary>
        /// Used to create Post URLs to contact the server.
        /// </summary>
        UriBuilder ub;

        /// <summary>
        /// Null until StartUpload succeeds; transfer calls made before that throw
        /// NullReferenceException, and an abort does nothing.
        /// </summary>
        FileUploader objUploader;

        /// <summary>
        /// Set from a successful StartUpload reply: EndUpload sends sUploadID again, and sUploadUri
        /// is handed to the chosen uploader.
        /// </summary>
        string sUploadUri = string.Empty;
        string sUploadUser = string.Empty;
        string sUploadPassword = string.Empty;
        string sUploadID = string.Empty;
        string sUserName = string.Empty;
        string sPassword = string.Empty;
        /// <summary>
        /// sUserID and sLoginUploadID come from the most recent successful ValidateUser. EndUpload
        /// sends sUserID as U and puts sLoginUploadID into the view URL.
        /// </summary>
        string sUserID = string.Empty;
        string sLoginUploadID = string.Empty;
        /// <summary>
        /// The target name and file type given to StartUpload, repeated in the PD argument of
        /// EndUpload and of the view URL.
        /// </summary>
        string sTarget = string.Empty;
        string sTargetFileType = string.Empty;

        string sCurrentLocalFile = string.Empty;
        string sCurrentServerFile = string.Empty;
        
        string sCrLf = new string((char)13, 1) + new string((char)10, 1);
        string sBoundary = string.Empty;


        #endregion

        #region methods

        public PrintProviderPC()
        {
            ub = new UriBuilder();
        }

        /// <summary>
        /// Does nothing and never throws.
        /// </summary>
        public void TestConnection()
        {
        }

        /// <summary>
        /// Posts the URL-encoded credentials and the uploader code to the login endpoint. It
        /// returns true only when the reply's authenticated element parses to 1, and then takes
        /// UserId and the stored ids from the customerId and uploadId elements, which are empty if
        /// those elements are missing. A false result leaves the stored ids unchanged. Network
        /// errors and XML errors are logged and rethrown.
        /// </summary>
        public bool ValidateUser(string Username, string Password, out string UserId)
        {
            int iReturnAuth = 0;
            string sReturnMessage = string.Empty;
            string xml = string.Empty;
            UserId = string.Empty;
            try
            {
                // Create the request argument string.
                QueryString qsRequest = new QueryString();
                qsRequest.AddArgument("CustomerUserId", HttpUtility.UrlEncode(Username));
                qsRequest.AddArgument("CustomerPassword", HttpUtility.UrlEncode(Password));
                qsRequest.AddArgument("Uploader", PhotoCenterSettings.Current.UploaderCode);


                // Create the Uri.
                ub.Query = string.Empty;
                // The query has just been cleared, so a query left over from an earlier view URL
                // is not sent; the shared builder is then pointed at the login endpoint from the
                // settings.
                ub.Scheme = PhotoCenterSettings.Current.LoginScheme;
                ub.Host = PhotoCenterSettings.Current.LoginHost;
                ub.Port = PhotoCenterSettings.Current.LoginPort;
                ub.Path = PhotoCenterSettings.Current.LoginPath;

                // Posts the request arguments to the built URI and returns the reply text through
                // xml.
                HttpSupport.Post(ub.Uri.ToString(), qsRequest.Query, out xml);

                XmlDocument docPost = new XmlDocument();
                // LoadXml throws on an empty reply or one that is not XML, and the catch below
                // logs and rethrows that exception.
                docPost.LoadXml(xml);

                XmlElement xmlRootElement = docPost.DocumentElement;
                GetLoginReturnStatus(xmlRootElement, out iReturnAuth, out sReturnMessage);
                // 1 is the authenticated value. An authenticated element that is missing or cannot
                // be parsed yields 0 from GetLoginReturnStatus, and so a false result.
                if (iReturnAuth == 1)
                {
                    sUserID = XmlSupport.ReadText((XmlElement) xmlRootElement.SelectSingleNode("customerId"));
                    sLoginUploadID = XmlSupport.ReadText((XmlElement)xmlRootElement.SelectSingleNode("uploadId"));
                    UserId = sUserID;
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                ErrorService.Log(exception);
                // Rethrown after logging, so the caller sees each failure both in the log and as
                // an exception.
                throw exception;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Validates the credentials again, then posts a StartUpload command with the file count,
        /// the customer id and the target description. On a success code it stores the upload id,
        /// builds the uploader the reply asks for, and returns the configured block size in
        /// TransferBlock. A code other than success becomes an exception that carries the code and
        /// the message. Every failure is logged and rethrown, with TransferBlock left at 0.
        /// </summary>
        public bool StartUpload(string Username, string Password, int FileCount, string Target, string TargetFileType, out int TransferBlock)
        {
            int iReturnCode = 0;
            string sReturnMessage = string.Empty;
            string xml = string.Empty;

            TransferBlock = 0;
            try
            {
                // Validate user first.
                if (!ValidateUser(Username, Password, out xml))
                {
                    // Invalid credentials stop the upload before any upload request is sent.
                    throw new Exception("ValidateUser failed");
                }

                // Stored only after validation succeeds, so a rejected login leaves the previous
                // target values in place.
                sUserName = Username;
                sPassword = Password;
                sTarget = Target;
                sTargetFileType = TargetFileType;

                // Create the Uri.
                ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
                // The scheme, host and port set here stay in the shared builder, and EndUpload
                // reuses them because it resets only the path and the query.
                ub.Host = PhotoCenterSettings.Current.UploadHost;
                ub.Port = PhotoCenterSettings.Current.UploadPort;
                ub.Path = PhotoCenterSettings.Current.UploadPath;

                string sResult = string.Empty;
                // Create the request argument string.
                QueryString qsRequest = new QueryString();
                qsRequest.AddArgument("Cmd", "StartUpload");
                qsRequest.AddArgument("NumImages", FileCount.ToString());
                // xml holds the customer id returned by ValidateUser, not a reply document; it is
                // sent as the U argument and later given to the uploader.
                qsRequest.AddArgument("U", xml);
                // For example, Target "Album" and TargetFileType "PDF" give the PD value
                // aName=Album,FileType=PDF.
                qsRequest.AddArgument("PD", "aName="+Target +",FileType=" + TargetFileType);
                ub.Path = PhotoCenterSettings.Current.UploadPath;
                ub.Query = string.Empty;
                HttpSupport.Post(ub.Uri.ToString(), qsRequest.Query, out sResult);

                XmlDocument docPost = new XmlDocument();
                docPost.LoadXml(sResult);

                XmlElement xmlRootElement = docPost.DocumentElement;
                GetReturnStatus(xmlRootElement, out iReturnCode, out sReturnMessage);
                if (iReturnCode == PCS_SUCCESS)
                {
                    sUploadID = XmlSupport.ReadText((XmlElement)xmlRootElement.SelectSingleNode("UploadID"));
                    // A success reply must carry ProtocolInfo; without it, the reads that follow
                    // throw, and the catch logs and rethrows.
                    XmlElement xmlUploadProtocolInfo = (XmlElement)xmlRootElement.SelectSingleNode("ProtocolInfo");
                    sUploadUri = XmlSupport.ReadText((XmlElement)xmlUploadProtocolInfo.SelectSingleNode("UploadURL"));
                    sUploadUser = XmlSupport.ReadText((XmlElement)xmlUploadProtocolInfo.SelectSingleNode("User"));
                    sUploadPassword = XmlSupport.ReadText((XmlElement)xmlUploadProtocolInfo.SelectSingleNode("Password"));
                    string sUploadMethod = XmlSupport.ReadText((XmlElement)xmlUploadProtocolInfo.SelectSingleNode("UploadMethod"));
                    // The method name is trimmed and compared without regard to case, so " post "
                    // selects the POST uploader, and any other value, including an empty one,
                    // selects PUT.
                    if ((sUploadMethod.ToUpper().Trim() == "POST"))
                    {
                        // Both uploader kinds receive the upload URL, the upload id, the customer
                        // id and the target.
                        objUploader = new FileUploaderPost(sUploadUri, sUploadID, xml, sTarget);
                    }
                    else
                    {
                        objUploader = new FileUploaderPut(sUploadUri, sUploadID, xml, sTarget);
                    }
                    // The block size comes from the settings, not from the server reply.
                    TransferBlock = PhotoCenterSettings.Current.BlockSize;
                    return true;
                }
                else
                {
                    // ThrowPhotoCenterError throws, so this branch leaves through the catch with
                    // the code and the message in the exception text.
                    ThrowPhotoCenterError(iReturnCode, sReturnMessage);
                    return false;
                }
            }
            catch (Exception exception)
            {
                ErrorService.Log(exception);
                throw exception;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Reports Required as true for every file and passes the name, length and type to the
        /// uploader that StartUpload created.
        /// </summary>
        public bool StartTransfer(string Filename, long FileLength, bool Transient, string FileType, out bool Required)
        {
            Required = true;
            return objUploader.StartTransfer(Filename, FileLength, FileType);
        }

        public bool TransferData(byte[] FileData, long Count)
        {
            return objUploader.TransferData(FileData, Count);
        }

        public bool EndTransfer()
        {
            return objUploader.EndTransfer();
        }

        /// <summary>
        /// Posts an EndUpload command with the stored customer id and upload id. On success, it
        /// builds the view URL from the view settings, with upid set to the upload id from login
        /// and the same PD target description. Only the path and query are reset before the post,
        /// so it relies on StartUpload having left the upload scheme, host and port in the builder.
        /// </summary>
        public bool EndUpload(out string URLJump)
        {
            int iReturnCode = 0;
            string sReturnMessage = string.Empty;

            // Stays empty on any failure, because every failure leaves this method by an
            // exception.
            URLJump = string.Empty;

            try
            {
                string sResult = string.Empty;

                // Create the request argument string.
                QueryString qsRequest = new QueryString();
                qsRequest.AddArgument("Cmd", "EndUpload");
                qsRequest.AddArgument("U", sUserID);
                qsRequest.AddArgument("ID", sUploadID);
                qsRequest.AddArgument("PD", "aName="+sTarget + ",FileType=" + sTargetFileType);
                ub.Path = PhotoCenterSettings.Current.UploadPath;
                ub.Query = string.Empty;

                HttpSupport.Post(ub.Uri.ToString(), qsRequest.Query, out sResult);

                XmlDocument docPost = new XmlDocument();
                docPost.LoadXml(sResult);

                XmlElement xmlRootElement = docPost.DocumentElement;
                GetReturnStatus(xmlRootElement, out iReturnCode, out sReturnMessage);

                if (iReturnCode == PCS_SUCCESS)
                {
                    // Create the Uri.
                    ub.Scheme = PhotoCenterSettings.Current.ViewScheme;
                    ub.Host = PhotoCenterSettings.Current.ViewHost;
                    ub.Port = PhotoCenterSettings.Current.ViewPort;
                    ub.Path = PhotoCenterSettings.Current.ViewPath;
                    // A fresh QueryString, so the view URL carries only upid and PD and none of
                    // the command arguments.
                    qsRequest = new QueryString();
                    qsRequest.AddArgument("upid", sLoginUploadID);
                    qsRequest.AddArgument("PD", "aName="+sTarget + ",FileType=" + sTargetFileType);
                    // Unlike the posted requests, the view arguments are placed in the URI's own
                    // query, which gives the caller a complete link.
                    ub.Query = qsRequest.Query;
                    URLJump = ub.Uri.ToString();
                    return true;
                }
                ThrowPhotoCenterError(iReturnCode, sReturnMessage);
                return false;
            }
            catch (Exception exception)
            {
                ErrorService.Log(exception);
                throw exception;
            }
            finally
            {
            }
        }

        public void AbortTransfer()
        {
            if (objUploader != null)
                objUploader.AbortTransfer();
        }

        /// <summary>
        /// Reads the authenticated element as an integer and, only when that element has text, the
        /// error_msg text. Parse failures are logged, not thrown, and the finally block still
        /// assigns the out values, so a value that is missing or not numeric yields 0 and an empty
        /// message.
        /// </summary>
        private void GetLoginReturnStatus(XmlElement xmlRoot, out int iReturnAuth, out string sReturnMessage)
        {
            int iReturnCode = 0;
            string sMessage = string.Empty;

            try
            {
                string sAuthenticated = XmlSupport.ReadText((XmlElement) xmlRoot.SelectSingleNode("authenticated"));
                if (sAuthenticated != string.Empty)
                {
                    iReturnCode = int.Parse(sAuthenticated);
                    XmlElement xmlMessage = (XmlElement)xmlRoot.SelectSingleNode("error_msg");
                    if (xmlMessage != null)
                    {
                        sMessage = XmlSupport.ReadText(xmlMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorService.Log(exception);
            }
            finally
            {
                iReturnAuth = iReturnCode;
                sReturnMessage = sMessage;
            }

        }
        /// <summary>
        /// Reads Status/Code and Status/Message. The code starts at int.MaxValue, so a reply with
        /// no Status, an empty Code or a Code that is not numeric never equals PCS_SUCCESS. For
        /// example,
        /// &lt;Status&gt;&lt;Code&gt;5&lt;/Code&gt;&lt;Message&gt;x&lt;/Message&gt;&lt;/Status&gt;
        /// gives 5 and "x". A Code of "abc" is logged and gives int.MaxValue with an empty message.
        /// </summary>
        internal static void GetReturnStatus(XmlElement xmlRoot, out int iReturnCode, out string sReturnMessage)
        {
            int iErrCode = int.MaxValue;
            string sMessage = string.Empty;

            try
            {
                XmlElement xmlStatus = (XmlElement)xmlRoot.SelectSingleNode("Status");
                if (xmlStatus != null)
                {
                    string sCode = XmlSupport.ReadText((XmlElement)xmlStatus.SelectSingleNode("Code"));
                    if (sCode != string.Empty)
                    {
                        iErrCode = int.Parse(sCode);
                        XmlElement xmlMessage = (XmlElement)xmlStatus.SelectSingleNode("Message");
                        if (xmlMessage != null)
                        {
                            sMessage = XmlSupport.ReadText(xmlMessage);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorService.Log(exception);
            }
            finally
            {
                iReturnCode = iErrCode;
                sReturnMessage = sMessage;
            }
        }
        /// <summary>
        /// Always throws; the exception text holds the code in brackets followed by the server
        /// message.
        /// </summary>
        internal static void ThrowPhotoCenterError(int iCode, string sMessage)
        {
            string sFullText = "myStory Project Gallery error [" + iCode.ToString() + "]. ";
            sFullText += sMessage;
            throw new Exception(sFullText);
        }
        /// <summary>
        /// Replaces every character of the base name except letters, digits, underscores and spaces
        /// with an underscore, and keeps the extension as it is. For example, "my-photo(1).jpg"
        /// becomes "my_photo_1_.jpg".
        /// </summary>
        internal static string FixFilename(string sInput)
        {
            // Directory parts are dropped: only the name in the last path segment is rewritten,
            // and for example "C:\a\b.c.jpg" gives "b_c.jpg".
            string extension = Path.GetExtension(sInput);
            string sbasename = Path.GetFileNameWithoutExtension(sInput);
            string sResult = string.Empty;
            for (int i = 0; i < sbasename.Length; i++)
            {
                // Char.IsLetterOrDigit follows Unicode categories, so accented letters and digits
                // from other scripts are kept.
                if (Char.IsLetterOrDigit(sbasename[i]) || sbasename[i] == '_' || sbasename[i] == ' ')
                {
                    sResult += sbasename[i];
                }
                else
                {
                    sResult += '_';
                }
            }
            return sResult + extension;
        }
        #endregion
    }
}
