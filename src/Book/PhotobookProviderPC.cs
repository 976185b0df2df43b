/*
 * Talks to a photo-center ordering server over HTTP POST for a storybook order. It signs a user
 * in, opens an order, waits until the server accepts an upload, streams files in blocks through a
 * FileUploader, and finalizes the order to get a redirect URL. Each server call follows one
 * pattern: point the shared UriBuilder at the login or upload endpoint from
 * PhotoCenterSettings.Current, post key/value pairs, load the XML reply, read its Status element
 * into a StatusResponse, and on code 0 read values from its Data element. State carries between
 * calls in fields. ValidateUser stores the user ident and session token that later calls send, and
 * IsReadyForUpload or StartUpload create the uploader that the transfer methods forward to. Most
 * failures become exceptions through ThrowPhotoCenterError and are logged through ErrorService
 * before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using System.Xml;
using Obvivia.Interfaces.OrderProvider;
using Obvivia.Reseller.SOLVATEC.Book;

namespace Obvivia.Reseller.SOLVATEC.Book
{
    using PhotoCenterSettings = Obvivia.Reseller.SOLVATEC.PagePrint.PhotoCenterSettings;
    using FileUploaderPost = Obvivia.Reseller.SOLVATEC.PagePrint.FileUploaderPost;

    /// <summary>
    /// Holds per-session state, so its methods are meant to run in order on one instance:
    /// ValidateUser, then BeginOrder or StartUpload, then IsReadyForUpload when used, then
    /// StartTransfer/TransferData/EndTransfer for each file, and last EndUpload or FinalizeUpload.
    /// </summary>
    internal class PhotobookProviderPC : PhotobookProvider
    {
        #region Member data

        /// <summary>
        /// Status codes compared against StatusResponse.Code; only PCS_SUCCESS is referenced by
        /// name in this class, while GetOrderStatus replies are matched as PCS_SUCCESS + 1 and + 2
        /// and the login reply's update case uses the literal 20.
        /// </summary>
        internal const int PCS_SUCCESS = 0;
        internal const int PCS_INVALIDUSER = 1;
        internal const int PCS_INVALIDNUMFILES = 2;
        internal const int PCS_INVALIDUPLOADID = 2;
        internal const int PCS_INVALIDXML = 3;
        internal const int PCS_FILENOTFOUND = 4;
        internal const int PCS_BADFILESIZE = 5;
        internal const int PCS_UKNOWN = 6;

        /// <summary>
        /// Message text of the latest BeginOrder or StartUpload status reply, exposed through
        /// LastStatusMessage; the other calls report their message through out parameters instead.
        /// </summary>
        string sLastStatusMessage;

        string sUploadUri = string.Empty;
        string sUploadUser = string.Empty;
        string sUploadPassword = string.Empty;
        string sUploadID = string.Empty;
        string sOrderUri = string.Empty;
        /// <summary>
        /// Filled by a successful ValidateUser and sent as UserIdent by BeginOrder, StartUpload and
        /// FinalizeUpload, and passed to each FileUploaderPost.
        /// </summary>
        string sUserIdent = string.Empty;
        /// <summary>
        /// Session token from ValidateUser; BeginOrder, IsReadyForUpload and FinalizeUpload send
        /// it, whereas StartUpload and EndUpload take a token argument instead.
        /// </summary>
        string sSessionToken = string.Empty;
        /// <summary>
        /// One builder shared by every server call, which is why each method sets scheme, host,
        /// port and path again before building its URI rather than relying on the last call's
        /// values.
        /// </summary>
        UriBuilder ub;
        /// <summary>
        /// Transaction number read from the GetOrderStatus reply in IsReadyForUpload and handed to
        /// the uploader it creates.
        /// </summary>
        int nTransactionID;

        string sCrLf = "\r\n";
        string sBoundary = string.Empty;

        /// <summary>
        /// Created by IsReadyForUpload or StartUpload; StartTransfer, TransferData and EndTransfer
        /// dereference it without a check, so calling them before either method has succeeded
        /// throws a NullReferenceException.
        /// </summary>
        FileUploader objUploader;
        string sCurrentLocalFile = string.Empty;
        string sCurrentServerFile = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        internal PhotobookProviderPC()
        {
            ub = new UriBuilder();
        }

        #endregion

        #region Photo center API Methods

        /// <summary>
        /// Test Website Connection
        /// </summary>
        public void TestConnection()
        {
        }

        /// <summary>
        /// Validate a user
        /// </summary>
        /// <param name="Username"></param>
        /// <param name="Password"></param>
        /// <param name="UserIdent"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        public ValidateUserResponse ValidateUser(string Username, string Password, out string UserIdent, out string Message)
        {
            UserIdent = string.Empty;

            try
            {
                // Sign-in uses the Login* settings; every other call uses the Upload* settings.
                ub.Scheme = PhotoCenterSettings.Current.LoginScheme;
                ub.Host = PhotoCenterSettings.Current.LoginHost;
                ub.Port = PhotoCenterSettings.Current.LoginPort;
                ub.Path = PhotoCenterSettings.Current.LoginPath;

                List<KeyValuePair> key_pairs = new List<KeyValuePair>();
                key_pairs.Add(new KeyValuePair("Cmd", "Auth"));
                key_pairs.Add(new KeyValuePair("CustomerUserId", Username));
                // The password is URL-encoded here before being handed to HttpSupport.Post; the
                // other values go in as they are.
                key_pairs.Add(new KeyValuePair("CustomerPassword", HttpUtility.UrlEncode(Password)));

                Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string sVersion = ver.ToString(4);
                key_pairs.Add(new KeyValuePair("Sbcv", sVersion));

                // Make http request
                string response;
                HttpSupport.Post(ub.Uri.ToString(), key_pairs, out response);

                // Parsing has its own try so a bad reply can be logged in full with the raw
                // response text before the outer handler logs the exception itself.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver the parser does not fetch DTDs or external entities named
                    // in the server's reply.
                    doc.XmlResolver = null;
                    doc.LoadXml(response);
                    XmlElement root = doc.DocumentElement;

                    if (root == null)
                        throw new Exception("Missing root element");

                    XmlElement statusElement = (XmlElement)root.SelectSingleNode("Status");
                    if (statusElement == null)
                        throw new Exception("Status information not found");

                    StatusResponse statusResponse = new StatusResponse(statusElement);

                    // Message from the response
                    Message = statusResponse.Message;

                    // Only code 0 reads Data; any code other than 0 or 20 returns Failure with the
                    // server's message in Message rather than throwing.
                    if (statusResponse.Code == PCS_SUCCESS)
                    {
                        XmlElement dataElement = (XmlElement)root.SelectSingleNode("Data");
                        if (dataElement == null)
                            throw new Exception("Response data not found");

                        sUserIdent = XmlSupport.ReadText((XmlElement)dataElement.SelectSingleNode("UserIdent"));
                        UserIdent = sUserIdent;
                        // The token is kept for the later order and upload calls; if ValidateUser
                        // never succeeds these fields stay empty and are still sent.
                        sSessionToken = XmlSupport.ReadText((XmlElement)dataElement.SelectSingleNode("SessionToken"));
                        return ValidateUserResponse.Success;
                    }
                    else if (statusResponse.Code == 20)
                    {
                        return ValidateUserResponse.UpdateRequired;
                    }

                    return ValidateUserResponse.Failure;
                }
                catch (Exception x)
                {
                    ErrorService.Log("Bad response data from ordering web site = {0}", response);
                    // ThrowPhotoCenterError always throws, wrapping the parse error as "Invalid
                    // response received from order server. " plus its text; the outer catch then
                    // sets Message, logs and rethrows it.
                    ThrowPhotoCenterError(x.Message);
                    Message = "Error attempting to sign-in to ordering web site";
                    return ValidateUserResponse.Failure;
                }
            }
            catch (Exception x)
            {
                Message = "Error attempting to sign-in to ordering web site";
                ErrorService.Log(x);
                // Rethrows after logging, so callers see an exception for network or parse
                // failures and a return value only for status codes the server reported.
                throw x;
            }
        }

        /// <summary>
        /// Begin an order
        /// </summary>
        /// <param name="TargetOrderData"></param>
        /// <param name="CoverInfo"></param>
        /// <param name="TransferBlock"></param>
        /// <returns></returns>
        public bool BeginOrder(OrderWrapper TargetOrderData, CoverOrderInfo CoverInfo, out int TransferBlock)
        {
            TransferBlock = 0;

            try
            {
                ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
                ub.Host = PhotoCenterSettings.Current.UploadHost;
                ub.Port = PhotoCenterSettings.Current.UploadPort;
                ub.Path = PhotoCenterSettings.Current.UploadPath;


                string response = string.Empty;

                OrderSection cover = TargetOrderData.FindSectionByName("Cover");
                OrderSection pages = TargetOrderData.FindSectionByName("Pages");

                bool bPersonalize = false;
                // The cover counts as personalized only when no fabric code is chosen and the
                // Cover section has at least one file; e.g. FabricCode "" with one cover file
                // gives Personalized True and TotalFiles 2, while any fabric code gives False and
                // 1.
                if (string.IsNullOrEmpty(CoverInfo.FabricCode) && cover != null && cover.Filenames.Length > 0)
                    bPersonalize = true;

                int nTotalFiles = bPersonalize ? 2 : 1;


                List<KeyValuePair> key_pairs = new List<KeyValuePair>();
                key_pairs.Add(new KeyValuePair("Cmd", "BeginOrder"));
                key_pairs.Add(new KeyValuePair("Token", sSessionToken));
                key_pairs.Add(new KeyValuePair("ProdType", "storybook"));
                key_pairs.Add(new KeyValuePair("ProductId", TargetOrderData.ProjectSpec.ID));
                key_pairs.Add(new KeyValuePair("UserIdent", sUserIdent));
                key_pairs.Add(new KeyValuePair("Color", CoverInfo.FabricColor.ToRGBString()));
                key_pairs.Add(new KeyValuePair("FabricType", CoverInfo.FabricCode));
                key_pairs.Add(new KeyValuePair("Name", TargetOrderData.OrderName));
                // TotalPageCount comes from the section named Pages; FindSectionByName's result is
                // used here without a null check.
                key_pairs.Add(new KeyValuePair("PageCount", pages.TotalPageCount.ToString()));
                // bool.ToString sends the text True or False.
                key_pairs.Add(new KeyValuePair("Personalized", bPersonalize.ToString()));
                key_pairs.Add(new KeyValuePair("TotalFiles", nTotalFiles.ToString()));
                key_pairs.Add(new KeyValuePair("Windowed", CoverInfo.Windowed.ToString()));

                // Make http request
                HttpSupport.Post(ub.Uri.ToString(), key_pairs, out response);

                // Parse response
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlElement root = doc.DocumentElement;

                XmlElement statusElement = (XmlElement)root.SelectSingleNode("Status");
                if (statusElement == null)
                    ThrowPhotoCenterError("Status information not received");

                StatusResponse statusResponse = new StatusResponse(statusElement);

                // message from the response
                sLastStatusMessage = statusResponse.Message;

                if (statusResponse.Code == PCS_SUCCESS)
                {
                    XmlElement dataElement = (XmlElement)root.SelectSingleNode("Data");
                    if (dataElement == null)
                        ThrowPhotoCenterError("Response data not received");

                    // Stored for the OrderURL property; a missing OrderURL element is passed to
                    // ReadText as null.
                    sOrderUri = XmlSupport.ReadText((XmlElement)dataElement.SelectSingleNode("OrderURL"));
                    
                    // Block size the caller should use when slicing file data for TransferData.
                    TransferBlock = PhotoCenterSettings.Current.BlockSize;
                    return true;
                }
                else
                    ThrowPhotoCenterError(statusResponse.Code, sLastStatusMessage);


                return false;
            }
            catch (Exception x)
            {
                ErrorService.Log(x);
                throw x;
            }
        }

        /// <summary>
        /// Check if target is ok for upload
        /// </summary>
        /// <param name="Message"></param>
        /// <returns></returns>
        public UploadReadyResponse IsReadyForUpload(out string Message)
        {
            try
            {
                ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
                ub.Host = PhotoCenterSettings.Current.UploadHost;
                ub.Port = PhotoCenterSettings.Current.UploadPort;
                ub.Path = PhotoCenterSettings.Current.UploadPath;

                List<KeyValuePair> key_pairs = new List<KeyValuePair>();
                key_pairs.Add(new KeyValuePair("Cmd", "GetOrderStatus"));
                key_pairs.Add(new KeyValuePair("SessionToken", sSessionToken));

                // Make http request
                string response;
                HttpSupport.Post(ub.Uri.ToString(), key_pairs, out response);

                // The later lookup of TransactionID is case-sensitive, so this makes a reply
                // spelled TransactionId match too.
                response = response.Replace("TransactionId", "TransactionID");

                // Parse response
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(response);
                    XmlElement root = doc.DocumentElement;

                    if (root == null)
                        throw new Exception("Missing root element");

                    XmlElement statusElement = (XmlElement)root.SelectSingleNode("Status");
                    if (statusElement == null)
                        throw new Exception("Status information not found");

                    StatusResponse statusResponse = new StatusResponse(statusElement);

                    // message from the response
                    Message = statusResponse.Message;

                    // Codes map as 0 to Ready, 1 to NotReady and 2 to Canceled; anything else
                    // throws, and that exception is caught just below and rethrown through
                    // ThrowPhotoCenterError.
                    switch (statusResponse.Code)
                    {
                            // Done
                        case PCS_SUCCESS:
                            {
                                XmlElement dataElement = (XmlElement)root.SelectSingleNode("Data");
                                if (dataElement == null)
                                    ThrowPhotoCenterError("Response data not received");

                                // Date from response
                                sUploadUri = XmlSupport.ReadText((XmlElement)dataElement.SelectSingleNode("UploadURL"));
                                // int.Parse throws on missing or non-numeric text, which lands in
                                // the catch below as a bad response.
                                nTransactionID = int.Parse(XmlSupport.ReadText((XmlElement)dataElement.SelectSingleNode("TransactionID")));
                                // Replaces any earlier uploader, so the transfer methods from now
                                // on post to the UploadURL the server returned for this order.
                                objUploader = new FileUploaderPost(sUploadUri, nTransactionID, sUserIdent, sSessionToken);

                                return UploadReadyResponse.Ready;
                            }
                            // Notready for upload
                        case PCS_SUCCESS + 1:
                            {
                                return UploadReadyResponse.NotReady;
                            }

                            // Order was canceled
                        case PCS_SUCCESS + 2:
                            {
                                return UploadReadyResponse.Canceled;
                            }
                        default:
                            {
                                throw new Exception(string.Format("The server returned an invalid response ({0}) to GetOrderStatus", statusResponse.Code));
                            }
                    }
                }
                catch (Exception x)
                {
                    ErrorService.Log("Bad response data from website = {0}", response);
                    // Always throws, so the parse failure, or an unexpected status code, reaches
                    // the outer catch, which sets Message to the contact-failure text and
                    // rethrows.
                    ThrowPhotoCenterError(x.Message);

                    // message from the response
                    Message = x.Message;

                    return UploadReadyResponse.Canceled;
                }
            }
            catch (Exception x)
            {
                Message = "Error attempting to contact the upload website.";
                ErrorService.Log(x);
                throw x;
            }
        }

        /// <summary>
        /// Start the upload of an order
        /// </summary>
        /// <param name="SessionToken"></param>
        /// <param name="TargetOrderData"></param>
        /// <param name="CoverInfo"></param>
        /// <param name="TransactionID"></param>
        /// <param name="TransferBlock"></param>
        /// <returns></returns>
        public bool StartUpload(string SessionToken, OrderWrapper TargetOrderData, CoverOrderInfo CoverInfo, out int TransactionID, out int TransferBlock)
        {
            TransferBlock = 0;

            try
            {
                ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
                ub.Host = PhotoCenterSettings.Current.UploadHost;
                ub.Port = PhotoCenterSettings.Current.UploadPort;
                ub.Path = PhotoCenterSettings.Current.UploadPath;

                string response = string.Empty;

                OrderSection cover = TargetOrderData.FindSectionByName("Cover");
                OrderSection pages = TargetOrderData.FindSectionByName("Pages");

                bool bPersonalize = false;
                // Unlike BeginOrder this ignores FabricCode: any file in the Cover section marks
                // the order as personalized with two files.
                if (cover != null && cover.Filenames.Length > 0)
                    bPersonalize = true;

                int nTotalFiles = bPersonalize ? 2 : 1;


                List<KeyValuePair> key_pairs = new List<KeyValuePair>();
                key_pairs.Add(new KeyValuePair("Cmd", "StartUpload"));
                // Uses the caller's token, not the one stored by ValidateUser.
                key_pairs.Add(new KeyValuePair("Token", SessionToken));
                key_pairs.Add(new KeyValuePair("ProdType", "storybook"));
                key_pairs.Add(new KeyValuePair("ProductId", TargetOrderData.ProjectSpec.ID));
                key_pairs.Add(new KeyValuePair("UserIdent", sUserIdent));
                key_pairs.Add(new KeyValuePair("Color", CoverInfo.FabricColor.ToRGBString()));
                key_pairs.Add(new KeyValuePair("FabricType", CoverInfo.FabricCode));
                key_pairs.Add(new KeyValuePair("Name", TargetOrderData.OrderName));
                key_pairs.Add(new KeyValuePair("PageCount", pages.TotalPageCount.ToString()));
                key_pairs.Add(new KeyValuePair("Personalized", bPersonalize.ToString()));
                key_pairs.Add(new KeyValuePair("TotalFiles", nTotalFiles.ToString()));
                key_pairs.Add(new KeyValuePair("Windowed", CoverInfo.Windowed.ToString()));

                // Make http request
                HttpSupport.Post(ub.Uri.ToString(), key_pairs, out response);

                // Parse response
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlElement root = doc.DocumentElement;

                XmlElement statusElement = (XmlElement)root.SelectSingleNode("Status");
                if (statusElement == null)
                    ThrowPhotoCenterError("Status information not received");

                StatusResponse statusResponse = new StatusResponse(statusElement);

                // message from the response
                sLastStatusMessage = statusResponse.Message;

                if (statusResponse.Code == PCS_SUCCESS)
                {
                    XmlElement dataElement = (XmlElement)root.SelectSingleNode("Data");
                    if (dataElement == null)
                        ThrowPhotoCenterError("Response data not received");
 
                    // This looks for TransactionId with a lower-case d, the spelling that
                    // IsReadyForUpload rewrites away in its own reply.
                    XmlElement transactionIdElement = (XmlElement)dataElement.SelectSingleNode("TransactionId");
                    if (transactionIdElement == null)
                        ThrowPhotoCenterError("TransactionID not received");
                    // Convert.ToInt32 returns 0 for a null string and throws FormatException for
                    // non-numeric text.
                    TransactionID = Convert.ToInt32(XmlSupport.ReadText(transactionIdElement));

                    ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
                    ub.Host = PhotoCenterSettings.Current.UploadHost;
                    ub.Port = PhotoCenterSettings.Current.UploadPort;
                    ub.Path = PhotoCenterSettings.Current.UploadPath;
                    // The upload URI here is the configured upload endpoint itself, not a URL
                    // taken from the reply as IsReadyForUpload does.
                    sUploadUri = ub.Uri.ToString();
                    // The uploader gets the caller's SessionToken and the new TransactionID, so
                    // the transfer methods that follow are tied to this transaction.
                    objUploader = new FileUploaderPost(sUploadUri, TransactionID, sUserIdent, SessionToken);


                    TransferBlock = PhotoCenterSettings.Current.BlockSize;
                    return true;
                }
                else
                {
                    // C# requires the out parameter to be set on this path too, because the return
                    // false below is reachable as far as the language can tell.
                    TransactionID = 0;
                    ThrowPhotoCenterError(statusResponse.Code, sLastStatusMessage);
                }

                return false;
            }
            catch (Exception x)
            {
                ErrorService.Log(x);
                throw x;
            }
        }

        /// <summary>
        /// Start transfer of a single file
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="FileLength"></param>
        /// <param name="FileType"></param>
        /// <returns></returns>
        public bool StartTransfer(string Filename, long FileLength, string FileType)
        {
            // Opens one file on the server; the caller then sends its bytes in chunks of the
            // TransferBlock size through TransferData and closes it with EndTransfer.
            return objUploader.StartTransfer(Filename, FileLength, FileType);
        }

        /// <summary>
        /// Transfer a single block
        /// </summary>
        /// <param name="FileData"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
        public bool TransferData(byte[] FileData, long Count)
        {
            // Count is how many bytes of FileData belong to this block, so a last short block can
            // reuse a full-size buffer.
            return objUploader.TransferData(FileData, Count);
        }

        /// <summary>
        /// Forwards to the uploader; nFileBytesStored reports how many bytes the server side holds
        /// for the file just sent.
        /// </summary>
        public bool EndTransfer(out long nFileBytesStored)
        {
            return objUploader.EndTransfer(out nFileBytesStored);
        }

        /// <summary>
        /// Sends the FinalizeUpload command for a given transaction id and token, returning the
        /// server's RedirectUrl on status 0; the parameters hide the fields of the same name.
        /// </summary>
        public bool EndUpload(string sSessionToken, int nTransactionID, out string URLJump)
        {
            int ResponseStatus = 0;
            string StatusMessage = string.Empty;
            URLJump = string.Empty;

            try
            {
                string response = string.Empty;

                ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
                ub.Host = PhotoCenterSettings.Current.UploadHost;
                ub.Port = PhotoCenterSettings.Current.UploadPort;
                ub.Path = PhotoCenterSettings.Current.UploadPath;

                List<KeyValuePair> key_pairs = new List<KeyValuePair>();
                key_pairs.Add(new KeyValuePair("Cmd", "FinalizeUpload"));
                key_pairs.Add(new KeyValuePair("Token", sSessionToken));
                key_pairs.Add(new KeyValuePair("ProdType", "storybook"));
                // Identifies the order by transaction number; FinalizeUpload sends the same
                // command with UserIdent instead.
                key_pairs.Add(new KeyValuePair("TransId", nTransactionID.ToString()));

                // Make http request
                HttpSupport.Post(ub.Uri.ToString(), key_pairs, out response);

                // Parse response
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlElement root = doc.DocumentElement;

                // Check status
                XmlElement statusElement = (XmlElement)root.SelectSingleNode("Status");
                if (statusElement == null)
                    ThrowPhotoCenterError("Status information not received");

                StatusResponse statusResponse = new StatusResponse(statusElement);

                // message from the response
                StatusMessage = statusResponse.Message;
                ResponseStatus = statusResponse.Code;

                if (statusResponse.Code == PCS_SUCCESS)
                {
                    XmlElement dataElement = (XmlElement)root.SelectSingleNode("Data");
                    if (dataElement == null)
                        ThrowPhotoCenterError("Response data not received");

                    XmlElement orderURL = (XmlElement)dataElement.SelectSingleNode("RedirectUrl");
                    // The element is checked first so a reply without RedirectUrl throws rather
                    // than yielding an empty URLJump.
                    if (orderURL == null)
                        ThrowPhotoCenterError("Order URL not received");

                    // Reads the RedirectUrl text through the overload that takes the parent
                    // element and child name.
                    URLJump = XmlSupport.ReadText(dataElement, "RedirectUrl");

                    return true;
                }

                else
                    ThrowPhotoCenterError(ResponseStatus, StatusMessage);

                return false;
            }
            catch (Exception x)
            {
                ErrorService.Log(x);
                throw x;
            }
        }

        /// <summary>
        /// Finalize the upload of an order
        /// </summary>
        /// <param name="URLJump"></param>
        /// <returns></returns>
        public bool FinalizeUpload(out string URLJump)
        {
            int ResponseStatus = 0;
            string StatusMessage = string.Empty;
            URLJump = string.Empty;

            try
            {
                string response = string.Empty;

                ub.Scheme = PhotoCenterSettings.Current.UploadScheme;
                ub.Host = PhotoCenterSettings.Current.UploadHost;
                ub.Port = PhotoCenterSettings.Current.UploadPort;
                ub.Path = PhotoCenterSettings.Current.UploadPath;

                List<KeyValuePair> key_pairs = new List<KeyValuePair>();
                key_pairs.Add(new KeyValuePair("Cmd", "FinalizeUpload"));
                // Relies on the token and user ident stored by ValidateUser rather than on
                // arguments.
                key_pairs.Add(new KeyValuePair("Token", sSessionToken));
                key_pairs.Add(new KeyValuePair("ProdType", "storybook"));
                key_pairs.Add(new KeyValuePair("UserIdent", sUserIdent));

                // Make http request
                HttpSupport.Post(ub.Uri.ToString(), key_pairs, out response);

                // Parse response
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlElement root = doc.DocumentElement;

                // Check status
                XmlElement statusElement = (XmlElement)root.SelectSingleNode("Status");
                if (statusElement == null)
                    ThrowPhotoCenterError("Status information not received");

                StatusResponse statusResponse = new StatusResponse(statusElement);

                // message from the response
                StatusMessage = statusResponse.Message;
                ResponseStatus = statusResponse.Code;

                if (statusResponse.Code == PCS_SUCCESS)
                {
                    XmlElement dataElement = (XmlElement)root.SelectSingleNode("Data");
                    if (dataElement == null)
                        ThrowPhotoCenterError("Response data not received");

                    XmlElement orderURL = (XmlElement)dataElement.SelectSingleNode("RedirectUrl");
                    if (orderURL == null)
                        ThrowPhotoCenterError("Order URL not received");

                    URLJump = XmlSupport.ReadText(dataElement, "RedirectUrl");

                        // Only this success path returns true; every other path throws before
                        // reaching the return false below.
                        return true;
                }

                else
                    ThrowPhotoCenterError(ResponseStatus, StatusMessage);

                return false; 
            }
            catch (Exception x)
            {
                ErrorService.Log(x);
                throw x;
            }
        }

        public void AbortTransfer()
        {
            // Any exception from the uploader is swallowed here so aborting never throws back to
            // the caller.
            try
            {
                // Calling this before any uploader exists does nothing.
                if (objUploader != null)
                {
                    objUploader.AbortTransfer();
                }
            }
            catch
            {
                // User is quitting the application at this point so just fall thru.
            }
        }

        /// <summary>
        /// gets the last status message from the server
        /// </summary>
        public string LastStatusMessage
        {
            get { return sLastStatusMessage; }
        }

        /// <summary>
        /// gets the order URL received from the server
        /// </summary>
        internal string OrderURL
        {
            get { return sOrderUri; }
        }

        #endregion

        #region Helper Methods / Functions

        /// <summary>
        /// Formats an integer as an XHTML color string
        /// </summary>
        /// <param name="iColor"></param>
        /// <returns></returns>
        private string FormatColorString(int iColor)
        {
            // Color.FromArgb(int) reads the value as 0xAARRGGBB, so 0x00FF8000 gives FF8000.
            return FormatColorString(Color.FromArgb(iColor));
        }

        /// <summary>
        /// Formats a Color as an XHTML color string
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private string FormatColorString(Color color)
        {
            // Gives six upper-case hex digits in RRGGBB order with no leading # and alpha dropped,
            // e.g. R 16, G 32, B 255 becomes 1020FF.
            return string.Format("{0}{1}{2}", color.R.ToString("X2"), color.G.ToString("X2"), color.B.ToString("X2"));
        }

        /// <summary>
        /// Retrieves the result code and message result from an XML document section
        /// </summary>
        /// <param name="xmlRoot"></param>
        /// <param name="iReturnAuth"></param>
        /// <param name="sReturnMessage"></param>
        private void GetLoginReturnStatus(XmlElement xmlRoot, out int iReturnAuth, out string sReturnMessage)
        {
            // Defaults
            int iReturn = 0;
            string sMessage = string.Empty;

            try
            {
                // Reads AuthenticationCode straight under the given element; an empty result
                // leaves the code 0 and the message empty.
                string sRes = XmlSupport.ReadText((XmlElement)xmlRoot.SelectSingleNode("AuthenticationCode"));
                if (sRes != string.Empty)
                {
                    iReturn = int.Parse(sRes);
                    XmlElement messageElement = (XmlElement)xmlRoot.SelectSingleNode("Message");
                    if (messageElement != null)
                        sMessage = XmlSupport.ReadText(messageElement);
                }
            }
            catch (Exception x)
            {
                // A parse or lookup failure is only logged; the finally still hands back the
                // defaults, so callers cannot tell a failure from code 0.
                ErrorService.Log(x);
            }
            finally
            {
                iReturnAuth = iReturn;
                sReturnMessage = sMessage;
            }
        }

        /// <summary>
        /// Retrieves the result code and message result from an XML document section
        /// </summary>
        /// <param name="xmlRoot"></param>
        /// <param name="iReturnCode"></param>
        /// <param name="sReturnMessage"></param>
        internal static void GetReturnStatus(XmlElement xmlRoot, out int iReturnCode, out string sReturnMessage)
        {
            // Defaults
            int iReturn = int.MaxValue;
            // Code defaults to int.MaxValue, so a missing Status or Code element, or a failed
            // parse, never reads as success (0).
            string sMessage = string.Empty;

            try
            {
                XmlElement statusElement = (XmlElement)xmlRoot.SelectSingleNode("Status");
                if (statusElement != null)
                {
                    string sRes = XmlSupport.ReadText((XmlElement)statusElement.SelectSingleNode("Code"));
                    if (sRes != string.Empty)
                    {
                        iReturn = int.Parse(sRes);
                        // The message is read only when a code was present; a Message without a
                        // Code is ignored.
                        XmlElement messageElement = (XmlElement)statusElement.SelectSingleNode("Message");
                        if (messageElement != null)
                            sMessage = XmlSupport.ReadText(messageElement);
                    }
                }
            }
            catch (Exception x)
            {
                ErrorService.Log(x);
            }
            finally
            {
                // Assigning the out values in finally means they are set even after a logged
                // exception.
                iReturnCode = iReturn;
                sReturnMessage = sMessage;
            }
        }

        /// <summary>
        /// throw an exception with the specified error code
        /// </summary>
        /// <param name="iCode"></param>
        /// <param name="sMessage"></param>
        internal static void ThrowPhotoCenterError(int iCode, string sMessage)
        {
            // Builds e.g. "Server error [5]. File too large" from code 5 and its message, then
            // throws it as a plain Exception.
            string sError = "Server error [" + iCode.ToString() + "]. ";
            sError += sMessage;
            throw new Exception(sError);
        }

        /// <summary>
        /// throw an exception with the specified error code
        /// </summary>
        /// <param name="sMessage"></param>
        internal static void ThrowPhotoCenterError(string sMessage)
        {
            // Used for replies that are missing expected elements; the text is prefixed so it
            // reads differently from server-reported codes.
            string sError = "Invalid response received from order server. ";
            sError += sMessage;
            throw new Exception(sError);
        }

        /// <summary>
        /// Clean a filename for use
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        internal static string FixFilename(string sInput)
        {
            // GetExtension keeps the leading dot and GetFileNameWithoutExtension drops any
            // directory, so the result is a bare file name.
            string sExt = Path.GetExtension(sInput);
            string sFileName = Path.GetFileNameWithoutExtension(sInput);
            string sTemp = string.Empty;

            for (int i = 0; i < sFileName.Length; i++)
            {
                // Letters, digits, underscore and space are kept; each other character becomes one
                // underscore, e.g. my photo#1.jpg becomes my photo_1.jpg while the extension is
                // left untouched.
                if (char.IsLetterOrDigit(sFileName[i]) | sFileName[i] == '_' | sFileName[i] == ' ')
                    sTemp += sFileName[i];
                else
                    sTemp += '_';
            }
            return sTemp + sExt;
        }

        #endregion
    }

    /// <summary>
    /// Cover choices sent with BeginOrder and StartUpload; the defaults give an empty fabric code,
    /// a white color named Default and Windowed sent as False.
    /// </summary>
    internal class CoverOrderInfo
    {
        /// <summary>
        /// When left empty, BeginOrder treats a cover with files as personalized.
        /// </summary>
        public string FabricCode = string.Empty;
        public ProductCoverColor FabricColor = new ProductCoverColor("Default", Color.White);
        public bool Windowed = false;
    }

    /// <summary>
    /// Parsed form of a reply's Status element, built by every server call to get the numeric code
    /// and message.
    /// </summary>
    internal class StatusResponse
    {
        int iCode;
        string sMessage;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="xmlThis"></param>
        public StatusResponse(XmlElement xmlThis)
        {
            // Loading happens once here; the properties only read the fields afterwards.
            LoadFromXml(xmlThis);
        }

        /// <summary>
        /// Status Code
        /// </summary>
        public int Code
        {
            get { return iCode; }
        }

        /// <summary>
        /// Status Message
        /// </summary>
        public string Message
        {
            get { return sMessage; }
        }


        /// <summary>
        /// Load the values from the values from the 
        /// specified XmlElement
        /// </summary>
        /// <param name="xmlThis"></param>
        void LoadFromXml(XmlElement xmlThis)
        {
            // Any read error is logged and swallowed, so a Status element that cannot be read
            // leaves Code at its default of 0, the value callers compare against PCS_SUCCESS, and
            // Message null unless it was already read.
            try
            {
                // Reads the Code child as an integer, with 0 passed as the third argument.
                iCode = XmlSupport.ReadText(xmlThis, "Code", 0);

                sMessage = XmlSupport.ReadText(xmlThis, "Message");
            }
            catch (Exception x)
            {
                ErrorService.Log(x);
            }
        }
    }
}
