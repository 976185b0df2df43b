/*
 * Implements PrintProvider without any network traffic. Only the user name "test" with the
 * password "test" is accepted, and StartUpload throws for any other credentials. Every step except
 * the credential check blocks the calling thread for one second to mimic latency, and every
 * transfer call reports success. The block size is fixed, and EndUpload returns the main URL from
 * the settings.
 */
using System;
using System.Threading;

namespace Obvivia.Reseller.SOLVATEC.PagePrint
{
    public class PrintProviderSimulation : PrintProvider
    {
        #region PrintProvider Members

        public void TestConnection()
        {
            return;
        }

        public bool ValidateUser(string Username, string Password, out string UserID)
        {
            UserID = string.Empty;
            // UserID stays empty, even when validation succeeds.
            if (Username != "test")
                return false;
            if (Password != "test")
                return false;
            return true;
        }

        public bool StartUpload(string Username, string Password, int FileCount, string Target, string TargetFileType, out int TransferBlock)
        {
            string sUserId;
            if (ValidateUser(Username, Password, out sUserId) == false)
                throw new Exception("Invalid username and password");
            // 57 * 1024 gives a block size of 58368 bytes.
            TransferBlock = 57 * 1024;
            Thread.Sleep(1000);
            return true;
        }

        public bool StartTransfer(string Filename, long FileLength, bool Transient, string FileType, out bool Required)
        {
            Thread.Sleep(1000);
            // Like the real provider, it reports every file as required.
            Required = true;
            return true;
        }

        public bool TransferData(byte[] Data, long Count)
        {
            Thread.Sleep(1000);
            return true;
        }

        public bool EndTransfer()
        {
            Thread.Sleep(1000);
            return true;
        }

        public bool EndUpload(out string URLJump)
        {
            Thread.Sleep(1000);
            URLJump = PhotoCenterSettings.Current.MainURL;
            return true;
        }

        /// <summary>
        /// Sleeps like the other steps, but has no state to clear.
        /// </summary>
        public void AbortTransfer()
        {
            Thread.Sleep(1000);
        }

        #endregion
    }
}
